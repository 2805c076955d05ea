using System.Windows.Controls;
using Evernote.UI.Controllers;

namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// A controller whose window shows something of one note and closes when that note is deleted:
    /// whoever deletes notes finds it among the ICloseWindowOnNoteDeleted controllers by NoteId.
    /// </summary>
    public class CloseOnNoteDeletedController<T> : BaseController<T>, ICloseWindowOnNoteDeleted where T : Control
    {
        public CloseOnNoteDeletedController(T control)
            : base(control)
        {
        }

        /// <summary>
        /// The uid of the note the window belongs to.
        /// </summary>
        public int NoteId { get; set; }

        /// <summary>
        /// Closes the window holding the control; callable from any thread.
        /// </summary>
        public void Close()
        {
            SafeCloseParentWindow();
        }
    }
}
