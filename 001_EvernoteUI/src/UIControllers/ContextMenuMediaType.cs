/*
 * Context menu media kinds, with MediaTypeNone explicitly zero and the rest following in order.
 */
namespace Evernote.UI.UIControllers
{
    public enum ContextMenuMediaType
    {
        MediaTypeNone = 0,
        MediaTypeImage,
        MediaTypeVideo,
        MediaTypeAudio,
    }
}
