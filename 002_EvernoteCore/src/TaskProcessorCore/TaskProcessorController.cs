/*
 * Keeps a process-wide registry of task processors grouped by category and routes work to them.
 * Each TaskProcessor registers itself from its constructor and receives a per-category number that
 * becomes part of its thread name. It unregisters from its own pump thread when it quits. PushTask
 * sends a task to the least-loaded processor of its category, falling back to the first default
 * processor. The pause, resume, count and search methods read or copy the registry under one lock,
 * and Quit sets a flag that makes later PushTask calls drop their tasks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Evernote.Common.Logging;
using System.Threading;
using System.Linq;

namespace Evernote.Core.TaskProcessorCore
{
    public class TaskFinishEventArgs
    {
        public object Result;
    }
    
    /// <summary>
    /// Creates and controles TaskProcessors
    /// Implements Singleton/Borg pattern
    /// </summary>
    public class TaskProcessorController : IDumpable
    {
        public const string DefaultPumpCategory = "Default";
        private const string DebugCategory = "TaskProcessorController";

        protected static TaskProcessorController instance;
        /// <summary>
        /// Maps each category to its processors in registration order; a category key stays even
        /// after its last processor unregisters.
        /// </summary>
        protected Dictionary<string, List<TaskProcessor>> threads;
        /// <summary>
        /// Flat list of every registered processor, used by the operations that span all
        /// categories.
        /// </summary>
        private List<TaskProcessor> allProcessors;
        /// <summary>
        /// Set by Quit; from then on PushTask returns without queuing anything.
        /// </summary>
        private bool quit;

        public static TaskProcessorController Instance
        {
            get
            {
                // Double-checked creation: the unlocked null test keeps the common path free of
                // locking, and the second test under instanceSync stops two threads from each
                // creating a controller.
                if (instance == null)
                {
                    lock (instanceSync)
                    {
                        if (instance == null)
                        {
                            instance = new TaskProcessorController();
                        }
                    }
                }
                return instance;
            }
        }

        protected static object instanceSync = new object();
        protected object sync = new object();

        protected TaskProcessorController()
        {
            threads = new Dictionary<string, List<TaskProcessor>>();
            allProcessors = new List<TaskProcessor>();
            // Adds the new controller to the logger's dump list, so its Dump output appears
            // wherever the logger collects dumps.
            Logger.Instance.AddDumpableItem(this);
        }

        public void AddDefaultProcessor()
        {
            lock (sync)
            {
                // Testing the key under the lock stops two callers from both creating a default
                // processor. The new processor registers itself from its constructor, so the
                // result of new need not be kept, and RegisterDispatcherThread takes this same
                // lock again on the same thread, which Monitor allows.
                if (!threads.ContainsKey(DefaultPumpCategory))
                {
                    new TaskProcessor(DefaultPumpCategory);
                }
            }
        }

        /// <summary>
        /// Called from the TaskProcessor constructor. The id is the processor's 1-based position in
        /// its category list: the first Default processor gets 1 and names its thread Default_1.
        /// Ids can repeat; with two Default processors, if the first unregisters, the next one
        /// registered also gets 2.
        /// </summary>
        internal int RegisterDispatcherThread(TaskProcessor processor, bool autoStart)
        {
            int id;
            List<TaskProcessor> processors;
            string category;
            lock (sync)
            {
                category = processor.TaskCategory;
                if (!threads.ContainsKey(category))
                {
                    processors = new List<TaskProcessor>();
                    threads.Add(category, processors);
                }
                else
                {
                    processors = threads[category];
                }
                processors.Add(processor);
                allProcessors.Add(processor);
                id = processors.Count;
            }

            // The shown Pump reports a failed task only when OnError has a handler, so this
            // subscription is what routes task exceptions to the log; Start runs outside the lock.
            processor.OnError += TaskProcessor_OnError;
            if (autoStart)
            {
                processor.Start();
            }
            return id;
        }

        /// <summary>
        /// Runs on the quitting processor's own pump thread, from CheckIfShouldQuit; the category
        /// key is kept even when its list becomes empty.
        /// </summary>
        internal void UnregisterDispatcherThread(TaskProcessor processor)
        {
            lock (sync)
            {
                allProcessors.Remove(processor);

                string category = processor.TaskCategory;
                List<TaskProcessor> processors = threads[category];
                
                processors.Remove(processor);
                processor.OnError -= TaskProcessor_OnError;
            }
        }

        /// <summary>
        /// Taskprocessor_s the on error.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="task">The task.</param>
        private void TaskProcessor_OnError(Exception exception, Task task)
        {
            try
            {
                // Attaches the failing task's description to the exception before logging. If that
                // step throws, the secondary exception is logged instead and does not propagate
                // back into the pump.
                exception.Data["Task"] = task.ToString();
                Logger.Instance.Error(exception);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        public int TotalTaskCount
        {
            get
            {
                // Sums the queue lengths only; a task that is currently executing has already left
                // its queue and is not counted.
                int total = 0;
                lock (sync)
                {
                    foreach (var processor in allProcessors)
                    {
                        total += processor.TotalTaskCount;
                    }
                }
                return total;
            }
        }

        /// <summary>
        /// Taskses the count.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <returns></returns>
        public int TaskCount(string category)
        {
            int total = 0;
            lock (sync)
            {
                List<TaskProcessor> processors;
                threads.TryGetValue(category, out processors);
                if (processors != null)
                {
                    foreach (var processor in processors)
                    {
                        total += processor.TotalTaskCount;
                    }
                }
            }
            return total;
        }

        public int TaskCount(string category, Type taskType)
        {
            // Counts only tasks whose exact runtime type equals taskType, so instances of its
            // subclasses are left out; an unknown category gives 0.
            int total = 0;
            lock (sync)
            {
                List<TaskProcessor> processors;
                threads.TryGetValue(category, out processors);
                if (processors != null)
                {
                    foreach (var processor in processors)
                    {
                        total += processor.TaskCount(taskType);
                    }
                }
            }
            return total;
        }
        
        /// <summary>
        /// Gets a value indicating whether this instance is paused.
        /// </summary>
        /// <value><c>true</c> if this instance is paused; otherwise, <c>false</c>.</value>
        public bool IsPaused { get; protected set; }

        /// <summary>
        /// Pauses all TaskProcessors.
        /// </summary>
        public void PauseAll()
        {
            TaskProcessor[] processors = null;
            lock (sync)
            {
                // The list is copied under the lock and the processors are paused outside it, so a
                // Pause that blocks, as DatabaseTaskProcessor.Pause does while waiting for its
                // queued task, does not hold the controller lock.
                processors = allProcessors.ToArray();
            }
            PauseProcessors(processors, false);
            // Set only after every processor has been paused; Pause(category) and Resume(category)
            // leave this flag unchanged.
            IsPaused = true;
        }

        /// <summary>
        /// Pauses the specified category.
        /// </summary>
        /// <param name="category">The category.</param>
        public void Pause(string category)
        {
            Pause(category, false);
        }

        /// <summary>
        /// Pauses the specified category.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="clearPendingTasks">if set to <c>true</c> [clear pending tasks].</param>
        public void Pause(string category, bool clearPendingTasks)
        {
            TaskProcessor[] processors = null;
            lock (sync)
            {
                List<TaskProcessor> procs;
                threads.TryGetValue(category, out procs);
                if (procs != null)
                {
                    // An unknown category leaves processors null, which PauseProcessors treats as
                    // nothing to do.
                    processors = procs.ToArray();
                }
            }
            PauseProcessors(processors, clearPendingTasks);
        }

        public void Resume(string category)
        {
            TaskProcessor[] processors = null;
            lock (sync)
            {
                List<TaskProcessor> procs;
                threads.TryGetValue(category, out procs);
                if (procs != null)
                {
                    processors = procs.ToArray();
                }
            }
            ResumeProcessors(processors);
        }

        /// <summary>
        /// Resumes all task processors
        /// </summary>
        public void ResumeAll()
        {
            TaskProcessor[] processors;
            lock (sync)
            {
                processors = allProcessors.ToArray();
            }

            ResumeProcessors(processors);
            IsPaused = false;
        }

        private void ResumeProcessors(TaskProcessor[] processors)
        {
            // A null array, which comes from an unknown category, makes this a no-op.
            if (processors == null)
            {
                return;
            }

            foreach (var processor in processors)
            {
                if (processor.IsPaused)
                {
                    processor.Resume();
                }
            }
        }

        /// <summary>
        /// Pauses the processors.
        /// </summary>
        /// <param name="processors">The processors.</param>
        /// <param name="clearPendingTasks">if set to <c>true</c> [clear pending tasks].</param>
        private void PauseProcessors(IEnumerable<TaskProcessor> processors, bool clearPendingTasks)
        {
            if (processors == null)
            {
                return;
            }
            
            foreach (var processor in processors)
            {
                // Processors that are already paused are skipped entirely, so clearPendingTasks
                // does not empty their queues. For the others the queue is cleared before Pause,
                // and ClearTasks notifies each removed task through TaskRemovedFromQueue.
                if (!processor.IsPaused)
                {
                    if (clearPendingTasks)
                    {
                        processor.ClearTasks();
                    }
                    processor.Pause();
                }
            }
        }

        public void Quit()
        {
            lock (sync)
            {
             
                Logger.Instance.RemoveDumpableItem(this);

                // Each processor.Quit only sets that processor's flag and wakes its pump. The pump
                // then unregisters itself on its own thread, and that call waits until this lock
                // is released.
                quit = true;
                foreach (var processor in allProcessors)
                {
                    processor.Quit();
                }
            }
        }

        private bool PushQuitTask(Task task)
        {
            // A QuitTask passed to PushTask is never queued itself; instead, a new QuitTask is
            // queued on every registered processor, and true tells PushTask to stop.
            if (task is QuitTask)
            {
                lock (sync)
                {
                    foreach (var processor in allProcessors)
                    {
                        processor.EnqueTask(new QuitTask());
                    }
                }
                return true;
            }
            return false;
        }

        public class QuitTask : Task
        {
            public QuitTask()
            {
                Priority = TaskPrioirty.Highest;
            }
            protected override object ExecuteInternal()
            {
                _processor.Quit();
                return null;
            }
        }

        public List<Task> FindTasks(Predicate<Task> match)
        {
            return FindTasks(match, null);
        }

        public List<Task> FindTasks(Predicate<Task> match, string category)
        {
            // A null match gives null here, whereas TaskProcessor.FindTasks gives an empty list
            // for a null match.
            if (match == null)
            {
                return null;
            }

            List<Task> retVal = new List<Task>();
            lock (sync)
            {
                // A null or empty category searches every processor, and an unknown category
                // yields an empty list. Each processor's results also include its running task
                // when that task matches.
                if (string.IsNullOrEmpty(category))
                {
                    FindTasksInProcessors(allProcessors, match, retVal);
                }
                else if (threads.ContainsKey(category))
                {
                    var processors = threads[category]
                        .Where(p => p.TaskCategory == category);
                    FindTasksInProcessors(processors, match, retVal);
                }
            }
            return retVal;
        }

        private void FindTasksInProcessors(IEnumerable<TaskProcessor> processors, Predicate<Task> match, List<Task> tasks)
        {
            if (processors == null)
            {
                return;
            }

            foreach (var processor in processors)
            {
                var result = processor.FindTasks(match);
                if (result != null && result.Count > 0)
                {
                    tasks.AddRange(result);
                }
            }

        }


        /// <summary>
        /// Immediately starts specified task and removes it from queue
        /// Understands which queue to start in by category
        /// </summary>
        /// <param name="task">The task.</param>
        public void PushTask(Task task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task", "Task can't be null");
            }

            if (PushQuitTask(task))
            {
                //do not enque QuitTask because main dispatcher may not exist anymore
                return;
            }

            TaskProcessor processorToUse = null;

            if (string.IsNullOrEmpty(task.Category))
            {
                // A task without a category goes to the default pump, and its Category is
                // overwritten to record where it went.
                task.Category = DefaultPumpCategory;
            }

            var category = task.Category;
            lock (sync)
            {
                // After Quit, tasks are dropped silently instead of raising an error.
                if (quit)
                {
                    return;
                }
                
                if (threads.ContainsKey(category))
                {
                    var processors = threads[category].Where(p => p.TaskCategory == category );
                    int minTaskCount = int.MaxValue;
                    // Chooses the processor with the fewest queued tasks, and the strict less-than
                    // keeps the earliest registered one on ties: with queue lengths 3, 1 and 1,
                    // the second processor is chosen.
                    foreach (var processor in processors)
                    {
                        int taskCount = processor.TotalTaskCount;
                        if (taskCount < minTaskCount)
                        {
                            minTaskCount = taskCount;
                            processorToUse = processor;
                        }
                    }
                } 
                else if (threads.ContainsKey(DefaultPumpCategory))
                {
                    // Only a category with no key falls back to the first default processor; a
                    // known category whose list is empty does not.
                    processorToUse = threads[DefaultPumpCategory][0];
                }
            }

            // Reached when neither the task's category nor the default category has a usable
            // processor.
            if (processorToUse == null)
            {
                throw new TaskProcessorException("TaskProcessor with category " + task.Category + " is missing");
            }

            // The task is queued outside the controller lock; EnqueTask takes only the chosen
            // processor's own lock.
            processorToUse.EnqueTask(task);
        }

        /// <summary>
        /// Returns the controller's own list for the category rather than a copy, or null for an
        /// unknown category.
        /// </summary>
        public List<TaskProcessor> GetProcessors(string category)
        {
            List<TaskProcessor> retVal;
            lock (sync)
            {
                threads.TryGetValue(category, out retVal);
            }
            return retVal;
        }

        #region Implementation of IDumpable
        /// <summary>
        /// Gets the data key.
        /// </summary>
        /// <value>The data key.</value>
        public string DataKey
        {
            get { return DebugCategory; }
        }

        /// <summary>
        /// Creates the debug data dump.
        /// </summary>
        /// <returns></returns>
        public string Dump()
        {
            var sb = new StringBuilder();
            lock (sync)
            {
                if (allProcessors != null)
                {
                    foreach (TaskProcessor processor in allProcessors)
                    {
                        sb.AppendLine(processor.Dump());
                    }
                }
            }
            return sb.ToString();
        }

        #endregion

        public bool IsThreadCategory(Thread thread, string category)
        {
            bool retVal;
            lock (sync)
            {
                // Matches when a processor of the given category runs its pump on the given
                // thread, so a caller can check whether it is executing inside a particular pump.
                var processor = allProcessors.Find(p => p.TaskCategory == category && p.Thread == thread);
                retVal = processor != null;
            }
            return retVal;
        }
    }
}
