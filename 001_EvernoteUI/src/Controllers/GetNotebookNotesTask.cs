/*
 * Fetches the notes of one notebook by Uid as a high-priority database task, and when built from a
 * Notebook object also stores those notes on it.
 */
using System;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.Core.TaskProcessorCore;
using Evernote.Core.TaskProcessorCore.Database;

namespace Evernote.UI.Controllers
{
    public class GetNotebookNotesTask : DatabaseTask
    {
        private Notebook _notebook;

        private int _notebookUid;
        
        public GetNotebookNotesTask(int notebookUid)
        {
            _notebookUid = notebookUid;
            RemoveTasks = RemoveTasksEventHandler;
            Priority = TaskPrioirty.High;
        }

        /// <summary>
        /// A null notebook becomes Uid -1, and _notebook stays null, so no notes are stored back.
        /// </summary>
        public GetNotebookNotesTask(Notebook notebook)
            : this((notebook == null) ? -1 : notebook.Uid)
        {
            _notebook = notebook;
        }

        /// <summary>
        /// Matches only when this task holds a notebook and the other task has the same Uid and the
        /// same Notebook by ==.
        /// </summary>
        private bool RemoveTasksEventHandler(Task t)
        {
            if (t is GetNotebookNotesTask && _notebook != null)
            {
                var task = (GetNotebookNotesTask)t;
                if (_notebookUid == task._notebookUid && _notebook == task._notebook)
                    return true;
            }
            return false;
        }

        protected override object ExecuteInternal()
        {
            try
            {
                var notes = NotebookController.Instance.GetNotebookNotes(_notebookUid);
                if (_notebook != null)
                    _notebook.Notes = notes;
                return notes;
            }
            catch (Exception e)
            {
                // On failure the exception is logged and null is returned.
                Logger.Instance.Error(e);
            }
            return null;
        }
    }
}
