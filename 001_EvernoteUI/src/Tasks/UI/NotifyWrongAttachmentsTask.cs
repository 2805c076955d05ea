/*
 * Warns the user about a note's wrong attachments in a modal message box whose variant depends on
 * IsImport, and offers an account upgrade. If a box of the same kind is already open for the same
 * owner, that box is activated and no second one is shown. A Yes or OK answer starts the upgrade
 * with the current auth token, and each close raises Closed with the box's result.
 */
using Evernote.Common.Logging;
using Evernote.Core.Managers;
using Evernote.UI.Controllers;
using Evernote.UI.UIControllers;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Evernote.UI.Tasks.UI
{
    public class NotifyWrongAttachmentsTask : UiTask
    {
        public event Action<NotifyWrongAttachmentsTask, MessageBoxResult> Closed;

        public bool IsImport { get; set; }

        public Window Owner { get; set; }

        public int NoteId { get; set; }

        protected override object ExecuteInternal()
        {
            // If current controller is visible - activate it
            List<MessageBoxController> items = ExistingControllers.Instance.GetControllers<MessageBoxController>();
            if (items != null)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    // Matches on both the message type and the owner, so separate owner windows
                    // can each hold their own box.
                    if (items[i].MessageType == MessageBoxController.MessageBoxType.NoteWrongAttachmentDialog && items[i].Control.Owner == Owner)
                    {
                        items[i].Control.Activate();
                        return null;
                    }
                }
            }

            try
            {
                // A null Owner falls back to the main window that UiTask records before execution.
                var mbController = MessageBoxController.CreateWrongAttachmentsMessageBox(Owner ?? Window, IsImport);
                // Passes NoteId on to the box's controller.
                mbController.NoteId = NoteId;
                mbController.Control.Closed += Control_Closed;
                mbController.ShowDialog();
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }

            return null;
        }

        private void Control_Closed(object sender, EventArgs e)
        {
            try
            {
                if (sender is Dialogs.EvernoteMessageBox)
                {
                    Dialogs.EvernoteMessageBox container = (Dialogs.EvernoteMessageBox)sender;
                    container.Closed -= Control_Closed;

                    // Errors from the upgrade are caught here on their own, so Closed still fires
                    // after a failed upgrade.
                    if (container.Result == MessageBoxResult.Yes || container.Result == MessageBoxResult.OK)
                    {
                        try
                        {
                            AccountDetailsManager.ProcessUpgradeAccount(SyncController.Instance.GetAuthToken());
                        }
                        catch (Exception exc)
                        {
                            Logger.Instance.Error(exc);
                        }
                    }

                    // Fires for every close, whatever the result was.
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
