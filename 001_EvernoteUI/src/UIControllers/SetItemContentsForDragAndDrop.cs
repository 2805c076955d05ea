/*
 * Fills drag contents and guid bytes for a url, given an int dragType.
 */
namespace Evernote.UI.UIControllers
{
    public delegate void SetItemContentsForDragAndDrop(ref string url, out byte[] contents, out byte[] guid, int dragType);
}
