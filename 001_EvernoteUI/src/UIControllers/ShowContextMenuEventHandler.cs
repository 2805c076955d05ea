/*
 * Context menu request carrying position, media type, link, image source, selected text and
 * misspelled word.
 */
namespace Evernote.UI.UIControllers
{
    public delegate void ShowContextMenuEventHandler(int x, int y, ContextMenuMediaType type, string href, string imageSrc, string selctedText, string misspeledWord);
}
