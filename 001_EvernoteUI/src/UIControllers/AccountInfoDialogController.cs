/*
 * Runs the account information dialog: it shows account usage and quota state, and lets the user
 * edit the stored password and the remember-password flag. The constructor wires the handlers,
 * sizes the notes grid columns from measured label text, and builds an image brush that shows one
 * frame of a quota-state sprite. It then queues a background usage task and fills the sync panel
 * from the current application context. When the task completes, the result is passed through
 * Invoke to fill the view and enable the buttons; until then, Loaded shows empty placeholder data.
 * Each quota status change queues a frame task, whose result reloads usage and moves the sprite
 * frame. OK writes the password and flag back into the context, and re-authenticates only when the
 * password differs from the one first loaded.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Evernote.Common.Constants;
using Evernote.Common.Logging;
using Evernote.Core;
using Evernote.Core.Managers;
using Evernote.Core.TaskProcessorCore;
using Evernote.UI.Controllers;
using Evernote.UI.Dialogs;
using Evernote.UI.Entities;
using Evernote.UI.Properties;
using Evernote.UI.Utils;

namespace Evernote.UI.UIControllers
{
    public class AccountInfoDialogController : BaseController<AccountInfoDialog>
    {
        /// <summary>
        /// Size of one quota-state frame in the sprite image; frames are stacked vertically, so
        /// frame n starts at y = n * 22.
        /// </summary>
        private const int _frameWidth = 428;
        private const int _frameHeight = 22;
        /// <summary>
        /// One shared empty usage object, bound only while the real usage data has not arrived.
        /// </summary>
        private static readonly AccountUsageData _nullData = new AccountUsageData();
        private readonly AccountDetailsManager _manager;
        private readonly ApplicationContext _context;
        private QuotaStatusController _quotaStatusController;
        private readonly ImageBrush _brush;
        /// <summary>
        /// Password as first loaded into the box; SaveSyncPanel compares against it to decide
        /// whether to re-authenticate.
        /// </summary>
        private string _initalPass;

        public AccountInfoDialogController(AccountInfoDialog control) : base(control)
        {
            _context = Controllers.ApplicationController.Instance.CurrentContext;

            control.Loaded += control_Loaded;
            control.btnOk.Click += btnOk_Click;
            control.ContexMenuItemClick += control_ContexMenuItemClick;
            control.btnCancel.Click += btnCancel_Click;
            // PasswordBox offers the change as a routed event, so it is attached with AddHandler;
            // every edit re-runs ValidateInput.
            AddHandler(control.tbPassword, PasswordBox.PasswordChangedEvent, new RoutedEventHandler(tbPassword_PasswordChanged));
            control.btnUpgrade.Click += btnUpgrade_Click;
            control.hlEmailAddress.Click += hlEmailAddress_Click;
            control.hLink.Click += btnForgotPassword_Click;
            // The notes-remaining width is built from the other two widths, which are computed
            // from the same measurements.
            control.columnNotesRemaining.Width = new GridLength(GetColumnNotesRemainingWidth());
            control.notesNamesColumn.Width = new GridLength(GetNotesGridWidth());
            control.notesNumberColumn.Width = new GridLength(GetColumnNotesRemainingValueWidth());

            _manager = Facade.AccountDetailsManager;

            // The sprite comes from the application resources, so the brush is built only at run
            // time; in the designer it stays null.
            if (!DesignerProperties.GetIsInDesignMode(control))
            {
                // Stretch None with an absolute viewbox shows exactly one 428x22 frame unscaled;
                // it starts at frame 0.
                _brush = new ImageBrush((ImageSource)Application.Current.Resources["quotaStatesOnDialog"])
                         {
                             Stretch = Stretch.None,
                             TileMode = TileMode.None,
                             AlignmentX = AlignmentX.Center,
                             AlignmentY = AlignmentY.Center,
                             ViewboxUnits = BrushMappingMode.Absolute,
                             Viewbox = GetQuotaStatusIndicatorBrushViewbox(0)
                         };

                control.quotaStatus.Fill = _brush;
            }

            // Usage loading runs in the background; the results reach the view later through
            // getAccountUsageTask_ExecuteCompleted.
            LoadAccountUsageData();

            InitSyncPanel();

            // Sets the remember-password checkbox state for the password just loaded.
            ValidateInput();
        }

        /// <summary>
        /// Copies the email address text to the clipboard; passing true asks for the data to stay
        /// there after the application exits. Clipboard errors are only logged.
        /// </summary>
        private void control_ContexMenuItemClick()
        {
            try
            {
                if (!string.IsNullOrEmpty(_control.txtEmailAddress.Text))
                {
                    var data = new DataObject();
                    data.SetData(DataFormats.Text, _control.txtEmailAddress.Text);
                    Clipboard.SetDataObject(data, true);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        public override void Dispose()
        {
            _control.ContexMenuItemClick -= control_ContexMenuItemClick;
            base.Dispose();
        }

        /// <summary>
        /// Takes the larger of the label width and the names-plus-values width. Example: a label of
        /// 150 against 120 + 40 = 160 gives 160. If measuring fails, the notes grid width is used
        /// instead.
        /// </summary>
        private double GetColumnNotesRemainingWidth()
        {
            try
            {
                var columnWith = AppCommands.Instance.GetTextWidth(Resources.AccountUsage_NotesRemaining, _control.txtNotesRemaining);
                var topMarginColumnWith = GetNotesGridWidth() + GetColumnNotesRemainingValueWidth();

                return columnWith > topMarginColumnWith ? columnWith : topMarginColumnWith;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }

            return GetNotesGridWidth();
        }

        private double GetColumnNotesRemainingValueWidth()
        {
            // Measures a six-digit sample in the value cell's font, so the column is sized for
            // counts of that length.
            return AppCommands.Instance.GetTextWidth("100000", _control.txtTypedNotesValue);
        }

        /// <summary>
        /// Width of the widest of the five usage labels, each measured in its own text block's
        /// font. On failure it falls back to the grid's ActualWidth, which is 0 before the first
        /// layout pass.
        /// </summary>
        private double GetNotesGridWidth()
        {
            try
            {
                var maxColumn1Item = Math.Max(
                    AppCommands.Instance.GetTextWidth(Resources.AccountUsage_TypedNotes, _control.txtTypedNotes),
                    AppCommands.Instance.GetTextWidth(Resources.AccountUsage_WebClips, _control.txtWebClips));
                var maxColumn2Item = Math.Max(
                    AppCommands.Instance.GetTextWidth(Resources.AccountUsage_CameraPhone, _control.txtCameraPhone),
                    AppCommands.Instance.GetTextWidth(Resources.AccountUsage_Audio, _control.txtAudio));
                var maxColumn = Math.Max(maxColumn1Item, maxColumn2Item);

                var maxColumnWidth = Math.Max(maxColumn, AppCommands.Instance.GetTextWidth(Resources.AccountUsage_HResPhotos, _control.txtPhotos));

                return maxColumnWidth;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return _control.notesGrid.ActualWidth;
        }

        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Placeholder data and disabled buttons only while the usage has not arrived:
                // loading may complete before or after Loaded.
                if (_control.DataContext == null)
                {
                    _control.DataContext = _nullData;
                    _control.btnCancel.IsEnabled = false;
                    _control.btnOk.IsEnabled = false;
                    _control.btnUpgrade.IsEnabled = false;
                }

                _control.Title = Resources.AccountInfo_Title;
                // When no quota status controller exists, the indicator keeps frame 0 and no
                // change events are received.
                _quotaStatusController = (QuotaStatusController)ExistingControllers.Instance.GetController(typeof(QuotaStatusController));
                if (_quotaStatusController != null)
                {
                    _quotaStatusController.QuotaStatusChanged += quotaStatusController_QuotaStatusChanged;
                    GetCurrentFrame_lazy();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void hlEmailAddress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hands a mailto URI to the shell, which opens the default mail handler.
                Process.Start("mailto:" + _control.txtEmailAddress.Text);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// The completion handler runs UpdateAccountUsageInfo through Invoke with the frame
        /// returned by the task.
        /// </summary>
        private void GetCurrentFrame_lazy()
        {
            var task = new QuotaStatusController.GetCurrentFrameTask(_quotaStatusController);
            task.ExecuteCompleted += task_ExecuteCompleted;
            TaskProcessorController.Instance.PushTask(task);
        }

        /// <summary>
        /// The event's integer is not used; the current frame is fetched again through a new task.
        /// </summary>
        private void quotaStatusController_QuotaStatusChanged(int obj)
        {
            try
            {
                if (_quotaStatusController != null)
                    GetCurrentFrame_lazy();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void task_ExecuteCompleted(Task arg1, TaskFinishEventArgs arg2)
        {
            try
            {
                // A null result leaves the indicator unchanged; otherwise the boxed result is cast
                // to a frame index.
                if (arg1.Result != null)
                    Invoke(new Action<int>(UpdateAccountUsageInfo), (int)arg1.Result);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // SaveSyncPanel catches its own errors, so the dialog still closes with a true
                // result if saving fails.
                SaveSyncPanel();

                _control.DialogResult = true;
                _control.Close();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _control.DialogResult = false;
                _control.Close();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void tbPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ValidateInput();
        }

        private static void btnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Upgrading uses the sync controller's current auth token.
                var token = SyncController.Instance.GetAuthToken();
                AccountDetailsManager.ProcessUpgradeAccount(token);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private static void btnForgotPassword_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // On the note service's site, as the other account links.
                Process.Start(ApplicationConstants.ForgotPasswordUri);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void LoadAccountUsageData()
        {
            try
            {
                var getAccountUsageTask = new AccountDetailsManager.AccountUsageDataTask(_manager);
                // Unlike the frame task, this one asks for its completion to be marshalled; the
                // handler still goes through Invoke.
                getAccountUsageTask.MarshalCompletedToDefaultThread = true;
                getAccountUsageTask.ExecuteCompleted += getAccountUsageTask_ExecuteCompleted;
                TaskProcessorController.Instance.PushTask(getAccountUsageTask);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void getAccountUsageTask_ExecuteCompleted(Task arg1, TaskFinishEventArgs arg2)
        {
            try
            {
                // A result of any other type is ignored, so the placeholder data and the disabled
                // buttons remain.
                var result = arg1.Result as AccountUsageData;
                if (result != null)
                {
                    Invoke(new Action<AccountUsageData>(PopulateUIWithAccountUsageData), result);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Replaces the placeholder with real data. The email link is hidden when there is no
        /// incoming address; Hidden keeps its layout space. Upgrade is enabled for privilege levels
        /// up to Premium by enum order. Negative days left show as 0, so -3 becomes 0.
        /// </summary>
        private void PopulateUIWithAccountUsageData(AccountUsageData data)
        {
            try
            {
                _control.btnCancel.IsEnabled = true;
                _control.btnOk.IsEnabled = true;
                _control.txtEmailAddressHyperLink.Visibility = string.IsNullOrEmpty(data.UserIncomingEmailAddress) ? Visibility.Hidden : Visibility.Visible;
                _control.DataContext = data;
                _control.btnUpgrade.IsEnabled = data.AccountType <= Evernote.Core.Entities.UserPrivilegeLevel.Premium;
                var numeralsFormatter = new Entities.Localization.NumeralsFormatter();
                _control.txtDaysLeft.Text = string.Format(numeralsFormatter, Resources.AccountUsage_DaysLeftInCycle, data.DaysLeft > 0 ? data.DaysLeft : 0);
                // Each of the three monthly MB labels is shifted left by half its measured text
                // width through a negative left margin. Example: "25 MB" measuring 40 gives a left
                // margin of -20. The other margins are kept.
                var typedNotesSubscriptIndentGap = TextUtils.GetTextWidth(data.Mb1Of4PerMonth + " " + Resources.AccountUsage_MB, _control.txtMb1Of4PerMonth.FlowDirection,
                                                       new Typeface(_control.txtMb1Of4PerMonth.FontFamily, _control.txtMb1Of4PerMonth.FontStyle, _control.txtMb1Of4PerMonth.FontWeight, _control.txtMb1Of4PerMonth.FontStretch), _control.txtMb1Of4PerMonth.FontSize);
                if (typedNotesSubscriptIndentGap > 0.0)
                {
                    typedNotesSubscriptIndentGap /= 2;
                    _control.txtMb1Of4PerMonth.Margin = new Thickness(-typedNotesSubscriptIndentGap, _control.txtMb1Of4PerMonth.Margin.Top, _control.txtMb1Of4PerMonth.Margin.Right, _control.txtMb1Of4PerMonth.Margin.Bottom);
                }

                typedNotesSubscriptIndentGap = TextUtils.GetTextWidth(data.Mb2Of4PerMonth + " " + Resources.AccountUsage_MB, _control.txtMb2Of4PerMonth.FlowDirection,
                                                       new Typeface(_control.txtMb2Of4PerMonth.FontFamily, _control.txtMb2Of4PerMonth.FontStyle, _control.txtMb2Of4PerMonth.FontWeight, _control.txtMb2Of4PerMonth.FontStretch), _control.txtMb2Of4PerMonth.FontSize);
                if (typedNotesSubscriptIndentGap > 0.0)
                {
                    typedNotesSubscriptIndentGap /= 2;
                    _control.txtMb2Of4PerMonth.Margin = new Thickness(-typedNotesSubscriptIndentGap, _control.txtMb2Of4PerMonth.Margin.Top, _control.txtMb2Of4PerMonth.Margin.Right, _control.txtMb2Of4PerMonth.Margin.Bottom);
                }
                typedNotesSubscriptIndentGap = TextUtils.GetTextWidth(data.Mb3Of4PerMonth + " " + Resources.AccountUsage_MB, _control.txtMb3Of4PerMonth.FlowDirection,
                                                       new Typeface(_control.txtMb3Of4PerMonth.FontFamily, _control.txtMb3Of4PerMonth.FontStyle, _control.txtMb3Of4PerMonth.FontWeight, _control.txtMb3Of4PerMonth.FontStretch), _control.txtMb3Of4PerMonth.FontSize);
                if (typedNotesSubscriptIndentGap > 0.0)
                {
                    typedNotesSubscriptIndentGap /= 2;
                    _control.txtMb3Of4PerMonth.Margin = new Thickness(-typedNotesSubscriptIndentGap, _control.txtMb3Of4PerMonth.Margin.Top, _control.txtMb3Of4PerMonth.Margin.Right, _control.txtMb3Of4PerMonth.Margin.Bottom);
                }

                // Lets the window resize its height to fit the newly bound content.
                _control.SizeToContent = SizeToContent.Height;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Example: frame 2 gives Rect(0, 44, 428, 22), the third strip of the sprite.
        /// </summary>
        private static Rect GetQuotaStatusIndicatorBrushViewbox(int frame)
        {
            return new Rect(0, frame * _frameHeight, _frameWidth, _frameHeight);
        }

        /// <summary>
        /// Each quota status change refreshes the usage figures as well as the indicator frame.
        /// </summary>
        private void UpdateAccountUsageInfo(int frame)
        {
            LoadAccountUsageData();
            UpdateQuotaStatusIndicator(frame);
        }

        private void UpdateQuotaStatusIndicator(int frame)
        {
            try
            {
                ((ImageBrush)_control.quotaStatus.Fill).Viewbox = GetQuotaStatusIndicatorBrushViewbox(frame);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// The remember checkbox is enabled only when the trimmed password is at least 6
        /// characters; otherwise it is also unchecked. Example: "  abc  " trims to a length of 3,
        /// which disables it.
        /// </summary>
        private void ValidateInput()
        {
            var password = _control.tbPassword.Password.Trim();

            _control.cbRememberPass.IsEnabled = !(string.IsNullOrEmpty(password) || password.Length < 6);

            if (!_control.cbRememberPass.IsEnabled)
                _control.cbRememberPass.IsChecked = false;
        }


        /// <summary>
        /// Fills the user name, the password and the remember flag from the application context,
        /// and records the initial password.
        /// </summary>
        private void InitSyncPanel()
        {
            try
            {
                _control.lbUserName.Text = _context.UserName;
                var password = _context.Password;
                _initalPass = password;
                _control.tbPassword.Password = password;
                _control.cbRememberPass.IsChecked = _context.StorePassword;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Writes the password into the context even when it is unchanged. Authenticate runs only
        /// when it differs from the initial value; the remember flag is then stored, and
        /// UpdateContext is called with the context.
        /// </summary>
        private void SaveSyncPanel()
        {
            try
            {
                var password = _control.tbPassword.Password;
                _context.Password = password;
                if (password != _initalPass)
                {
                    // save context and authenticate
                    SyncController.Instance.Authenticate(_context.UserName, _context.Password);
                }
                _context.StorePassword = _control.cbRememberPass.IsChecked == true;
                ApplicationController.Instance.UpdateContext(_context);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Creating the dialog yields its controller through the Controller property; the owner is
        /// set before it is shown.
        /// </summary>
        public static AccountInfoDialogController CreateDialog(Window owner)
        {
            var dialog = new AccountInfoDialog
                         {
                             Owner = owner,
                         };
            return dialog.Controller;
        }

        public bool? ShowDialog()
        {
            return _control.ShowCustomDialog();
        }
    }
}
