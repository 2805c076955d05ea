/*
 * Same shape as NavigationEventHandler, but nodeName and url are managed strings.
 */
namespace Evernote.UI.UIControllers
{
    public delegate void OnChromeNavigationHandler(string nodeName, ref string url, int clickCount, int x, int y, int elementWidth, int elementHeight, System.IntPtr element);
}
