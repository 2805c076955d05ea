/*
 * URL request properties; ResponseCode is the only member, valued zero.
 */
namespace Evernote.UI.UIControllers
{
    public enum UrlRequestProperty
    {
        ResponseCode,
    }
}
