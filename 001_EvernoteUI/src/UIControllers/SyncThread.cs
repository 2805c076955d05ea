/*
 * Runs one background thread that, about once a minute, starts an automatic sync when the database
 * is connected and active and the context asks for one. Database open and close events switch the
 * active flag on and off. System suspend and resume reset and set an event that the loop waits on
 * after each pass. A flag limits sync attempts without a stored password to one per database open.
 */
using System;
using System.Threading;
using Evernote.Core.Managers;
using Evernote.UI.Controllers;
using System.Windows.Threading;

namespace Evernote.UI.UIControllers
{
    public class SyncThread
    {
        Facade _facade;
        ApplicationController _appController;
        Thread _syncThread;
        /// <summary>
        /// Created signaled so the loop runs until the first suspend. Reset on suspend makes
        /// WaitOne block, and Set on resume releases it.
        /// </summary>
        ManualResetEvent _resetEvent = new ManualResetEvent(true);

        private static object _sync = new object();
        private bool _isActive;
        private bool _passWasAsked;
       
        /// <summary>
        /// Created on first access to Instance using double-checked locking. Creating it subscribes
        /// to the facade and power events and starts the thread.
        /// </summary>
        private static SyncThread _instance;

        public static SyncThread Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new SyncThread();
                        }
                    }
                }
                return _instance;
            }
        }

        protected SyncThread()
        {
            _appController = ApplicationController.Instance;

            _facade = _appController.Facade;

            _facade.OnAfterDatabaseOpen += _facade_OnAfterDatabaseOpen;
            _facade.OnAfterDatabaseClose += _facade_OnAfterDatabaseClose;

            _syncThread = new Thread(ThreadWorker);
            // A background thread does not keep the process alive, so the endless loop needs no
            // exit path.
            _syncThread.IsBackground = true;
            _syncThread.Name = "Sync thread";
            _syncThread.Start();

            _appController.SystemSuspended += _appController_SystemSuspended;
            _appController.SystemResumed += _appController_SystemResumed;
        }

        void _appController_SystemResumed()
        {
            try
            {
                _resetEvent.Set();
            }
            catch (Exception exc)
            {
                Common.Logging.Logger.Instance.Error(exc);
            }
        }

        void _appController_SystemSuspended()
        {
            try
            {
                _resetEvent.Reset();
            }
            catch (Exception exc)
            {
                Common.Logging.Logger.Instance.Error(exc);
            }
        }        

        void _facade_OnAfterDatabaseClose()
        {
            try
            {
                Stop();
            }
            catch (Exception exc)
            {
                Common.Logging.Logger.Instance.Error(exc);
            }
        }

        void _facade_OnAfterDatabaseOpen()
        {
            // Clearing the flag allows one sync attempt without a password after each database
            // open.
            _passWasAsked = false;
            Start();
        }

        public void Start()
        {
            _isActive = true;
        }

        public void Stop()
        {
            _isActive = false;
        }

        private void ThreadWorker()
        {
            while (true)
            {
                var currentTime = DateTime.Now;

                var diffTimeSpan = currentTime.Subtract(_appController.ResumeTime);
                // If the last resume was, for example, 20 seconds ago, the loop sleeps those 20
                // seconds before checking. A gap of 60 seconds or more adds no wait.
                if (diffTimeSpan.TotalSeconds < 60)
                {
                    Thread.Sleep(diffTimeSpan);
                }

                if (_facade.Connected && _isActive)
                {
                    var context = _appController.CurrentContext;
                    if (context.EnableAutoSync && context.NeedAutoSync)
                    {
                        // With a stored password, a sync runs on every pass that qualifies. With
                        // none, only the first pass after a database open tries, and _passWasAsked
                        // then blocks further attempts until the next open.
                        if (!string.IsNullOrEmpty(context.Password) || !_passWasAsked)
                        {
                            AppCommands.Instance.Sync();
                            _passWasAsked = true;
                        }
                    }
                }
                Thread.Sleep(60000);
                // Blocks here for as long as the system is suspended.
                _resetEvent.WaitOne();
            }
        }

    }
}
