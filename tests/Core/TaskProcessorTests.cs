/*
 * Checks the task processor and LazyTask: that queued tasks run by priority and raise their
 * completion event, that RemoveTasks evicts queued tasks, that waiting on an async task works, and
 * that waiting on a task never queued fails. Each test gives its processor a fresh category, so it
 * takes only its own tasks, and starts the processor only after queuing. Quit in finally stops
 * each processor even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using Evernote.Core.TaskProcessorCore;
using Xunit;

namespace Tests.Core
{
    public class TaskProcessorTests
    {
        static LazyTask Recording(List<string> log, string name, string category, TaskPrioirty priority)
        {
            // The work runs on the processor's thread, so the log is locked while it is written.
            Func<string> work = () => { lock (log) log.Add(name); return name; };
            return new LazyTask(work) { Category = category, Priority = priority };
        }

        [Fact]
        public void PushedTasks_RunByPriorityAndComplete()
        {
            // A fresh category keeps this processor from taking tasks meant for others.
            var category = "TestsCore_" + Guid.NewGuid();
            var processor = new TaskProcessor(category, false);
            var log = new List<string>();
            try
            {
                var low = Recording(log, "low", category, TaskPrioirty.Lowest);
                var normal = Recording(log, "normal", category, TaskPrioirty.Normal);
                var high = Recording(log, "high", category, TaskPrioirty.Highest);
                object completedResult = null;
                low.ExecuteCompleted += (t, e) => completedResult = e.Result;
                // The tasks go through the shared controller, which delivers them by category.
                foreach (var t in new[] { low, normal, high })
                    TaskProcessorController.Instance.PushTask(t);

                // Starting only after all three are queued makes the run order depend on priority,
                // not on arrival.
                processor.Start();

                // The lowest task runs last, so once its waiter is released all three have run.
                Assert.True(low.WaitOne(5000));
                Assert.Equal(new[] { "high", "normal", "low" }, log);
                Assert.True(low.IsCompleted);
                Assert.Equal("low", completedResult);
            }
            finally
            {
                processor.Quit();
            }
        }

        [Fact]
        public void RemoveTasks_EvictsQueuedTasksAndReleasesTheirWaiters()
        {
            var category = "TestsCore_" + Guid.NewGuid();
            var processor = new TaskProcessor(category, false);
            var log = new List<string>();
            try
            {
                var old = Recording(log, "old", category, TaskPrioirty.Normal);
                var replacement = Recording(log, "new", category, TaskPrioirty.Normal);
                // The predicate is applied when the replacement is enqueued, and it evicts the
                // already queued old task.
                replacement.RemoveTasks = t => t == old;
                processor.EnqueTask(old);
                processor.EnqueTask(replacement);

                // The evicted task's waiter is released at once, before the processor has even
                // started.
                Assert.True(old.WaitOne(0));   // released without running
                processor.Start();
                Assert.True(replacement.WaitOne(5000));
                Assert.Equal(new[] { "new" }, log);
                Assert.False(old.IsCompleted);
            }
            finally
            {
                processor.Quit();
            }
        }

        // The waiter of an async task is released once its work has ended, with its result.
        [Fact]
        public void AsyncTask_WaitOneReturnsOnceTheWorkHasEnded()
        {
            var category = "TestsCore_" + Guid.NewGuid();
            var processor = new TaskProcessor(category, false);
            try
            {
                Func<string> work = () => { System.Threading.Thread.Sleep(300); return "done"; };
                // For an async task, WaitOne has to wait until the work itself has ended, 300 ms
                // here.
                var task = new LazyTask(work) { Category = category, IsAsync = true };
                processor.EnqueTask(task);
                processor.Start();

                Assert.True(task.WaitOne(5000));
                Assert.Equal("done", task.Result);
            }
            finally
            {
                processor.Quit();
            }
        }

        [Fact]
        public void WaitOne_OnUnqueuedTask_Throws()
        {
            // A task that was never queued makes WaitOne throw TaskProcessorException rather than
            // wait or return false.
            Assert.Throws<TaskProcessorException>(() => new LazyTask((Action)(() => { })).WaitOne(10));
        }
    }
}
