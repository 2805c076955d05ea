/*
 * Process-wide singleton that ties the UI to the core facade. It owns the single-instance mutex
 * and the IPC server, relays power events, loads and saves settings, and turns command-line
 * arguments into actions. Startup calls CheckApplicationSingletone, then SetFacade and
 * SetIPCServer. After that, database-open events fill the ApplicationContext from stored settings,
 * and UpdateContext writes flagged changes back. Arguments from this launch or a later one
 * (through IPCTransferObject's static events) become a pending StartUpOptions value, handled at
 * once when connected, after the main window loads, or as an error once the sign-in dialog shows.
 * FireApplicationClosing and Dispose release the IPC server and mutex, and flags make a second
 * release do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Xml.XPath;
using System.Xml.Xsl;
using Evernote.Common.Constants;
using Evernote.Common.Logging;
using Evernote.Common.Utils;
using Evernote.Core.Entities;
using Evernote.Core.Helpers;
using Evernote.Core.IPC;
using Evernote.Core.Managers;
using Evernote.Core.TaskProcessorCore;
using Evernote.UI.Dialogs;
using Evernote.UI.Entities;
using Evernote.UI.Entities.Localization;
using Evernote.UI.Properties;
using Evernote.UI.Tasks.UI;
using Evernote.UI.UIControllers;
using Microsoft.Win32;
using Thread=System.Threading.Thread;

namespace Evernote.UI.Controllers
{
    /// <summary>
    /// Application controller - controls application lifetime
    /// </summary>
    public class ApplicationController : IDisposable
    {
        /// <summary>
        /// Object for lazy instinciation sync
        /// </summary>
        private static readonly object _instanceSync = new object();

        /// <summary>
        /// Instance of the singletone class Application controller
		/// Attention!!! do not use instance variables because not all singeltone functions works sequentially - 
		/// don't forget about Reset point in UserInterfaceCulture
        /// </summary>
        private static ApplicationController _instance;

        /// <summary>
        /// If this is the fisrt instance of the app
        /// </summary>
        private static bool _firstInstance;

        /// <summary>
        /// If the application Mutex is closed
        /// </summary>
        private static bool _isMutexClosed;

        /// <summary>
        /// Application singeltone mutex
        /// </summary>
        private static Mutex _applicationMutex;

        /// <summary>
        /// Facade reference
        /// </summary>
        private Evernote.Core.Managers.Facade _facade;

        /// <summary>
        /// Current application context
        /// </summary>
        private readonly ApplicationContext _context;

        /// <summary>
        /// Startup options waiting to be processed
        /// </summary>
        private StartUpOptions? _options;

        /// <summary>
        /// IPC server reference
        /// </summary>
        private IPCServer _server;
		
        /// <summary>
        /// Handler if application is closing event
        /// </summary>
        public event System.Action BeforeApplicationClosing;
		
        /// <summary>
        /// Handler if application is closing event
        /// </summary>
        public event System.Action<CancelEventArgs> OnApplicationClosing;
		
        /// <summary>
        /// Time of the system resuming
        /// </summary>
        /// <returns></returns>
        public DateTime ResumeTime { get; protected set; }

        /// <summary>
        /// Event of system suspended
        /// </summary>
        public event System.Action SystemSuspended;
        /// <summary>
        /// Event of system resumed
        /// </summary>
        public event System.Action SystemResumed;
        /// <summary>
        /// Handler if form should be activated
        /// </summary>
        public event System.Action ActivateForm;


        /// <summary>
        /// Is web clipping flag
        /// </summary>
        public bool WebClippingFlag { get; set; }

        public bool WebClippingErrorFlag { get; set; }

        /// <summary>
        /// Is exiting message active
        /// </summary>
        public bool IsExitMessageActive { get; set; }

        /// <summary>
        /// Is any import is running at the moment
        /// </summary>
        public bool IsImport { get { return ImportCount > 0; } }

        /// <summary>
        /// Current import count
        /// </summary>
        public int ImportCount { get; set; }

        /// <summary>
        /// Is export running at the moment
        /// </summary>
        public bool IsExport { get;  set; }

        /// <summary>
        /// Gets the current application context
        /// </summary>
        public ApplicationContext CurrentContext
        {
            get { return _context; }
        }

        /// <summary>
        /// Raises ActivateForm for whoever brings the main window forward; a handler's exception is
        /// logged here and does not reach the caller, which may be the IPC path below.
        /// </summary>
        public void ShowForm()
        {
            try
            {
                if (ActivateForm != null)
                    ActivateForm();
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Gets available languages
        /// </summary>
        /// <returns></returns>
        public static List<ActiveDictionary> GetAppLanguages()
        {
            // English always comes first and needs no folder, because its strings are the built-in
            // ones.
            var res = new List<ActiveDictionary>();

            // Add default english values
            var dic = new ActiveDictionary(res);
            dic.Culture = new CultureInfo("en-us");
            res.Add(dic);

            // Folders named like a culture, two letters, a dash and two letters such as "fr-fr",
            // are candidates; each counts only if it holds the satellite resources assembly
            // checked below.
            String[] languages = Directory.GetDirectories(ApplicationConstants.ApplicationDirectory, "??-??");
            if (languages != null && languages.Length > 0)
            {
                foreach (String directory in languages)
                {
                    if (File.Exists(Path.Combine(directory, "Evernote.resources.dll")))
                    {
                        DirectoryInfo info = new DirectoryInfo(directory);

                        string cultureName = info.Name;
                        try
                        {
                            dic = new ActiveDictionary(res);
                            // A folder name that fits the pattern but is no known culture makes
                            // CultureInfo throw ArgumentException, and that folder is skipped.
                            dic.Culture = new CultureInfo(cultureName);
                            res.Add(dic);
                        }
                        catch (ArgumentException)
                        {
                            // Not recognized culture, ignore this!
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Gets current UI culture
        /// </summary>
        /// <returns></returns>
        public static CultureInfo CurrentUiCulture()
        {
            // The culture in use now comes from the facade, so SetFacade must have run;
            // GetNextRunUiCulture instead reads the language name stored in ApplicationContext.
            return ApplicationController.Instance.Facade.UiCulture;
        }

        /// <summary>
        /// Gets next run UI culture
        /// </summary>
        /// <returns></returns>
        public static CultureInfo GetNextRunUiCulture()
        {
            // Parses the stored name, for example "de-DE"; a name CultureInfo does not know throws
            // here.
            return new CultureInfo(ApplicationContext.CurrentLanguage);
        }

        /// <summary>
        /// Sets current UI culture
        /// </summary>
        /// <param name="info">culture info</param>
        public static void SetNextRunUiCulture(CultureInfo info)
        {
            // Stores only the culture name, such as "fr-FR", which GetNextRunUiCulture turns back
            // into a CultureInfo.
            ApplicationContext.CurrentLanguage = info.Name;
        }


        /// <summary>
        /// Constructs new instance of the application controller
        /// </summary>
        private ApplicationController()
        {
            Logger.Instance.Info("Creating ApplicationController...");
            // These are static events, so this object stays subscribed until
            // CloseMutexAndUnsubscribeFromIPCEvents removes both handlers.
            IPCTransferObject.ProcessStartParams += IPCTransferObject_ProcessStartParams;
            IPCTransferObject.ShouldShowForm += IPCTransferObject_ShouldShowForm;
            ResumeTime = DateTime.MinValue;
            _context = new ApplicationContext();
            // SystemEvents is static as well; Dispose removes this handler again.
            Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
            // This callback is process-wide: it decides every TLS server certificate for
            // connections made through ServicePointManager, not just those of this class.
            ServicePointManager.ServerCertificateValidationCallback = OnCertificateValidationCallback;
        }

        /// <summary>
        /// Checks internet connection
        /// </summary>
        /// <returns>true if we have internet connection</returns>
        public static bool HasInternetConnection()
        {
            return HasInternetConnection("www.google.com");
        }

        /// <summary>
        /// Tests if we have internet connection
        /// </summary>
        /// <param name="host"></param>
        /// <returns>True if we have internet connection</returns>
        public static bool HasInternetConnection(String host)
        {
            return true;
        }

        /// <summary>
        /// Reached when another launch asks this instance to show itself; errors are logged so they
        /// are not thrown back into IPCTransferObject's caller.
        /// </summary>
        void IPCTransferObject_ShouldShowForm()
        {
            try
            {
                this.ShowForm();
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Receives a later launch's arguments with its working directory, which
        /// ProcessStartupOptions needs to resolve relative file names.
        /// </summary>
        void IPCTransferObject_ProcessStartParams(String[] obj, String workingDir)
        {
            try
            {
                this.SendArguments(obj, workingDir);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Checks for current user directory write permission
        /// </summary>
        /// <param name="directory"> </param>
        /// <returns></returns>
        public bool CheckDirectoryWritePermission(string directory)
        {
            // Tests access by doing it: it creates the directory if missing, then creates and
            // deletes a probe file. Only UnauthorizedAccessException means no permission, but any
            // other failure (a bad path, an IO error while deleting) is logged and also gives
            // false. A directory created here is left in place.
            try
            {
                try
                {
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }

                // A fresh GUID name cannot clash with a file already in the directory.
                string tempFileName = Path.Combine(directory, Guid.NewGuid() + ".tmp");
                // Trying to write temporary file into destination directory
                try
                {
                    using (File.Create(tempFileName))
                    {
                    }

                    File.Delete(tempFileName);
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Processing when system is resuming from suspended state
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            try
            {
                // Only Resume and Suspend are handled; StatusChange and other modes fall through
                // the switch and are ignored.
                switch (e.Mode)
                {
                    case PowerModes.Resume:
                        {
                            Logger.Instance.Info("ApplicationController: SystemResume event received.");
                            // Set before SystemResumed fires, so its handlers can read the moment
                            // of resume; until the first resume it stays DateTime.MinValue.
                            ResumeTime = DateTime.Now;
								
                            if (SystemResumed != null)
                                SystemResumed();

                            Logger.Instance.Info("ApplicationController: SystemResume event handled.");
                        }

                        break;
                    case PowerModes.Suspend:
                    {
                        Logger.Instance.Info("ApplicationController: SystemSuspend event received.");
    					
                        if (SystemSuspended != null)
                            SystemSuspended();

                        Logger.Instance.Info("ApplicationController: SystemSuspend event handled.");
                        break;
                    }
                }
            }
            catch(Exception ex)
            {
                // Handler exceptions end here and do not escape into the SystemEvents dispatch.
                Logger.Instance.Error(ex);
            }

        }

        private static bool OnCertificateValidationCallback(object aSender, X509Certificate aCertificate,
                                                            X509Chain aChain, SslPolicyErrors aSSLPolicyErrors)
        {
            // A certificate passes only when no SslPolicyErrors flag is set; any single flag, such
            // as RemoteCertificateNameMismatch, rejects the connection.
            return aSSLPolicyErrors == SslPolicyErrors.None;
        }
        #region Managers
        /// <summary>
        /// Sets the facade reference
        /// You can set it only once
        /// </summary>
        /// <param name="facade">facade</param>
        internal void SetFacade(Facade facade)
        {
            // A second call throws, so the database-open handlers are attached once and to one
            // facade only.
            if (_facade != null)
            {
                throw new ArgumentException("Facade can be set only once", "facade");
            }

            _facade = facade;

            // These two events drive the rest: a successful open loads the context from settings,
            // and a failed one shows an error box.
            _facade.OnAfterDatabaseOpen += new System.Action(_facade_OnAfterDatabaseOpen);
            _facade.OnDatabaseOpenError += new Action<Exception>(_facade_OnDatabaseOpenError);
        }

        internal void SetIPCServer(IPCServer server)
        {
            // Like the facade, the server can be set once; it is kept so CloseMutex can dispose it
            // on shutdown.
            if (_server != null)
            {
                throw new ArgumentException("IPCServer can be set only once", "server");
            }

            _server = server;
        }

        void _facade_OnDatabaseOpenError(Exception ex)
        {
            Logger.Instance.Error(ex);

            String message = String.Format(Resources.CantOpenDatabase, ex.Message);
            // The box's owner is the window that asked for the open when the exception is a
            // DatabaseOpenException carrying one; otherwise it is the main window.
            Window owner = null;
            if (ex is DatabaseOpenException)
            {
                DatabaseOpenException dex = (DatabaseOpenException)ex;
                if (dex.Opener is Window)
                    owner = (Window)dex.Opener;
            }
            MessageBoxController mb = MessageBoxController.CreateMessageBox(owner ?? GetMainWindow(), message, MessageBoxButton.OK);
            // ShowDialog blocks this handler until the user closes the box.
            mb.ShowDialog();
        }
        #endregion

        /// <summary>
        /// Carries UI selection values, read on the calling thread when it is built, to the task
        /// processor, which writes them into the settings database.
        /// </summary>
        class SaveOnExitDatabaseTask : Evernote.Core.TaskProcessorCore.Database.DatabaseTask
        {
            private readonly int _note;
            private readonly string _query;
            private readonly string _savedSearch;
            private readonly bool _trashSelected;
            private readonly HashSet<int> _expandedTags;

            public SaveOnExitDatabaseTask(int note, string query, string savedSearch, bool trashSelected, HashSet<int> expandedTags)
            {
                _note = note;
                _query = query;
                _savedSearch = savedSearch;
                _trashSelected = trashSelected;
                _expandedTags = expandedTags;
            }



            protected override object ExecuteInternal()
            {
                // Checked again because the database may be disconnected between the push in
                // SaveOnExit and this run; then nothing is written.
                if (this.Facade.Connected)
                {
                    this.Facade.AppSettingsManager.LastNote = _note;
                    this.Facade.AppSettingsManager.LastQuery = _query;
                    this.Facade.AppSettingsManager.LastSavedSearchName = _savedSearch;
                    this.Facade.AppSettingsManager.WasTrashSelected = _trashSelected;
                    this.Facade.AppSettingsManager.ExpandedTags = _expandedTags;
                }

                // SaveOnExit pushes the task and uses no result, so null is returned.
                return null;
            }
        }

        /// <summary>
        /// Saves two kinds of state. The selected note, query, saved search, trash flag and
        /// expanded tags go to the database through a queued task, only while connected. View type,
        /// sort, grouping, panel expansion and tag-list options go to ApplicationContext whether
        /// connected or not.
        /// </summary>
        public void SaveOnExit()
        {
            if (_facade.Connected)
            {
                // Every value is read here, on the caller's thread, so the task does not read the
                // controllers later.
                SaveOnExitDatabaseTask task = new SaveOnExitDatabaseTask(NoteController.Instance.SelectedNote, QueryDefinition.Instance.GenerateQuery(), QueryDefinition.Instance.SavedSearchName, QueryDefinition.Instance.TrashSelected, TaglistController.ExpandedTags);
                task.Priority = TaskPrioirty.Normal;
                // The task is queued at normal priority and this method does not wait for it.
                TaskProcessorController.Instance.PushTask(task);
            }

            // With no NoteContainerController the view settings already in ApplicationContext are
            // left as they are.
            NoteContainerController c = ExistingControllers.Instance.GetController<NoteContainerController>();

            if (c != null)
            {
                // A null SelectedViewType is saved as Thumbnail.
                ApplicationContext.ViewType = c.SelectedViewType ?? NotesViewType.Thumbnail;
                bool useSmartZoom = ApplicationContext.UseSmartZoom;
                ApplicationContext.ViewSortOrder = NoteContainerController.LastSortOrder;
                ApplicationContext.ViewShowInGroups = NoteContainerController.ShowInGroups;
                ApplicationContext.ViewLastSortField = (int)NoteContainerController.LastSortField;
            }

            List<IExpandable> controllers = ExistingControllers.Instance.GetControllersDervedFromInterface<IExpandable>();
            foreach (var expandable in controllers)
            {
                // Each controller implementing IExpandable stores its own expanded flag under its
                // ExpandableType.
                ApplicationContext.SetExpandableState(expandable.ExpandableType, expandable.IsExpanded);
            }
            // The tag list's sort order and hide-unused choice, read back by TagController.
            ApplicationContext.TagViewSort = TagController.Instance.TagViewSort;
            ApplicationContext.HideUnusedTags = TagController.Instance.HideUnusedTags;
        }

        /// <summary>
        /// After database is opened this should happen
        /// </summary>
        void _facade_OnAfterDatabaseOpen()
        {
            try
            {
                // If InitContext throws, the folder-import subscription below is skipped and the
                // error is only logged.
                InitContext();
                // The watched folders' engine runs with its manager; each file it reports becomes
                // a note. The manager lives on to the next database, so it is subscribed once.
                _facade.FolderImportManager.ImportFolderFile -= NoteController.Instance.ImportFolderFile;
                _facade.FolderImportManager.ImportFolderFile += NoteController.Instance.ImportFolderFile;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Inits application context form the database
        /// </summary>
        private void InitContext()
        {
            // Copies the stored login and sync settings into the shared context.
            string login;
            string password;
            AppSettingsManager sm = _facade.AppSettingsManager;
            sm.GetUserNameAndPassword(out login, out password);

            // StorePassword is reset first and set only when a non-empty password was stored; an
            // empty one leaves Password untouched.
            _context.StorePassword = false;
            if (!String.IsNullOrEmpty(password))
            {
                _context.Password = password;
                _context.StorePassword = true;
            }

            _context.LastSyncTime = sm.LastSyncTime;
            _context.EnableAutoSync = sm.EnableAutoSync;
            _context.AutoSyncInterval = sm.AutoSyncInterval;
            // Clears the context's modification flags so UpdateContext sees no pending change
            // right after loading.
            _context.ResetChanges();
        }

        /// <summary>
        /// Updates the modified parts of the context to database
        /// </summary>
        /// <param name="context">
        /// Context to be updated
        /// </param>
        public void UpdateContext(ApplicationContext context)
        {
            // Writes back only the parts flagged in context.Modifications. For example, with
            // LastSyncTime and AutoSync flagged, only sm.LastSyncTime and sm.EnableAutoSync are
            // set. When not connected, or nothing is flagged, it returns early and leaves the
            // flags as they are.
            try
            {
                if (!Facade.Connected)
                {
                    return;
                }

                if (context.Modifications == ApplicationContextModidfications.None)
                {
                    // No changes?
                    return;
                }

                AppSettingsManager sm = _facade.AppSettingsManager;
                if ((context.Modifications & ApplicationContextModidfications.Password) ==
                    ApplicationContextModidfications.Password ||
                    (context.Modifications & ApplicationContextModidfications.UserName) ==
                    ApplicationContextModidfications.UserName)
                {
                    // A change to either the user name or the password rewrites both; when
                    // StorePassword is false, null is passed in place of the password.
                    sm.SetUserNameAndPassword(context.UserName, context.StorePassword ? context.Password : null);
                }
                if ((context.Modifications & ApplicationContextModidfications.LastSyncTime) ==
                    ApplicationContextModidfications.LastSyncTime)
                {
                    sm.LastSyncTime = context.LastSyncTime;
                }
                if ((context.Modifications & ApplicationContextModidfications.AutoSync) ==
                    ApplicationContextModidfications.AutoSync)
                {
                    sm.EnableAutoSync = context.EnableAutoSync;
                }
                if ((context.Modifications & ApplicationContextModidfications.AutoSyncInterval) ==
                    ApplicationContextModidfications.AutoSyncInterval)
                {
                    sm.AutoSyncInterval = context.AutoSyncInterval;
                }

                // Flags are cleared only after every write succeeded; if a write throws, the catch
                // logs it and the flags stay set.
                context.ResetChanges();
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        public void FireApplicationClosing(CancelEventArgs cea)
        {
            // Order matters: BeforeApplicationClosing handlers run first. Then IsShuttingDown
            // stops ProcessStartupOptions from acting. The IPC hooks, server and mutex are
            // released so later launches no longer reach this process. OnApplicationClosing
            // handlers get cea last.
            if (BeforeApplicationClosing != null)
            {
                BeforeApplicationClosing();
            }

            IsShuttingDown = true;
            CloseMutexAndUnsubscribeFromIPCEvents();

            if (OnApplicationClosing != null)
            {
                OnApplicationClosing(cea);
            }
        }

        #region Properties
        ///<summary>
        /// Gets the current applciation controller
        ///</summary>
        public static ApplicationController Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from building two
                // controllers.
                if (_instance == null)
                {
                    // Thread safe lazy initialization
                    lock (_instanceSync)
                    {
                        if (_instance == null)
                        {
                            _instance = new ApplicationController();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Gets the current facade
        /// </summary>
        public Evernote.Core.Managers.Facade Facade
        {
            get
            {
                return _facade;
            }
        }

        #endregion
        #region IDisposable implementation
        /// <summary>
        /// Releases resources
        /// </summary>
        public void Dispose()
        {
            try
            {
                // CloseMutex sits in finally, so the IPC server and mutex are released even if
                // disposing the facade throws; SuppressFinalize then keeps the finalizer from
                // calling Dispose again.
                Microsoft.Win32.SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
                if (_facade != null)
                {
                    this._facade.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            finally
            {
                CloseMutex();
                GC.SuppressFinalize(this);
            }
        }

        private void CloseMutexAndUnsubscribeFromIPCEvents()
        {
            try
            {
                // With both handlers gone, a launch arriving during shutdown finds no subscriber
                // on IPCTransferObject and is ignored.
                IPCTransferObject.ProcessStartParams -= IPCTransferObject_ProcessStartParams;
                IPCTransferObject.ShouldShowForm -= IPCTransferObject_ShouldShowForm;
                CloseMutex();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void CloseMutex()
        {
            try
            {
                // Repeated calls do nothing more: the server is skipped once Disposed, and the
                // mutex once _isMutexClosed is set. Each part has its own try, so a server failure
                // does not stop the mutex close.
                if (_server != null && !_server.Disposed)
                {
                    _server.Dispose();
                    Logger.Instance.Info("AppController - IPC server unregistered");
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }

            try
            {
                // The mutex is closed only when CheckApplicationSingletone returned true, so it
                // must have run before any shutdown path reaches here.
                if (_firstInstance && _isMutexClosed == false)
                {
                    _applicationMutex.Close();
                    _isMutexClosed = true;
                    Logger.Instance.Info("AppController - mutex closed");
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Destructor of the ApplicationController class
        /// </summary>
        ~ApplicationController()
        {
            Dispose();
        }

        #endregion

        #region Startup
        /// <summary>
        /// Checks for application singletone
        /// </summary>
        public static bool CheckApplicationSingletone()
        {
            // test on singeltone
            // application signeltone should be atomicaly created
            _applicationMutex = new Mutex(true, "Local\\EvernoteLauncherMutex", out _firstInstance);
            // tests for 200 milliseconds
            _firstInstance = _applicationMutex.WaitOne(TimeSpan.FromMilliseconds(200), false);
            // The mutex is created asking for ownership, then WaitOne waits up to 200 ms. It
            // succeeds at once if this process owns it, otherwise only if another holder releases
            // it in time. Its result replaces the created flag and is what CloseMutex checks
            // later.
            return _firstInstance;
        }

        /// <summary>
        /// Log user in the system
        /// </summary>
        /// <returns> true if login was successful, false otherwise</returns>
        public bool LogUserIn(bool firstSignIn)
        {
            string username;
            String userDbPath;
            username = _context.UserName;
            // Each user has one database file, whose path is derived from the user name in the
            // context.
            userDbPath = ApplicationContext.GetFullDatabaseFileName(username);

            bool userExists = File.Exists(userDbPath);
            if (userExists)
            {
                // When the file exists, the result is whatever OpenDatabase returns.
                return _facade.OpenDatabase(userDbPath);
            }
            // If user does not exist continue to SignIn dialog
            AppCommands.Instance.SignIn(firstSignIn);
            return false;
        }

        public bool HasUser
        {
            get
            {
                string username;
                String userDbPath;
                username = _context.UserName;
                // Same existence test as LogUserIn but it opens nothing; SendArguments uses it to
                // decide whether to wait for the main window.
                userDbPath = ApplicationContext.GetFullDatabaseFileName(username);

                bool userExists = File.Exists(userDbPath);
                return userExists;
            }
        }

        public void OverdrawCountMessage(Window parent, string title)
        {
            // A null parent falls back to the main window, which the overload below always uses.
            Window mf = parent ?? GetMainWindow();

            MessageBoxController mb = MessageBoxController.CreateMessageBoxSmall(mf, title, MessageBoxButton.OK);
            mb.ShowDialog();
		}

        public void OverdrawCountMessage(string title)
        {
            MessageBoxController mb = MessageBoxController.CreateMessageBoxSmall(GetMainWindow(), title, MessageBoxButton.OK);
            mb.ShowDialog();
        }

        public Window GetMainWindow()
        {
            return BaseController.GetMainWindow();
        }
        #endregion

        /// <summary>
        /// The pending request parsed from one command line. ParseArgs sets at most one of
        /// NoteAction, DropFiles or EnScriptQuery, and ProcessStartupOptions tests them in that
        /// order.
        /// </summary>
        private struct StartUpOptions
        {
            public enum StartUpNoteAction
            {
                None,
                CreateWebCamNote,
                CreateNewNote,
                CreateNewInkNote
            }

            public StartUpNoteAction NoteAction { get; set; }
            public Boolean StartupMinimized { get; set; }
            public String[] DropFiles { get; set; }

            public Uri EnScriptQuery { get; set; }
            /// <summary>
            /// Working directory of the launching process; relative dropped file names are resolved
            /// against it.
            /// </summary>
            public string WorkingDir { get; set; }
        }


        /// <summary>
        /// Set by FireApplicationClosing; once true, pending startup options are no longer acted
        /// on.
        /// </summary>
        public bool IsShuttingDown { get; protected set; }

        /// <summary>
        /// Sends arguments to the action listener
        /// </summary>
        /// <param name="args">command line arguments passed</param>
        /// <param name="workingDir"> </param>
        public void SendArguments(string[] args, string workingDir)
        {
            // Replaces any pending options; a null result (unknown switch) leaves nothing to do.
            // Then there are three paths. If connected, act now. If a user database exists but is
            // not open, act when the main window raises Loaded. If there is no user, show a
            // not-signed-in error over the sign-in dialog, now if it exists, or once it is created
            // and visible.
            _options = ParseArgs(args, workingDir);
            if (_options.HasValue)
            {
                if (_facade.Connected)
                {
                    ProcessStartupOptions();
                }
                else if (HasUser)
                {
                    //wait for main if signed out
                    Window mainWindow = BaseController .GetMainWindow();
                    // MainForm_Loaded removes itself when it runs.
                    mainWindow.Loaded += MainForm_Loaded;
                }
                else
                {
                    //wait for sign in if not signed in
                    SignInWithVideoDialogController signInController =
                        ExistingControllers.Instance.GetController<SignInWithVideoDialogController>();
                    if (signInController !=null)
                        ProcessNotSignedError(signInController.Control);
                    else
                        ExistingControllers.Instance.ControllerCreated += ExistingControllers_ControllerCreated;
                }
            }
        }

        void ExistingControllers_ControllerCreated(Type arg1, object objController)
        {
            try
            {
                // Other controller types are ignored; for the sign-in controller it waits further,
                // until its dialog becomes visible, before showing the error.
                if (objController is SignInWithVideoDialogController)
                {
                    ExistingControllers.Instance.ControllerCreated -= ExistingControllers_ControllerCreated;
                    var controller = (Evernote.UI.UIControllers.SignInWithVideoDialogController)objController;
                    SignInWithVideoDialog control = controller.Control;
                    control.IsVisibleChanged += control_IsVisibleChanged;
                }
            }
            catch (Exception x)
            {
                Logger.Instance.Error(x);
            }
        }

        void control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                var signInWithVideoDialog = (SignInWithVideoDialog)sender;
                if (signInWithVideoDialog.IsVisible == true)
                {
                    signInWithVideoDialog.IsVisibleChanged -= control_IsVisibleChanged;
                    Action<Window>  action = this.ProcessNotSignedError;
                    // BeginInvoke queues the error on the dialog controller's thread instead of
                    // running it inside the visibility change.
                    signInWithVideoDialog.Controller.BeginInvoke(action, signInWithVideoDialog);
                }
            }
            catch (Exception x)
            {
                Logger.Instance.Error(x);
            }
        }

        /// <summary>
        /// Shows the error that we cannot process input parameters because we are not
        /// yet signed in.
        /// </summary>
        private void ProcessNotSignedError(Window messageOwner)
        {
            try
            {
                // Because ParseArgs sets at most one kind of request, at most one message is built
                // here, and _options is cleared in finally whether or not one was shown.
                if (_options.HasValue == false)
                    return;

                ShowMessageBox errorTask = null;
                if (_options.Value.NoteAction != ApplicationController.StartUpOptions.StartUpNoteAction.None)
                {
                    errorTask = new ShowMessageBox();
                    errorTask.Text = Resources.CreateNoteFromShortcut_ErrorNotSigendIn;
                }

                if (_options.Value.EnScriptQuery != null)
                {
                    errorTask = new ShowMessageBox();
                    errorTask.Text = Resources.ENScript_Error_NotSignedIn;
                }
                else
                {
                    // Drop file on shortcut
                    var files = _options.Value.DropFiles;
		            if (files != null)
		            {
		                if (files.Length > 0)
		                {
                            for (int i = 0; i < files.Length; i++)
                            {
                                // Paths are cut to bare file names in place, e.g. C:\docs\a.pdf
                                // becomes a.pdf.
                                files[i] = Path.GetFileName(files[i]);
                            }
                            // The format gets the count and the joined names: two files a.pdf and
                            // b.txt give 2 and "a.pdf, b.txt", with NumeralsFormatter as format
                            // provider.
                            NumeralsFormatter nf = new NumeralsFormatter();
		                    errorTask = new ShowMessageBox();
		                    errorTask.Text = String.Format(nf, Resources.DropFileOnShortcut_ErrorNotLoggedIn, files.Length,
                                                                   String.Join(", ", files));
		                }
		            }
                }

                if (errorTask != null)
                {
                    errorTask.Owner = messageOwner;
                    errorTask.Button = MessageBoxButton.OK;
                    errorTask.Icon = MessageBoxImage.Error;
                    errorTask.Caption = Resources.MessageBox_ErrorCaption;
                    // The box is shown through the task processor, not directly from here.
                    TaskProcessorController.Instance.PushTask(errorTask);
                }
            }
            catch (Exception x)
            {
                Logger.Instance.Error(x);
            }
            finally
            {
                _options = null;
            }
        }

        /// <summary>
        /// Process the startup options that we were launched with
        /// </summary>
        private void ProcessStartupOptions()
        {
            try
            {
                // Does nothing once shutdown has begun or when no options are pending.
                if (_options.HasValue && !IsShuttingDown)
                {
                    if (_options.Value.NoteAction != ApplicationController.StartUpOptions.StartUpNoteAction.None)
                    {
                        Window parent = GetMainWindow();
                        // Without a main window no note is created, yet the options are still
                        // cleared below.
                        if (parent != null)
                        {
                            switch (_options.Value.NoteAction)
                            {
                                case ApplicationController.StartUpOptions.StartUpNoteAction.CreateWebCamNote:
                                        // No webcam note is started while the trash is the
                                        // selected view.
                                        if (!QueryDefinition.Instance.TrashSelected)
                                        {
                                            Action a = AppCommands.Instance.CreateNewWebCamNote;
                                            // Queued on the window's dispatcher, so it runs on the
                                            // UI thread after this method returns.
                                            SafelyInvoker.BeginInvoke(parent.Dispatcher, a);
                                        }

                                    break;

                                case ApplicationController.StartUpOptions.StartUpNoteAction.CreateNewNote:
                                case ApplicationController.StartUpOptions.StartUpNoteAction.CreateNewInkNote:
                                    // Both plain and ink notes need the main form controller,
                                    // whose CreateNoteCompleted receives the result; without it
                                    // the request is dropped.
                                    MainFormController controllerInstance = ExistingControllers.Instance.GetController<MainFormController>();
                                    if (controllerInstance != null)
                                    {
                                        if (this._options.Value.NoteAction == ApplicationController.StartUpOptions.StartUpNoteAction.CreateNewNote)
                                        {
                                            NoteController.Instance.CreateNoteAsync(null, null, NoteController.NoteCreatedAction.CreatedForStandaloneDialog, controllerInstance.CreateNoteCompleted);
                                        }
                                        else
                                        {
                                            NoteController.Instance.CreateInkNoteAsync(controllerInstance.CreateNoteCompleted);
                                        }
                                    }

                                    break;
                            }
                        }
                    }
                    else if (_options.Value.DropFiles != null)
                    {
                        foreach (string file in _options.Value.DropFiles)
                        {
                            string fullPath = file;
                            // A name not found as given is tried relative to the launching
                            // directory: "a.txt" with WorkingDir C:\docs becomes C:\docs\a.txt.
                            // Files missing both ways are skipped without a message.
                            if (!File.Exists(fullPath))
                                fullPath = Path.Combine(_options.Value.WorkingDir, fullPath);
                            if (File.Exists(fullPath))
                            {
                                var selectedNotebook = NotebookController.Instance.SelectedNotebook;
                                // Each file becomes its own note in the selected notebook, or
                                // notebook 0 when none is selected.
                                NoteController.Instance.CreateNewNoteWithAttacmentAsync(selectedNotebook == null ? 0 : selectedNotebook.Uid, fullPath);
                            }
                        }
                    }
                    else if (_options.Value.EnScriptQuery != null)
                    {
                        // A link handed on by a later launch comes on the IPC thread; the search
                        // is set on the UI thread.
                        Action<Uri> query = NoteController.Instance.ProcessEnScriptQuery;
                        // Invoke, unlike the BeginInvoke above, waits until the query has been
                        // applied.
                        SafelyInvoker.Invoke(GetMainWindow().Dispatcher, query, _options.Value.EnScriptQuery);
                    }

                    // Cleared so a later Loaded event or call does not repeat the request; if an
                    // exception comes first, the options stay pending.
                    _options = null;
                }
            }
            catch (Exception x)
            {
                Logger.Instance.Error(x);
            }
        }

        /// <summary>
        /// Form layout is finished
        /// </summary>
        private void MainForm_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Window mainWindow = BaseController.GetMainWindow();
                if (mainWindow != null)
                {
                    // Detached before processing, since Loaded can be raised again and startup
                    // options must run once.
                    mainWindow.Loaded -= MainForm_Loaded;
                }

                ProcessStartupOptions();
            }
            catch (Exception x)
            {
                Logger.Instance.Error(x);
            }
        }

        /// <summary>
        /// Parse command lines and return options.
        /// </summary>
        /// <param name="args">
        /// The args.
        /// </param>
        /// <param name="workingDir"> </param>
        /// <returns>
        /// The parse args.
        /// </returns>
        private StartUpOptions? ParseArgs(string[] args, string workingDir)
        {
            // Only args[0] is tested as a switch. Examples: ["/webcam"] gives CreateWebCamNote;
            // ["a.pdf", "b.txt"] gives DropFiles; ["/unknown"] returns null. Null or empty args,
            // or an empty first argument, give options with no request, which later steps treat as
            // nothing to do.
            StartUpOptions options = new StartUpOptions();
            options.WorkingDir = workingDir;
            if (args != null && args.Length > 0)
            {

                options.NoteAction = ApplicationController.StartUpOptions.StartUpNoteAction.None;

                if (!String.IsNullOrEmpty(args[0]))
                {
                    switch (args[0].ToLower())
                    {
                        case "/minimized":
                            // /minimized sets a static flag on MainFormController; the returned
                            // options carry no request for it.
                            MainFormController.StartupMinimized = true;
                            break;

                        case "/webcam":
                            options.NoteAction = ApplicationController.StartUpOptions.StartUpNoteAction.CreateWebCamNote;
                            break;

                        case "/newnote":
                            options.NoteAction = ApplicationController.StartUpOptions.StartUpNoteAction.CreateNewNote;
                            break;

                        case "/newinknote":
                            options.NoteAction = ApplicationController.StartUpOptions.StartUpNoteAction.CreateNewInkNote;
                            break;

                        default:

                            bool processedAsUri = false;

                            Uri uri;
                            // A URI, with the scheme tested here, counts only as the sole
                            // argument; followed by more arguments, it is treated like a file name
                            // below.
                            if (args.Length == 1 && Uri.TryCreate(args[0], UriKind.Absolute, out uri) &&
                                uri.Scheme.ToLower() == "evernote3")
                            {
                                processedAsUri = true;
                                options.EnScriptQuery = uri;
                            }

                            if (!processedAsUri)
                            {
                                // Arguments are taken as files only when the first does not start
                                // with "/", and then the whole array is taken, even later items
                                // starting with "/".
                                if (!args[0].StartsWith("/"))
                                {
                                    options.DropFiles = args;
                                }

                                if (options.DropFiles == null || options.DropFiles.Length == 0)
                                {
                                    return null; // Invalid command line switch
                                }
                            }

                            break;
                    }
                }
            }

            return options;
        }
    }
}
