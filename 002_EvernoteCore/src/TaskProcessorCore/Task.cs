/*
 * Defines a unit of work that a task processor queues and runs. A subclass supplies
 * ExecuteInternal. The processor calls TaskEnqued, then Execute, or TaskRemovedFromQueue if the
 * task is dropped. Execute runs the work on the calling thread, or through the delegate's
 * BeginInvoke when IsAsync is set, then stores Result, marks IsCompleted and raises
 * ExecuteCompleted, optionally re-posted to the default processor. A ManualResetEvent lets other
 * threads block in WaitOne until the work ends or the task leaves the queue, and every exit path
 * sets it.
 */
using System;
using System.Threading;
using Evernote.Common.Logging;

namespace Evernote.Core.TaskProcessorCore
{
    /// <summary>
    /// Base class for a unit of work executed by a task processor
    /// </summary>
    public abstract class Task
    {
        #region Members

        protected TaskProcessor _processor;

        protected ExecuteEventHandler executeInternal;

        protected ManualResetEvent _waitTask;

        protected delegate object ExecuteEventHandler();

        /// <summary>
        /// Raised when the task has finished its work
        /// </summary>
        public event Action<Task, TaskFinishEventArgs> ExecuteCompleted;

        #endregion

        #region Constructors

        protected Task()
        {
            // The work is wrapped in a delegate so the async path can start it with BeginInvoke
            // and finish it with EndInvoke.
            executeInternal = new ExecuteEventHandler(ExecuteInternal);
            Priority = TaskPrioirty.Normal;
            IsCompleted = false;
            // Starts unsignaled; it is set once and never reset, so every later WaitOne returns at
            // once.
            _waitTask = new ManualResetEvent(false);
        }

        protected Task(string category)
            : this()
        {
            Category = category;
        }

        #endregion

        #region Properties

        public object Tag { get; set; }

        public Exception LastError { get; protected set; }

        public bool MarshalCompletedToDefaultThread { get; set; }

        public Predicate<Task> RemoveTasks { get; set; }

        public string Category { get; set; }

        public TaskPrioirty Priority { get; set; }

        public virtual bool PendingCancelation { get; protected set; }

        public bool IsCompleted { get; protected set; }

        public object Result { get; protected set; }

        public bool IsAsync { get; set; }

        public DateTime PostTime { get; set; }

        #endregion

        #region Methods

        protected abstract object ExecuteInternal();

        public bool WaitOne(TimeSpan timeout)
        {
            IsQueued();
            return _waitTask.WaitOne(timeout);
        }

        public bool WaitOne(int millisecondsTimeout)
        {
            IsQueued();
            return _waitTask.WaitOne(millisecondsTimeout);
        }

        public bool WaitOne()
        {
            IsQueued();
            return _waitTask.WaitOne();
        }

        private void IsQueued()
        {
            if (_processor == null)
            {
                throw new TaskProcessorException("Task should be queued before call wait");
            }

            // Waiting on the processor's own thread would block the very thread that has to run
            // the task, so this is refused.
            if (_processor.Thread == Thread.CurrentThread)
            {
                throw new TaskProcessorException("Thread which call Task.WaitOne() should be different from queue thread to prevent deadlocks. ");
            }
        }

        public void Execute()
        {
            try
            {
                if (IsAsync)
                {
                    try
                    {
                        AsyncExecution();
                    }
                    catch
                    {
                        // If starting the async work throws, waiters are released before the
                        // exception is rethrown, because the finally block below skips async
                        // tasks.
                        _waitTask.Set();
                        throw;
                    }
                }
                else
                {
                    // When the processor is quitting, the work is skipped: IsCompleted stays
                    // false, no event is raised, and waiters are released.
                    if (_processor != null && _processor.ShouldQuit)
                    {
                        _waitTask.Set();
                        return;
                    }

                    Result = SyncExecution();
                    IsCompleted = true;

                    // The completion event fires before the finally block sets the wait handle, so
                    // a thread in WaitOne wakes only after the handlers have run, unless the event
                    // is re-posted to another processor.
                    FireCommandExecuted(new TaskFinishEventArgs() { Result = Result });
                }
            }
            finally
            {
                // The wait handle is always set, even when the work throws, so waiters never hang;
                // for async tasks it is set when the work ends.
                if (!IsAsync)
                {
                    _waitTask.Set();
                }
            }
        }

        protected virtual void AsyncExecution()
        {
            // The delegate is passed as the async state so AsyncExecutionCompleted can retrieve it
            // and call EndInvoke.
            executeInternal.BeginInvoke(AsyncExecutionCompleted, executeInternal);
        }

        protected virtual object SyncExecution()
        {
            return ExecuteInternal();
        }

        protected virtual void FireCommandExecuted(TaskFinishEventArgs taskFinishEventArgs)
        {
            // When marshaling is requested and this processor is not the default, the event is
            // raised later by a LazyTask at Highest priority on the controller. This path requires
            // the task to have been enqueued.
            if (MarshalCompletedToDefaultThread && !_processor.IsDefault())
            {
                Action<TaskFinishEventArgs> fire = FireExecuteCompletedInternal;
                LazyTask lazyTask = new LazyTask(fire, new object[] { taskFinishEventArgs });
                lazyTask.Priority = TaskPrioirty.Highest;
                TaskProcessorController.Instance.PushTask(lazyTask);
                return;
            }

            FireExecuteCompletedInternal(taskFinishEventArgs);
        }

        private void FireExecuteCompletedInternal(TaskFinishEventArgs taskFinishEventArgs)
        {
            // Copying the delegate to a local first keeps a handler removed by another thread from
            // causing a null call.
            var handler = ExecuteCompleted;
            if (handler != null)
            {
                handler(this, taskFinishEventArgs);
            }
        }

        protected virtual void AsyncExecutionCompleted(IAsyncResult ar)
        {
            try
            {
                ExecuteEventHandler handler = (ExecuteEventHandler)ar.AsyncState;
                // EndInvoke rethrows any exception from ExecuteInternal. It is only logged here:
                // LastError is not set and IsCompleted stays false.
                Result = handler.EndInvoke(ar);
                IsCompleted = true;
                FireCommandExecuted(new TaskFinishEventArgs() { Result = Result });
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
            finally
            {
                _waitTask.Set();
            }
        }

        internal void TaskEnqued(TaskProcessor taskProcessor)
        {
            OnEnqued(taskProcessor);
        }

        internal void TaskRemovedFromQueue()
        {
            OnTaskRemovedFromQueue();
        }

        internal void OnError(Exception ex)
        {
            LastError = ex;
        }

        protected virtual void OnEnqued(TaskProcessor taskProcessor)
        {
            _processor = taskProcessor;
        }

        protected virtual void OnTaskRemovedFromQueue()
        {
            // A task dropped from the queue never runs, so its waiters are released here rather
            // than by Execute.
            _waitTask.Set();
        }

        public void Cancel()
        {
            // This only raises the flag; stopping the work is left to code that reads
            // PendingCancelation.
            PendingCancelation = true;
        }

        public override string ToString()
        {
            return string.Format("Name: {0}; Category: {1}; Priority: {2}; IsCompleted: {3}; IsCanceled: {4}; ",
                GetType().Name, Category, Priority, IsCompleted, PendingCancelation);
        }

        #endregion
    }
}
