/*
 * Callback computing a new font size string from the old one and dir.
 */
namespace Evernote.UI.UIControllers
{
    public delegate void OnGetNewFontSize(string oldValue, out string newValue, int dir);
}
