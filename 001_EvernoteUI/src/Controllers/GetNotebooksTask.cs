/*
 * Database task whose result is NotebookController's GetNotebooks result, returned as is;
 * exceptions are not caught.
 */
using Evernote.Core.TaskProcessorCore.Database;

namespace Evernote.UI.Controllers
{
    public class GetNotebooksTask : DatabaseTask
    {
        protected override object ExecuteInternal()
        {
            return NotebookController.Instance.GetNotebooks();
        }
    }
}
