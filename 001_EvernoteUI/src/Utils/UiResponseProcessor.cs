/*
 * Checks whether the UI thread is responsive. A CheckUIResponsiveTask, queued under the same
 * category as UiResponseProcessor, makes a trivial call on the main window's dispatcher with a
 * one-second timeout. A timed-out call raises a shared static counter and logs an unresponsiveness
 * exception that carries the count in its Data. A completed call resets the counter to zero, and
 * the exception is logged, not thrown.
 */
using System;
using System.Threading;
using Evernote.Common.Exceptions;
using Evernote.Common.Logging;
using Evernote.Core.TaskProcessorCore;
using Evernote.UI.UIControllers;
using System.Windows.Threading;
using Evernote.UI.Controllers;

namespace Evernote.UI.Utils
{
    public class UiResponseProcessor : TaskProcessor
    {
        public UiResponseProcessor()
            : base(Category, true, ThreadPriority.Lowest)
        {
        }

        public const string Category = "UIResponse";
    }

    public class CheckUIResponsiveTask : Task
    {
        /// <summary>
        /// Cached once a main window is found; while none exists this stays null and the lookup is
        /// retried on every access.
        /// </summary>
        private static Dispatcher _dispatcher;

        private static readonly RetAction<bool> CheckUi = RunInUi;
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(1);
        public static int NotResponsedCalls = 0;

        public CheckUIResponsiveTask()
            : base(UiResponseProcessor.Category)
        {
        }

        public static Dispatcher Dispatcher
        {
            get
            {
	            if (_dispatcher == null)
	            {
		            var mainWindow = BaseController.GetMainWindow();
					if( mainWindow != null )
						_dispatcher = mainWindow.Dispatcher;
	            }
	            return _dispatcher;
            }
        }

        protected override object ExecuteInternal()
        {
            try
            {
                var dispatcher = Dispatcher;
                if (dispatcher == null || dispatcher.HasShutdownStarted)
                    return null;

                // Invoke returns the delegate's boxed true when the UI thread runs it within
                // Timeout and null when the timeout elapses, so null marks a missed deadline.
                var result = dispatcher.Invoke(DispatcherPriority.Normal, Timeout, CheckUi);
                if (result == null)
                {
                    // The field is static, so this counts consecutive misses across every task:
                    // three timeouts in a row log attempt numbers 1, 2 and 3.
                    ++NotResponsedCalls;
                    var ex = new EvernoteUIUnresponsiveException(NotResponsedCalls);
                    Logger.Instance.Error(ex);
                }
                else
                {
                    NotResponsedCalls = 0;
                }

                return result;
            }
            catch (Exception e)
            {
                // An exception here is logged and null is returned without changing the counter.
                Logger.Instance.Error(e);
            }
            return null;
        }

        private static bool RunInUi()
        {
            return true;
        }
    }

	public class EvernoteUIUnresponsiveException : EvernoteException
    {
        public EvernoteUIUnresponsiveException(int attempts)
            : base("Application is not responsive")
        {
            SetAttempts(attempts);
        }

        /// <summary>
        /// If the count cannot be stored, the failure is logged rather than escaping the
        /// constructor.
        /// </summary>
        private void SetAttempts(int attempts)
        {
            try
            {
                if (Data != null)
                {
                    Data["AttemptNumber"] = attempts;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
    }
}
