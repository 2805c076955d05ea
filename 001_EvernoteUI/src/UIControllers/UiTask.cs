/*
 * Base for tasks whose work must run on the dispatcher thread of the main window. Before each run
 * it records the main window and that window's dispatcher. Asynchronous runs queue executeInternal
 * with BeginInvoke and report completion from the operation's Completed event. Synchronous runs
 * call it through SafelyInvoker at the configured priority and return its value.
 */
using Evernote.Common.Logging;
using Evernote.Core.Helpers;
using Evernote.Core.TaskProcessorCore;
using Evernote.UI.Controllers;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Threading;

namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// Just behaves like a DispatcherOperation based Task
    /// </summary>
    public abstract class UiTask : Task
    {        
        [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods")]
        public Dispatcher Dispatcher { get; protected set; }

        public Window Window { get; protected set; }

        public DispatcherPriority DispatcherPriority { get; set; }

        protected UiTask()
        {            
            // Normal unless a caller changes it before the task executes.
            DispatcherPriority = DispatcherPriority.Normal;
        }

        protected override void AsyncExecution()
        {          
            // Refreshes Window and Dispatcher on every run, before anything is queued.
            Initialize(BaseController.GetMainWindow());
            // This BeginInvoke overload queues at Normal priority; the DispatcherPriority property
            // is applied only on the synchronous path.
            DispatcherOperation operation = Dispatcher.BeginInvoke(executeInternal);
            operation.Completed += operation_Completed;
        }

        private void operation_Completed(object sender, EventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    // Copies the operation's return value into Result before listeners are
                    // notified.
                    Result = ((DispatcherOperation)sender).Result;
                }
                FireCommandExecuted(new TaskFinishEventArgs() { Result = Result });
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
            finally
            {
                // Set in finally, so anything waiting on _waitTask is released even when the
                // notification throws.
                _waitTask.Set();
            }
        }

        protected override object SyncExecution()
        {
            Initialize(BaseController.GetMainWindow());
            // Runs executeInternal on the dispatcher at DispatcherPriority and returns its value
            // as the task result.
            return SafelyInvoker.Invoke(Dispatcher, DispatcherPriority, executeInternal);
        }

        private void Initialize(Window window)
        {
            Window = window;
            // Needs a non-null main window; a null window throws here, before any work is queued.
            Dispatcher = window.Dispatcher;
        }
    }
}
