/*
 * Database task whose result is NotebookController's GetNotebooksExceptAll result, returned
 * unchanged with no error handling.
 */
using Evernote.Core.TaskProcessorCore.Database;

namespace Evernote.UI.Controllers
{
    public class GetNotebooksExceptAllTask : DatabaseTask
    {
        protected override object ExecuteInternal()
        {
            return NotebookController.Instance.GetNotebooksExceptAll();
        }
    }
}
