using System;
using Evernote.Common.Logging;
using Evernote.Common.Utils;
using Evernote.Core.NativeObjects;
using Evernote.Core.TaskProcessorCore;
using Evernote.Core.TaskProcessorCore.Database;

namespace Evernote.Core.Managers
{
    /// <summary>
    /// Opening and closing the user's database, with the events the UI and the managers follow.
    /// </summary>
    public partial class Facade
    {
        public event Action OnBeforeDatabaseOpen;
        public event Action<CloseDatabaseArguments> OnBeforeDatabaseClose;
        public event Action<Exception> OnDatabaseOpenError;

        /// <summary>
        /// True while CloseDatabase runs, so that work finishing meanwhile leaves the database alone.
        /// </summary>
        public bool Closing { get; private set; }

        /// <summary>
        /// Opens the database at path with the user name and password it already keeps.
        /// </summary>
        public bool OpenDatabase(string path)
        {
            return OpenDatabase(path, null, null, null);
        }

        /// <summary>
        /// Opens the database at path (created when missing), closing the open one first. A given
        /// login is stored in it with password, which is null when the user does not keep it. On
        /// failure OnDatabaseOpenError gets a DatabaseOpenException naming opener (the window that
        /// asked) and false is returned.
        /// </summary>
        public bool OpenDatabase(string path, string login, string password, object opener)
        {
            if (Connected)
                CloseDatabase(CloseDatabaseArguments.Default);

            var beforeOpen = OnBeforeDatabaseOpen;
            if (beforeOpen != null)
                beforeOpen();

            try
            {
                var enBase = CurrentENBase;
                if (!enBase.Open(path, OpenFlags.ofOpenAlways))
                    throw new DatabaseOpenException(path, opener, null);
                if (login != null)
                    enBase.SetUserNameAndPassword(login, password);
            }
            catch (Exception ex)
            {
                // A database that opened but could not take the login is not left half open.
                if (Connected)
                    _enBase.Close();
                var openError = OnDatabaseOpenError;
                if (openError != null)
                    openError(ex as DatabaseOpenException ?? new DatabaseOpenException(ex.Message, opener, ex));
                return false;
            }

            TaskProcessorController.Instance.Resume(DatabaseTaskProcessor.Category);
            // Settings read while another database was open are read again from this one.
            if (_appSettingsManager != null)
            {
                try
                {
                    _appSettingsManager.LoadXmlProperties();
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ex);
                }
            }
            var afterOpen = OnAfterDatabaseOpen;
            if (afterOpen != null)
                afterOpen();
            return true;
        }

        /// <summary>
        /// Closes the open database: the handlers of OnBeforeDatabaseClose run first (the sync
        /// follows arguments.CloseBehavior), then the database threads drop their pending work and
        /// connections, then the database closes and OnAfterDatabaseClose is raised.
        /// </summary>
        public void CloseDatabase(CloseDatabaseArguments arguments)
        {
            if (!Connected)
                return;

            Closing = true;
            try
            {
                var beforeClose = OnBeforeDatabaseClose;
                if (beforeClose != null)
                    beforeClose(arguments);

                TaskProcessorController.Instance.Pause(DatabaseTaskProcessor.Category, true);
                _enBase.Close();

                var afterClose = OnAfterDatabaseClose;
                if (afterClose != null)
                    afterClose();
            }
            finally
            {
                Closing = false;
            }
        }
    }
}
