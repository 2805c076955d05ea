/*
 * Contract pairing a parameterless Close call with a settable integer NoteId.
 */
namespace Evernote.UI.Controllers
{
    public interface ICloseWindowOnNoteDeleted
    {
        void Close();

        int NoteId { get; set; }
    }
}
