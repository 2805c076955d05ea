using System;
using System.Collections.Generic;
using System.Text;
using Evernote.Common.Logging;
using System.Threading;
using System.Globalization;
using System.Linq;

namespace Evernote.Core.TaskProcessorCore
{
    /// <summary>
    /// Simple queue renderer, single threaded
    /// Can be suspended
    /// </summary>
    public class TaskProcessor
    {
        private const string DebugCategory = "TaskProcessor";

        public string TaskCategory { get; protected set; }
        protected List<Task> tasks;

        /// <summary>
        /// Guards the task list and is the monitor the pump waits on; every access to tasks must
        /// hold it.
        /// </summary>
        protected object sync;
        /// <summary>
        /// Separate lock so CurrentTask can be read without blocking on the queue lock.
        /// </summary>
        protected object syncCurrentTask = new object();
        protected Thread thread;
        protected ManualResetEvent pause;
        private bool shouldQuit;

        /// <summary>
        /// Occurs before pump thread has quit.
        /// </summary>
        public event Action<TaskProcessor> BeforePumpThreadQuit;
        /// <summary>
        /// Occurs after main task pump has been paused
        /// </summary>
        public event Action<TaskProcessor> Paused;
        /// <summary>
        /// Occurs when exception was thrown when tying to execute task
        /// </summary>
        public event Action<Exception, Task> OnError;

        /// <summary>
        /// Task that is done right now
        /// </summary>
        private Task _currentTask;
        public Task CurrentTask
        {
            get
            {
                lock (syncCurrentTask)
                {
                    return _currentTask;
                }
            } 
            protected set
            {
                lock (syncCurrentTask)
                {
                    _currentTask = value;
                }
            }
        }

        public Thread Thread
        {
            get{return thread;}
        }

        public int TotalTaskCount
        {
            get
            {
                lock (sync)
                {
                    return tasks.Count;
                }
            }
        }

        public int TaskCount(Type taskType)
        {
            var retVal = 0;
            lock (sync)
            {
                // Matches the exact runtime type only; subclasses of taskType are not counted.
                retVal = tasks.Where(t => t.GetType() == taskType).Count();
            }
            return retVal;
        }

        /// <summary>
        /// Clears all pending tasks
        /// </summary>
        internal void ClearTasks()
        {
            // Each pending task is told it was removed before the list is emptied; the running
            // task is not affected.
            lock (sync)
            {
                foreach (var item in tasks)
                {
                    item.TaskRemovedFromQueue();
                }
                tasks.Clear();
            }
        }

        internal List<Task> FindTasks(Predicate<Task> match)
        {
            // A null predicate yields an empty list rather than an exception.
            if (match == null)
            {
                return new List<Task>();
            }

            List<Task> result;
            lock (sync)
            {
                result = tasks.FindAll(match);
                //add current task if exists
                if (CurrentTask != null && match(CurrentTask))
                {
                    result.Add(CurrentTask);
                }
            }
            return result;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskProcessor"/> class.
        /// </summary>
        public TaskProcessor(string taskCategory, bool autoStart, ThreadPriority priority)
        {
            TaskCategory = taskCategory;
            sync = new object();
            tasks = new List<Task>();
            // Background thread, so it does not keep the process alive on exit.
            thread = new Thread(Pump);
            thread.IsBackground = true;
            // Created signalled, so a new processor is not paused.
            pause = new ManualResetEvent(true);
            shouldQuit = false;
            // Registration may start the thread when autoStart is true, so it runs before the name
            // and priority are set; the id is the processor's 1-based position in its category,
            // e.g. the second "Default" processor becomes "Default_2".
            int id = TaskProcessorController.Instance.RegisterDispatcherThread(this, autoStart);
            thread.Name = TaskCategory + "_" + id;
            thread.Priority = priority;
            // Fixes the UI culture of pump-run tasks to en-US regardless of the machine settings.
            thread.CurrentUICulture = new CultureInfo("en-US");
        }

        public TaskProcessor(string taskCategory, bool autoStart)
            : this(taskCategory, autoStart, ThreadPriority.Normal)
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskProcessor"/> class.
        /// </summary>
        /// <param name="taskCategory">The task category.</param>
        public TaskProcessor(string taskCategory) : this(taskCategory, true)
        {
        }

        /// <summary>
        /// Determines whether this instance is default.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this instance is default; otherwise, <c>false</c>.
        /// </returns>
        public bool IsDefault()
        {
            return TaskCategory == TaskProcessorController.DefaultPumpCategory;
        }
        
        /// <summary>
        /// This is the executor rutine. It waits for the next task to appear in the queue and then executes it.
        /// </summary>
        protected virtual void Pump()
        {
            while (true)
            {
                try
                {
                    if (CheckIfShouldQuit())
                    {
                        break;
                    }

                    Task task;
                    lock (sync)
                    {
                        task = GetTask();
                        if (task == null)
                        {
                            // Wait releases sync until EnqueTask or Quit pulses it; task stays
                            // null and the loop comes round again to fetch it.
                            Monitor.Wait(sync);
                        }
                    }

                    if (CheckIfShouldQuit())
                    {
                        break;
                    }

                    // Blocks here while paused, after a task has been taken off the queue but
                    // before it runs.
                    CheckIfPaused();
                    // Tasks already marked completed are dropped without running.
                    if (task != null && !task.IsCompleted)
                    {
                        CurrentTask = task;
                        task.Execute();
                        CurrentTask = null;
                    }
                }
                catch (Exception ex)
                {
                    // Without an OnError subscriber the exception is swallowed and CurrentTask
                    // keeps pointing at the failed task until the next one runs.
                    if (OnError != null)
                    {
                        CurrentTask.OnError(ex);
                        OnError(ex, CurrentTask);
                        CurrentTask = null;
                    }
                }

            }
        }

        /// <summary>
        /// Raises BeforePumpThreadQuit and unregisters from the controller each time it is called
        /// while quitting; the pump calls it then breaks, so this happens once per thread.
        /// </summary>
        private bool CheckIfShouldQuit()
        {
            if (shouldQuit)
            {
                if (BeforePumpThreadQuit != null)
                {
                    BeforePumpThreadQuit(this);
                }

                TaskProcessorController.Instance.UnregisterDispatcherThread(this);
            }

            return shouldQuit;
        }

        public bool ShouldQuit
        {
            get{return shouldQuit;}
        }

        protected virtual void CheckIfPaused()
        {
            //wait unless we are in paused state
            //this takes place after executing each task
            pause.WaitOne();
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public virtual void Start()
        {
            // Starting a thread that has already run or stopped throws ThreadStateException; only
            // an unstarted thread is started here.
            if ((thread.ThreadState & ThreadState.Unstarted) != 0)
            {
                thread.Start();
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether this instance is paused.
        /// </summary>
        /// <value><c>true</c> if this instance is paused; otherwise, <c>false</c>.</value>
        public bool IsPaused
        {
            get; protected set;
        }

        /// <summary>
        /// Pauses this instance.
        /// Current task execution will not be stopped
        /// </summary>
        public virtual void Pause()
        {
            //all the messages in the queue will keep on accumulating until manual resume appears
            pause.Reset();
            IsPaused = true;

            if (Paused != null)
            {
                Paused(this);
            }
        }

        /// <summary>
        /// Resumes this instance.
        /// Current task execution will not be stopped
        /// </summary>
        public virtual void Resume()
        {
            //pre-processor continues to process messages from the queue
            pause.Set();
            IsPaused = false;
        }

        /// <summary>
        /// Quit terminates pump thread
        /// </summary>
        public void Quit()
        {
            lock(sync)
            {
                // Releases a paused pump so it can see shouldQuit and exit instead of blocking
                // forever.
                pause.Set();
                shouldQuit = true;
                // Wakes a pump waiting on an empty queue.
                Monitor.Pulse(sync);
            }
        }

        /// <summary>
        /// Enques the task.
        /// </summary>
        /// <param name="task">The task.</param>
        public void EnqueTask(Task task)
        {
            lock (sync)
            {
                // After Quit, new tasks are silently dropped.
                if (!shouldQuit)
                {
                    BeforeTaskEnqued(task);
                    task.PostTime = DateTime.Now;
                    AddPriorityTask(task);
                    task.TaskEnqued(this);
                    //new tasks has been added into the queue
                    //so we pulse the synchronization object
                    //to wake up main loop
                    Monitor.PulseAll(sync);
                }
            }
        }

        protected virtual void BeforeTaskEnqued(Task task)
        {
            // Runs under sync; a task may supply a RemoveTasks predicate to evict matching queued
            // tasks, each notified before removal.
            if (task.RemoveTasks != null && tasks.Count > 0)
            {
                tasks.RemoveAll(taskToRemove =>
                                    {
                                        var retVal = task.RemoveTasks(taskToRemove);
                                        if (retVal)
                                        {
                                            taskToRemove.TaskRemovedFromQueue();
                                        }
                                        return retVal;
                                    });
            }
        }

        /// <summary>
        /// Keeps the list sorted by ascending Priority byte; a new task goes before the first task
        /// with a larger value and after all equal ones, so equal priorities stay in arrival order.
        /// </summary>
        private void AddPriorityTask(Task task)
        {
            bool wasAdded = false;
            for (int i = 0; i < tasks.Count; i++)
            {
                Task taskInQueue = tasks[i];
                if ((byte)taskInQueue.Priority > (byte)task.Priority)
                {
                    tasks.Insert(i, task);
                    wasAdded = true;
                    break;
                }
            }

            if (!wasAdded)
            {
                tasks.Add(task);
            }
        }

        /// <summary>
        /// Gets the next task and removes it from the queue.
        /// </summary>
        /// <returns></returns>
        internal Task GetTask()
        {
            if (tasks.Count > 0)
            {
                var task = tasks[0];
                tasks.RemoveAt(0);
                return task;
            }
            return null;
        }

        public override string ToString()
        {
            return String.Format("Category: {0}; Tasks: {1}.",  thread.Name, TotalTaskCount);
        }

        public string Dump()
        {
            var sb = new StringBuilder();
            sb.AppendLine("----");
            sb.AppendLine(ToString());

            lock (syncCurrentTask)
            {
                sb.AppendLine("CurrentTask: " + (CurrentTask == null ? "NULL" : CurrentTask.ToString()));
            }

            lock (sync)
            {
                foreach (var task in tasks)
                {
                    sb.AppendLine(task.ToString());
                }
            }
            sb.AppendLine("----");
            return sb.ToString();
        }
    }
}
