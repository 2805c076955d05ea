/*
 * Per-note tag change: add, remove or none, where Nochange is two.
 */
namespace Evernote.UI.UIControllers
{
    public enum NoteTagChange
    {
        Add,

        Remove,
        Nochange
    }
}
