/*
 * Connects a sync panel to the shared SyncController. It fills the user name and password fields
 * from the current application context, saves trimmed edits back when the panel's sync button is
 * clicked, and forwards the controller's progress and finished events, through the base class
 * Invoke, to delegates taken from the panel.
 */
using System;
using Evernote.UI.Controllers;
using Evernote.UI.Controls;
using Evernote.UI.Entities;
using Evernote.Core.NativeObjects;
using Evernote.Core.Managers;

namespace Evernote.UI.UIControllers
{
    public class SyncPanelController : BaseController<SyncPanel>
    {
        readonly SyncController _syncController;

        public SyncPanelController(SyncPanel control) : base(control)
        {
            _syncController = SyncController.Instance;

            _context = ApplicationController.Instance.CurrentContext;

            control.txtUPass.Text = _context.Password;
            control.txtUName.Text = _context.UserName;

            control.OnSyncClick += control_OnSyncClick;

            _syncController.SyncProgress += _syncController_SyncProgress;
            _syncController.SyncFinished += _syncController_SyncFinished;

            // These delegates are taken once, here. They run for every sync the singleton reports,
            // not only syncs started from this panel.
            _syncFinished = control.SyncFinished;
            _syncProgress = control.SyncProgress;
        }

        void control_OnSyncClick()
        {
            try
            {
                // The trimmed values are stored in the context and passed to UpdateContext before
                // the dialog opens, so the dialog gets the same credentials that were saved.
                _context.Password = _control.txtUPass.Text.Trim();
                _context.UserName = _control.txtUName.Text.Trim();
                ApplicationController.Instance.UpdateContext(_context);

                _control.ShowSyncDialog(true, _context.UserName, _context.Password);
            }
            catch (Exception exc)
            {
                Common.Logging.Logger.Instance.Error(exc);
            }
        }

        private void _syncController_SyncFinished(IntPtr sync, SyncHints flags)
        {
            Invoke(_syncFinished);
        }

        /// <summary>
        /// A count above int.MaxValue wraps to a negative int under the default unchecked cast.
        /// </summary>
        private void _syncController_SyncProgress(uint done, uint total, ref bool cancel)
        {
            // uint done/total are converted to int for an Action<int, int>.
            Invoke(_syncProgress, (int)done, (int)total);
        }

        /// <summary>
        /// Starts a sync with the given credentials directly, without changing the stored context.
        /// </summary>
        public void Sync(string userName, string userPassword)
        {
            _syncController.StartSync(userName, userPassword);
        }

        #region Private fields

        private ApplicationContext _context;
        private readonly Action _syncFinished;
        private readonly Action<int, int> _syncProgress;
        #endregion Private fields
    }
}
