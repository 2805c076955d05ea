/*
 * Shows a modal message box saying a rename cannot be done, tied to an owner window and an
 * optional text box that holds the attempted name. While the box is visible the text box shows
 * NewName. When the box closes, the text box goes back to OldName and is hidden, and the Closed
 * event reports the result. If the owner window moves, ExecuteInternal runs again with a close
 * flag set, which closes an open ConfirmDeleteDialog message box instead of activating it.
 */
using Evernote.Common.Logging;
using Evernote.UI.Controllers;
using Evernote.UI.Dialogs;
using Evernote.UI.UIControllers;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Evernote.UI.Tasks.UI
{
    public class CannotRenameTask : UiTask
    {
        /// <summary>
        /// Set only by owner_LocationChanged; it turns the repeated ExecuteInternal run from
        /// activating the found box into closing it.
        /// </summary>
        private bool _needClose;

        /// <summary>
        /// Raised from Control_Closed with the box's result, after the text box has been restored.
        /// </summary>
        public event Action<CannotRenameTask, MessageBoxResult> Closed;

        public string Content { get; set; }

        public Window Owner { get; set; }
        public TextBox TextBox { get; set; }

        public string NewName { get; set; }
        public string OldName { get; set; }

        public bool IsLostFocus { get; set; }

        protected override object ExecuteInternal()
        {
            // If current controller is visible - activate it
            List<MessageBoxController> items = ExistingControllers.Instance.GetControllers<MessageBoxController>();
            if (items != null)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    // Only a box of type ConfirmDeleteDialog stops the task here: it is closed or
                    // activated, and no new box is shown.
                    if (items[i].MessageType == MessageBoxController.MessageBoxType.ConfirmDeleteDialog)
                    {
                        if (_needClose)
                        {
                            items[i].Control.Close();
                        }
                        else
                        {
                            items[i].Control.Activate();
                        }
                        return null;
                    }
                }
            }

            try
            {
                // Falls back to the main window that UiTask records before execution.
                if (Owner == null)
                {
                    Owner = Window;
                }

                if (Owner != null)
                {
                    // Subscribed before the dialog is shown; both owner_LocationChanged and
                    // Control_Closed remove this handler again.
                    Owner.LocationChanged += owner_LocationChanged;
                }

                var controller = MessageBoxController.CannotRenameMessageBox(Owner, Content);
                controller.Control.Closed += Control_Closed;
                // The visibility handler fills the text box when the box appears; the Closed
                // handler restores it.
                controller.Control.IsVisibleChanged += Control_IsVisibleChanged;
                controller.ShowDialog();
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }

            return null;
        }

        private void owner_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                Window window = (Window)sender;
                // Unsubscribes first, so one move of the owner causes at most one repeated run,
                // and then runs ExecuteInternal again with the close flag set.
                window.LocationChanged -= owner_LocationChanged;
                _needClose = true;
                ExecuteInternal();
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private void Control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                EvernoteMessageBox container = (EvernoteMessageBox)sender;

                // Runs once: on the first visibility change it shows the text box with the
                // rejected name and then removes itself.
                container.IsVisibleChanged -= Control_IsVisibleChanged;

                if (TextBox != null)
                {
                    TextBox.Visibility = Visibility.Visible;
                    TextBox.Text = NewName;
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private void Control_Closed(object sender, EventArgs e)
        {
            try
            {
                if (Owner != null)
                {
                    // Detaches from the owner, so a later move of that window does not run this
                    // task again.
                    Owner.LocationChanged -= owner_LocationChanged;
                }

                if (sender is EvernoteMessageBox)
                {
                    EvernoteMessageBox container = (EvernoteMessageBox)sender;

                    container.Closed -= Control_Closed;

                    if (TextBox != null)
                    {
                        // Restores the old name and hides the text box before Closed subscribers
                        // are notified.
                        TextBox.Text = OldName;
                        TextBox.Visibility = Visibility.Hidden;
                    }

                    if (Closed != null)
                    {
                        Closed.Invoke(this, container.Result);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }
    }
}
