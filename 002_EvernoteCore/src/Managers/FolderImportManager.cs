/*
 * Bridges native folder-import notifications to .NET events and lets a subscriber accept or reject
 * each file. The callbacks are wired before the wrapper is created with CurrentENBase. The start
 * and finish handlers always report success. The per-file handler returns the verdict that
 * subscribers set through the ref parameter. LoadConfig and SaveConfig pass an XML configuration
 * string to the wrapper and back.
 */
using System;
using Evernote.Common.Logging;
using Evernote.Core.NativeObjects;

namespace Evernote.Core.Managers
{
    public class FolderImportManager : BaseManager
    {
        private readonly FolderImportCallback _callback;
        private readonly FolderImportWrapper _mgr;

        public event Action<string> FolderImportStarted;

        /// <summary>
        /// A handler sets result to false to reject the file. It arrives as true.
        /// </summary>
        public delegate void ImportFolderEventHandler(int notebookId, string filePath, long fileSize, ref bool result);

        public event ImportFolderEventHandler ImportFolderFile;

        public event Action<string, int> FolderImportFinished;

        public FolderImportManager(Facade facade)
            : base(facade)
        {
            _callback = new FolderImportCallback();
            InitCallbacks();

            _mgr = new FolderImportWrapper(facade.CurrentENBase, _callback);
        }

        #region Callbacks

        private void InitCallbacks()
        {
            _callback.FolderImportStarted = OnFolderImportStarted;
            _callback.FolderImportImportFile = OnFolderImportImportFile;
            _callback.FolderImportFinished = OnFolderImportFinished;

            _callback.SetCallbacks();
        }

        bool OnFolderImportStarted(IntPtr pfi, string folder)
        {
            try
            {
                if (FolderImportStarted != null)
                {
                    FolderImportStarted(folder);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Info(e.ToString());
            }

            return true;
        }

        /// <summary>
        /// res starts as true, so the file is accepted when no handler is attached. If several
        /// handlers are attached, they share the ref value and the last one to write it decides. An
        /// exception from a handler rejects the file.
        /// </summary>
        bool OnFolderImportImportFile(IntPtr pfi, int uidNotebook, string file, long fileSize)
        {
            var res = true;
            try
            {
                if (ImportFolderFile != null)
                {
                    ImportFolderFile(uidNotebook, file, fileSize, ref res);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Info(e.ToString());
                return false;
            }

            return res;
        }

        /// <summary>
        /// Always returns true, even when a handler throws. The exception is only logged.
        /// </summary>
        bool OnFolderImportFinished(IntPtr pfi, string folder, int fileCount)
        {
            try
            {
                if (FolderImportFinished != null)
                {
                    FolderImportFinished(folder, fileCount);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Info(e.ToString());
            }

            return true;
        }

        #endregion Callbacks

        public string LoadConfig()
        {
            return _mgr.LoadConfig();
        }

        public bool SaveConfig(string xml)
        {
            return _mgr.SaveConfig(xml);
        }

        #region Dispose

        /// <summary>
        /// Releases the wrapper before its callback object.
        /// </summary>
        public override void Dispose()
        {
            if (!_disposed)
            {
                _mgr.Dispose();
                _callback.Dispose();

                base.Dispose();
            }
        }

        #endregion Dispose
    }
}
