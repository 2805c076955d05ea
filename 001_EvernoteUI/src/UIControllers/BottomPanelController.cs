/*
 * Drives the bottom panel's status label from sync events. It subscribes to SyncController's
 * start, log, progress and finish events, keeps the latest SyncStatus and a 0–100 percentage, and
 * rebuilds the label text through SetStatusString whenever either changes. SetStatusString picks a
 * resource string for the status, formats the percentage into it and hands the result to SetStatus
 * via the base class's BeginInvoke. The panel's menu items and left double-click forward to
 * AppCommands for sync, account properties and the sync log, and closing the database clears the
 * label.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Evernote.Common.Logging;
using Evernote.Core.Managers;
using Evernote.Core.NativeObjects;
using Evernote.UI.Controllers;

namespace Evernote.UI.UIControllers
{
    public  class BottomPanelController: BaseController<Controls.BottomPanel>
    {
        public SyncStatus Status { get; private set; }
        /// <summary>
        /// Last computed percentage, kept between events so status-only updates reuse it. It is
        /// reset to 0 on sync start and set to 100 on finish.
        /// </summary>
        private long _percentCompleted;
        public BottomPanelController(Evernote.UI.Controls.BottomPanel control) : base(control)
        {
            Controllers.SyncController.Instance.SyncStarting += Instance_SyncStarting;
            Controllers.SyncController.Instance.SyncLog += Instance_SyncLog;
            Controllers.SyncController.Instance.SyncLogWithMessage += Instance_SyncLogWithMessage;
            Controllers.SyncController.Instance.SyncProgress += Instance_SyncProgress;
            Controllers.SyncController.Instance.SyncFinished += Instance_SyncFinished;
            Facade.OnAfterDatabaseClose += Facade_OnAfterDatabaseClose;
            control.PreviewMouseDoubleClick += control_PreviewMouseDoubleClick;
            control.miSync.Click += miSync_Click;
            control.miAccInfo.Click += miAccProps_Click;
            control.miShowLog.Click += miShowLog_Click;
        }

        private static void control_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only the left button opens the sync log.
            if (e.ChangedButton == MouseButton.Left)
                ShowSyncLog();
        }
         
        void Facade_OnAfterDatabaseClose()
        {
            try
            {
                // Writes an empty label; Status itself is left as it was.
                SetStatusString(SyncStatus.sync_status_none, _percentCompleted);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }


        void Instance_SyncLogWithMessage(Evernote.Core.Managers.SyncStatus status, string message)
        {
            try
            {
                
                Status = status;
                SetStatusString(Status, _percentCompleted);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Maps x0 linearly from [x0min, x0max] onto [x1min, x1max]. For example, 30 in [0, 120]
        /// onto [0, 100] gives 0 + 30*100/120 = 25. A zero-width source range returns x1max instead
        /// of dividing by zero.
        /// </summary>
        private static double Scale(double x0, double x0min, double x0max, double x1min, double x1max)
        {
            if (x0max == x0min)
                return x1max;
            var res = x1min + (x0 - x0min)*(x1max - x1min)/(x0max - x0min);
            return res;
        }

        void Instance_SyncProgress(uint done, uint total, ref bool cancel)
        {
            try
            {
                // The cast truncates, so 2 of 3 gives 66.66 and becomes 66. A total of 0 yields
                // 100 from Scale, and the clamp below keeps the value within 0–100.
                _percentCompleted = (long)Scale(done,0,total, 0, 100);
                if (_percentCompleted < 0)
                    _percentCompleted = 0;
                else if(_percentCompleted > 100)
                    _percentCompleted = 100;
                SetStatusString(Status, _percentCompleted);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        void Instance_SyncLog(Evernote.Core.Managers.SyncStatus status)
        {
            try
            {
                Status = status;
                SetStatusString(Status, _percentCompleted);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Statuses left with a null string here leave the label unchanged: querying_local, wait,
        /// and any value not listed. sync_status_none clears the label through the empty string.
        /// </summary>
        void SetStatusString(Evernote.Core.Managers.SyncStatus status, decimal percentCompleted)
        {
            string statusStr = null;                                
            switch (status)
            {
                case SyncStatus.sync_status_none:
                    statusStr = string.Empty;
                    break;                                
                case SyncStatus.sync_status_authenticating:                                  
                    statusStr = Properties.Resources.SyncStatus_Authenticating;
                    break;
                case SyncStatus.sync_status_querying_local:      
                    break;
                case SyncStatus.sync_status_querying_server:                                  
                    statusStr = Properties.Resources.SyncStatus_LoadChangesList;                                
                    break;             
                case SyncStatus.sync_status_sending:                                                            
                    statusStr = Properties.Resources.SyncStatus_SyncClientItems;
                    break;
                case SyncStatus.sync_status_receiving:                                  
                    statusStr = Properties.Resources.SyncStatus_SyncServerItems;
                    break;
                case SyncStatus.sync_status_ok:
                    statusStr = Properties.Resources.SyncStatus_Complete;
                    break;
                case SyncStatus.sync_status_cancelled:
                    statusStr = Properties.Resources.SyncStatus_Cancelled;
                    break;
                case SyncStatus.sync_status_wait:
                    break;
                case SyncStatus.sync_status_error:
                    statusStr = Properties.Resources.SyncStatus_Failed;
                    break;
            }
            if (statusStr != null)
            {
                // percentCompleted is the format's first argument, so a resource string can show
                // it through a {0} placeholder.
                statusStr = string.Format(statusStr, percentCompleted);                                          
                Action<string> action = SetStatus;
                // The label is written only from SetStatus, which is invoked through the base
                // class's BeginInvoke rather than directly here.
                BeginInvoke(action, statusStr); 
            }         
        }

        void SetStatus(string str)
        {
            try
            {
                // Skips the write once the controller is disposed.
                if (!Disposed)
                    _control.lbStatus.Text = str;
            }
            catch (Exception ex)
            {

                Logger.Instance.Error(ex);
            }
        }



        static void miShowLog_Click(object sender, RoutedEventArgs e)
        {
            ShowSyncLog();
        }

        static void miAccProps_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AppCommands.Instance.ShowAccountProperties();
            }
            catch (Exception ex)
            {

                Logger.Instance.Error(ex);
            }
        }

        static void miSync_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AppCommands.Instance.Sync();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        void Instance_SyncFinished(IntPtr sync, SyncHints flags)
        {
            try
            {
                // An error or cancel status reported during the run survives the finish. Any other
                // status becomes ok, and the text is shown with 100 percent.
                if (Status != SyncStatus.sync_status_error && Status != SyncStatus.sync_status_cancelled)
                    Status = SyncStatus.sync_status_ok;
                _percentCompleted = 100;
                SetStatusString(Status, _percentCompleted);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        void Instance_SyncStarting(IntPtr sync, SyncHints flags)
        {
            try
            {
                // Only the percentage is reset; Status keeps its previous value until the next log
                // event.
                _percentCompleted = 0;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        
        static void ShowSyncLog()
        {
            try
            {
                AppCommands.Instance.ShowSyncLog();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
    }
}
