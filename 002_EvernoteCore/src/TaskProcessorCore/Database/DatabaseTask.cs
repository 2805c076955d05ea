/*
 * Base for tasks run in the "Database" category. The Facade is taken from the
 * DatabaseTaskProcessor when the task is enqueued there, so Facade and ENBase stay null until
 * then, and stay null if the task is queued on any other processor.
 */
using Evernote.Core.Managers;
using Evernote.Core.NativeObjects;

namespace Evernote.Core.TaskProcessorCore.Database
{
    /// <summary>
    /// Base class for tasks executed on the database task processor
    /// </summary>
    public abstract class DatabaseTask : Task
    {
        protected DatabaseTask()
            : base("Database")
        {
        }

        protected Facade Facade { get; private set; }

        protected ENBase ENBase
        {
            get
            {
                // Returns null before the task has been enqueued on a database processor.
                if (Facade != null)
                {
                    return Facade.CurrentENBase;
                }
                return null;
            }
        }

        protected override void OnEnqued(TaskProcessor taskProcessor)
        {
            // The base call records the processor first, which WaitOne and the completion event
            // rely on.
            base.OnEnqued(taskProcessor);

            DatabaseTaskProcessor databaseProcessor = taskProcessor as DatabaseTaskProcessor;
            if (databaseProcessor != null)
            {
                Facade = databaseProcessor.Facade;
            }
        }
    }
}
