/*
 * Specializes the task pump for database work. Its thread runs at the highest priority. Pausing
 * first makes the pump thread itself close its database connection: the queue is cleared, a
 * highest-priority DropConnectionTask is queued, and the caller blocks until that task has run.
 * Only then does the processor pause, and it clears again so tasks queued in the meantime are
 * dropped.
 */
using Evernote.Core.Managers;
using System.Threading;

namespace Evernote.Core.TaskProcessorCore.Database
{
    public class DatabaseTaskProcessor : TaskProcessor
    {
        public const string Category = "Database";

        private readonly Facade _facade;

        public Facade Facade
        {
            get  { return _facade; }
        }

        protected DatabaseTaskProcessor(string taskCategory, bool autoStart) : base(taskCategory, autoStart)
        {
        }

        protected DatabaseTaskProcessor(string taskCategory) : base(taskCategory)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseTaskProcessor"/> class.
        /// Used to create repositories with core exclusive access
        /// </summary>
        /// <param name="facade">The singleton facade instance.</param>
        public DatabaseTaskProcessor(Facade facade) : this(Category)
        {
            _facade = facade;
        }

        public override void Start()
        {
            // The priority is raised on every call; base.Start then starts the thread only if it
            // has not yet started.
            thread.Priority = ThreadPriority.Highest;
            base.Start();
        }

        public override void Pause()
        {
            ClearTasks();
            var dropConnection = new DropConnectionTask(){Priority = TaskPrioirty.Highest};
            EnqueTask(dropConnection);
            dropConnection.WaitOne();

            base.Pause();
            ClearTasks();
        }

        private class DropConnectionTask : DatabaseTask
        {
            protected override object ExecuteInternal()
            {
                // Runs on this processor's pump thread like any task, so CloseThreadConnection is
                // called from that thread.
                Facade.CloseThreadConnection();
                return null;
            }
        }
    }
}
