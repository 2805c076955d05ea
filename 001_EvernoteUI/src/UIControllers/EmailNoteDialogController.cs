/*
 * Runs the dialog that emails one or more notes. An EmailNote holding the note ids and the last
 * used address is bound to the window, and every edit of the To field or click of the Cc box
 * re-checks the addresses to enable Send. On Send it first gets a password if the current context
 * has none, then passes the addresses, Cc flag, subject, body and note ids to a send-progress
 * controller backed by a MailNotesManager that is created once and reused. Progress and finish
 * callbacks queue a failure, missing-password or success message box. When that box closes, its
 * tag, its result and the send value kept in the dialog's Tag decide whether the manager marks the
 * send done or for later. The dialog also closes itself when a listed note or its notebook is
 * deleted, when the database closes or when the owner window closes, and it follows the owner's
 * visibility; call CreateDialog, then Show.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Evernote.Common.Constants;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.Core.Helpers;
using Evernote.Core.Managers;
using Evernote.UI.Controllers;
using Evernote.UI.Controls;
using Evernote.UI.Dialogs;
using Evernote.UI.Entities;
using Evernote.UI.Entities.Localization;
using Evernote.UI.Properties;

namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// Controller for one email dialog; it owns the MailNotesManager it creates and disposes it in
    /// Dispose.
    /// </summary>
    public class EmailNoteDialogController : BaseController<EmailNoteDialog>
    {
        /// <summary>
        /// Captured once at construction from ApplicationContext.LastEmailAddress and copied into
        /// the bound EmailNote.
        /// </summary>
        readonly string _emailAddress;

        /// <summary>
        /// Bound as the window's DataContext; its Notes array is the list of note uids being sent,
        /// set by CreateDialog.
        /// </summary>
        readonly EmailNote _emailNote;

        private string _noteTitle;

        readonly Regex _emailValidator = new Regex(@"^[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+(\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+)*@[A-Za-z0-9-]+(\.[A-Za-z0-9-]+)*\.([A-Za-z]{2,})$",
                                                   RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Null until the first confirmed send, which builds it from the context's user name and
        /// password at that moment; later sends reuse it.
        /// </summary>
        private MailNotesManager _mailNotesManager;

        /// <summary>
        /// The result message box currently shown; Control_Closed clears it in its finally block,
        /// and closing the dialog closes it.
        /// </summary>
        private MessageBoxController _boxController;

        /// <summary>
        /// Progress controller of the latest send; a new send finishes the previous one first.
        /// </summary>
        private SendProgressDialogController _controller;

        /// <summary>
        /// Set by CreateDialog; Show hooks its Closed and IsVisibleChanged events and Closing
        /// unhooks the visibility one.
        /// </summary>
        internal Window OwnerWindow { get; set; }

        public EmailNoteDialogController(EmailNoteDialog control)
            : base(control)
        {
            _emailAddress = ApplicationContext.LastEmailAddress;
            _emailNote = new EmailNote();
            _emailNote.EmailAddress = _emailAddress;
            // The DataContext must be set before any binding reads EmailAddress or Notes.
            _control.DataContext = _emailNote;

            AddClickHandler(_control.btnSend, btnSend_Click);
            AddClickHandler(_control.chbCc, chbCc_Click);
            // Preview events let the triple-click handler see the click before the TextBox handles
            // it.
            AddHandler(_control.txtTo, UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(txt_MouseDown));
            AddHandler(_control.txtSubject, UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(txt_MouseDown));
            AddHandler(_control.txtTo, TextBoxBase.TextChangedEvent, new RoutedEventHandler(txtTo_TextChanged));
            AddHandler(_control, UIElement.PreviewKeyDownEvent, new KeyEventHandler(_control_PreviewKeyDown));
            AddHandler(_control.txtBody, UIElement.PreviewKeyDownEvent, new KeyEventHandler(txtBody_PreviewKeyDown));
            _control.Closing += new CancelEventHandler(_control_Closing);
            _control.Activated += (_control_Activated);
            // These three subscriptions are on long-lived objects and are removed again in
            // Dispose.
            NoteController.Instance.NoteDeleted += Instance_NoteDeleted;
            NotebookController.Instance.NotebookListChanged += Instance_NotebookListChanged;
            Facade.OnAfterDatabaseClose += Facade_OnAfterDatabaseClose;
        }

        void txtBody_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Shift+Tab out of the body is sent straight to the Cc check box instead of the
                // default tab order.
                if (e.Key == Key.Tab && ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift))
                {
                    _control.chbCc.Focus();
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Each time this dialog is activated, the first registered password dialog is brought to
        /// the front if it has no owner and is not closing, so the password prompt is not buried
        /// under this window.
        /// </summary>
        static void _control_Activated(object sender, EventArgs e)
        {
            try
            {
                List<PasswordDialogController> logonDialogControllers = ExistingControllers.Instance.GetControllers<PasswordDialogController>();

                if (logonDialogControllers != null && logonDialogControllers.Count > 0 && logonDialogControllers[0].Control.Owner == null && !logonDialogControllers[0].Control.IsClosing)
                {
                    logonDialogControllers[0].Control.Activate();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        void _control_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Escape closes from any control in the window; the close still passes through
                // _control_Closing.
                if (e.Key == Key.Escape)
                {
                    _control.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        static void txt_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // ClickCount 3 is a triple-click, which selects the whole field.
                if (e.ClickCount == 3)
                {
                    var box = (TextBox) sender;
                    box.SelectAll();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Keeps this dialog and its owned windows in step with the owner window's visibility.
        /// </summary>
        void EmailNoteDialogController_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                var window = (Window)sender;
                if (window != null)
                    SetVisibility(window.Visibility);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Applies the visibility to the dialog; when it becomes visible, owned CustomDialogs are
        /// re-shown through ShowCustomDialog queued at ApplicationIdle, and other owned windows
        /// just take the same visibility.
        /// </summary>
        void SetVisibility(Visibility visibility)
        {
            try
            {
                if (_control != null)
                {
                    _control.Visibility = visibility;
                    foreach (Window window in _control.OwnedWindows)
                    {
                        if (_control.Visibility == Visibility.Visible && window is CustomDialog)
                        {
                            SafelyInvoker.BeginInvoke(window.Dispatcher, new RetAction<bool?>(((CustomDialog)window).ShowCustomDialog), DispatcherPriority.ApplicationIdle);
                        }
                        else
                        {
                            window.Visibility = _control.Visibility;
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
        /// Runs when the owner window closes; Collapsed is not Hidden, so _control_Closing does not
        /// cancel the following Close.
        /// </summary>
        void EmailNoteDialogController_Closed(object sender, EventArgs e)
        {
            try
            {
                SetVisibility(Visibility.Collapsed);
                if (_control != null)
                {
                    _control.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// A non-null Tag here is the send value stored by a failure or missing-password box, so
        /// that send is marked done before the dialog is closed.
        /// </summary>
        void Facade_OnAfterDatabaseClose()
        {
            try
            {
                if (_control != null)
                {
                    int sendValue;
                    if (_control.Tag != null && int.TryParse(_control.Tag.ToString(), out sendValue))
                    {
                        _mailNotesManager.SendDone(sendValue);
                    }
                    _control.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Closes the dialog on the dispatcher as soon as any deleted note is among the notes being
        /// sent; one match is enough, hence the break.
        /// </summary>
        void Instance_NoteDeleted(IEnumerable<Note> notes, NoteController.DeleteNotesReason reason)
        {
            try
            {
                foreach (Note note in notes)
                {
                    if (_emailNote.Notes.Contains(note.Uid))
                    {
                        SafelyInvoker.Invoke(_control.Dispatcher, _control.Close);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Only deletions count; for a deleted notebook each of its note uids is checked against
        /// the notes being sent.
        /// </summary>
        private void Instance_NotebookListChanged(NotebookListChangedEventArgs obj)
        {
            try
            {
                if (obj.ChangeReason == NotebookListChangedReason.Deleted)
                {
                    var notebookNotes = obj.Notebook.Notes;
                    foreach (int noteUid in notebookNotes)
                    {
                        if (_emailNote.Notes.Contains(noteUid))
                        {
                            SafelyInvoker.Invoke(_control.Dispatcher, _control.Close);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        void chbCc_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ValidateInput();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Closing is cancelled while the dialog is Hidden, which SetVisibility sets when the owner
        /// is hidden; otherwise the Cc choice and address are saved to ApplicationContext for the
        /// next dialog, and any open result box and progress dialog are ended.
        /// </summary>
        void _control_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                e.Cancel = (_control.Visibility == Visibility.Hidden);

                if (e.Cancel)
                {
                    return;
                }
                if (OwnerWindow != null)
                {
                    OwnerWindow.IsVisibleChanged -= EmailNoteDialogController_IsVisibleChanged;
                }
                ApplicationContext.CcEmailCheck = _control.chbCc.IsChecked.Value;
                ApplicationContext.LastEmailAddress = _emailNote.EmailAddress;
                if (_boxController != null)
                {
                    _boxController.Control.Close();
                }

                if (_controller != null)
                {
                    _controller.Finish();
                }

            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Detaches from the singleton events so they stop calling into this controller, then
        /// disposes the manager if a send created one.
        /// </summary>
        public override void Dispose()
        {
            NoteController.Instance.NoteDeleted -= Instance_NoteDeleted;
            NotebookController.Instance.NotebookListChanged -= Instance_NotebookListChanged;
            Facade.OnAfterDatabaseClose -= Facade_OnAfterDatabaseClose;
            if (null != _mailNotesManager)
            {
                _mailNotesManager.Dispose();
                _mailNotesManager = null;
            }
            base.Dispose();
        }

        void txtTo_TextChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                ValidateInput();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Send is enabled only when every address in To passes GetEmailString.
        /// </summary>
        void ValidateInput()
        {
            string str;
            bool flag = GetEmailString(out str);
            _control.btnSend.IsEnabled =  flag;
        }

        public bool GetEmailString(out string emails)
        {
            emails = null;
            string strTo = _control.txtTo.Text;
            if (string.IsNullOrEmpty(strTo))
            {
                return false;
            }

            string[] emailArray = strTo.Split(ApplicationConstants.EmailDelimiters, StringSplitOptions.RemoveEmptyEntries);
            if (emailArray.Length == 0)
            {
                return false;
            }
            var dest = new StringBuilder();
            for (int j = 0; j < emailArray.Length; j++)
            {
                string address = emailArray[j];
                if (address != null) address = address.Trim();
                if (string.IsNullOrEmpty(address))
                {
                    continue;
                }
                if (_emailValidator.IsMatch(address))
                {
                    dest.Append(address + ";");
                }
                else
                {
                    return false;
                }
            }
            if (dest.Length == 0)
            {
                return false;
            }
            // Drops the trailing ";" added after the last address.
            emails = dest.ToString(0, dest.Length - 1);
            return emails.Length > 0;
        }

        void btnSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ApplicationContext context = ApplicationController.Instance.CurrentContext;
                // With no password stored in the context, the send continues in
                // Instance_ResultEmailObtainPassword once the password command answers; removing
                // before adding keeps a single subscription across repeated clicks.
                if (string.IsNullOrEmpty(context.Password))
                {
                    AppCommands.Instance.ResultEmailObtainPassword -= Instance_ResultEmailObtainPassword;
                    AppCommands.Instance.ResultEmailObtainPassword += Instance_ResultEmailObtainPassword;
                    AppCommands.Instance.EmailObtainPassword();
                }
                else
                {
                    Instance_ResultEmailObtainPassword(true);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Performs the actual send once a password is available; a false result does nothing.
        /// </summary>
        void Instance_ResultEmailObtainPassword(bool result)
        {
            try
            {
                if (result)
                {
                    AppCommands.Instance.ResultEmailObtainPassword -= Instance_ResultEmailObtainPassword;
                    if (_controller != null)
                    {
                        // Any earlier progress dialog is finished before a new one is created.
                        _controller.Finish();
                    }
                    _controller = null;
                    try
                    {
                        string emailString;
                        // Validation runs again here because the To text may have changed since
                        // the Send button was enabled.
                        if (!GetEmailString(out emailString))
                        {
                            Logger.Instance.Debug("SendMail: To string didn't pass validation");
                            return;
                        }
                        _controller = (SendProgressDialogController)ProgressDialogController.CreateProgressDialog(_control, ProgressDialogType.SendEmail);
                        _controller.IsIndeterminate = true;
                        // The manager keeps the credentials from its first creation for later
                        // sends.
                        if (_mailNotesManager == null)
                        {
                            string login = ApplicationController.Instance.CurrentContext.UserName;
                            string password = ApplicationController.Instance.CurrentContext.Password;
                            _mailNotesManager = new MailNotesManager(Facade, login, password);
                        }
                        _controller.SetManager(_mailNotesManager);
                        _controller.InvokeException += controller_InvokeException;
                        _controller.Progress += controller_Progress;
                        _controller.ProcessingFinish += controller_ProcessingFinish;
                        _controller.StartSend(_noteTitle, emailString, _control.chbCc.IsChecked, _control.txtSubject.Text, _control.txtBody.Text, _emailNote.Notes);
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Error(ex);
                    }
                    finally
                    {
                        // The handlers are removed as soon as StartSend returns, on success or
                        // failure, so events from this progress controller reach this dialog only
                        // during the StartSend call.
                        if (_controller != null)
                        {
                            _controller.InvokeException -= controller_InvokeException;
                            _controller.Progress -= controller_Progress;
                            _controller.ProcessingFinish -= controller_ProcessingFinish;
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
        /// Stores the send value in the owner's Tag (always this dialog, given the callers) for
        /// Control_Closed and the database-close handler, and tags the box Failed.
        /// </summary>
        void EmailFailedMessageBox(Window owner, string errorMessage, int sendValue)
        {
            try
            {
                owner.Tag = sendValue;
                _boxController = MessageBoxController.EmailFailedMessageBox(owner, errorMessage);
                _boxController.DisableCloseHideWindow = true;
                _boxController.Control.Loaded += Control_Loaded;
                _boxController.Control.Closed += Control_Closed;
                _boxController.Control.Tag = MailStatus.Failed;
                _boxController.ShowDialog();
            }
            catch (Exception ex)
            {
                _boxController = null;
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// This box gets no MailStatus tag, so Control_Closed handles it as the untagged case.
        /// </summary>
        void EmailMissPasswordMessageBox(Window owner, int sendValue)
        {
            try
            {
                owner.Tag = sendValue;
                _boxController = MessageBoxController.EmailMissPasswordMessageBox(_control, Resources.EmailNoteDialog_DontSetPassword);
                _boxController.DisableCloseHideWindow = true;
                _boxController.Control.Loaded += Control_Loaded;
                _boxController.Control.Closed += Control_Closed;
                _boxController.ShowDialog();
            }
            catch (Exception ex)
            {
                _boxController = null;
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// The success box is tagged Successful and stores no send value, because SendDone already
        /// ran in controller_ProcessingFinish.
        /// </summary>
        void EmailSuccessMessageBox(Window owner, int countNotes)
        {
            try
            {
                _boxController = MessageBoxController.EmailSuccessMessageBox(owner, countNotes);
                _boxController.DisableCloseHideWindow = true;
                _boxController.Control.Loaded += Control_Loaded;
                _boxController.Control.Closed += Control_Closed;
                _boxController.Control.Tag = MailStatus.Successful;
                _boxController.ShowDialog();
            }
            catch (Exception ex)
            {
                _boxController = null;
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// On failure, the text comes from the resource named "EmailNoteDialog_" plus the manager's
        /// SyncMsg; on success, the send is marked done first and the box shows the number of
        /// notes. Each box is queued with BeginInvoke instead of shown inside the callback.
        /// </summary>
        void controller_ProcessingFinish(MailStatus arg1, int arg2)
        {
            try
            {
                if (arg1 == MailStatus.Failed)
                {
                    string errorMessage = Resources.ResourceManager.GetString(@"EmailNoteDialog_" + _mailNotesManager.SyncMsg);
                    BeginInvoke(new Action<Window, string, int>(EmailFailedMessageBox), _control, errorMessage, arg2);
                }
                else
                {
                    _mailNotesManager.SendDone(arg2);
                    BeginInvoke(new Action<Window, int>(EmailSuccessMessageBox), _control, _emailNote.Notes.Length);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Handles closing of any of the three result boxes; the status comes from the box's Tag.
        /// </summary>
        void Control_Closed(object sender, EventArgs e)
        {
            try
            {
                var window = (Window)sender;
                window.Closed -= Control_Closed;
                var mailStatus = window.Tag as MailStatus?;
                // True for every status except Successful, so success skips straight to the
                // cleanup below.
                if (mailStatus == MailStatus.Failed || mailStatus != MailStatus.Successful)
                {
                    MessageBoxResult result = _boxController.Control.Result;
                    // The send value stored by the box-showing method is read and cleared, so the
                    // database-close handler will not handle it again.
                    int sendValue = (int)_control.Tag;
                    _control.Tag = null;
                    if (result != MessageBoxResult.Cancel)
                    {
                        // Failed: a non-Cancel answer queues the send for later and closes the
                        // dialog, while Cancel returns with the dialog still open. Untagged: a
                        // non-Cancel answer marks the send done and returns, while Cancel queues
                        // it for later and closes.
                        if (mailStatus == MailStatus.Failed)
                        {
                            _mailNotesManager.SendLater(sendValue);
                        }
                        else
                        {
                            _mailNotesManager.SendDone(sendValue);
                            return;
                        }
                    }
                    else
                    {
                        if (mailStatus == MailStatus.Failed)
                        {
                            return;
                        }
                        _mailNotesManager.SendLater(sendValue);
                    }
                }

                // Cleanup: stops listening for database close and password results, then closes
                // the dialog if it is still visible.
                Facade.OnAfterDatabaseClose -= Facade_OnAfterDatabaseClose;
                AppCommands.Instance.ResultEmailObtainPassword -= Instance_ResultEmailObtainPassword;
                if (_control.Visibility == Visibility.Visible)
                {
                    _control.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            finally
            {
                _boxController = null;
                
            }
        }

        /// <summary>
        /// Fires once per box because the handler removes itself; it subscribes to database close
        /// while the box is up.
        /// </summary>
        void Control_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var window = (Window)sender;
                window.Loaded -= Control_Loaded;
                Facade.OnAfterDatabaseClose += Facade_OnAfterDatabaseClose;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        void controller_Progress(MailStatus arg1, int arg2)
        {
            try
            {
                // A Failed status during progress is treated as a missing password and gets its
                // own box.
                if (arg1 == MailStatus.Failed)
                {
                    BeginInvoke(new Action<Window, int>(EmailMissPasswordMessageBox), _control, arg2);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// When the progress dialog reports an exception, it is detached and closed, and the email
        /// dialog is closed as well.
        /// </summary>
        void controller_InvokeException(ProgressDialog arg1, Exception arg2)
        {
            if (arg1 != null)
            {
                arg1.Controller.InvokeException -= controller_InvokeException;
                arg1.Close();
                if (null != _control)
                {
                    _control.Close();
                }

            }
        }

        /// <summary>
        /// The nested initializer writes the note ids into the EmailNote and the owner onto the
        /// controller reached through the new window's Controller property; the dialog is not shown
        /// until Show is called.
        /// </summary>
        public static EmailNoteDialogController CreateDialog(Window owner, int[] notes)
        {
            var window = new EmailNoteDialog
                             {
                                 Controller =
                                     {
                                         _emailNote =
                                             {
                                                 Notes =
                                                     notes
                                             },
                                         OwnerWindow = owner
                                     }
                             };
            return window.Controller;
        }

        public void Show()
        {
            if (OwnerWindow != null)
            {
                // Removing before adding keeps one subscription if Show is called more than once.
                OwnerWindow.Closed -= EmailNoteDialogController_Closed;
                OwnerWindow.Closed += EmailNoteDialogController_Closed;
                OwnerWindow.IsVisibleChanged -= EmailNoteDialogController_IsVisibleChanged;
                OwnerWindow.IsVisibleChanged += EmailNoteDialogController_IsVisibleChanged;
            }

            var formatter = new NumeralsFormatter();
            // A title is looked up only for a single note; with several notes _noteTitle stays
            // null and is passed to StartSend that way.
            if (_emailNote.Notes.Length == 1)
            {
                _noteTitle = Facade.CurrentENBase.GetDisplayName(_emailNote.Notes[0]);
            }
            // One note gives the title-based subject; several give the multi-note format filled
            // with the count through NumeralsFormatter.
            string MailSubject = _emailNote.Notes.Length == 1
                                    ? Resources.EmailNoteDialog_DefaultSubjectFormat(_noteTitle)
                                    : String.Format(formatter, Resources.EmailNoteDialog_DefaultSubjectMulti, _emailNote.Notes.Length);

            _control.txtSubject.Text = MailSubject;
            _control.chbCc.IsChecked = ApplicationContext.CcEmailCheck;
            // Sets the Send button from the pre-filled address before the window appears.
            ValidateInput();
            _control.Show();
            // The pre-filled address is selected so typing replaces it.
            _control.txtTo.SelectAll();
            _control.txtTo.Focus();
        }
    }

    /// <summary>
    /// Bindable holder for the dialog's note ids and address; PropertyChanged is raised only when
    /// the new value differs (by reference for the array, by value for the string).
    /// </summary>
    class EmailNote : INotifyPropertyChanged
    {
        private int[] _notes;
        private string _emailAddress;

        public event PropertyChangedEventHandler PropertyChanged;

        public int[] Notes
        {
            get
            {
                return _notes;
            }
            set
            {
                if (_notes != value)
                {
                    _notes = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("Notes"));
                    }
                }
            }
        }

        public string EmailAddress
        {
            get
            {
                return _emailAddress;
            }
            set
            {
                if (_emailAddress != value)
                {
                    _emailAddress = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("EmailAddress"));
                    }
                }
            }
        }
    }
}
