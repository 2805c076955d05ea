/*
 * Saves one note's pending changes through the note controller, inside a transaction the caller
 * supplies, as a queued database task. The constructor takes the change set that the note
 * references at that moment. It also registers a predicate that recognises another update task for
 * the same note, changes, visible list and sender.
 */
using Evernote.Core.Entities;
using Evernote.Core.TaskProcessorCore;
using Evernote.Core.TaskProcessorCore.Database;
using Evernote.UI.Controllers;
using System.Collections.Generic;

namespace Evernote.UI.Tasks.Database
{
    public class UpdateNoteTask : DatabaseTask
    {
        private readonly Transaction _transaction;
        private readonly IList<Note> _visibleNotes;
        private readonly IBrowserWrapper _sender;
        private bool _updateDateUpdated;

        public Note Note { get; protected set; }
        private NoteChanges _changes;

        public UpdateNoteTask(Note note, Transaction transaction, IList<Note> visibleNotes, IBrowserWrapper sender, bool updateDateUpdated)
        {
            Note = note;
            // Held in a field so that ExecuteInternal passes this change set and
            // RemoveTasksHandler can compare it.
            _changes = note.NoteChanges;
            _transaction = transaction;
            _visibleNotes = visibleNotes;
            _sender = sender;
            _updateDateUpdated = updateDateUpdated;
            // RemoveTasks receives the predicate below, which tells whether a given task is
            // equivalent to this one.
            RemoveTasks = RemoveTasksHandler;
        }

        private bool RemoveTasksHandler(Task obj)
        {
            if (obj is UpdateNoteTask)
            {
                UpdateNoteTask command = (UpdateNoteTask)obj;

                // All four checks compare references, so a task matches only when it points to the
                // very same objects; the transaction and the date flag are not compared.
                if (command.Note == Note && command._changes == _changes && command._visibleNotes == _visibleNotes && command._sender == _sender)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This overload always asks for the note's updated date to be set.
        /// </summary>
        public UpdateNoteTask(Note note, Transaction transaction, IList<Note> visibleNotes, IBrowserWrapper sender) : this(note, transaction, visibleNotes, sender, true)
        {
        }

        protected override object ExecuteInternal()
        {
            // Passes the stored flag for the updated date, a fixed true, and the change set
            // captured at construction.
            return NoteController.Instance.UpdateNote(Note, _transaction, _visibleNotes, _sender, _updateDateUpdated, true, _changes);
        }
    }
}
