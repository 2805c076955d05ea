/*
 * Plain holder pairing a note with its change set and a flag for deletion.
 */
using Evernote.Core.Entities;
using Evernote.Core.NativeObjects;

namespace Evernote.UI.Controllers
{
    public class UpdatedNote
    {
        public Note Note { get; set; }
        public bool IsDeletedNote { get; set; }
        public NoteChanges NoteChanges { get; set; }
    }
}
