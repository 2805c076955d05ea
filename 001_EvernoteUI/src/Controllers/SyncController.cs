/*
 * Process-wide singleton that runs and tracks sync on top of the facade's SyncManager. Most sync
 * events pass straight through to SyncManager's own events, while its start, progress and message
 * events are also handled here to keep IsProcessing, IsPasswordValid and a cancel flag current.
 * StartSync runs SyncManager.Sync asynchronously, and SyncEnded records the sync time, ends the
 * call and signals _eventFinishSync. A database close waits on that signal, expires the token and
 * sets _reAuth so the next token request authenticates afresh. Application close and silent close
 * set _cancelSynchronization, which progress callbacks turn into cancellation.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Evernote.Common.Logging;
using Evernote.Core.Managers;
using Evernote.Core.NativeObjects;
using Evernote.UI.Entities;

namespace Evernote.UI.Controllers
{
    public class SyncController
    {
        /// <summary>
        /// Raised from SyncEnded after every asynchronous sync run, once IsProcessing is cleared
        /// and the finish signal is set.
        /// </summary>
        public event Action SyncWorkerFinshed;
        public event SyncStartFinishEventHandler SyncFinished
        {
            add { _syncManager.SyncFinished += value; }
            remove { _syncManager.SyncFinished -= value; }
        }
        public event SyncStartFinishEventHandler SyncStarting
        {
            add { _syncManager.SyncStarting += value; }
            remove { _syncManager.SyncStarting -= value; }
        }
        public event SyncCommitEventHandler SyncCommitting
        {
            add { _syncManager.SyncCommitting += value; }
            remove { _syncManager.SyncCommitting -= value; }
        }
        public event SyncCommitEventHandler SyncCommitted
        {
            add { _syncManager.SyncCommitted += value; }
            remove { _syncManager.SyncCommitted -= value; }
        }

        /// <summary>
        /// This is its own event rather than a pass-through, so the progress handler here can apply
        /// _cancelSynchronization after subscribers run.
        /// </summary>
        public event SyncProgressEventHandler SyncProgress;

        public event SyncLogStatusEventHandler SyncLog
        {
            add { _syncManager.SyncLog += value; }
            remove { _syncManager.SyncLog -= value; }
        }
        public event SyncLogWithMessageEventHandler SyncLogWithMessage
        {
            add { _syncManager.SyncLogWithMessage += value; }
            remove { _syncManager.SyncLogWithMessage -= value; }
        }
        public event SyncLogMsgEventHandler SyncMsg
        {
            add { _syncManager.SyncMsg += value; }
            remove { _syncManager.SyncMsg -= value; }
        }

        public event Action InvalidAuth;
        public event Action<int[], int[]> OnNotesUpdated
        {
            add { _syncManager.OnNotesUpdated += value; }
            remove { _syncManager.OnNotesUpdated -= value; }
        }
        private readonly Facade _facade;
        private static SyncController _instance = null;
        private static readonly object _instanceSync = new object();
        /// <summary>
        /// Matches SyncManager.Sync, so the sync can be invoked asynchronously through BeginInvoke
        /// and EndInvoke.
        /// </summary>
        private delegate bool StartSyncHandler(string uName, string uPass);
        private readonly StartSyncHandler _startSyncHandler;
        private readonly SyncManager _syncManager;
        /// <summary>
        /// Set by application close and by silent database close, and cleared before the next
        /// database open. While it is set, each progress callback requests cancellation.
        /// </summary>
        private bool _cancelSynchronization;
        /// <summary>
        /// Signaled while no sync runs. It starts signaled so a database close before any sync does
        /// not block. It is reset when a sync starts and set in SyncEnded or when StartSync fails.
        /// </summary>
        private readonly ManualResetEvent _eventFinishSync;
        /// <summary>
        /// When true, the next GetAuthTokenUnsafe call skips the cached token once, which forces
        /// authentication with the stored login and password.
        /// </summary>
        private bool _reAuth;
        public bool IsProcessing { get; private set; }
        public int NoteCountUploaded
        {
            get { return _syncManager.SentNotes.Count; }
        }

        public bool IsPasswordValid { get; private set; }

        private SyncController()
        {
            _eventFinishSync = new ManualResetEvent(true);
            // ApplicationController and its facade must already exist when Instance is first read.
            _facade = ApplicationController.Instance.Facade;
            _syncManager = _facade.SyncManager;
            ApplicationController.Instance.OnApplicationClosing += Instance_OnApplicationClosing;

            _syncManager.SyncFinished += _syncManager_SyncFinished;
            _syncManager.SyncStarting += _syncManager_SyncStarting;
            _startSyncHandler = _syncManager.Sync;
            _syncManager.SyncProgress += _syncManager_SyncProgress;

            _syncManager.SyncMsg += _syncManager_SyncMsg;
            _facade.OnBeforeDatabaseClose += _facade_OnBeforeDatabaseClose;
            _facade.OnBeforeDatabaseOpen += _facade_OnBeforeDatabaseOpen;
            // Only device-specific installs pass the DeviceSpecific value to the sync manager as a
            // client property.
            if (ApplicationContext.IsDeviceSpecific)
            {
                _syncManager.SetClientProperty("DeviceSpecific", ApplicationContext.DeviceSpecific);
            }
        }

        public AuthResult Authenticate(string login, string password)
        {
            return _syncManager.Authenticate(login, password);
        }

        /// <summary>
        /// Returns false both when the refresh fails and when it throws; the exception is only
        /// logged.
        /// </summary>
        public bool RefreshAuthToken()
        {
            try
            {
                return _syncManager.RefreshAuth();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return false;
        }
        public string GetAuthToken()
        {
            try
            {
                return GetAuthTokenUnsafe();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return null;
        }
        
        /// <summary>
        /// Unlike GetAuthToken, this lets exceptions reach the caller. It returns null when
        /// offline. Otherwise it uses the cached token, and if that is null or empty and both login
        /// and password are stored, it authenticates and reads the token again.
        /// </summary>
        public string GetAuthTokenUnsafe()
        {
            string token = null;

            if (!_facade.Connected)
                return null;

            // When _reAuth is set, the cached token is skipped and the flag cleared, so only this
            // one call is forced to reauthenticate.
            if (!_reAuth)
                token = _syncManager.GetAuthToken();
            else
                _reAuth = false;
            
            if (string.IsNullOrEmpty(token))
            {
                var password = ApplicationController.Instance.CurrentContext.Password;
               
                var login = ApplicationController.Instance.CurrentContext.UserName;
              
                if (!string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(login))
                {
                    var result = _syncManager.Authenticate(login, password);
                    token = _syncManager.GetAuthToken();
                }
            }
            return token;
        }

        public void ExpireAuthToken()
        {
            _syncManager.ExpireAuthToken();
        }

        public void CancelSync()
        {
            _syncManager.CancelSync();
        }

        void _facade_OnBeforeDatabaseOpen()
        {
            _cancelSynchronization = false;
        }

        /// <summary>
        /// CancelSilent cancels and then still waits and expires the token like a normal close.
        /// CancelSilentImmediately cancels, expires the token and returns without waiting for the
        /// running sync.
        /// </summary>
        void _facade_OnBeforeDatabaseClose(CloseDatabaseArguments obj)
        {
            try
            {
                if (obj.CloseBehavior == CloseBehavior.CancelSilent)
                {
                    _syncManager.CancelSync();
                    _cancelSynchronization = true;
                }
                if (obj.CloseBehavior == CloseBehavior.CancelSilentImmediately)
                {
                    _syncManager.CancelSync();
                    _cancelSynchronization = true;
                    ExpireAuthToken();
                    _reAuth = true;
                    return;
                }
                // Blocks the closing thread until the running sync's SyncEnded sets the event; it
                // returns at once if no sync is running.
                _eventFinishSync.WaitOne();
                _reAuth = true;
                ExpireAuthToken();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        void _syncManager_SyncMsg(SyncMsg msg)
        {
            try
            {
                // Any message other than invalidAuth marks the password valid again.
                IsPasswordValid = true;
                switch (msg)
                {
                    case Evernote.Core.Managers.SyncMsg.invalidAuth:
                        IsPasswordValid = false;
                        // Cleared here as well as in SyncEnded, so IsProcessing reads false as
                        // soon as the auth failure is reported.
                        IsProcessing = false;
                        if (InvalidAuth != null)
                            InvalidAuth();
                        break;
                    case Evernote.Core.Managers.SyncMsg.begin:          
                        break;
                    case Evernote.Core.Managers.SyncMsg.listItems:
                        break;
                    case Evernote.Core.Managers.SyncMsg.putClientItems:          
                        break;
                    case Evernote.Core.Managers.SyncMsg.putServerItems:  
                        break;
                    case Evernote.Core.Managers.SyncMsg.end:
                        break;
                    case Evernote.Core.Managers.SyncMsg.invalidServiceURL:
                        break;
                    case Evernote.Core.Managers.SyncMsg.failed:
                        break;
                    case Evernote.Core.Managers.SyncMsg.cancelled:
                        break;
                    case Evernote.Core.Managers.SyncMsg.discardChanges:
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        void _syncManager_SyncStarting(IntPtr sync, SyncHints flags)
        {
            try
            {
                // Names the thread that raises SyncStarting.
                Thread.CurrentThread.Name = "Current Sync";
                _eventFinishSync.Reset();
                IsProcessing = true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private static void _syncManager_SyncFinished(IntPtr sync, SyncHints flags)
        {
        }

        private static void SetCurrentLastSyncDate()
        {
            try
            {
                var context = ApplicationController.Instance.CurrentContext;
                // Called on every finished run, including failed or cancelled ones, because
                // SyncEnded calls it first.
                context.LastSyncTime = DateTime.Now;
                ApplicationController.Instance.UpdateContext(context);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        void Instance_OnApplicationClosing(CancelEventArgs obj)
        {
            try
            {
                CancelSync();
                // If the close goes ahead, the flag stays set so any later progress callback
                // cancels; a cancelled close clears it.
                _cancelSynchronization = !obj.Cancel;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void _syncManager_SyncProgress(uint done, uint total, ref bool cancel)
        {
            try
            {
                if (SyncProgress != null)
                {
                    SyncProgress(done, total, ref cancel);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            // Applied after subscribers run, so a set flag overrides a subscriber's false, while
            // an unset flag leaves their choice alone.
            if (_cancelSynchronization)
                cancel = _cancelSynchronization;
        }

        public static SyncController Instance
        {
            get
            {
                // Double-checked locking: the lock is taken only while _instance is still null,
                // and the second check stops two threads from both constructing it.
                if (_instance == null)
                {
                    lock (_instanceSync)
                    {
                        if (_instance == null)
                        {
                            _instance = new SyncController();
                        }
                    }
                }
                return _instance;
            }
        }

        public void StartSync(string name, string password)
        {
            try
            {
                IsProcessing = true;
                _eventFinishSync.Reset();
                // Runs SyncManager.Sync on a thread-pool thread. SyncEnded is the completion
                // callback, and the delegate itself is passed as the state it uses to call
                // EndInvoke.
                _startSyncHandler.BeginInvoke(name, password, SyncEnded, _startSyncHandler);
            }
            catch (Exception ex)
            {
                // If the call could not be queued, the finish signal is set so a database close
                // does not wait on it forever.
                _eventFinishSync.Set();
                Logger.Instance.Error(ex);
            }
        }
        private void SyncEnded(IAsyncResult ar)
        {
            try
            {
                try
                {
                    
                    SetCurrentLastSyncDate();
                    if (ar != null)
                    {
                        var stateHandler = ar.AsyncState as StartSyncHandler;
                        // EndInvoke rethrows any exception from Sync, which the inner catch then
                        // logs.
                        if (stateHandler != null) 
                            stateHandler.EndInvoke(ar);
                    }
                    // Closes the facade connection used by this worker thread.
                    ApplicationController.Instance.Facade.CloseThreadConnection();
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ex);
                }
            }
            finally
            {
                // The finally block clears IsProcessing, signals waiters and raises
                // SyncWorkerFinshed even if the steps above throw.
                IsProcessing = false;
                try
                {
                    _eventFinishSync.Set();
                    if (SyncWorkerFinshed != null)
                        SyncWorkerFinshed();
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ex);
                }
            }
        }
    }
}
