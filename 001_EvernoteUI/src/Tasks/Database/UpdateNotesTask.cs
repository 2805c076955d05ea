/*
 * Saves a batch of notes through one reused transaction. The transaction is committed whenever its
 * size passes the preferred size, and once more at the end for whatever is left. The task returns
 * the result of its last commit; when that is false, the notes are refreshed through the note
 * controller at the Savable load level.
 */
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.Core.Managers;
using Evernote.Core.TaskProcessorCore.Database;
using Evernote.UI.Controllers;
using System.Collections.Generic;

namespace Evernote.UI.Tasks.Database
{
    public class UpdateNotesTask : DatabaseTask
    {
        private readonly List<Note> _notes;
        private readonly IList<Note> _visibleNotes;
        private readonly IBrowserWrapper _sender;

        public UpdateNotesTask(List<Note> notes, IList<Note> visibleNotes, IBrowserWrapper sender)
        {
            _notes = notes;
            _visibleNotes = visibleNotes;
            _sender = sender;
        }

        protected override object ExecuteInternal()
        {
            // Null or empty input counts as a failure and returns false without opening a
            // transaction, and skips the refresh below.
            if (_notes == null || _notes.Count == 0)
            {
                return false;
            }

            bool result = false;

            // The using block disposes the transaction even if an update throws partway through
            // the batch.
            using (Transaction transaction = ApplicationController.Instance.Facade.TransactionManager.CreateTransaction())
            {
                for (int i = 0; i < _notes.Count; i++)
                {
                    Note note = _notes[i];

                    NoteController.Instance.UpdateNote(note, transaction, _visibleNotes, _sender, true);

                    // End the transaction and commit
                    // If transaction is over 25MB
                    if (transaction.Size > Transaction.PreferedTransactionSize)
                    {
                        // That is 25 × 1024 × 1024 bytes; committing here keeps each batch
                        // near that size. A failed commit stops the loop and leaves the remaining
                        // notes unsaved.
                        result = transaction.Commit();
                        if (!result)
                        {
                            break;
                        }
                    }
                }
                // Commits what was added since the last commit. If nothing is pending, result
                // keeps the last commit's value, or stays false when no commit ever happened.
                if (transaction.Size > 0)
                {
                    result = transaction.Commit();
                }
            }

            // False here covers a failed commit and also a batch that never committed anything;
            // either way the whole list is refreshed, not just the unsaved notes.
            if (!result)
            {
                NoteController.Instance.RefreshNotes(_notes, Core.Entities.NoteLoad.Savable);
            }

            return result;
        }
    }
}
