/*
 * Note view layouts; Default aliases List, so Default equals one.
 */
namespace Evernote.UI.UIControllers
{
    public enum NotesViewType
    {
        Thumbnail,

        List,

        Grid,

        Default = List
    }
}
