/*
 * Wraps a native clipboard-capture control and turns its callbacks into .NET events. The callback
 * object is wired before the control is built with it, so native notifications reach the handlers
 * from the start. CaptureClipboard asks the control to capture. Readiness or failure then comes
 * back through the callbacks as CaptureClipboardNow or CaptureClipboardFailed.
 */
using System;
using Evernote.Core.NativeObjects;

namespace Evernote.Core.Managers
{
    public class ClipboardCaptureManager : BaseManager
    {
        private readonly ClipboardCaptureCallback _callback;
        private readonly ClipboardCapture _control;

        #region Events

        public event Action CaptureClipboardNow;
        public event Action CaptureClipboardFailed;

        #endregion

        public ClipboardCaptureManager(Facade facade)
            : base(facade)
        {
            // The callback delegates are set and registered before ClipboardCapture receives the
            // callback object.
            _callback = new ClipboardCaptureCallback();
            InitCallbacks();

            _control = new ClipboardCapture(_callback);
        }

        public void CaptureClipboard()
        {
            _control.CaptureClipboard();
        }

        /// <summary>
        /// Raises the same event as a ready notification, without going through the native control.
        /// </summary>
        public void PasteClipboard()
        {
            if (CaptureClipboardNow != null)
            {
                CaptureClipboardNow();
            }
        }

        #region Callbacks

        private void InitCallbacks()
        {
            _callback.ClipboardCaptureCreated = OnClipboardCaptureCreated;
            _callback.ClipboardCaptureDestroyed = OnClipboardCaptureDestroyed;
            _callback.ClipboardCaptureReady = OnClipboardCaptureReady;
            _callback.ClipboardCaptureFailed = OnClipboardCaptureFailed;
            _callback.SetCallbacks();
        }

        void OnClipboardCaptureCreated(IntPtr pCtrl)
        {
        }

        void OnClipboardCaptureDestroyed(IntPtr pCtrl)
        {
        }

        void OnClipboardCaptureReady(IntPtr pCtrl)
        {
            if (CaptureClipboardNow != null)
            {
                CaptureClipboardNow();
            }
        }

        void OnClipboardCaptureFailed(IntPtr pCtrl)
        {
            if (CaptureClipboardFailed != null)
            {
                CaptureClipboardFailed();
            }
        }

        #endregion Callbacks

        #region Dispose

        /// <summary>
        /// Releases the control before its callback object, and skips all of it when _disposed is
        /// already set.
        /// </summary>
        public override void Dispose()
        {
            if (!_disposed)
            {
                _control.Dispose();
                _callback.Dispose();

                base.Dispose();
            }
        }

        #endregion Dispose
    }
}
