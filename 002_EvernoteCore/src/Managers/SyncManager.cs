/*
 * Connects the application to a native sync engine and re-raises its notifications as .NET events.
 * The constructor builds a client identification string, then creates the callback holder, the
 * sync service and the sync engine over the current database, and routes each native callback to a
 * private handler. Every handler does nothing when the facade is disposing or disconnected; the
 * progress handler also sets cancel in that case. During a run, OnSyncStarting resets per-run
 * state, OnSyncCommitting records the transaction's note IDs when notes or tags changed, and
 * OnSyncCommitted merges them with the engine's updated and sent lists before raising
 * OnNotesUpdated.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Evernote.Core.Exceptions;
using Evernote.Core.NativeObjects;
using Evernote.Common.Logging;
using Evernote.Common.Constants;

namespace Evernote.Core.Managers
{
    public class SyncManager : BaseManager
	{
        /// <summary>
        /// Placeholders are {0} the build number (or machine name), {1} the UI culture name and {2}
        /// Environment.OSVersion.
        /// </summary>
        private const string ClientNameFormat = "Evernote Windows/{0} ({1}); Windows/{2};";
        /// <summary>
        /// Passed with CustomerSecret to the SyncService constructor as its key and secret
        /// arguments.
        /// </summary>
        private const string CustomerKey = "YOUR_CONSUMER_KEY";
        private const string CustomerSecret = "YOUR_CONSUMER_SECRET";

        private readonly Sync _sync;
        private readonly SyncService _syncService;
        private readonly SyncCallback _syncCallback;
        private readonly string ClientName;

        /// <summary>
        /// Note IDs read from the commit transaction in OnSyncCommitting, narrowed in
        /// OnSyncCommitted, and reset to null when a run starts and when it finishes.
        /// </summary>
        private int[] _updatedNotes;

        /// <summary>
        /// Хэш для кеширования отоюранных заметок для сохранения логики согласно хинтам
        /// </summary>
        private Hashtable _sentNotesByHint;

        /// <summary>
        /// Список всех "полностью" обработанных заметок
        /// </summary>
        public HashSet<int> SentNotes { get; private set; }

        /// <summary>
        /// Order matters: ClientName must exist before SyncService is built, and Sync is built from
        /// both the service and the callback holder; InitCallbacks runs last, once all three exist.
        /// </summary>
        public SyncManager( Facade facade)
            : base(facade)
        {
            var buildNumber = ApplicationConstants.Instance.Revision.ToString();
            // With revision 1234 and culture en-US the name becomes "Evernote Windows/1234
            // (en-US); Windows/" followed by the OS version; revision 0 puts the machine name in
            // place of 1234.
            if (buildNumber == "0")
            {
                buildNumber = Environment.MachineName;
            }
            var lang = Facade.UiCulture.Name;
            ClientName = string.Format(ClientNameFormat, buildNumber, lang, Environment.OSVersion);

            _syncCallback = new SyncCallback();
            _syncService = new SyncService(Facade.CurrentENBase, ApplicationConstants.Instance.EvernoteWebServer, ClientName, CustomerKey, CustomerSecret, lang);
            _sync = new Sync(Facade.CurrentENBase, _syncService, _syncCallback);

            SentNotes = new HashSet<int>();
            _sentNotesByHint = new Hashtable();

            InitCallbacks();
        }

        /// <summary>
        /// Gives callers direct access to the same service instance the sync engine uses.
        /// </summary>
        public SyncService SyncService
        {
            get { return _syncService; }
        }

        /// <summary>
        /// This method and the three after it forward to SyncService unchanged.
        /// </summary>
        public AuthResult Authenticate(string login, string password)
        {
            return _syncService.Authenticate(login, password);
        }

        public string GetAuthToken()
        {
            return _syncService.GetAuthToken();
        }

        public void ExpireAuthToken()
        {
            _syncService.ExpireAuthToken();
        }

        public void SetClientProperty(string name, string value)
        {
            _syncService.SetClientProperty(name, value);
        }

        /// <summary>
        /// Производит синхронизацию данных.
        /// </summary>
        /// <param name="userName">Имя пользователя</param>
        /// <param name="password">Пароль</param>
        public bool Sync(string userName, string password)
        {
            // The outer catch turns any failure into a logged error and a false result; otherwise
            // the engine's own result is returned.
            try
            {
                try
                {
                    // A SyncException from the refresh is ignored, so synchronization is still
                    // attempted with the given credentials; other exception types reach the outer
                    // catch.
                    _syncService.RefreshAuth();
                }
                catch(SyncException)
                {
                }
                return _sync.Synchronize(userName, password, 0);
            }
            catch (Exception e)
            {
                // Only a flag saying whether the password was empty is attached to the logged
                // exception, not the password itself.
                e.Data["UserName"] = userName;
                e.Data["IsPasswordEmpty"] = string.IsNullOrEmpty(password);

                Logger.Instance.Error(e);
            }
            return false;
        }

        /// <summary>
        /// Отмена процесса синхронизации
        /// </summary>
        public void CancelSync()
        {
            _sync.CancelSync();
        }

        /// <summary>
        /// Возвращает идентификаторы обновленных заметок
        /// </summary>
        public bool GetUpdatedNotes(out int[] notes)
        {
            // The returned array may be null; OnSyncCommitted treats null and empty differently.
            return _sync.GetUpdatedNotes(out notes);
        }

        public bool GetSentNotes(out int[] notes)
        {
            return _sync.GetSentNotes(out notes);
        }

        /// <summary>
        /// Called once from the constructor, so each native notification lands in one private
        /// handler below that filters it and re-raises a public event.
        /// </summary>
        private void InitCallbacks()
        {
            _syncCallback.SyncCommited = OnSyncCommitted;
            _syncCallback.SyncCommitting = OnSyncCommitting;
            _syncCallback.SyncFinished = OnSyncFinished;
            _syncCallback.SyncProgress = OnSyncProgress;
            _syncCallback.SyncStarting = OnSyncStarting;
            _syncCallback.LogEventHandler = OnLog;
            _syncCallback.LogWithMessageEventHandler = OnLogWithMessage;
            _syncCallback.Msg = OnMsg;
            _syncCallback.SetCallbacks();
        }
       
        public event SyncStartFinishEventHandler SyncStarting;
        public event SyncStartFinishEventHandler SyncFinished;
        public event SyncCommitEventHandler SyncCommitting;
        public event SyncCommitEventHandler SyncCommitted;
        public event SyncProgressEventHandler SyncProgress;
        public event SyncLogStatusEventHandler SyncLog;
        public event SyncLogWithMessageEventHandler SyncLogWithMessage;
        public event SyncLogMsgEventHandler SyncMsg;
        /// <summary>
        /// First argument is the updated note IDs, second the note IDs newly sent for this hints
        /// value; either may be null, but it is raised only when at least one is not.
        /// </summary>
        public event Action<int[], int[]> OnNotesUpdated;

        private void OnSyncStarting(IntPtr sync, SyncHints flags)
        {
            if(Facade.IsDisposing||!Facade.Connected)
            {
                return;
            }

            // Per-run state is cleared here; when the facade is disconnected this reset is skipped
            // along with the event.
            _sentNotesByHint.Clear();

            SentNotes.Clear();
            _updatedNotes = null;

            if (SyncStarting != null)
            {
                SyncStarting(sync, flags);
            }
        }

        private void OnSyncFinished(IntPtr sync, SyncHints flags)
        {
            try
            {
                // The per-hint cache is cleared before the disposing check, so it is emptied even
                // when the event is suppressed; SentNotes is kept and stays readable until the
                // next start.
                _sentNotesByHint.Clear();
                if (Facade.IsDisposing || !Facade.Connected)
                {
                    return;
                }

                _updatedNotes = null;
                if (SyncFinished != null)
                {
                    SyncFinished(sync, flags);
                }
            }
            catch(Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        private void OnSyncProgress(uint done, uint total, ref bool cancel)
        {
            if(Facade.IsDisposing||!Facade.Connected)
            {
                // Asks the engine to stop; otherwise subscribers can set cancel themselves through
                // the ref parameter.
                cancel = true;
                return;
            }

            if (SyncProgress != null)
            {
                SyncProgress(done, total, ref cancel);
            }
        }

        private void OnSyncCommitting(IntPtr sync, IntPtr tran, SyncHints hints)
        {
            if (Facade.IsDisposing||!Facade.Connected)
            {
                return; 
            }
            // When neither flag is set, _updatedNotes keeps whatever an earlier commit in this run
            // stored, or null.
            if ((hints & SyncHints.NotesChanged) == SyncHints.NotesChanged ||
                (hints & SyncHints.TagsChanged) == SyncHints.TagsChanged)
            {
                _updatedNotes = AutoTran.GetTranNotes(tran);
            }
            if (SyncCommitting != null)
            {
                SyncCommitting(sync, tran, hints);
            }
        }

        /// <summary>
        /// Subscribers to SyncCommitted are notified before the note lists below are computed.
        /// </summary>
        private void OnSyncCommitted(IntPtr sync, IntPtr tran, SyncHints hints)
        {
            try
            {
                if (Facade.IsDisposing||!Facade.Connected)
                {
                    return;
                }

                if (SyncCommitted != null)
                {
                    SyncCommitted(sync, tran, hints);
                }

                // вычисляем разницу изменений перед синхронизацией и после
                // обновленные заметки = заметки доп. заметки

                int[] sentNotes = null;
               
                // The bool result is ignored; a null array is handled by the checks below.
                GetSentNotes(out sentNotes);

                // Clear changed notes if synchronization or replication
                // added, modified or removed notes or tags.
                if ((hints & SyncHints.NotesChanged) == SyncHints.NotesChanged ||
                    (hints & SyncHints.TagsChanged) == SyncHints.TagsChanged ||
                    (sentNotes != null&&sentNotes.Length>0))
                {
                    // Stays null when the engine reported no sent notes, which OnNotesUpdated
                    // receivers see as a null second argument.
                    int[] sentNotesByServer = null;
                    if (sentNotes != null)
                    {
                        // Делаем так, чтобы заметки обработанные в другие хинты не давали о сеьбе знать в последующих
                        // при этом заметка выйдет позднее , чтобы релаьно обновились данные
                        var oldSentNotes = GetSentNotesByHint((int)hints);
                        // Example: the set for this hints value holds {5} and sentNotes is [5, 7];
                        // sentNotesByServer becomes [7], then the set grows to {5, 7} and
                        // SentNotes gains 5 and 7.
                        sentNotesByServer = sentNotes.Except(oldSentNotes).ToArray();
                        foreach (var sentNote in sentNotes)
                        {
                            SentNotes.Add(sentNote);
                            oldSentNotes.Add(sentNote);
                        }
                    }

                    {
                        // Всегда отправляем сигнал об обновлениии, чтобы стерлись обработанные заметки
                        int[] updatedNotes;
                        // This engine list filters the IDs captured at commit time.
                        GetUpdatedNotes(out updatedNotes);

                        if (_updatedNotes != null && _updatedNotes.Length > 0)
                        {
                            // A null engine list discards the captured IDs, an empty one leaves
                            // them unchanged, and a non-empty one intersects: captured [1, 2, 3]
                            // with engine [2, 3, 9] gives [2, 3].
                            if (updatedNotes == null)
                            {
                                _updatedNotes = null;
                            }
                            else if (updatedNotes.Length > 0)
                            {
                                // выводим заметки только из Новых заметок и и полученных заметок, 
                                // потому чтомы могли только что получить сервера  номера будут другие, потом они перепутаются с перекрестными ссылками
                                _updatedNotes = _updatedNotes.Intersect(updatedNotes).ToArray();
                            }
                        }

                        if (OnNotesUpdated != null)
                        {
                            if (_updatedNotes != null || sentNotesByServer != null)
                            {
                                if (_updatedNotes != null && sentNotesByServer != null)
                                {
                                    // Removes notes already reported as sent so no ID appears in
                                    // both arrays: [2, 3] minus [3] gives [2]. The result also
                                    // stays in _updatedNotes for later commits in the run.
                                    _updatedNotes = _updatedNotes.Except(sentNotesByServer).ToArray();
                                }
                                OnNotesUpdated(_updatedNotes, sentNotesByServer);
                            }
                        }
                    }

                }

                // Forces a full collection after every commit that gets past the disposing check,
                // even when nothing changed.
                GC.Collect();
            }
            catch (Exception e)
            {
                // Failures in subscribers or in the list arithmetic are logged here and do not
                // propagate out of the callback.
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Creates the set for a hints value on first use and stores it, so additions made by the
        /// caller persist until the run finishes.
        /// </summary>
        private HashSet<int> GetSentNotesByHint(int hint)
        {
            HashSet<int> hintList = null;

            hintList = _sentNotesByHint[hint] as HashSet<int>;
            if (hintList == null)
            {
                hintList = new HashSet<int>();
                _sentNotesByHint[hint] = hintList;
            }
            return hintList;
        }

        /// <summary>
        /// This handler and the two log handlers below follow the same pattern: drop the
        /// notification while disposing or disconnected, otherwise forward it unchanged.
        /// </summary>
        private void OnMsg(SyncMsg status)
        {
            if(Facade.IsDisposing || !Facade.Connected)
            {
                return;
            }

            if (SyncMsg != null)
            {
                SyncMsg(status);
            }
        }

        private void OnLogWithMessage(SyncStatus status, string message)
        {
            if(Facade.IsDisposing || !Facade.Connected)
            {
                return;
            }

            if (SyncLogWithMessage != null)
            {
                SyncLogWithMessage(status, message);
            }
        }

        private void OnLog(SyncStatus status)
        {
            if(Facade.IsDisposing||!Facade.Connected)
            {
                return;
            }

            if (SyncLog != null)
            {
                SyncLog(status);
            }
        }

        /// <summary>
        /// Unlike Sync, which ignores only SyncException from the refresh, any exception here
        /// yields false.
        /// </summary>
        public bool RefreshAuth()
        {
            try
            {
                return _syncService.RefreshAuth();
            }
            catch (Exception)
            {
                return false;
            }
        }


        public override void Dispose()
        {
            if (_disposed)
            {
                return; // корректная обработка множественных вызовов
            }
            // Dispose managed resources here...
            _sync.Dispose();
            // _sync goes first because it was constructed from the callback holder and the service
            // disposed after it.
            _syncCallback.Dispose();
            _syncService.Dispose();
            base.Dispose();
        }

		

    }
}
