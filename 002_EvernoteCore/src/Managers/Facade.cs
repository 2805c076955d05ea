/*
 * Keeps one ENBase and up to one instance of each manager type, all behind the single _sync lock,
 * so that concurrent callers share the same objects. Connected is true only while an ENBase
 * exists, is not disposed and has a database path. Dispose runs in a fixed order. It sets
 * IsDisposing so no new ENBase appears, waits briefly for queued database work, disposes the
 * registered managers, and finally disposes the ENBase. After Dispose, CurrentENBase returns null,
 * and the manager properties still build managers with no ENBase behind them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Evernote.Common.Logging;
using Evernote.Core.NativeObjects;
using Evernote.Core.TaskProcessorCore;
using Evernote.Core.TaskProcessorCore.Database;

namespace Evernote.Core.Managers
{
    /// <summary>
    /// The hub of the core: holds the ENBase connection and the managers that work through it. A
    /// manager is created on first use and registers itself here; managers live as long as the
    /// facade, since the same ENBase opens and closes each database.
    /// </summary>
    public partial class Facade : IDisposable
    {
        /// <summary>
        /// Guards the lazy creation of _enBase, every manager field, and the _managers list; C#
        /// locks are reentrant, so nested use on one thread does not deadlock.
        /// </summary>
        private readonly object _sync = new object();
        private readonly List<BaseManager> _managers = new List<BaseManager>();
        /// <summary>
        /// Read without the lock in Connected, CloseThreadConnection and Dispose, so those readers
        /// copy it or check it before use.
        /// </summary>
        private ENBase _enBase;

        private AccountDetailsManager _accountDetailsManager;
        private AppSettingsManager _appSettingsManager;
        private AttributeManager _attributeManager;
        private ClipboardCaptureManager _clipboardCaptureManager;
        private EncryptionManager _encryptionManager;
        private ExportImportManager _exportImportManager;
        private ExternalEditorManager _externalEditorManager;
        private FolderImportManager _folderImportManager;
        private GlobalCallbackManager _globalCallbackManager;
        private GestureManager _gestureManager;
        private HotKeysManager _hotKeysManager;
        private MergeNotesManager _mergeNotesManager;
        private NoteManager _noteManager;
        private NoteSummaryManager _noteSummaryManager;
        private NotebookManager _notebookManager;
        private PDFDocumentManager _pdfDocumentManager;
        private QuotaManager _quotaManager;
        private ResourceManager _resourceManager;
        private SavedSearchManager _savedSearchManager;
        private ScreenCaptureManager _screenCaptureManager;
        private SyncManager _syncManager;
        private TagManager _tagManager;
        private ThumbnailStoreManager _thumbnailStoreManager;
        private TransactionManager _transactionManager;

        public Facade()
        {
            // Taken from the constructing thread's UI culture; later changes to that culture are
            // not followed, but the property can be reassigned.
            UiCulture = CultureInfo.CurrentUICulture;
        }

        public event Action OnAfterDatabaseOpen;
        public event Action OnAfterDatabaseClose;

        /// <summary>
        /// Created on first use and kept until Dispose: the managers capture it when they are
        /// built, and OpenDatabase and CloseDatabase open and close each database through it.
        /// </summary>
        public ENBase CurrentENBase
        {
            get
            {
                lock (_sync)
                {
                    // Once IsDisposing is set, a null field is not refilled, so callers after
                    // Dispose get null here.
                    if (_enBase == null && !IsDisposing)
                        _enBase = new ENBase(null);
                    return _enBase;
                }
            }
        }

        public bool Connected
        {
            // An ENBase that exists but was never opened, or was closed, has no DbPath and counts
            // as not connected.
            get { return _enBase != null && !_enBase.IsDisposed && _enBase.DbPath != null; }
        }

        public bool IsDisposing { get; private set; }

        public CultureInfo UiCulture { get; set; }

        /// <summary>
        /// Each manager property passes its own field and a factory to Get; the factory receives
        /// this facade.
        /// </summary>
        public AccountDetailsManager AccountDetailsManager { get { return Get(ref _accountDetailsManager, f => new AccountDetailsManager(f)); } }
        public AppSettingsManager AppSettingsManager { get { return Get(ref _appSettingsManager, f => new AppSettingsManager(f)); } }
        public AttributeManager AttributeManager { get { return Get(ref _attributeManager, f => new AttributeManager(f)); } }
        public ClipboardCaptureManager ClipboardCaptureManager { get { return Get(ref _clipboardCaptureManager, f => new ClipboardCaptureManager(f)); } }
        public EncryptionManager EncryptionManager { get { return Get(ref _encryptionManager, f => new EncryptionManager(f)); } }
        public ExportImportManager ExportImportManager { get { return Get(ref _exportImportManager, f => new ExportImportManager(f)); } }
        public ExternalEditorManager ExternalEditorManager { get { return Get(ref _externalEditorManager, f => new ExternalEditorManager(f)); } }
        public FolderImportManager FolderImportManager { get { return Get(ref _folderImportManager, f => new FolderImportManager(f)); } }
        public GlobalCallbackManager GlobalCallbackManager { get { return Get(ref _globalCallbackManager, f => new GlobalCallbackManager(f)); } }
        public GestureManager GestureManager { get { return Get(ref _gestureManager, f => new GestureManager(f)); } }
        public HotKeysManager HotKeysManager { get { return Get(ref _hotKeysManager, f => new HotKeysManager(f)); } }
        public MergeNotesManager MergeNotesManager { get { return Get(ref _mergeNotesManager, f => new MergeNotesManager(f)); } }
        public NoteManager NoteManager { get { return Get(ref _noteManager, f => new NoteManager(f)); } }
        public NoteSummaryManager NoteSummaryManager { get { return Get(ref _noteSummaryManager, f => new NoteSummaryManager(f)); } }
        public NotebookManager NotebookManager { get { return Get(ref _notebookManager, f => new NotebookManager(f)); } }
        public PDFDocumentManager PDFDocumentManager { get { return Get(ref _pdfDocumentManager, f => new PDFDocumentManager(f)); } }
        public QuotaManager QuotaManager { get { return Get(ref _quotaManager, f => new QuotaManager(f)); } }
        public ResourceManager ResourceManager { get { return Get(ref _resourceManager, f => new ResourceManager(f)); } }
        public SavedSearchManager SavedSearchManager { get { return Get(ref _savedSearchManager, f => new SavedSearchManager(f)); } }
        public ScreenCaptureManager ScreenCaptureManager { get { return Get(ref _screenCaptureManager, f => new ScreenCaptureManager(f)); } }
        public SyncManager SyncManager { get { return Get(ref _syncManager, f => new SyncManager(f)); } }
        public TagManager TagManager { get { return Get(ref _tagManager, f => new TagManager(f)); } }
        public ThumbnailStoreManager ThumbnailStoreManager { get { return Get(ref _thumbnailStoreManager, f => new ThumbnailStoreManager(f)); } }
        public TransactionManager TransactionManager { get { return Get(ref _transactionManager, f => new TransactionManager(f)); } }

        /// <summary>
        /// Called by every manager's constructor, so that the facade disposes it with the database.
        /// </summary>
        public void RegisterManager(BaseManager manager)
        {
            // If a manager's constructor calls this while Get already holds _sync, the same thread
            // simply re-enters the lock.
            lock (_sync)
                _managers.Add(manager);
        }

        /// <summary>
        /// Releases the calling thread's connection to the database (the database threads call it
        /// when they pause).
        /// </summary>
        public void CloseThreadConnection()
        {
            // Copied to a local so that Dispose clearing the field between the check and the call
            // cannot cause a null dereference.
            var enBase = _enBase;
            if (enBase != null)
                enBase.CloseThreadConnection();
        }

        public void Dispose()
        {
            // Set first, so CurrentENBase cannot create a fresh ENBase while teardown is under
            // way.
            IsDisposing = true;
            // Work already queued for the database (the session that is saved at exit) runs first.
            if (Connected && TaskProcessorController.Instance.GetProcessors(DatabaseTaskProcessor.Category) != null)
            {
                // The task itself does nothing. Its completion is the signal that work pushed
                // before it has been handled.
                var flush = new FlushTask { Priority = TaskPrioirty.Idle };
                TaskProcessorController.Instance.PushTask(flush);
                // Waits at most 10 seconds. The result is ignored, so on timeout teardown goes on
                // with work possibly still pending.
                flush.WaitOne(TimeSpan.FromSeconds(10));
            }
            // Managers go before the ENBase they work through.
            DisposeManagers();
            var enBase = _enBase;
            // The field is cleared before disposal, so Connected and CloseThreadConnection see
            // null rather than an object being torn down.
            _enBase = null;
            if (enBase != null)
                enBase.Dispose();
        }

        /// <summary>
        /// Pushed only by Dispose. Because it belongs to the database task category, it waits in
        /// line with the other database tasks.
        /// </summary>
        private class FlushTask : DatabaseTask
        {
            protected override object ExecuteInternal()
            {
                return null;
            }
        }

        private T Get<T>(ref T field, Func<Facade, T> create) where T : BaseManager
        {
            // The lock makes check-and-create one step, so two threads asking at once get the same
            // instance from a single create call.
            lock (_sync)
            {
                // create runs inside the lock. If it throws, the field stays null and the next
                // access tries again.
                if (field == null)
                    field = create(this);
                return field;
            }
        }

        private void DisposeManagers()
        {
            List<BaseManager> managers;
            lock (_sync)
            {
                // The list is snapshotted and cleared under the lock, so a second call finds it
                // empty and each manager is disposed once. Dispose itself then runs without
                // holding _sync.
                managers = new List<BaseManager>(_managers);
                _managers.Clear();
            }
            foreach (var manager in managers)
            {
                try
                {
                    manager.Dispose();
                }
                catch (Exception ex)
                {
                    // One manager failing is logged, and the remaining managers are still
                    // disposed.
                    Logger.Instance.Error(ex);
                }
            }
        }
    }
}
