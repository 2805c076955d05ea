/*
 * Declares five values, NotebookList through Unknown, numbered zero to four.
 */
namespace Evernote.UI.Controls
{
    public enum InOutFocusControlType
    {
        NotebookList,
        NoteContainer,
        Chrome,
        CustomListView,
        Unknown
    }
}
