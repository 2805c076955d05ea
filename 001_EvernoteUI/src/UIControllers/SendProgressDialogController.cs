/*
 * Shows an indeterminate progress dialog while MailNotesManager sends notes by e-mail, and keeps
 * the user from closing it until the send ends. StartSend stores the message data and shows the
 * dialog; its first visibility change hands Send to BeginInvoke, which calls SendNotes. Manager
 * events and the database-close event are passed through Invoke or BeginInvoke to MailLog and
 * MailFinished, which update the title or call Finish and raise Progress or ProcessingFinish. A
 * window hook added once the native window exists greys out the system Close item and swallows
 * WM_CLOSE until Finish sets allowClosing.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Evernote.Common.Logging;
using Evernote.Core.Managers;
using Evernote.UI.Dialogs;
using Evernote.UI.Entities.Localization;
using Evernote.UI.Properties;
using Evernote.UI.Entities;

namespace Evernote.UI.UIControllers
{
    public class SendProgressDialogController : ProgressDialogController
    {
        #region Fields

        /// <summary>
        /// Win32 values for EnableMenuItem and for the two messages handled in HwndSourceHook.
        /// </summary>
        const uint MF_BYCOMMAND = 0x00000000;
        const uint MF_GRAYED = 0x00000001;
        const uint SC_CLOSE = 0x0000F060;

        const int WM_SHOWWINDOW = 0x00000018;
        const int WM_CLOSE = 0x0010;

        MailNotesManager _manager;
        int _notesCount;
        int _valueOfSend;
        string _name;
        string _emails;
        bool? _isSendToCC;
        string _subject;
        string _body;
        int[] _uids;

        /// <summary>
        /// Stays false until Finish, so the hook blocks every close request before that; Finish
        /// sets it before calling the base so its own close gets through.
        /// </summary>
        bool allowClosing;

        #endregion

        public event Action<MailStatus, int> Progress;
        /// <summary>
        /// Declares its own ProcessingFinish carrying the mail status and the SendNotes result; the
        /// base class event of the same name, raised on dialog close, is a separate event.
        /// </summary>
        public event Action<MailStatus, int> ProcessingFinish;

        public SendProgressDialogController(ProgressDialog control)
            : base(control)
        {
            control.SourceInitialized += control_SourceInitialized;
        }

        #region Methods

        [DllImport("user32.dll")]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        public override void Dispose()
        {
            // Unsubscribing from Facade and the manager keeps them from calling into a disposed
            // controller.
            Facade.OnAfterDatabaseClose -= Facade_OnAfterDatabaseClose;
            if (_manager != null)
            {
                _manager.MailFinished -= MailNotesManager_MailFinished;
                _manager.MailLog -= MailNotesManager_MailLog;
                _manager.MailStarted -= _manager_MailStarted;
                _manager = null;
            }
            base.Dispose();
        }

        public override void Finish()
        {
            allowClosing = true;
            base.Finish();
        }

        private IntPtr HwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_CLOSE:
                    if (!allowClosing)
                    {
                        // Marking the message handled stops default processing, so the window
                        // stays open.
                        handled = true;
                    }
                    break;

                case WM_SHOWWINDOW:
                    IntPtr sysMenuHandle = GetSystemMenu(hwnd, false);
                    if (sysMenuHandle != IntPtr.Zero)
                    {
                        // Done each time the window is shown, so the Close item of the system menu
                        // is greyed whenever it appears.
                        EnableMenuItem(sysMenuHandle, SC_CLOSE, MF_GRAYED);
                    }
                    break;
            }
            return IntPtr.Zero;
        }

        void control_SourceInitialized(object sender, EventArgs e)
        {
            try
            {
                // The hook can only be added once the native window exists, hence
                // SourceInitialized; unhooking the handler keeps it to a single hook.
                _control.SourceInitialized -= control_SourceInitialized;

                var source = PresentationSource.FromVisual(_control) as HwndSource;
                if (source != null)
                {
                    source.AddHook(HwndSourceHook);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        public void SetManager(MailNotesManager manager)
        {
            _manager = manager;
            _manager.MailFinished += MailNotesManager_MailFinished;
            _manager.MailLog += MailNotesManager_MailLog;
            _manager.MailStarted += _manager_MailStarted;
            // A closed database ends the dialog the same way a finished send does.
            Facade.OnAfterDatabaseClose += Facade_OnAfterDatabaseClose;
        }

        void Facade_OnAfterDatabaseClose()
        {
            try
            {
                Invoke(new Action<int>(MailFinished), 100);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        void _manager_MailStarted()
        {
            try
            {
                Invoke(new Action<string>(MailLog), string.Empty);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                OnInvokeException(ex);
            }
        }

        void MailNotesManager_MailLog(int arg1, string arg2)
        {
            try
            {
                // BeginInvoke does not wait for the title update; a null log text becomes an empty
                // string.
                BeginInvoke(new Action<string>(MailLog), arg2 ?? string.Empty);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                OnInvokeException(ex);
            }
        }

        void MailLog(string status)
        {
            try
            {
                if (Disposed || IsShuttingDown)
                {
                    return;
                }

                // A missing manager or an OK status means the send is over: the dialog closes and
                // Progress reports the stored SendNotes result.
                if ((_manager == null) || (_manager.MailStatus == MailStatus.OK))
                {
                    Finish();
                    if (Progress != null)
                    {
                        Progress(MailStatus.OK, _valueOfSend);
                    }
                }
                else
                {
                    string info;
                    if (_manager.MailStatus == MailStatus.Complete || _manager.MailStatus == MailStatus.NotesSent)
                    {
                        var format = new NumeralsFormatter();
                        // One note shows its title and several show the count, formatted with
                        // NumeralsFormatter; _notesCount comes from the uid array given to
                        // StartSend.
                        info = _notesCount == 1
                                   ? Resources.EmailNoteDialog_DefaultSubjectFormat(_name)
                                   : string.Format(format, Resources.EmailNoteDialog_DefaultSubjectMulti, _notesCount);
                    }
                    else
                    {
                        // The key is "EmailNoteDialog_" followed by the status enum member's name;
                        // ResourceManager returns null for a missing key, and SetTitle turns that
                        // into an empty title.
                        info = Resources.ResourceManager.GetString("EmailNoteDialog_" + _manager.MailStatus);
                    }
                    UpdateStatus(info);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                OnInvokeException(ex);
            }
        }

        void MailNotesManager_MailFinished(int sent)
        {
            try
            {
                BeginInvoke(new Action<int>(MailFinished), sent);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                OnInvokeException(ex);
            }
        }

        void MailFinished(int sent)
        {
            try
            {
                if (Disposed || IsShuttingDown)
                {
                    return;
                }

                // Finish runs before the event so allowClosing is already set and the dialog is
                // closing when subscribers see the final status.
                Finish();

                if (ProcessingFinish != null)
                {
                    ProcessingFinish(_manager.MailStatus, _valueOfSend);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                OnInvokeException(ex);
            }
        }

        public void StartSend(string noteTitle, string emails, bool? isSendToCC, string subject, string body, int[] uids)
        {
            _name = noteTitle;
            _notesCount = uids.Length;
            _emails = emails;
            _isSendToCC = isSendToCC;
            _subject = subject;
            _body = body;
            _uids = uids;
            // With the bar indeterminate, base UpdateProgress never sets its value while sending.
            Control.Progress.IsIndeterminate = true;
            Control.IsVisibleChanged += Control_IsVisibleChanged;
            Invoke(new RetAction<bool?>(Control.ShowCustomDialog));
        }

        void Control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                Control.IsVisibleChanged -= Control_IsVisibleChanged;
                Action act = Send;
                BeginInvoke(act);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void Send()
        {
            try
            {
                // Only an explicit true copies the user's own address; null or false leaves the
                // copy field empty.
                string cc = _isSendToCC == true ? Facade.CurrentENBase.GetUserEmailAddress : string.Empty;

                // The result is kept and later reported through Progress and ProcessingFinish.
                _valueOfSend = _manager.SendNotes(_emails, cc, _subject, _body, _uids);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                OnInvokeException(ex);
            }
        }

        #endregion
    }
}
