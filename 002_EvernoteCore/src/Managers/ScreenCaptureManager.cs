/*
 * Starts the native screen capture and turns each capture it reports into a ScreenCaptured event
 * carrying the image bytes and the title. The callback object is wired up in the constructor, kept
 * for the manager's lifetime and released in Dispose.
 */
using System;
using Evernote.Core.NativeObjects;
using Evernote.Common.Logging;
using Evernote.Common.Utils;

namespace Evernote.Core.Managers
{
    public class ScreenCaptureManager : BaseManager
    {
        public event Action<Byte[], string> ScreenCaptured;
        

        private readonly ScreenCaptureCallback _callback;

        public ScreenCaptureManager(Facade facade)
            : base(facade)
        {
            _callback = new ScreenCaptureCallback();

            InitCallbacks();
        }

        public void StartScreenCapture()
        {
            // Passes the callback registered in the constructor, so captures arrive at
            // OnScreenCapture.
            ScreenCaptureWrapper.StartScreenCapture(_callback);
        }

        private void InitCallbacks()
        {
            _callback.ScreenCaptureCreated = OnScreenCaptureCreated;
            _callback.ScreenCaptureDestroyed = OnScreenCaptureDestroyed;
            _callback.ScreenCapture = OnScreenCapture;

            _callback.SetCallbacks();
        }

        private void OnScreenCaptureCreated(IntPtr pCtrl)
        {
        }

        private void OnScreenCaptureDestroyed(IntPtr pCtrl)
        {
        }

        private void OnScreenCapture(IntPtr pCtrl, IntPtr imageData, Int32 imageSize, String title)
        {
            Byte[] data = null;

            try
            {
                // Builds the managed data array from the native buffer pointer and its size before
                // raising the event.
                ArrayUtils.CreateArray(imageData, imageSize, out data, true);

                if (ScreenCaptured != null)
                {
                    ScreenCaptured(data, title);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged at Info level and swallowed, so they do not leave the native
                // callback.
                Logger.Instance.Info(ex.ToString());
            }
        }

        public override void Dispose()
        {
            if(!_disposed)
            {
                _callback.Dispose();
                base.Dispose();
            }
        }
    }
}
