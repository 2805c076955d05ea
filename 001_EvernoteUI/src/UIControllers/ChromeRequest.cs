/*
 * Request callback that can rewrite headers in place and returns a bool.
 */
namespace Evernote.UI.UIControllers
{
    public delegate bool ChromeRequest(string url, string method, ref string headers, ResourceRequestType type);
}
