/*
 * Cache renewal reasons numbered from one, so zero matches no member.
 */
namespace Evernote.UI.UIControllers
{
    public enum RenewCacheReason
    {
        Resize = 1,
        SearchChanged,
        ImageCache,
        Other
    }
}
