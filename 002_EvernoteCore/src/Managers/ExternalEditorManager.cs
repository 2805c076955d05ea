/*
 * Opens note resources in external editors through a native manager and reports editor activity as
 * .NET events. The callback delegates are set and registered before the wrapper is created with
 * CurrentENBase and that callback object. Activation and update notifications are forwarded to the
 * events, and exceptions from those handlers are logged rather than passed on. The public methods
 * pass straight through to the wrapper.
 */
using System;
using Evernote.Common.Logging;
using Evernote.Core.NativeObjects;

namespace Evernote.Core.Managers
{
    public class ExternalEditorManager : BaseManager
    {
        private readonly ExtEditorMgrCallback _callback;
        private readonly ExtEditorMgrWrapper _mgr;

        /// <summary>
        /// Arguments are the resource uid and index.
        /// </summary>
        public event Action<int, int> ResourceActivated;

        /// <summary>
        /// Arguments are the old uid and index, followed by the new uid and index, in that order.
        /// </summary>
        public event Action<int, int, int, int> ResourceUpdated;

        public event UpdateResourceFailedEventHandler ResourceEditFailed;

        public ExternalEditorManager(Facade facade)
            : base(facade)
        {
            _callback = new ExtEditorMgrCallback();
            InitCallbacks();

            _mgr = new ExtEditorMgrWrapper(facade.CurrentENBase, _callback);
        }

        #region Callbacks

        private void InitCallbacks()
        {
            _callback.ExtEditorResourceActivated = OnResourceActivated;
            _callback.ExtEditorResourceUpdated = OnResourceUpdated;
            _callback.ExtEditorResourceUpdateFailed = OnResourceEditFailed;

            _callback.SetCallbacks();
        }

        private void OnResourceEditFailed(IntPtr ctrl, Int32 uid, Int32 index, string name, Int32 size)
        {
            if (ResourceEditFailed != null)
            {
                ResourceEditFailed(uid, index, name, size);
            }
        }

        /// <summary>
        /// Exceptions from subscribers are logged at Info level and swallowed, so they don't
        /// propagate back out of the callback.
        /// </summary>
        void OnResourceActivated(IntPtr pMgr, int uid, int index)
        {
            try
            {
                if (ResourceActivated != null)
                {
                    ResourceActivated(uid, index);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Info(e.ToString());
            }
        }

        void OnResourceUpdated(IntPtr pMgr, int uid, int index, int uidNew, int indexNew)
        {
            try
            {
                if (ResourceUpdated != null)
                {
                    ResourceUpdated(uid, index, uidNew, indexNew);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Info(e.ToString());
            }
        }

        #endregion Callbacks

        public bool OpenResource(int uidResource, int resourceIndex)
        {
            return _mgr.OpenResource(uidResource, resourceIndex);
        }

        public bool OpenResource(int uidResource, int resourceIndex, string openWithFormat)
        {
            return _mgr.OpenResource(uidResource, resourceIndex, openWithFormat);
        }

        public bool HasOpenAttachments()
        {
            return _mgr.HasOpenAttachments();
        }

        public bool HasResource(int uidResource, int resourceIndex, out string openWith)
        {
            return _mgr.HasResource(uidResource, resourceIndex, out openWith);
        }

        public bool ActivateResourceEditor(int uidResource, int resourceIndex)
        {
            return _mgr.ActivateResourceEditor(uidResource, resourceIndex);
        }

        /// <summary>
        /// Static, so it can read a resource file's bytes without a manager instance.
        /// </summary>
        public static byte[] GetResourceFileData(string fileName)
        {
            return ExtEditorMgrWrapper.GetResourceFileData(fileName);
        }

        #region Dispose

        /// <summary>
        /// Releases the wrapper before the callback object it was built with.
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
