/*
 * Sends notes by mail through the native MailNoteMgrWrapper and turns its callbacks into .NET
 * events. The constructor fills a MailNoteMgrCallback with handlers first and then creates the
 * wrapper with the current base, the sync service, the credentials and that callback object. Send
 * calls pass straight to the wrapper. The log and message callbacks also store the latest status
 * and sync message, which the MailStatus and SyncMsg properties expose. Dispose releases the
 * wrapper, then the callback object, then the base.
 */
using System;
using System.Runtime.CompilerServices;
using Evernote.Core.NativeObjects;

namespace Evernote.Core.Managers
{
    public class MailNotesManager : BaseManager
    {
        public event Action MailStarted;
        public event Action<int> MailFinished;
        public event Action<int> MailMsg;
        public event Action<int, int> MailProgress;
        public event Action<int, string> MailLog;
        /// <summary>
        /// Held for the manager's lifetime so the handlers stay referenced, and disposed in
        /// Dispose.
        /// </summary>
        private readonly MailNoteMgrCallback _callback;

        private readonly MailNoteMgrWrapper _manager;

        private MailStatus _status;

        private SyncMsg _syncMsg;

        public MailNotesManager(Facade facade, string userName, string password) : base(facade)
        {
            _callback = new MailNoteMgrCallback();

            // Runs before the wrapper is created so the callback object passed to it already has
            // its handlers set.
            InitCallbacks();
            _manager = new MailNoteMgrWrapper(Facade.CurrentENBase, Facade.SyncManager.SyncService, userName, password, _callback);
        }

        public MailStatus MailStatus
        {
            get { return _status; }
            private set { _status = value; }
        }

        public SyncMsg SyncMsg
        {
            get { return _syncMsg; }
            private set { _syncMsg = value; }
        }

        public int SendNotes(string to, string cc, string subject, string message, int[] notes)
        {
            return _manager.SendNotes(to, cc, subject, message, notes);
        }

        public bool SendLater(int id)
        {
            return _manager.SendLater(id);
        }

        public bool SendDone(int id)
        {
            return _manager.SendDone(id);
        }

        public MailError GetError()
        {
            // The wrapper's integer result is cast to MailError.
            return (MailError) _manager.GetError();
        }

        private void InitCallbacks()
        {
            // Every handler is assigned before SetCallbacks is called.
            _callback.MailStarting = OnMailStarting;
            _callback.MailFinished = OnMailFinished;
            _callback.MailProgress = OnMailProgress;
            _callback.MailLog = OnMailLog;
            _callback.MailMsg = OnMailMsg;
            _callback.SetCallbacks();
        }

        private void OnMailStarting()
        {
            // Checks for subscribers before raising, so a callback with no listeners does nothing.
            if (MailStarted != null)
            {
                MailStarted();
            }
        }

        private void OnMailFinished(int sent)
        {
            if (MailFinished != null)
            {
                MailFinished(sent);
            }
        }

        private void OnMailProgress(int done, int total)
        {
            if (MailProgress != null)
            {
                MailProgress(done, total);
            }
        }

        private void OnMailLog(int status, string message)
        {
            // Stored before the event fires, so handlers that read MailStatus see the new value.
            _status = (MailStatus) status;
            if (MailLog != null)
            {
                MailLog(status, message);
            }
        }

        private void OnMailMsg(int syncMsg)
        {
            // Stored before raising MailMsg, so SyncMsg is already current inside handlers.
            _syncMsg = (SyncMsg) syncMsg;
            if (MailMsg != null)
            {
                MailMsg(syncMsg);
            }
        }

        public override void Dispose()
        {
            // The _disposed guard skips a second dispose. The wrapper is released before the
            // callback object it was given.
            if (!_disposed)
            {
                _manager.Dispose();
                _callback.Dispose();
                base.Dispose();
            }
        }
    }
}
