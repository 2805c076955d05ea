/*
 * Shows the sync log in a window whose text box mirrors GlobalWrapper.GetSyncLogText. Every sync
 * event from the SyncController singleton, whatever its arguments, re-reads the whole log and
 * passes it through the base class Invoke to SetMessage. SetMessage updates the box only when the
 * text differs. The window closes itself after the database closes, and Dispose removes all seven
 * subscriptions. ShowSyncLogWindow reuses a controller already registered with ExistingControllers
 * before it creates a new window.
 */
using System;
using Evernote.UI.Controllers;
using Evernote.UI.Dialogs;
using Evernote.Core.NativeObjects;
using Evernote.Core.Managers;
using Evernote.Common.Logging;
using System.Windows;
using System.Windows.Controls;

namespace Evernote.UI.UIControllers
{
    public class SyncLogController : BaseController<SyncLog>
    {
        public SyncLogController(SyncLog control) : base(control)
        {
            // Loads the log as it stands now, so text written before the window opened shows at
            // once.
            _control.txtLog.Text = GlobalWrapper.GetSyncLogText();
            _control.txtLog.ScrollToEnd();

            Facade.OnAfterDatabaseClose += Facade_OnAfterDatabaseClose;

            SyncController.Instance.SyncLog += Instance_SyncLog;
            SyncController.Instance.SyncFinished += Instance_SyncFinished;
            SyncController.Instance.SyncStarting += Instance_SyncStarting;
            SyncController.Instance.SyncLogWithMessage += Instance_SyncLogWithMessage;
            SyncController.Instance.SyncMsg += Instance_SyncMsg;
            SyncController.Instance.SyncProgress += Instance_SyncProgress;
        }

        /// <summary>
        /// The event arguments are ignored: progress, messages, start and finish all just trigger a
        /// full reload.
        /// </summary>
        void Instance_SyncProgress(uint done, uint total, ref bool cancel)
        {
            RefreshSyncText();
        }

        private void Instance_SyncMsg(SyncMsg msg)
        {
            RefreshSyncText();
        }

        private void Instance_SyncLogWithMessage(SyncStatus status, string message)
        {
            RefreshSyncText();
        }

        private void Instance_SyncStarting(IntPtr sync, SyncHints flags)
        {
            RefreshSyncText();
        }

        private void Instance_SyncFinished(IntPtr sync, SyncHints flags)
        {
            RefreshSyncText();
        }

        private void Instance_SyncLog(SyncStatus status)
        {
            RefreshSyncText();
        }

        private void RefreshSyncText()
        {
            try
            {
                var message = GlobalWrapper.GetSyncLogText();
                // Wrapped in a delegate so Invoke can run SetMessage with the text read here, on
                // the thread that raised the sync event.
                Action<string> action = SetMessage;
                Invoke(action, message);
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        /// <summary>
        /// SyncController.Instance and Facade hold these handlers, so without detaching them they
        /// would keep this controller reachable and keep calling it after the window is gone.
        /// </summary>
        public override void Dispose()
        {
            Facade.OnAfterDatabaseClose -= Facade_OnAfterDatabaseClose;

            SyncController.Instance.SyncLog -= Instance_SyncLog;
            SyncController.Instance.SyncFinished -= Instance_SyncFinished;
            SyncController.Instance.SyncStarting -= Instance_SyncStarting;
            SyncController.Instance.SyncLogWithMessage -= Instance_SyncLogWithMessage;
            SyncController.Instance.SyncMsg -= Instance_SyncMsg;
            SyncController.Instance.SyncProgress -= Instance_SyncProgress;

            base.Dispose();
        }
        
        private void Facade_OnAfterDatabaseClose()
        {
            try
            {
                // Close has its own try because the action may run outside this method's try,
                // depending on how Invoke dispatches it.
                Action action = new Action(() =>
                    {
                        try
                        {
                            _control.Close();
                        }
                        catch (Exception exc)
                        {
                            Logger.Instance.Error(exc);
                        }
                    });
                Invoke(action);
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private void SetMessage(string message)
        {
            try
            {
                // Updates passed to Invoke can arrive after Dispose; this check drops them.
                if (Disposed)
                {
                    return;
                }

                // Skipping equal text avoids rewriting the box and calling ScrollToEnd on every
                // progress tick when the log has not changed.
                if (message != _control.txtLog.Text)
                {
                    _control.txtLog.Text = message;
                    _control.txtLog.ScrollToEnd();
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        public void Show()
        {
            // Restores a minimized window so Show brings it back visibly; the position is adjusted
            // after Show.
            if (_control.WindowState == WindowState.Minimized)
            {
                _control.WindowState = WindowState.Normal;                
            }

            _control.Show();

            BaseWindowDecorator.AdjustDialogPosition(_control);            
        }

        public static void ShowSyncLogWindow(Window window)
        {
            try
            {
                // A controller registered earlier is reused, so a repeat request shows the
                // existing window instead of making another.
                var controller = ExistingControllers.Instance.GetController<SyncLogController>();
                if (controller == null)
                {
                    // A new window gets the caller as Owner and supplies its controller through
                    // the Controller property; the null check below covers the case where none is
                    // returned.
                    controller = new SyncLog { Owner = window }.Controller;
                }

                if (controller != null)
                {
                    controller.Show();
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }
    }
}
