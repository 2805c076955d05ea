/*
 * Runs resource deletion as a database task, passing the ids given at construction to the resource
 * manager and returning its result.
 */
using Evernote.Core.TaskProcessorCore.Database;

namespace Evernote.Core.Managers
{
    /// <summary>
    /// Delete resource with specified ids
    /// </summary>
    public class DeleteResourcesTask : DatabaseTask
    {
        private readonly int[] _resources;

        public DeleteResourcesTask(int[] resources)
        {
            // Keeps the caller's array itself, so later changes to it alter which ids get deleted.
            _resources = resources;
        }

        protected override object ExecuteInternal()
        {
            return Facade.ResourceManager.DeleteResources(null, _resources);
        }

    }
}
