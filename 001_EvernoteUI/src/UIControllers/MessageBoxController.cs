/*
 * Builds, configures and shows reusable modal message boxes for a WPF window and reports which
 * button closed them. Static factory methods create the message box window, fill its big and small
 * text, label its buttons, assign a MessageBoxResult to each button's Tag, pick the default
 * (Enter) and cancel (Esc) buttons, set the owner and return the window's controller. The caller
 * then calls ShowDialog or BeginShowDialog, or subscribes to Closed. Every button click goes
 * through SetResultAndCloseFromObject, which stores the Tag in the window's Result before closing
 * it. For delete-note boxes the controller also watches the note selection and closes the box once
 * a note it was opened for is deselected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Evernote.UI.Dialogs;
using Evernote.UI.Properties;
using System.ComponentModel;
using System.Windows.Controls;
using Evernote.UI.Entities;
using Evernote.UI.Controllers;
using Evernote.Core.Entities;
using Evernote.UI.Entities.Localization;
using System.Windows.Threading;

namespace Evernote.UI.UIControllers
{
    public class MessageBoxController : CloseOnNoteDeletedController<EvernoteMessageBox>
    {
        /// <summary>
        /// Kinds of box a factory can stamp onto MessageType. NoteWrongAttachmentDialog is an alias
        /// with the same underlying value as WrongAttachment (0), so the two names compare equal.
        /// </summary>
        public enum MessageBoxType { WrongAttachment, ResourceAlreadyOpened, NoteLimit, ClipWhenLogedOut, ConfirmDeleteDialog, Other, General, QuotaExceeded, NoteWrongAttachmentDialog = WrongAttachment }

        /// <summary>
        /// Backing delegate for the Closed event; control_Closed invokes it with the window and its
        /// final Result.
        /// </summary>
        private Action<Object, MessageBoxResult> _closed;
        /// <summary>
        /// Window that the start position is computed against, kept apart from the WPF Owner;
        /// assigned only through LogicalOwner.
        /// </summary>
        private Window _logicalOwner;
        /// <summary>
        /// Tracks whether the owner-clearing handler is meant to be attached to the window's Closed
        /// event.
        /// </summary>
        private Boolean _removeParentOnClose;

        #region Properties

        /// <summary>
        /// Set once in the constructor; true means the owner was picked by GetTopWindow rather than
        /// by the caller.
        /// </summary>
        public Boolean DetermineOwner { get; private set; }
        /// <summary>
        /// Window chosen by GetTopWindow when DetermineOwner is true; otherwise left null.
        /// </summary>
        public Window PreferedOwner { get; private set; }
        /// <summary>
        /// Read in ShowDialog and Instance_SelectedNotesChanged; when true, the box follows the
        /// note selection while it is open.
        /// </summary>
        public Boolean IsDeleteNoteWindow { get; set; }
        /// <summary>
        /// When true, control_Closing refuses to close the window while it is hidden.
        /// </summary>
        public Boolean DisableCloseHideWindow { get; set; }

        /// <summary>
        /// Changing the logical owner re-anchors where the window appears when it first opens.
        /// </summary>
        public Window LogicalOwner
        {
            get { return _logicalOwner; }
            set 
            {
                // The old adjustment is removed before the field changes so it is not left bound
                // to the previous owner.
                BaseWindowDecorator.RemoveAdjustPositionAtStart(Control);
                _logicalOwner = value;
                // Manual startup location stops WPF from placing the window itself, which would
                // override the position BaseWindowDecorator applies.
                Control.WindowStartupLocation = WindowStartupLocation.Manual;
                BaseWindowDecorator.AdjustPositionAtStart(Control, _logicalOwner);
            }
        }

        #endregion

        /// <summary>
        /// Explicit accessors expose the private _closed delegate; handlers receive the window as
        /// sender plus its Result.
        /// </summary>
        public event Action<Object, MessageBoxResult> Closed
        {
            add { _closed += value; }
            remove { _closed -= value; }
        }

        /// <summary>
        /// Wires the four buttons and the checkbox to their handlers, presets the result and hooks
        /// the window's Closing and Closed events; when determineOwner is true it also looks up an
        /// owner starting from preferedOwner.
        /// </summary>
        public MessageBoxController( EvernoteMessageBox control, Boolean determineOwner, Window preferedOwner )
            : base( control )
        {
            MessageType = MessageBoxType.Other;
            AddClickHandler( control.btnExtra, btnOK_Click );
            AddClickHandler( control.btnLeft, btnYes_Click );
            AddClickHandler( control.btnRight, btnCancel_Click );
            AddClickHandler( control.btnCenter, btnNo_Click );
            AddClickHandler( control.chkOffer, chkOffer_Click );

            // Cancel is the starting result, so a window closed without a button click (title-bar
            // close, or closed by the selection watcher) reports Cancel.
            control.Result = MessageBoxResult.Cancel;
            control.Closed += control_Closed;
            control.Closing += control_Closing;
            DetermineOwner = determineOwner;

            if ( DetermineOwner )
            {
                HashSet<IntPtr> windows = null;
                Window wnd = null;
                // GetTopWindow writes its choice into wnd by reference; the windows set starts as
                // null and is not used after the call.
                GetTopWindow(preferedOwner, ref windows, ref wnd);
                PreferedOwner = wnd;
                control.Owner = wnd;
            }
        }

        /// <summary>
        /// Cancels the close only when DisableCloseHideWindow is true and the window is hidden; in
        /// every other case the close goes ahead. Exceptions such as a sender that is not a Window
        /// are logged and the close is not blocked.
        /// </summary>
        void control_Closing( object sender, CancelEventArgs e )
        {
            try
            {
                var window = (Window)sender;
                e.Cancel = DisableCloseHideWindow && window.Visibility == Visibility.Hidden;
            }
            catch ( Exception ex )
            {
                Evernote.Common.Logging.Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Runs once per window: it unhooks both lifecycle handlers so the window drops its
        /// references to this controller, then reports the final Result to Closed subscribers.
        /// </summary>
        void control_Closed( object sender, EventArgs e )
        {
            var window = (Window)sender;
            window.Closing -= control_Closing;
            window.Closed -= control_Closed;

            if ( _closed != null )
                _closed(sender, _control.Result);
        }

        /// <summary>
        /// Attaches or detaches the handler that clears the window's Owner after it closes; after
        /// Dispose the setter does nothing and the stored value stays as it was.
        /// </summary>
        public Boolean RemoveParentOnClose
        {
            get { return _removeParentOnClose; ; }
            set
            {
                if ( !Disposed )
                {
                    _removeParentOnClose = value;
                    if ( _removeParentOnClose )
                    {
                        Control.Closed += Control_Closing;
                    }
                    else
                    {
                        Control.Closed -= Control_Closing;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the Owner of the window that just closed; failures are logged and not rethrown.
        /// </summary>
        private void Control_Closing(Object sender, EventArgs e1)
        {
            try
            {
                Control.Owner = null;
                Control.Closing -= Control_Closing;
            }
            catch (Exception ex)
            {
                Evernote.Common.Logging.Logger.Instance.Error(ex);
            }
        }

        #region Public fields

        /// <summary>
        /// Free-form caller data on the controller; Instance_SelectedNotesChanged reads the
        /// window's own Tag, not this one.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Defaults to Other from the constructor; some factories overwrite it to tell callers
        /// which kind of box they got.
        /// </summary>
        public MessageBoxType MessageType { get; set; }

        #endregion


        /// <summary>
        /// Detaches the selection watcher and the owner-clearing handler before base disposal.
        /// Removing a handler that was never added is a no-op for .NET events, so this is fine even
        /// if ShowDialog or RemoveParentOnClose never ran.
        /// </summary>
        public override void Dispose()
        {
            NoteController.Instance.SelectedNotesChanged -= Instance_SelectedNotesChanged;
            Control.Closed -= Control_Closing;
            base.Dispose();
        }

        #region Click handlers

        /// <summary>
        /// Stores the "don't show again" choice for the element kind recorded in the checkbox Tag:
        /// a checked box sets the matching ApplicationContext flag to false, and an unchecked box
        /// sets it to true. IsChecked is nullable, so an indeterminate (null) state also yields
        /// false. The Tag is unboxed to int before the comparison, so it must hold an ElementType
        /// value.
        /// </summary>
        private void chkOffer_Click( object sender, RoutedEventArgs e )
        {
            if ( (int)_control.chkOffer.Tag == (int)ElementType.SavedSearch )
            {
                ApplicationContext.ShowConfirmMessageBoxForSavedSearch = _control.chkOffer.IsChecked == false;
            }
            else if ( (int)_control.chkOffer.Tag == (int)ElementType.Tag )
            {
                ApplicationContext.ShowConfirmMessageBoxForTag = _control.chkOffer.IsChecked == false;
            }
            else if ( (int)_control.chkOffer.Tag == (int)ElementType.Note )
            {
                ApplicationContext.ShowConfirmMessageBoxForNote = _control.chkOffer.IsChecked == false;
            }
        }

        /// <summary>
        /// All four button handlers do the same thing; the result comes from the clicked button's
        /// Tag, not from which handler ran.
        /// </summary>
        private void btnOK_Click( object sender, RoutedEventArgs e )
        {
            SetResultAndCloseFromObject(sender);
        }

        private void btnYes_Click( object sender, RoutedEventArgs e )
        {
            SetResultAndCloseFromObject(sender);
        }

        private void btnNo_Click( object sender, RoutedEventArgs e )
        {
            SetResultAndCloseFromObject(sender);
        }

        private void btnCancel_Click( object sender, RoutedEventArgs e )
        {
            SetResultAndCloseFromObject(sender);
        }

        #endregion

        #region Set Result and Close

        /// <summary>
        /// A Tag holding a defined MessageBoxResult value becomes the result, and any other
        /// defined-check failure falls back to None. For example, in ConfirmFileReplacement the
        /// YesToAll button carries OK, so clicking it makes ShowDialog return OK.
        /// </summary>
        private void SetResultAndCloseFromObject( object sender )
        {
            var btn = (Button)sender;
            if ( Enum.IsDefined(typeof( MessageBoxResult ), btn.Tag) )
                SetResultAndClose((MessageBoxResult)btn.Tag);
            else
                SetResultAndClose(MessageBoxResult.None);
        }

        /// <summary>
        /// Result has to be stored before Close, because control_Closed (raised during Close) reads
        /// it for the Closed subscribers and ShowDialog reads it afterwards.
        /// </summary>
        private void SetResultAndClose( MessageBoxResult value )
        {
            try
            {
                _control.Result = value;
                _control.Close();
            }
            catch ( Exception ex )
            {
                Evernote.Common.Logging.Logger.Instance.Error(ex);
            }
        }

        #endregion

        /// <summary>
        /// Hands ShowDialog to BeginInvoke as a delegate; the MessageBoxResult is not returned to
        /// this caller, so code using this path learns the outcome through the Closed event.
        /// Failures while queuing are logged.
        /// </summary>
        public void BeginShowDialog()
        {
            try
            {
                var del = new RetAction<MessageBoxResult>(ShowDialog);
                BeginInvoke(del);
            }
            catch ( Exception ex )
            {
                Evernote.Common.Logging.Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Shows the window and returns the button's result; any exception is logged and turned
        /// into Cancel.
        /// </summary>
        public MessageBoxResult ShowDialog()
        {
            try
            {
                // Early exit that returns OK without showing the window. It compares chkOffer.Tag
                // by reference against a freshly boxed ElementType for the Tag and SavedSearch
                // kinds only, each paired with its ApplicationContext flag; the Note flag is not
                // consulted here.
                if ( ( _control.chkOffer.Tag == (object)ElementType.Tag && ApplicationContext.ShowConfirmMessageBoxForTag )
                    || (_control.chkOffer.Tag == (object)ElementType.SavedSearch && ApplicationContext.ShowConfirmMessageBoxForSavedSearch ) )
                {
                    return MessageBoxResult.OK;
                }

                // The selection watcher is attached before the window opens so that selection
                // changes made while the box is showing can close it; Dispose and
                // Instance_SelectedNotesChanged detach it.
                if ( _control.Controller.IsDeleteNoteWindow )
                {
                    NoteController.Instance.SelectedNotesChanged += Instance_SelectedNotesChanged;
                }

                _control.ShowCustomDialog();

                // Result is read after ShowCustomDialog returns. It is the tagged value of the
                // clicked button, or Cancel if the window closed some other way.
                return (_control != null) ? _control.Result : MessageBoxResult.Cancel;
            }
            catch ( Exception ex )
            {
                Evernote.Common.Logging.Logger.Instance.Error(ex);
            }

            return MessageBoxResult.Cancel;
        }

        /// <summary>
        /// Closes a delete-note box once any note it was opened for leaves the selection. The list
        /// of notes comes from the window's Tag and is matched with Enumerable.Contains. Example:
        /// Tag holds [A, B] and the new selection is [A]; B is missing, so the handler detaches
        /// itself and closes the window, whose Result is still the initial Cancel.
        /// </summary>
        private void Instance_SelectedNotesChanged( IEnumerable<Note> notes )
        {
            try
            {
                if ( IsDeleteNoteWindow && _control.Tag is List<Note> )
                {
                    var notesToDelete = (List<Note>)_control.Tag;

                    foreach ( var note in notesToDelete )
                    {
                        if ( !notes.Contains(note) )
                        {
                            NoteController.Instance.SelectedNotesChanged -= Instance_SelectedNotesChanged;
                            _control.Close();
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                Evernote.Common.Logging.Logger.Instance.Error(ex);
            }
        }

        #region Create MessageBox

        /// <summary>
        /// Confirms deletion of a named notebook. The right (cancel-text) button is both default
        /// and cancel and gets focus, so Enter and Esc both choose it.
        /// </summary>
        public static MessageBoxController CreateDeleteNotebookMessageBox( Window parent, String notebookName )
        {
            EvernoteMessageBox wnd = new EvernoteMessageBox();
            wnd.Owner = parent;
            wnd.txtInfoBig.Text = Resources.MessageBox_DeleteNotebook_InfoBoldFormat(notebookName);
            wnd.txtInfoSmall.Text = Resources.MessageBox_DeleteNotebook_Info;
            wnd.btnLeft.Content = Resources.MessageBox_DeleteNotebook_BtnOk;
            wnd.btnRight.Content = Resources.MessageBox_DeleteNotebook_BtnCancel;
            wnd.btnRight.IsDefault = wnd.btnRight.IsCancel = true;
            wnd.btnRight.Focus();
            return wnd.Controller;
        }

        /// <summary>
        /// Two-button error box: Enter picks the left OK button (OK) and Esc picks the right Cancel
        /// button (Cancel).
        /// </summary>
        public static MessageBoxController EmailMissPasswordMessageBox( Window parent, String errorMessage )
        {
            EvernoteMessageBox wnd = new EvernoteMessageBox();
            wnd.btnLeft.Tag = MessageBoxResult.OK;
            wnd.btnRight.Tag = MessageBoxResult.Cancel;
            wnd.txtInfoSmall.Text = errorMessage;
            wnd.btnLeft.Content = Resources.Dialog_OK;
            wnd.btnRight.Content = Resources.Dialog_Cancel;
            wnd.btnLeft.IsDefault = wnd.btnRight.IsCancel = true;
            wnd.Owner = parent;
            wnd.btnLeft.Focus();
            return wnd.Controller;
        }

        /// <summary>
        /// Single right-hand OK button tagged OK that serves as both Enter and Esc target; the box
        /// is marked as ConfirmDeleteDialog.
        /// </summary>
        public static MessageBoxController CannotRenameMessageBox( Window parent, String errorMessage )
        {
            EvernoteMessageBox wnd = new EvernoteMessageBox();
            wnd.btnRight.Tag = MessageBoxResult.OK;
            wnd.txtInfoSmall.Text = errorMessage;
            wnd.btnRight.Content = Resources.Dialog_OK;
            wnd.btnRight.IsDefault = wnd.btnRight.IsCancel = true;
            wnd.Owner = parent;
            wnd.btnRight.Focus();
            wnd.Controller.MessageType = MessageBoxType.ConfirmDeleteDialog;
            return wnd.Controller;
        }

        /// <summary>
        /// Left Cancel is tagged Cancel and is the Esc target; the right "send later" button is
        /// tagged OK and is the Enter target and focus, so a caller checking for OK is checking for
        /// send later.
        /// </summary>
        public static MessageBoxController EmailFailedMessageBox( Window parent, String errorMessage )
        {
            EvernoteMessageBox wnd = new EvernoteMessageBox();
            wnd.btnLeft.Tag = MessageBoxResult.Cancel;
            wnd.btnRight.Tag = MessageBoxResult.OK;
            wnd.txtInfoSmall.Text = Resources.EmailNoteDialog_FailedTextFormat(errorMessage);
            wnd.btnLeft.Content = Resources.Dialog_Cancel;
            wnd.btnRight.Content = Resources.EmailNoteDialog_SendLater;
            wnd.btnRight.IsDefault = wnd.btnLeft.IsCancel = true;
            wnd.Owner = parent;
            wnd.btnRight.Focus();
            return wnd.Controller;
        }

        /// <summary>
        /// NumeralsFormatter is passed as the IFormatProvider, so it controls how notesCount is
        /// rendered inside the resource format; the box uses a logical owner.
        /// </summary>
        public static MessageBoxController EmailSuccessMessageBox( Window parent, Int32 notesCount )
        {           
            var formater = new NumeralsFormatter();
            return CreateOkMessageBox(parent, String.Format(formater, Resources.EmailNoteDialog_Success, notesCount),true);
        }

        /// <summary>
        /// Sizes are converted from bytes to whole megabytes by integer division, which truncates.
        /// Example: maxSize 26214400 becomes 25; size 5,000,000 becomes 4, and the floor below then
        /// raises it to 26 before formatting.
        /// </summary>
        public static MessageBoxController EmailExceedsMaximumSizeMessageBox( Window parent, Int32 maxSize, Int32 notesCount, Int64 size )
        {
         
            var formater = new NumeralsFormatter();            
            EvernoteMessageBox wnd = new EvernoteMessageBox();
            maxSize = maxSize / 1024 / 1024;
            var sz = (Int32)(size / 1024 / 1024);
            if ( sz < 26 )
                sz = 26;
            wnd.txtInfoSmall.Text = String.Format(formater, Resources.EmailNoteDialog_ExceedsMaximumSize, sz, notesCount, maxSize);
            wnd.btnRight.Content = Resources.Dialog_OK;
            wnd.btnRight.IsDefault = true;
            wnd.Owner = parent;
            wnd.btnRight.Focus();
            return wnd.Controller;
        }

        /// <summary>
        /// Only variant here that sets a window Title; OK (left) and Cancel (right) are tagged, and
        /// Cancel is default, cancel and focused.
        /// </summary>
        public static MessageBoxController CreateNoConnectionMessageBox( Window parent )
        {
            var wnd = new EvernoteMessageBox();
            wnd.Title = Resources.MessageBoxController_NoConnectionMessageBox_Title;
            wnd.txtInfoBig.Text = Resources.MessageBoxController_NoConnectionMessageBox_Text;
            wnd.btnLeft.Content = Resources.Dialog_OK;
            wnd.btnLeft.Tag = MessageBoxResult.OK;
            wnd.btnRight.Content = Resources.Dialog_Cancel;
            wnd.btnRight.IsDefault = wnd.btnRight.IsCancel = true;
            wnd.btnRight.Tag = MessageBoxResult.Cancel;
            wnd.Owner = parent;
            wnd.btnRight.Focus();
            return wnd.Controller;
        }

        /// <summary>
        /// Single left button that takes both Enter and Esc; no Tag is set on it in this method.
        /// </summary>
        public static MessageBoxController CreateNoSelectedNotesMessageBox( Window parent )
        {
            var wnd = new EvernoteMessageBox();
            wnd.txtInfoBig.Text = Resources.NoSelectedNotes_Text;
            wnd.btnLeft.Content = Resources.MessageBoxController_BtnCancel;
            wnd.btnLeft.IsDefault = wnd.btnLeft.IsCancel = true;
            wnd.Owner = parent;
            wnd.btnLeft.Focus();
            return wnd.Controller;
        }

        /// <summary>
        /// moveToTrash selects between the move-to-trash and delete-from-trash texts. Only the
        /// move-to-trash variant fills the "don't ask again" checkbox and tags it ElementType.Note
        /// for chkOffer_Click.
        /// </summary>
        public static MessageBoxController CreateDeleteNotesMessageBox( Window parent, Int32 countNote, Boolean moveToTrash )
        {
            var formater = new NumeralsFormatter();
            EvernoteMessageBox wnd = new EvernoteMessageBox();
            wnd.txtInfoBig.Text = String.Format(formater, moveToTrash ? Resources.MessageBox_DeleteNoteToTrash_InfoBold : Resources.MessageBox_DeleteNoteFromTrash_InfoBold, countNote);
            wnd.txtInfoSmall.Text = moveToTrash ? Resources.MessageBox_DeleteNoteToTrash_Info : Resources.MessageBox_DeleteNoteFromTrash_Info;
            if (moveToTrash)
            {
                wnd.chkOffer.Content = Resources.MessageDelete_CheckBoxOffer;
                wnd.chkOffer.Tag = ElementType.Note;
            }
            wnd.btnLeft.Content = Resources.MessageBox_DeleteNotebook_BtnOk;
            wnd.btnRight.Content = Resources.MessageBox_DeleteNotebook_BtnCancel;
            wnd.btnRight.IsDefault = wnd.btnRight.IsCancel = true;
            wnd.Owner = parent;
            wnd.btnRight.Focus();
            return wnd.Controller;
        }

        /// <summary>
        /// A null count switches to the delete-from-trash texts formatted with 0; otherwise the
        /// note count is formatted into both the big and small texts.
        /// </summary>
        public static MessageBoxController CreateDeleteNotebookMessageBox( Window parent, Int32? countNote )
        {
            var formater = new NumeralsFormatter();
            EvernoteMessageBox wnd = new EvernoteMessageBox();
            if ( countNote == null )
            {
                wnd.txtInfoBig.Text = String.Format(formater, Resources.MessageBox_DeleteNoteFromTrash_InfoBold, 0);
                wnd.txtInfoSmall.Text = Resources.MessageBox_DeleteNoteFromTrash_Info;
            }
            else
            {
                wnd.txtInfoBig.Text = String.Format(formater, Resources.MessageBox_DeleteNote_InfoBold, countNote);
                wnd.txtInfoSmall.Text = String.Format(formater, Resources.MessageBox_DeleteNote_Info, countNote);
            }
            wnd.btnLeft.Content = Resources.MessageBox_DeleteNotebook_BtnOk;
            wnd.btnRight.Content = Resources.MessageBox_DeleteNotebook_BtnCancel;
            wnd.btnRight.IsDefault = wnd.btnRight.IsCancel = true;
            wnd.Owner = parent;
            wnd.btnRight.Focus();
            return wnd.Controller;
        }

        /// <summary>
        /// Nested member initializers set properties on the window's existing text blocks and
        /// buttons rather than replacing them. The checkbox is tagged ElementType.Tag so its click
        /// updates the tag confirmation flag.
        /// </summary>
        public static MessageBoxController CreateDeleteTagMessageBox( Window parent, String tagName )
        {
            EvernoteMessageBox wnd = new EvernoteMessageBox
            {
                txtInfoBig = { Text = String.Format( Resources.DeleteTagDialog_Header, tagName) },
                txtInfoSmall = { Text = Resources.MessageBoxDelete_TagInfo },
                btnLeft = { Content = Resources.MessageBox_DeleteNotebook_BtnOk },
                btnRight = { Content = Resources.MessageBox_DeleteNotebook_BtnCancel }
            };
            wnd.btnRight.IsCancel = wnd.btnRight.IsDefault = true;
            wnd.Owner = parent; 
            wnd.chkOffer.Content = Resources.MessageDelete_CheckBoxOffer;
            wnd.chkOffer.Tag = ElementType.Tag;
            wnd.btnRight.Focus();
            return wnd.Controller;
        }

        /// <summary>
        /// Same layout as the single-tag box, with the tag count formatted through
        /// NumeralsFormatter; the checkbox shares the ElementType.Tag flag.
        /// </summary>
        public static MessageBoxController DeleteTagsMessageBox( Window parent, Int32 countTags )
        {
            EvernoteMessageBox wnd = new EvernoteMessageBox();
            var formater = new NumeralsFormatter();
            wnd.txtInfoBig.Text = String.Format(formater, Resources.MessageBox_DeleteTags_InfoBold, countTags);
            wnd.txtInfoSmall.Text = Resources.MessageBoxDelete_TagInfo;
            wnd.btnLeft.Content = Resources.MessageBox_DeleteNotebook_BtnOk;
            wnd.btnRight.Content = Resources.MessageBox_DeleteNotebook_BtnCancel;
            wnd.btnRight.IsCancel = wnd.btnRight.IsDefault = true;
            wnd.Owner = parent;
            wnd.chkOffer.Content = Resources.MessageDelete_CheckBoxOffer;
            wnd.chkOffer.Tag = ElementType.Tag;
            wnd.btnRight.Focus();
            return wnd.Controller;
        }

        /// <summary>
        /// The checkbox is tagged ElementType.SavedSearch, which routes its click to the
        /// saved-search confirmation flag.
        /// </summary>
        public static MessageBoxController CreateDeleteSavedSearchMessageBox( Window parent, String savedSearchName )
        {
            EvernoteMessageBox wnd = new EvernoteMessageBox();
            wnd.Owner = parent;
            wnd.chkOffer.Content = Resources.MessageDelete_CheckBoxOffer;
            wnd.chkOffer.Tag = ElementType.SavedSearch;
            wnd.txtInfoBig.Text = String.Format( Resources.DeleteSavedSearch_DeleteMessage, savedSearchName);
            wnd.txtInfoSmall.Text = Resources.MessageBox_DeleteNotebook_Info;
            wnd.btnLeft.Content = Resources.MessageBox_DeleteNotebook_BtnOk;
            wnd.btnRight.Content = Resources.MessageBox_DeleteNotebook_BtnCancel;
            wnd.btnRight.IsCancel = wnd.btnRight.IsDefault = true;
            wnd.btnRight.Focus();
            return wnd.Controller;
        }

        /// <summary>
        /// Four-way choice mapped onto MessageBoxResult: Yes = replace this file, OK = yes to all,
        /// No = skip, Cancel = stop. Owner is assigned only when a parent is given.
        /// </summary>
        public static MessageBoxController ConfirmFileReplacement( Window parent, String fileName )
        {
            EvernoteMessageBox wnd = new EvernoteMessageBox();
            if ( parent != null )
                wnd.Owner = parent;
            wnd.txtInfoBig.Text = Resources.MessageBoxController_ConfirmFileReplacement_BigFormat( fileName );
            wnd.txtInfoSmall.Text = Resources.MessageBoxController_ConfirmFileReplacement_Small;
            wnd.btnExtra.Content = Resources.MessageBoxController_ConfirmFileReplacement_Yes;
            wnd.btnLeft.Content = Resources.MessageBoxController_ConfirmFileReplacement_YesToAll;
            wnd.btnCenter.Content = Resources.MessageBoxController_ConfirmFileReplacement_No;
            wnd.btnRight.Content = Resources.MessageBoxController_ConfirmFileReplacement_Cancel;
            wnd.btnRight.IsDefault = wnd.btnRight.IsCancel = true;
            wnd.btnExtra.Tag = MessageBoxResult.Yes;
            wnd.btnLeft.Tag = MessageBoxResult.OK;
            wnd.btnCenter.Tag = MessageBoxResult.No;
            wnd.btnRight.Tag = MessageBoxResult.Cancel;
            wnd.btnRight.Focus();
            return wnd.Controller;
        }

        /// <summary>
        /// Three buttons with no Tag set in this method; right Cancel is default, cancel and
        /// focused.
        /// </summary>
        public static MessageBoxController CreateCancelSyncMessageBox( Window parent )
        {
            var wnd = new EvernoteMessageBox();
            wnd.Owner = parent;
            wnd.txtInfoBig.Text = Resources.MessageBoxController_SyncInProgress_Title;
            wnd.txtInfoSmall.Text = Resources.MessageBoxController_SyncInProgress_Content;
            wnd.btnLeft.Content = Resources.MessageBoxController_SyncInProgress_WaitAndSignOut;
            wnd.btnCenter.Content = Resources.MessageBoxController_SyncInProgress_CancelAndSignOut;
            wnd.btnRight.Content = Resources.MessageBoxController_BtnCancel;
            wnd.btnRight.IsDefault = wnd.btnRight.IsCancel = true;
            wnd.btnRight.Focus();
            return wnd.Controller;
        }

        /// <summary>
        /// Enter triggers the center (save) button and Esc the right (cancel) button, while focus
        /// starts on the right one.
        /// </summary>
        public static MessageBoxController CreateOpenExeMessageBox( Window parent, String filePath )
        {
            var wnd = new EvernoteMessageBox();
            wnd.Owner = parent;
            wnd.Title = Resources.MessageBoxController_CreateDeleteSavedSearchMessageBox_Title;
            wnd.txtInfoBig.Text = Resources.MessageBoxController_CreateDeleteSavedSearchMessageBox_TextFormat(filePath);
            wnd.btnLeft.Content = Resources.MessageBoxController_CreateDeleteSavedSearchMessageBox_BtnRun;
            wnd.btnCenter.Content = Resources.MessageBoxController_CreateDeleteSavedSearchMessageBox_BtnSave;
            wnd.btnRight.Content = Resources.MessageBoxController_BtnCancel;
            wnd.btnRight.IsCancel = true;
            wnd.btnCenter.IsDefault = true;
            wnd.btnRight.Focus();
            return wnd.Controller;
        }

        /// <summary>
        /// Left Cancel (Esc) returns Cancel and right Upgrade (Enter) returns Yes. The center
        /// button is filled, tagged No, only for imports, so No can come back only when isImport is
        /// true.
        /// </summary>
        public static MessageBoxController CreateWrongAttachmentsMessageBox( Window parent, Boolean isImport )
        {
            var wnd = new EvernoteMessageBox();
            wnd.Owner = parent;
            wnd.btnLeft.Content = Resources.MessageBoxController_BtnCancel;
            wnd.btnLeft.Tag = MessageBoxResult.Cancel;
            wnd.btnLeft.IsCancel = true;
            wnd.btnRight.Content = Resources.AccountUsage_UpgradeAccount;
            wnd.btnRight.Tag = MessageBoxResult.Yes;
            wnd.btnRight.IsDefault = true;
            wnd.Controller.MessageType = MessageBoxType.WrongAttachment;

            if ( isImport )
            {
                wnd.btnCenter.Content = Resources.ImportController_ImportFreeNotes;
                wnd.btnCenter.Tag = MessageBoxResult.No;
            }
            wnd.txtInfoBig.FontWeight = FontWeights.Normal;
            wnd.txtInfoBig.Text = Resources.MessageBoxController_WrongFileType_Big;
            wnd.txtInfoSmall.Text = Resources.MessageBoxController_WrongFileType_Small;
            wnd.btnRight.Focus();
            return wnd.Controller;
        }

        /// <summary>
        /// Single-text box: the small text is collapsed and the big text is shown in normal weight.
        /// Left Cancel is both default and cancel; the right button returns Yes.
        /// </summary>
        public static MessageBoxController CreateGetRealPlayerMessageBox( Window parent )
        {
            var wnd = new EvernoteMessageBox();
            wnd.Owner = parent;
            wnd.txtInfoBig.FontWeight = FontWeights.Normal;
            wnd.txtInfoBig.Text = Resources.MessageBoxController_GetRealPlayerInfo;
            wnd.txtInfoSmall.Visibility = Visibility.Collapsed;
            wnd.btnLeft.Content = Resources.MessageBoxController_BtnCancel;
            wnd.btnLeft.Tag = MessageBoxResult.Cancel;
            wnd.btnLeft.IsCancel = wnd.btnLeft.IsDefault = true;
            wnd.btnRight.Content = Resources.MessageBoxController_GetRealPlayerButton;
            wnd.btnRight.Tag = MessageBoxResult.Yes;
            wnd.btnLeft.Focus();
            return wnd.Controller;
        }

        /// <summary>
        /// Uses the two-argument constructor and also sets Owner. Upgrade (left, Enter) returns Yes
        /// and No (right, Esc) returns No.
        /// </summary>
        public static MessageBoxController CreateNoteHistoryUpgradeToPremiumMessageBox( Window parent )
        {
            var wnd = new EvernoteMessageBox( true, parent );

            wnd.Owner = parent;
            wnd.txtInfoBig.Text = Resources.UpgradeAccount_NoteHistoryTitle;
            wnd.txtInfoSmall.Text = Resources.UpgradeAccount_NoteHistory;

            wnd.btnLeft.Content = Resources.MessageBoxController_UpgradeToEvernotePremiumBtn;
            wnd.btnLeft.Tag = MessageBoxResult.Yes;
            wnd.btnLeft.IsDefault = true;
            wnd.btnRight.Content = Resources.MessageBoxController_BtnNo;
            wnd.btnRight.Tag = MessageBoxResult.No;
            wnd.btnRight.IsCancel = true;
            wnd.btnLeft.Focus();

            return wnd.Controller;
        }

        /// <summary>
        /// Joins two resource strings with a newline into one normal-weight big text; Yes (left,
        /// Enter) and No (right, Esc).
        /// </summary>
        public static MessageBoxController CreateHidePromotionsMessageBox( Window parent )
        {
            var message = Resources.AdBrowserCloseAlert;
            message += "\n";
            message += Resources.UpgradeAccountQuestion;
            var wnd = new EvernoteMessageBox();
            wnd.Owner = parent;
            wnd.txtInfoBig.FontWeight = FontWeights.Normal;
            wnd.txtInfoBig.Text = message;
            wnd.txtInfoSmall.Visibility = Visibility.Collapsed;
            wnd.btnLeft.Content = Resources.MessageBoxController_BtnYes;
            wnd.btnLeft.Tag = MessageBoxResult.Yes;
            wnd.btnLeft.IsDefault = true;
            wnd.btnRight.Content = Resources.MessageBoxController_BtnNo;
            wnd.btnRight.Tag = MessageBoxResult.No;
            wnd.btnRight.IsCancel = true;
            wnd.btnLeft.Focus();
            return wnd.Controller;
        }

        /// <summary>
        /// Only MessageBoxButton.OK configures a button (left, Enter and Esc); any other value
        /// leaves the buttons as the window sets them. No Tag is assigned.
        /// </summary>
        public static MessageBoxController CreateMessageBox( Window parent, String message, MessageBoxButton buttons )
        {
            var wnd = new EvernoteMessageBox();
            wnd.txtInfoBig.Text = message;
            wnd.txtInfoBig.FontWeight = FontWeights.Normal;
            if ( buttons == MessageBoxButton.OK )
            {
                wnd.btnLeft.Content = Resources.MessageBoxController_OkButton;
                wnd.btnLeft.HorizontalAlignment = HorizontalAlignment.Left;
                wnd.btnLeft.IsCancel = wnd.btnLeft.IsDefault = true;
                wnd.btnLeft.Focus();
            }
            wnd.Owner = parent;
            return wnd.Controller;
        }

        /// <summary>
        /// YesNo gives left Yes (Enter, focused) and right No (Esc). Every other MessageBoxButton
        /// value falls back to a single right OK that is both Enter and Esc target. Owner is set
        /// only for a non-null parent.
        /// </summary>
        public static MessageBoxController CreateMessageBoxSmall( Window parent, String message, MessageBoxButton buttons )
        {
            var wnd = new EvernoteMessageBox();
            wnd.txtInfoSmall.Text = message;

            if ( buttons == MessageBoxButton.YesNo )
            {
                wnd.btnLeft.Tag = MessageBoxResult.Yes;
                wnd.btnLeft.Content = Resources.MessageBoxController_BtnYes;
                wnd.btnLeft.HorizontalAlignment = HorizontalAlignment.Right;
                wnd.btnLeft.IsDefault = true;
                wnd.btnLeft.Visibility = Visibility.Visible;
                wnd.btnLeft.Focus();

                wnd.btnRight.Tag = MessageBoxResult.No;
                wnd.btnRight.Content = Resources.MessageBoxController_BtnNo;
                wnd.btnRight.HorizontalAlignment = HorizontalAlignment.Right;
                wnd.btnRight.IsCancel = true;
            }
            else
            {
                wnd.btnRight.Tag = MessageBoxResult.OK;
                wnd.btnRight.Content = Resources.MessageBoxController_OkButton;
                wnd.btnRight.HorizontalAlignment = HorizontalAlignment.Right;
                wnd.btnRight.IsDefault = wnd.btnRight.IsCancel = true;
                wnd.btnRight.Focus();
            }

            if ( parent != null )
                wnd.Owner = parent;
            return wnd.Controller;
        }

        /// <summary>
        /// The left button always starts as Yes. YesNo adds a center No that is both Enter and Esc
        /// target; OK relabels the left button and makes it default/cancel later; other values add
        /// nothing. The left button gets no Tag here.
        /// </summary>
        public static MessageBoxController DataImportMessagebox( Window parent, String messageBig, String messageSmall, MessageBoxButton button )
        {
            var wnd = new EvernoteMessageBox();
            wnd.txtInfoBig.Text = messageBig;
            wnd.txtInfoSmall.Text = messageSmall;
            wnd.btnLeft.Content = Resources.MessageBoxController_BtnYes;

            if ( button == MessageBoxButton.YesNo )
            {
                wnd.btnCenter.Content = Resources.MessageBoxController_BtnNo;
                wnd.btnCenter.IsCancel = wnd.btnCenter.IsDefault = true;
                wnd.btnCenter.HorizontalAlignment = HorizontalAlignment.Right;
                wnd.btnCenter.Visibility = Visibility.Visible;
                wnd.btnCenter.Focus();
            }
            else if ( button == MessageBoxButton.OK )
            {
                wnd.btnLeft.Content = Resources.Dialog_OK;
                // Default and cancel flags are applied at ApplicationIdle priority, after the
                // dispatcher has finished pending work, instead of immediately.
                wnd.Controller.BeginInvoke(new Action<Button>(SetDefaultAndCancelButton), DispatcherPriority.ApplicationIdle, wnd.btnLeft);
                wnd.btnLeft.Focus();
            }
            wnd.icon.VerticalAlignment = VerticalAlignment.Top;
            if ( parent != null )
                wnd.Owner = parent;
            return wnd.Controller;
        }

        /// <summary>
        /// Thin wrappers around CreateMessageBoxSmall with a fixed text and a single OK button.
        /// </summary>
        public static MessageBoxController CheckSpellingCompletedMessageBox( Window wnd )
        {
            return CreateMessageBoxSmall( wnd, Resources.MessageBoxController_CheckSpellingCompleted, MessageBoxButton.OK );
        }

        public static MessageBoxController CreateHotKeyExistMessageBox( Window wnd )
        {
            return CreateMessageBoxSmall( wnd, Resources.MessageBoxController_HotKeyExists, MessageBoxButton.OK );
        }

        public static MessageBoxController CreateWrongHotKeyMessageBox( Window wnd )
        {
            return CreateMessageBoxSmall( wnd, Resources.MessageBoxController_WrongHotKey, MessageBoxButton.OK );
        }

        /// <summary>
        /// Left button is the Enter target and right the Esc target; the small text shows the
        /// database file path as given.
        /// </summary>
        public static MessageBoxController CreateConfirm31DBCopyMessageBox( Window parent, String databaseFile )
        {
            EvernoteMessageBox wnd = new EvernoteMessageBox();
            wnd.txtInfoBig.Text = Resources.MessageBox_CreateConfirm31DBCopy_InfoBold;
            wnd.txtInfoSmall.Text = databaseFile;
            wnd.btnLeft.Content = Resources.MessageBox_CreateConfirm31DBCopy_BtnOk;
            wnd.btnLeft.IsDefault = true;
            wnd.btnRight.Content = Resources.MessageBox_CreateConfirm31DBCopy_BtnCancel;
            wnd.btnRight.IsCancel = true;
            wnd.Owner = parent;
            wnd.btnLeft.Focus();
            return wnd.Controller;
        }

        /// <summary>
        /// Results map as Cancel = give up, No = retry (default and focused), OK = change the
        /// database folder.
        /// </summary>
        public static MessageBoxController CreateDoesntHaveAccessToFolder( Window window, string dir )
        {
            EvernoteMessageBox wnd = new EvernoteMessageBox();
            wnd.txtInfoBig.Text = Resources.MessageBoxController_DontHaveAccess;
            wnd.txtInfoSmall.Text = dir;
            wnd.btnLeft.Content = Resources.MessageBoxController_BtnCancel;
            wnd.btnLeft.Tag = MessageBoxResult.Cancel;
            wnd.btnLeft.IsCancel = true;
            wnd.btnCenter.Content = Resources.MessageBoxController_Retry;
            wnd.btnCenter.IsDefault = true;
            wnd.btnCenter.Tag = MessageBoxResult.No;
            wnd.btnRight.Content = Resources.MessageBoxController_ChangeDBFolder;
            wnd.btnRight.Tag = MessageBoxResult.OK;
            wnd.Owner = window;
            wnd.btnCenter.Focus();
            return wnd.Controller;
        }

        /// <summary>
        /// Single left OK returning OK for both Enter and Esc; the icon is aligned to the top, next
        /// to the normal-weight text.
        /// </summary>
        public static MessageBoxController CreateWarningMessageAboutUpdateToPreReleaseOption( Window window )
        {
            var wnd = new EvernoteMessageBox();
            wnd.txtInfoBig.Text = Resources.WarningForPreReleaseVersionMsg;
            wnd.txtInfoBig.FontWeight = FontWeights.Normal;
            wnd.btnLeft.Content = Resources.MessageBoxController_OkButton;
            wnd.btnLeft.Tag = MessageBoxResult.OK;
            wnd.btnLeft.IsCancel = wnd.btnLeft.IsDefault = true;
            wnd.icon.VerticalAlignment = VerticalAlignment.Top;
            wnd.Owner = window;
            wnd.btnLeft.Focus();
            return wnd.Controller;
        }

        /// <summary>
        /// The OK-labelled button carries Cancel in its Tag, so clicking it reports Cancel; Owner
        /// is left to the two-argument constructor.
        /// </summary>
        public static MessageBoxController CreateClipperWarningMessage( Window window )
        {
            var wnd = new EvernoteMessageBox( true, window );
            wnd.txtInfoSmall.Text = Resources.ClipperWarningMessage;
            wnd.txtInfoSmall.FontWeight = FontWeights.Normal;
            wnd.btnLeft.Content = Resources.MessageBoxController_OkButton;
            wnd.btnLeft.Tag = MessageBoxResult.Cancel;
            wnd.btnLeft.IsDefault = wnd.btnLeft.IsCancel = true;
            wnd.btnLeft.Focus();
            return wnd.Controller;
        }

        public static MessageBoxController CreateOpenNotesWarning( Window window )
        {
            var wnd = new EvernoteMessageBox();
            wnd.txtInfoBig.Text = Resources.MessageBoxController_OpenNotesWarning;
            wnd.txtInfoBig.FontWeight = FontWeights.Normal;
            wnd.btnLeft.Content = Resources.MessageBoxController_OkButton;
            wnd.btnLeft.Tag = MessageBoxResult.OK;
            wnd.btnLeft.IsCancel = wnd.btnLeft.IsDefault = true;
            wnd.Owner = window;
            wnd.btnLeft.Focus();
            return wnd.Controller;
        }

        /// <summary>
        /// findLogicalOwner is passed to the constructor, and Owner is assigned directly only when
        /// it is false. The big text is collapsed with zero margin so only the small message shows.
        /// Default and cancel are set on the OK button at ApplicationIdle rather than immediately.
        /// </summary>
        public static MessageBoxController CreateOkMessageBox( Window window, String message, Boolean findLogicalOwner )
        {
            var wnd = new EvernoteMessageBox( findLogicalOwner, window );
            wnd.txtInfoSmall.Text = message;
            wnd.txtInfoSmall.FontWeight = FontWeights.Normal;
            wnd.btnLeft.Content = Resources.MessageBoxController_OkButton;
            wnd.btnLeft.Tag = MessageBoxResult.OK;
            wnd.Controller.BeginInvoke(new Action<Button>(SetDefaultAndCancelButton), DispatcherPriority.ApplicationIdle, wnd.btnLeft);            
            wnd.txtInfoBig.Margin = new Thickness( 0 );
            wnd.txtInfoBig.Visibility = Visibility.Collapsed;

            if ( findLogicalOwner == false )
                wnd.Owner = window;
            wnd.btnLeft.Focus();

            return wnd.Controller;
        }

        /// <summary>
        /// Dispatcher callback for the deferred setup above; makes the button answer both Enter and
        /// Esc and logs failures, such as those from a window that is already gone.
        /// </summary>
        private static void SetDefaultAndCancelButton(Button button)
        {
            try
            {
                button.IsCancel = button.IsDefault = true; 
            }
            catch (Exception ex)
            {
                Common.Logging.Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Direct-owner overload: equivalent to passing findLogicalOwner = false.
        /// </summary>
        public static MessageBoxController CreateOkMessageBox( Window window, String message )
        {
            return CreateOkMessageBox( window, message, false );
        }

        /// <summary>
        /// OK is the Enter target only; no button is marked IsCancel.
        /// </summary>
        public static MessageBoxController CreateOpenedNotesCountExceedWarning( Window window )
        {
            var wnd = new EvernoteMessageBox();
            wnd.txtInfoBig.Text = Resources.MessageBoxController_OpenedNotesCountWarning;
            wnd.txtInfoBig.FontWeight = FontWeights.Normal;
            wnd.btnLeft.Content = Resources.MessageBoxController_OkButton;
            wnd.btnLeft.Tag = MessageBoxResult.OK;
            wnd.btnLeft.IsDefault = true;
            wnd.Owner = window;
            wnd.btnLeft.Focus();
            return wnd.Controller;
        }

        /// <summary>
        /// Starts from the note-limit box without default buttons, then relabels left as abandon
        /// changes and makes the center save-attachments button (OK) the default and focus. The
        /// center label set for free users is overwritten, so free and paid users see the same
        /// buttons.
        /// </summary>
        public static MessageBoxController CreateNoteLimitResourceEditMessageBox( Window window, Boolean isFreeUser, String message )
        {
            MessageBoxController ret = CreateNoteLimitMessageBox( window, isFreeUser, message, false );
            var wnd = ret.Control;
            wnd.btnLeft.Content = Resources.MessageBoxController_BtnAbandonChanges;
            wnd.btnCenter.Content = Resources.MessageBoxController_BtnSaveAttachments;
            wnd.btnCenter.Tag = MessageBoxResult.OK;
            wnd.btnCenter.IsDefault = true;
            wnd.Owner = window;
            wnd.btnCenter.Focus();
            return wnd.Controller;
        }

        public static MessageBoxController CreateNoteLimitMessageBox( Window window, Boolean isFreeUser, String message )
        {
            return CreateNoteLimitMessageBox( window, isFreeUser, message, true );
        }

        /// <summary>
        /// Left Cancel (Esc) returns Cancel; free users also get a center Go Premium button
        /// returning OK. When setDefaultButtons is true, Enter and focus go to that center button
        /// for free users and to left Cancel otherwise; for example, isFreeUser false leaves left
        /// Cancel as both default and cancel.
        /// </summary>
        private static MessageBoxController CreateNoteLimitMessageBox( Window window, Boolean isFreeUser, String message, Boolean setDefaultButtons )
        {
            var wnd = new EvernoteMessageBox();
            wnd.txtInfoBig.Text = message;
            wnd.txtInfoBig.FontWeight = FontWeights.Normal;
            wnd.btnLeft.Content = Resources.MessageBoxController_BtnCancel;
            wnd.btnLeft.Tag = MessageBoxResult.Cancel;
            wnd.btnLeft.IsCancel = true;
            wnd.Owner = window;
            wnd.Controller.MessageType = MessageBoxType.NoteLimit;

            if ( isFreeUser )
            {
                wnd.btnCenter.Content = Resources.MessageBoxController_BtnGoPremium;
                wnd.btnCenter.Tag = MessageBoxResult.OK;
            }

            if ( setDefaultButtons )
            {
                var focusedButton = isFreeUser ? wnd.btnCenter : wnd.btnLeft;
                focusedButton.IsDefault = true;
                focusedButton.Focus();
            }
            return wnd.Controller;
        }

        /// <summary>
        /// Single OK for Enter and Esc, marked ResourceAlreadyOpened so callers can tell this box
        /// apart.
        /// </summary>
        public static MessageBoxController CreateResourceAlreadyOpenedMessageBox( Window window )
        {
            var wnd = new EvernoteMessageBox();
            wnd.txtInfoBig.Text = Resources.MessageBox_ErrorResourceAlreadyOpened;
            wnd.txtInfoBig.FontWeight = FontWeights.Normal;
            wnd.btnLeft.Content = Resources.MessageBoxController_OkButton;
            wnd.btnLeft.Tag = MessageBoxResult.OK;
            wnd.btnLeft.IsDefault = wnd.btnLeft.IsCancel = true;
            wnd.Controller.MessageType = MessageBoxType.ResourceAlreadyOpened;
            wnd.Owner = window;
            wnd.btnLeft.Focus();
            return wnd.Controller;
        }
        

        /// <summary>
        /// Shows caller-supplied text; right Cancel is both default and cancel, and no Tag is set
        /// on either button here.
        /// </summary>
        public static MessageBoxController DeleteTablePartMessageBox( Window parent, String text )
        {
            var wnd = new EvernoteMessageBox();
            wnd.txtInfoBig.Text = text;
            wnd.txtInfoBig.FontWeight = FontWeights.Normal;
            wnd.btnLeft.Content = Resources.Dialog_OK;
            wnd.btnRight.Content = Resources.Dialog_Cancel;
            wnd.btnRight.IsDefault = true;
            wnd.btnRight.IsCancel = true;
            wnd.Owner = parent;
            wnd.btnRight.Focus();
            return wnd.Controller;
        }
        #endregion
    }
}
