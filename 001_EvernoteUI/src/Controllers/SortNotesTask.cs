/*
 * Wraps a note sort as a database task: the constructor captures the note ids, sort field and
 * direction, and ExecuteInternal hands the array to NoteController by reference and returns
 * whatever array comes back, which Notes then also exposes.
 */
using Evernote.Core.Entities;
using Evernote.Core.NativeObjects;
using Evernote.Core.TaskProcessorCore.Database;

namespace Evernote.UI.Controllers
{
    public class SortNotesTask: DatabaseTask
    {
        private int[] _notes;
        public NoteSortField Field { get; protected set; }
        public bool Asc { get; protected set; }
        public RefreshNotesAction Action { get; set; }
        public int[] Notes 
        {
            get { return _notes; }
            protected set { _notes = value; }
        }

        public SortNotesTask(int[] notes, NoteSortField field, bool asc)
        {
            Field = field;
            Asc = asc;
            _notes = notes;
        }

        protected override object ExecuteInternal()
        {
            // The array is passed by ref, so if SortNotes replaces it, both _notes and Notes point
            // at the new array.
            NoteController.Instance.SortNotes(ref _notes, Field, Asc);
            return _notes;
        }

        [System.Flags]
        public enum RefreshNotesAction
        {
            NewNote = 0x0001,
            DeleteNote = 0x0002,
            NewSource = 0x0004,
            RegularSort = 0x0008,
            Sync = 0x0010,
            ShouldNotSelectNote = 0x1000
        }
    }
}
