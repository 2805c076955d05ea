/*
 * Database task that loads notebooks through Facade.NotebookManager, yielding null instead when
 * Facade reports it is not connected.
 */
using Evernote.Core.TaskProcessorCore.Database;

namespace Evernote.UI.Controllers
{
    public class LoadNotebooksTask : DatabaseTask
    {
        protected override object ExecuteInternal()
        {
            if (!Facade.Connected)
                return null;
            return Facade.NotebookManager.LoadNotebooks();
        }
    }
}
