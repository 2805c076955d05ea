/*
 * Tracks how much of the account's upload quota has been used, drives a 0–20 indicator frame, and
 * raises quota alert message boxes. Quota changes and database open and close events all go
 * through BeginInvoke to OnQuotaChanged. That queues a GetCurrentFrameTask to compute the frame,
 * then a lazy "Database" task that recomputes the alert level. A new frame is compared with the
 * last one, and only a change queues a high-priority task that raises QuotaStatusChanged. The
 * alert level field is shared by the exceeded handler, CheckQuotaStatus and ShowQuotaAlert, which
 * reads it to pick the message; Reset returns it to unknown.
 */
using System;
using System.Collections.Generic;
using Evernote.Core.TaskProcessorCore;
using Evernote.Core.Managers;
using Evernote.Common.Logging;
using Evernote.Core.TaskProcessorCore.Database;
using Evernote.Core.Entities;
using Transaction = Evernote.Core.Entities.Transaction;
using System.Windows;
using Evernote.UI.Tasks;
using Evernote.Core;
using Evernote.UI.Tasks.UI;
using Evernote.UI.Controls;
using Evernote.UI.Properties;

namespace Evernote.UI.UIControllers
{
  public class QuotaStatusController : BaseController<ToolsPanel>
  {
    /// <summary>
    /// Frames run from 0 to 20, so GetCurrentFrame clamps any value of 21 or more to 20.
    /// </summary>
    const int _framesCount = 21;

    /// <summary>
    /// Runs GetCurrentFrame as a database task; task_ExecuteCompleted unboxes its result as an int.
    /// </summary>
    public class GetCurrentFrameTask : DatabaseTask
    {
      QuotaStatusController _controller;

      public GetCurrentFrameTask(QuotaStatusController controller)
      {
        _controller = controller;
      }

      protected override object ExecuteInternal()
      {
        return _controller.GetCurrentFrame();
      }
    }

    /// <summary>
    /// Carries the frame captured when it was created, so subscribers get the frame that triggered
    /// it even if _lastFrame moves on before the task runs.
    /// </summary>
    public class NotifyQuotaStatusChanged : Core.TaskProcessorCore.Task
    {
      QuotaStatusController _controller;
      int _lastFrame;


      public NotifyQuotaStatusChanged(QuotaStatusController controller, int lastFrame)
      {
        Priority = TaskPrioirty.High;
        _controller = controller;
        _lastFrame = lastFrame;
      }

      protected override object ExecuteInternal()
      {
        if (_controller.QuotaStatusChanged != null)
        {
          _controller.QuotaStatusChanged(_lastFrame);
        }

        return null;
      }
    }

    public event Action<int> QuotaStatusChanged;

    /// <summary>
    /// Last computed alert level, compared by CheckQuotaStatus to decide whether to show an alert.
    /// </summary>
    QuotaStatusController.AlertLevel _alertLevel;
    /// <summary>
    /// Starts at 0, so a first computed frame of 0 raises no event.
    /// </summary>
    int _lastFrame;

    public QuotaStatusController(ToolsPanel control)
      : base(control)
    {
      // Starting at unknown makes the first CheckQuotaStatus only record a baseline instead of
      // alerting.
      Reset();
      _onQuotaChanged = OnQuotaChanged;

      Facade.OnAfterDatabaseClose += new Action(OnAfterDatabaseClose);
      Facade.OnAfterDatabaseOpen += new Action(OnAfterDatabaseOpen);
      Facade.QuotaManager.QuotaChanged += new Action(QuotaManager_QuotaChanged);
      Facade.QuotaManager.QuotaExceeded += new Action<IntPtr, QuotaManager>(QuotaManager_QuotaExceeded);
    }

    private void Reset()
    {
      _alertLevel = AlertLevel.alertUnknown;
    }

    void QuotaManager_QuotaExceeded(IntPtr tranPtr, QuotaManager mgr)
    {
      // The level is recorded even when the notification is suppressed, and since exceeded is the
      // highest level, CheckQuotaStatus will not alert again until the level drops and rises.
      _alertLevel = AlertLevel.alertExceeded;
      Transaction tran = Transaction.TryFind(tranPtr);
      // If no transaction matches the pointer, the alert is shown.
      if (null != tran && tran.ForbidLimitNotifications)
      {
        Logger.Instance.Info("Transaction forbids quota UI notifications. Quota exceeded.");
        return;
      }

      ShowQuotaAlert();
    }

    void QuotaManager_QuotaChanged()
    {
      BeginInvoke(_onQuotaChanged);
    }

    void OnAfterDatabaseClose()
    {
      // After a close the level goes back to unknown, so the next check re-baselines rather than
      // comparing against the old database.
      Reset();
      BeginInvoke(_onQuotaChanged);
    }

    void OnAfterDatabaseOpen()
    {
      BeginInvoke(_onQuotaChanged);
    }

    Action _onQuotaChanged;
    void OnQuotaChanged()
    {
      // The frame task is queued before the lazy alert check.
      UpdateQuotaStatusIndicator();//update GUI before continuing

      //Stop qutoa alert check for account without internet connection.
      RetAction<bool> action = new RetAction<bool>(CheckQuotaStatus);
      LazyTask task = new LazyTask(action);
      task.Category = "Database";
      TaskProcessorController.Instance.PushTask(task);
    }

    /// <summary>
    /// Values are ordered by severity; CheckQuotaStatus relies on the numeric comparison to detect
    /// a worsening.
    /// </summary>
    enum AlertLevel
    {
      alertUnknown = 0,
      alertNone = 1,
      alertGT50DaysLE15 = 2,
      alertGT50DaysGT15 = 3,
      alertGT75 = 4,
      alertGT95 = 5,
      alertExceeded = 6
    }

    /// <summary>
    /// For example, with a limit of 1000, 960 used gives GT95; for Plus or lower, 800 gives GT75
    /// and 600 with 20 days left gives GT50DaysGT15. Above Plus, anything under 95% yields
    /// alertNone. Thresholds use integer division, so 1000*95/100 is 950 and the test is strictly
    /// greater.
    /// </summary>
    AlertLevel CalcAlertLevel()
    {
      try
      {
        long upLim = Facade.QuotaManager.GetUploadLimit();
        if (0 == upLim)
          return AlertLevel.alertNone;

        // The quota-hit delta is added to the synced upload total, both here and in
        // GetCurrentFrame.
        long syncUploaded = Facade.QuotaManager.GetSyncUploaded() + Facade.QuotaManager.GetQuotaHitDelta();
        if (syncUploaded >= upLim)
          return AlertLevel.alertExceeded;

        if (syncUploaded > upLim * 95 / 100)
          return AlertLevel.alertGT95;

        UserPrivilegeLevel privLevel = Facade.CurrentENBase.GetUserPrivilegeLevel();
        DateTime upLimEnd = Facade.CurrentENBase.GetAcctUploadLimitEnd();
        TimeSpan remDays = upLimEnd - DateTime.Now;
        if (privLevel <= UserPrivilegeLevel.Plus)
        {
          if (syncUploaded > upLim * 75 / 100)
            return AlertLevel.alertGT75;

          // A negative day count means the limit period has ended, which skips the 50% alerts and
          // falls through to alertNone.
          if (syncUploaded > upLim * 50 / 100 && remDays.Days >= 0)
            return remDays.Days > 15 ? AlertLevel.alertGT50DaysGT15 : AlertLevel.alertGT50DaysLE15;
        }
      }
      catch (Exception ex)
      {
        // Any failure is logged and treated as alertNone.
        Logger.Instance.Error(ex);
      }
      return AlertLevel.alertNone;
    }

    bool CheckQuotaStatus()
    {
      // When offline, the stored level is left unchanged and no alert is shown.
      if (!Facade.Connected)
      {
        return false;
      }
      AlertLevel oldAlert = _alertLevel;
      _alertLevel = CalcAlertLevel();

      // The first computation after Reset only stores the level.
      if (AlertLevel.alertUnknown == oldAlert)
      {
        return false;
      }

      // Only a rise alerts: GT75 to GT95 shows a box, while GT95 to GT75 shows none but still
      // returns true.
      if (_alertLevel > oldAlert)
      {
        ShowQuotaAlert();
      }

      return _alertLevel != oldAlert;
    }

    void ShowQuotaAlert()
    {
      try
      {
        string msg = string.Empty;
        // Privilege is read from AccountDetailsManager here, while CalcAlertLevel reads it from
        // CurrentENBase.
        UserPrivilegeLevel privLevel = Facade.AccountDetailsManager.UserPrivilegeLevel;
        switch (_alertLevel)
        {
          case AlertLevel.alertNone:
            return;

          case AlertLevel.alertGT50DaysLE15:
            msg = Evernote.UI.Properties.Resources.QuotaAlert50_DaysRemaining_LE15;
            break;

          case AlertLevel.alertGT50DaysGT15:
            msg = Evernote.UI.Properties.Resources.QuotaAlert50_DaysRemaining_GT15;
            break;
          case AlertLevel.alertGT75:
            msg = Evernote.UI.Properties.Resources.QuotaAlert75;
            break;

          case AlertLevel.alertGT95:
            msg = privLevel <= UserPrivilegeLevel.Plus ? Evernote.UI.Properties.Resources.QuotaAlert95 : Evernote.UI.Properties.Resources.QuotaAlert95_Premium;
            break;
          case AlertLevel.alertExceeded:
            msg = privLevel <= UserPrivilegeLevel.Plus ? Evernote.UI.Properties.Resources.QuotaExceededAlert : Evernote.UI.Properties.Resources.QuotaExceededAlert_Premium;
            break;
        }

        // Plus or lower gets a Yes/No box with the upgrade question and a completion handler;
        // higher levels get an OK-only box with no handler.
        if (privLevel <= UserPrivilegeLevel.Plus)
        {
          string textMsg = msg;
          textMsg += "\n";
          textMsg += Evernote.UI.Properties.Resources.UpgradeAccountQuestion;
          ShowMessageBox(textMsg, MessageBoxButton.YesNo, MessageBoxImage.Question, true);
        }
        else
        {
          ShowMessageBox(msg, MessageBoxButton.OK, MessageBoxImage.Asterisk, false);
        }
      }
      catch (Exception ex)
      {
        Logger.Instance.Error(ex);
      }
    }


    void ShowMessageBox(string msg, MessageBoxButton btn, MessageBoxImage icon, bool subscribeToExcecuteCompleted)
    {
      
      // Every quota box is created with type QuotaExceeded, so this search of the "Default"
      // category keeps at most one quota box queued or showing.
      List<Core.TaskProcessorCore.Task> foundtasks = TaskProcessorController.Instance.FindTasks(delegate(Core.TaskProcessorCore.Task task)
      {
        return (null != task
          && task is Evernote.UI.Tasks.UI.ShowMessageBox
          && ((Evernote.UI.Tasks.UI.ShowMessageBox)task).Type == MessageBoxController.MessageBoxType.QuotaExceeded);
      }, "Default");

      if (null != foundtasks
        && foundtasks.Count > 0)
      {
        //Quota Exceeded messages is already on screen or in the queue, no need to show it again
        return;
      }

      ShowMessageBox messageBox = new ShowMessageBox();
      messageBox.Type = MessageBoxController.MessageBoxType.QuotaExceeded;
      messageBox.FindLogicalParent = true;
      messageBox.Text = msg;
      messageBox.Caption = Evernote.UI.Properties.Resources.Application_Title;
      messageBox.Button = btn;
      messageBox.Icon = icon;
      
      if (subscribeToExcecuteCompleted)
      {
        // The completion handler is marshaled to the default thread before it runs.
        messageBox.MarshalCompletedToDefaultThread = true;
        messageBox.ExecuteCompleted += new Action<Core.TaskProcessorCore.Task, TaskFinishEventArgs>(messageBox_ExecuteCompleted);
      }
      
      TaskProcessorController.Instance.PushTask(messageBox);
    }

    void messageBox_ExecuteCompleted(Core.TaskProcessorCore.Task arg1, TaskFinishEventArgs arg2)
    {
      try
      {
        // A null result, such as No or a closed box, does nothing.
        if (null != arg1.Result)
        {
          if ((MessageBoxResult)arg1.Result == System.Windows.MessageBoxResult.Yes ||
            (MessageBoxResult)arg1.Result == System.Windows.MessageBoxResult.OK)
          {
            //Upgrade to premium
            ShellToUpgradeAccount();
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Instance.Error(ex);
      }
    }

    /// <summary>
    /// Show upgrade account wizard.
    /// </summary>
    private void ShellToUpgradeAccount()
    {
      AppCommands.Instance.UpgradeAccount();
    }

    void UpdateQuotaStatusIndicator()
    {
      GetCurrentFrameTask task = new GetCurrentFrameTask(this);
      task.ExecuteCompleted += new Action<Core.TaskProcessorCore.Task, TaskFinishEventArgs>(task_ExecuteCompleted);
      TaskProcessorController.Instance.PushTask(task);
    }

    void task_ExecuteCompleted(Core.TaskProcessorCore.Task arg1, TaskFinishEventArgs arg2)
    {
      try
      {
        if (null != arg1.Result)
        {
          int frame = (int)arg1.Result;
          // Only a changed frame raises the event, which avoids repeated notifications for the
          // same fill level.
          if (_lastFrame != frame)
          {
            _lastFrame = frame;
            NotifyQuotaStatusChanged task = new NotifyQuotaStatusChanged(this, _lastFrame);
            TaskProcessorController.Instance.PushTask(task);
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Instance.Error(ex);
      }
    }

    /// <summary>
    /// Splits the limit into 20 steps of 5% and rounds usage to the nearest step. For example, a
    /// limit of 1000 gives a step of 50, and 430 used gives 8.6, which rounds to 9. Math.Round
    /// rounds halves to even, so 2.5 becomes 2.
    /// </summary>
    protected int GetCurrentFrame()
    {
      if (!Facade.Connected)
      {
        return 0;
      }

      long upLim = 0;
      long syncUploaded = 0;
      try
      {
        upLim = Facade.QuotaManager.GetUploadLimit();
        if (0 == upLim)
        {
          return 0;
        }

        syncUploaded = Facade.QuotaManager.GetSyncUploaded() + Facade.QuotaManager.GetQuotaHitDelta();
        upLim = upLim / 20;
      }

      catch (Exception ex)
      {
        Logger.Instance.Error(ex);
      }
      // A total of -1 is reported as an empty indicator.
      if ((syncUploaded == -1))
      {
        return 0;
      }


      int frame = (int)Math.Round((double)syncUploaded / (double)upLim);
      // Clamps negative results, for example from a negative delta, to 0.
      if (frame < 0)
      {
        return 0;
      }
      if (frame >= _framesCount)
      {
        return 20;
      }
      return frame;
    }
  }
}
