/*
 * Shows the current log file in a dialog that follows the file as it grows. On Loaded it reads the
 * whole file with read/write sharing, records its length, and starts a one-second timer. Each tick
 * reads only the bytes after the recorded length and posts them to the UI thread with BeginInvoke.
 * The view keeps scrolling to the end until the first ScrollChanged that the code did not cause
 * itself, which sets _userScroll. Save As writes a header plus the whole text; Copy writes the
 * same header with only the last 40 non-empty lines. CreateActivityDialog reuses an existing
 * controller, so only one such dialog exists.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Evernote.Common.Constants;
using Evernote.Common.Logging;
using Evernote.Core.NativeObjects;
using Evernote.UI.Dialogs;
using Evernote.UI.Utils;

namespace Evernote.UI.UIControllers
{
    public class ActivityLogDialogController : BaseController<ActivityDialog>
    {
        /// <summary>
        /// Example: 55 non-empty lines have the first 15 dropped before copying.
        /// </summary>
        public const int MaxClipboardLines = 40;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the text box is never
        /// touched from that handler directly.
        /// </summary>
        private Timer fileWatch;
        private ScrollViewer _viewer;
        /// <summary>
        /// Byte offset already read from the log file; each tick starts reading at this position.
        /// </summary>
        private long lastFileSize;
        private readonly string LogFilesPath;
        private readonly FileInfo LogFileInfo;
        /// <summary>
        /// Set to true by the first user scroll and not reset afterwards, which stops
        /// auto-scrolling for the rest of the dialog's life.
        /// </summary>
        private bool _userScroll;
        /// <summary>
        /// Looked up lazily inside the text box; it stays null, and is searched again on each
        /// access, until the template supplies a ScrollViewer.
        /// </summary>
        public ScrollViewer LogScrollViewer
        {
            get
            {
                if (_viewer == null)
                {
                    _viewer = VisualTreeUtils.FindVisualChild<ScrollViewer>(Control.tbLog);
                }

                return _viewer;
            }
        }

        /// <summary>
        /// Serializes timer ticks, which can overlap when a read takes longer than the interval, so
        /// two ticks cannot read from the same offset.
        /// </summary>
        private readonly object _sync = new object();
        public ActivityLogDialogController(ActivityDialog control)
            : base(control)
        {
            _userScroll = false;
            AddClickHandler(control.btnAdvanced, BtnAdvanced_Click);
            AddClickHandler(control.btnSaveAs, BtnSaveAs_Click);
            AddClickHandler(control.btnCopyToClipboard, BtnCopyToClipboard_Click);
            AddLoadedHandler(control, Loaded);
            control.Closing += control_Closing;
            LogFilesPath = GlobalWrapper.GetCurrentLogFilePath();
            LogFileInfo = new FileInfo(LogFilesPath);
        }

        private void control_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // The owner is cleared so that ShowDialog treats the next call as a fresh show and
                // assigns an owner again.
                Control.Closing -= control_Closing;
                Control.Owner = null;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void Loaded(object sender, RoutedEventArgs args)
        {
            try
            {
                LogFileInfo.Refresh();
                string logContent = null;
                if (LogFileInfo.Exists)
                {
                    // The file length becomes the starting offset for the timer's incremental
                    // reads.
                    lastFileSize = LogFileInfo.Length;

                    // ReadWrite sharing lets the logger keep writing while the file is read.
                    using (var fs = new FileStream(LogFilesPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var sr = new StreamReader(fs, Encoding.UTF8))
                        logContent = sr.ReadToEnd();
                }

                if (!string.IsNullOrEmpty(logContent))
                {
                    AppendLogString(logContent, false);
                    Control.tbLog.ScrollToEnd();
                }
                else
                {
                    Control.btnSaveAs.IsEnabled = false;
                    Control.btnCopyToClipboard.IsEnabled = false;
                }

                fileWatch = new Timer(1000.0);
                fileWatch.Elapsed += FileWatch_Elapsed;
                fileWatch.Start();
                // Attaching at ApplicationIdle lets the scroll changes from the initial
                // ScrollToEnd and layout pass first, so they are not taken as user scrolling.
                Action subscribe = SubscribeOnScrolling;
                BeginInvoke(subscribe, DispatcherPriority.ApplicationIdle);

            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void FileWatch_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                LogFileInfo.Refresh();
                // Checked again under the lock, since another tick may have consumed the change in
                // the meantime.
                if (LogFileInfo.Exists && lastFileSize != LogFileInfo.Length)
                {
                    lock (_sync)
                    {
                        LogFileInfo.Refresh();
                        if (lastFileSize != LogFileInfo.Length)
                        {
                            string data = null;
                            using (var fs = new FileStream(LogFilesPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                // Only the bytes after the last offset are decoded. Example: an
                                // offset of 2048 and a length of 2300 reads 252 bytes.
                                fs.Position = lastFileSize;
                                using (var sr = new StreamReader(fs, Encoding.UTF8))
                                    data = sr.ReadToEnd();
                            }
                            var appendLogString = new Action<string, bool>(AppendLogString);
                            // Appending is posted to the dispatcher, and the offset moves to the
                            // length read by this tick.
                            BeginInvoke(appendLogString, data, true);
                            lastFileSize = LogFileInfo.Length;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
        /// <summary>
        /// Attaches only while the user has not scrolled; after that, following is off for good.
        /// </summary>
        public void SubscribeOnScrolling()
        {
            try
            {
                if (!_userScroll && LogScrollViewer != null)
                {
                    LogScrollViewer.ScrollChanged += LogScrollViewer_ScrollChanged;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
        public void UnSubscribeOnScrolling()
        {
            try
            {
                if (!_userScroll && LogScrollViewer != null)
                {
                    LogScrollViewer.ScrollChanged -= LogScrollViewer_ScrollChanged;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }


        /// <summary>
        /// The first scroll change seen while attached is treated as the user's: the handler
        /// detaches itself and auto-follow stops.
        /// </summary>
        private void LogScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                var viewer = (ScrollViewer)sender;
                viewer.ScrollChanged -= LogScrollViewer_ScrollChanged;
                _userScroll = true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        public override void Dispose()
        {
            try
            {
                // Stops the timer before the base disposal so that no tick posts further appends.
                fileWatch.Stop();
                fileWatch.Dispose();
                base.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void AppendLogString(string str, bool scrollWithSubscribe)
        {
            try
            {
                // Posted appends can arrive after the dialog closes; this check drops them.
                if (Disposed || IsShuttingDown)
                    return;
                double previousOffset = 0;
                if (LogScrollViewer != null)
                {
                    // A viewer at the bottom is recorded as the current extent height, marking
                    // "was at the end"; otherwise the current offset is kept.
                    previousOffset = LogScrollViewer.VerticalOffset == LogScrollViewer.ScrollableHeight
                        ? LogScrollViewer.ExtentHeight
                        : LogScrollViewer.VerticalOffset;
                }

                Control.tbLog.Text += str;

                if (!Control.btnSaveAs.IsEnabled && !string.IsNullOrEmpty(str))
                {
                    Control.btnSaveAs.IsEnabled = true;
                    Control.btnCopyToClipboard.IsEnabled = true;
                }

                if (scrollWithSubscribe)
                {
                    ScrollToEndIfNeed(previousOffset);
                }

            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// While following, the handler is detached so the programmatic scroll is not taken as the
        /// user's, and it is reattached in finally even if scrolling throws. After a user scroll,
        /// the view follows only when previousOffset still equals the extent height.
        /// </summary>
        private void ScrollToEndIfNeed(double previousOffset)
        {
            if (_userScroll == false)
            {
                if (LogScrollViewer != null)
                    LogScrollViewer.ScrollChanged -= LogScrollViewer_ScrollChanged;
                try
                {
                    if (LogScrollViewer != null)
                        LogScrollViewer.ScrollToVerticalOffset(previousOffset);
                    Control.tbLog.ScrollToEnd();
                }
                finally
                {
                    SubscribeOnScrolling();
                }
            }
            else if (LogScrollViewer != null)
            {
                if (previousOffset == LogScrollViewer.ExtentHeight)
                    LogScrollViewer.ScrollToBottom();
            }
        }

        #region event handlers


        private void BtnAdvanced_Click(object sender, RoutedEventArgs args)
        {
        }

        private void BtnCopyToClipboard_Click(object sender, RoutedEventArgs args)
        {
            try
            {
                Clipboard.SetText(PrepareContentsToStore(true), TextDataFormat.Text);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void BtnSaveAs_Click(object sender, RoutedEventArgs args)
        {
            try
            {
                using (var dialog = new System.Windows.Forms.SaveFileDialog())
                {
                    dialog.AutoUpgradeEnabled = true;
                    dialog.OverwritePrompt = true;
                    dialog.Filter = "(*.log)|*.log";
                    // Example name shape: evernote_<version>(<revision>)_<yyyyMMdd>.log.
                    dialog.FileName = string.Format("evernote_{0}_{1}.log", string.Format("{0}({1})", ApplicationConstants.Instance.Version, ApplicationConstants.Instance.Revision), DateTime.Now.ToString("yyyyMMdd"));
                    // The file is written in FileOk, after the dialog has accepted the name and
                    // any overwrite prompt.
                    dialog.FileOk += dialog_FileOk;
                    dialog.ShowDialog(GetParentIWin32Window());
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void dialog_FileOk(object sender, CancelEventArgs e)
        {
            try
            {
                var saveFileDialog = (System.Windows.Forms.SaveFileDialog)sender;
                File.WriteAllText(saveFileDialog.FileName, PrepareContentsToStore(false), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        #endregion

        /// <summary>
        /// Header of version, OS, user name, or "[NOT_LOGGED_IN]" when it is empty, memory use and
        /// the log's UTC creation time, then a blank line and the log text. For the clipboard, the
        /// text is split on newlines, with empty lines dropped, and only the last MaxClipboardLines
        /// are rejoined.
        /// </summary>
        private string PrepareContentsToStore(bool prepareForClipBoard)
        {
            var sb = new StringBuilder();
            sb.Append(Logger.Instance.GetVersionString());
            sb.Append(Environment.NewLine);
            sb.Append(Logger.OSVersion);
            sb.Append(Environment.NewLine);
            var userName = Controllers.ApplicationController.Instance.CurrentContext.UserName;
            userName = string.IsNullOrEmpty(userName) ? "[NOT_LOGGED_IN]" : userName;
            sb.Append("UserName:");
            sb.Append(userName);
            sb.Append(Environment.NewLine);
            sb.Append(Logger.Instance.GetMemoryUsageString());
            sb.Append(Environment.NewLine);
            
            var logFilePath = GlobalWrapper.GetCurrentLogFilePath();
            if (!string.IsNullOrEmpty(logFilePath) && File.Exists(logFilePath))
            {
                var logFile = new FileInfo(logFilePath);
                sb.Append("Log created at: ");
                sb.Append(logFile.CreationTimeUtc);
                sb.Append(Environment.NewLine);
            }
            sb.Append(Environment.NewLine);
            
            var logText = Control.tbLog.Text;
            if (prepareForClipBoard)
            {
                var allLogLines = logText.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                if (allLogLines.Length > MaxClipboardLines)
                {
                    var countToRemove = allLogLines.Length - MaxClipboardLines;
                    if (countToRemove > 0)
                        logText = string.Join(Environment.NewLine, allLogLines.Skip(countToRemove).ToArray());
                }
            }

            sb.Append(logText);
            return sb.ToString();
        }

        /// <summary>
        /// Returns the existing controller when there is one, restoring its window if it is
        /// minimized; otherwise creates a new dialog.
        /// </summary>
        public static ActivityLogDialogController CreateActivityDialog()
        {
            var controller = ExistingControllers.Instance.GetController<ActivityLogDialogController>();
            if (controller == null)
            {
                var dialog = new ActivityDialog();
                controller = dialog.Controller;
            }
            else if (controller.Control != null && controller.Control.WindowState == WindowState.Minimized)
            {
                controller.Control.WindowState = WindowState.Normal;
            }

            return controller;
        }

        public void ShowDialog(Window owner)
        {
            try
            {
                _control.btnSaveAs.Focus();
                // A null owner means the window is not shown yet; later calls only bring it to the
                // front.
                if (_control.Owner == null)
                {
                    _control.Owner = owner;
                    _control.Show();
                }
                _control.Activate();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
    }
}
