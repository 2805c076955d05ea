/*
 * Deletes one notebook through NotebookController as a high-priority database task, and treats any
 * other DeleteNotebookTask for a notebook with the same Uid as a match.
 */
using System;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.Core.TaskProcessorCore;
using Evernote.Core.TaskProcessorCore.Database;

namespace Evernote.UI.Controllers
{
    public class DeleteNotebookTask : DatabaseTask
    {
        private readonly Notebook _notebook;

        public Notebook Notebook
        {
            get { return _notebook; }
        }

        public DeleteNotebookTask(Notebook notebook)
        {
            if (notebook == null)
                throw new ArgumentNullException("notebook");

            _notebook = notebook;
            RemoveTasks = RemoveTasksEventHandler;
            Priority = TaskPrioirty.High;
        }

        /// <summary>
        /// Returns true only for another DeleteNotebookTask whose notebook has the same Uid as this
        /// one.
        /// </summary>
        private bool RemoveTasksEventHandler(Task t)
        {
            if (t is DeleteNotebookTask)
            {
                var task = (DeleteNotebookTask)t;
                if ((task._notebook != null) && (task._notebook.Uid == _notebook.Uid))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The result is false when the Uid is 0, true once the delete call returns, and null if it
        /// throws, after the error is logged.
        /// </summary>
        protected override object ExecuteInternal()
        {
            try
            {
                if (_notebook != null)
                {
                    // Don't try to delete this notebook if it's the default one
                    if (_notebook.Uid == 0)
                        return false;
                        
                    NotebookController.Instance.DeleteNotebook(_notebook);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return null;
        }
    }
}
