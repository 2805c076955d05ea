/*
 * Holds two UI tasks that show message boxes and return their dialog results. ShowMessageBox
 * builds a small box from Text and Button. It takes its owner from an explicit Owner, an open
 * sign-in dialog or the main window, and can optionally climb to the top window above that owner.
 * ShowEvernoteMessageBox receives a factory delegate and its arguments, and calls the factory
 * late-bound at execution. When asked to, it finds an owner: the sign-in dialog, the focused note
 * view for note-limit boxes, or the main window. It then tags the controller and shows it.
 */
using Evernote.Common.Logging;
using Evernote.UI.Controllers;
using Evernote.UI.UIControllers;
using System;
using System.Collections.Generic;
using System.Windows;
using MessageBoxType = Evernote.UI.UIControllers.MessageBoxController.MessageBoxType;

namespace Evernote.UI.Tasks.UI
{
    public class ShowMessageBox: UiTask
    {
        public ShowMessageBox()
        {
            // By default the task prefers an open sign-in dialog as owner, uses the general type
            // and runs asynchronously.
            UseSignAsDefaultIfVisible = true;
            Type = MessageBoxType.General;
            IsAsync = true;
        }

        public MessageBoxType Type { get; set; }

        public Window Owner { get; set; }

        public string Text { get; set; }

        public string Caption { get; set; }

        public MessageBoxButton Button { get; set; }

        public MessageBoxImage Icon { get; set; }

        public MessageBoxResult DefaultResult { get; set; }

        public MessageBoxOptions Options { get; set; }

        public bool UseSignAsDefaultIfVisible { get; set; }

        public bool FindLogicalParent { get; set; }

        protected override object ExecuteInternal()
        {
            try
            {
                // Only checked when no owner was given; an open sign-in dialog takes priority over
                // the main window. Once found, it is kept in Owner for later runs.
                if (UseSignAsDefaultIfVisible && Owner == null)
                {
                    SignInWithVideoDialogController signInController = ExistingControllers.Instance.GetController<SignInWithVideoDialogController>();
                    if (signInController != null)
                    {
                        Owner = signInController.Control;
                    }                    
                }

                Window owner = Owner ?? BaseController.GetMainWindow();

                if (FindLogicalParent)
                {
                    // A fresh filter is used on each run; GetTopWindow fills topParent by
                    // reference, and if it finds none, the starting owner is kept.
                    HashSet<IntPtr> windowsFilter = new HashSet<IntPtr>();
                    Window topParent = null;
                    BaseController.GetTopWindow(owner, ref windowsFilter, ref topParent);
                    owner = topParent ?? owner;
                }

                MessageBoxController mbController = MessageBoxController.CreateMessageBoxSmall(owner, Text, Button);
                
                // Returns the box's result, or null (below) when anything here threw and was
                // logged.
                return mbController.ShowDialog();
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
            
            return null;
        }
    }

    public class ShowEvernoteMessageBox: UiTask
    {
        /// <summary>
        /// Signatures of the factories this task can call; the static getters below bind
        /// MessageBoxController methods to them.
        /// </summary>
        public delegate MessageBoxController CreateNoteLimitMessageBox(Window owner, bool isFreeUser, string message);
        public delegate MessageBoxController CreateOkMessageBox(Window owner, string message);

        /// <summary>
        /// Called through DynamicInvoke, so _params must match the delegate's parameters in count
        /// and type, or the call throws when the task executes.
        /// </summary>
        private Delegate _createMessageBox;
        private object[] _params;
        /// <summary>
        /// When true, the task finds and assigns an owner window itself after the factory has built
        /// the box.
        /// </summary>
        private bool _setOwnerBeforeExec; 

        public Window Owner { get; protected set; }
        
        public object MessageBoxTag { get; set; }

        public static CreateNoteLimitMessageBox GetCreateNoteLimitMessageBoxDelegate()
        {
            return MessageBoxController.CreateNoteLimitMessageBox;
        }

        public static CreateNoteLimitMessageBox GetCreateNoteLimitEditResourceDelegate()
        {
            return MessageBoxController.CreateNoteLimitResourceEditMessageBox;
        }

        public static CreateOkMessageBox GetCreateOkMessageBoxDelegate()
        {
            return MessageBoxController.CreateOkMessageBox;
        }

        /// <summary>
        /// For example, passing GetCreateOkMessageBoxDelegate() with parameters { window, text }
        /// and false shows an OK box with whatever owner the factory gave it.
        /// </summary>
        public ShowEvernoteMessageBox(Delegate createEvernoteMessageBox, object[] parameters, bool setOwnerOnExecution)
        {
            _createMessageBox = createEvernoteMessageBox;
            _params = parameters;
            _setOwnerBeforeExec = setOwnerOnExecution;
        }

        protected override object ExecuteInternal()
        {
            // A factory that returns null or something that is not a MessageBoxController ends the
            // task with null.
            var controller = _createMessageBox.DynamicInvoke(_params) as MessageBoxController;
            if (controller == null)
            {
                return null;
            }

            // The owner is looked up only on request and only when not already known; once set
            // here, it is kept for later runs.
            if (_setOwnerBeforeExec && Owner == null)
            {
                SignInWithVideoDialogController signInController = ExistingControllers.Instance.GetController<SignInWithVideoDialogController>();
                // Use the singIn controller if sign in dialog is shown.
                if (signInController != null)
                {
                    Owner = signInController.Control;
                }

                // With no sign-in dialog, a note-limit box goes to the window of the focused or
                // integrated note view and takes that view's current note id; every other type
                // goes to the main window.
                if (Owner == null)
                {
                    // Try to determine which window will be the owner of the MessageBox.
                    if (controller.MessageType == MessageBoxController.MessageBoxType.NoteLimit)
                    {
                        // If the notelimit controller has note id then find the note view and use it as a parent.
                        NoteViewController noteView = NoteViewController.GetFocusedOrIntegratedController;

                        if (noteView.CurrentNote != null)
                        {
                            controller.NoteId = noteView.CurrentNote.Uid;
                        }

                        Owner = noteView.GetParentWindow();
                    }
                    else
                    {
                        Owner = BaseController.GetMainWindow();
                    }
                }

                // Replaces any owner the factory set with the one found above.
                controller.Control.Owner = Owner;
            }

            // Each message box is UIController like other dialogs. This means that you may need support from the controller using which you want to show the message box e.g. note view.
            controller.Tag = MessageBoxTag;
            // The dialog result becomes the task result.
            return controller.ShowDialog();
        }
    }
}
