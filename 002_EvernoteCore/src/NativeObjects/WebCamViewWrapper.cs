/*
 * Wraps a native webcam view in a managed object through P/Invoke calls into the native core
 * library. The constructor creates the native view under a parent window and starts its message
 * loop right away. After that, each instance method hands the wrapper itself to one exported
 * function, and NativeObject converts the wrapper to the native instance pointer. Snapshot bytes
 * reach managed code only through GetSnapshotImage. The static GetWebCamName and IsWebCamPresent
 * need no view instance, so they can probe for a camera before one is created.
 */
using System;
using System.Windows.Threading;
using Evernote.Common.Logging;
using Evernote.Common.Utils;
using Evernote.Core.Base;

namespace Evernote.Core.NativeObjects
{
    public class WebCamViewWrapper : NativeObject
    {
        [System.Runtime.InteropServices.DllImport("Evernote.NativeCore.dll", EntryPoint = "WebCamView_Create")]
        static extern IntPtr WebCamView_Create(IntPtr hwndParent);

        [System.Runtime.InteropServices.DllImport("Evernote.NativeCore.dll", EntryPoint = "WebCamView_GetWindow")]
        static extern IntPtr WebCamView_GetWindow(IntPtr instance);

        [System.Runtime.InteropServices.DllImport("Evernote.NativeCore.dll", EntryPoint = "WebCamView_Destroy")]
        [Destructor]
        static extern void WebCamView_Destroy(IntPtr instance);

        [System.Runtime.InteropServices.DllImport("Evernote.NativeCore.dll", EntryPoint = "WebCamView_RunMessageLoop")]
        static extern void WebCamView_RunMessageLoop(IntPtr instance);

        [System.Runtime.InteropServices.DllImport("Evernote.NativeCore.dll", EntryPoint = "WebCamView_MoveWindow")]
        static extern void WebCamView_MoveWindow(IntPtr instance, int x, int y, int width, int height);

        [System.Runtime.InteropServices.DllImport("Evernote.NativeCore.dll", EntryPoint = "WebCamView_CloseWindow")]
        static extern void WebCamView_CloseWindow(IntPtr instance);

        /// <summary>
        /// The native side returns a one-byte bool; MarshalAs I1 makes the marshaller read one byte
        /// instead of the default four-byte Win32 BOOL, whose upper bytes would otherwise be read
        /// as well.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Evernote.NativeCore.dll", EntryPoint = "WebCamView_CaptureVideo")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        static extern bool WebCamView_CaptureVideo(IntPtr instance, int webCamIndex);

        [System.Runtime.InteropServices.DllImport("Evernote.NativeCore.dll", EntryPoint = "WebCamView_TakeSnapshot")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        static extern bool WebCamView_TakeSnapshot(IntPtr instance);

        /// <summary>
        /// When the call succeeds, imageData points at the snapshot bytes and imageSize holds their
        /// count; both are passed by ref so the native side can fill them in.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Evernote.NativeCore.dll", EntryPoint = "WebCamView_GetSnapshotImage")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        static extern bool WebCamView_GetSnapshotImage(IntPtr instance, ref IntPtr imageData, ref int imageSize);

        [System.Runtime.InteropServices.DllImport("Evernote.NativeCore.dll", EntryPoint = "WebCamView_ShowPreview")]
        static extern void WebCamView_ShowPreview(IntPtr instance);

        [System.Runtime.InteropServices.DllImport("Evernote.NativeCore.dll", EntryPoint = "WebCamView_GetWebCamPreviewSize")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        static extern bool WebCamView_GetWebCamPreviewSize(IntPtr instance, ref int cx, ref int cy);

        [System.Runtime.InteropServices.DllImport("Evernote.NativeCore.dll", EntryPoint = "WebCamView_GetWebCamImageSize")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        static extern bool WebCamView_GetWebCamImageSize(IntPtr instance, ref int cx, ref int cy);

        [System.Runtime.InteropServices.DllImport("Evernote.NativeCore.dll", EntryPoint = "WebCamView_GetWebCamCaptureState")]
        static extern int WebCamView_GetWebCamCaptureState(IntPtr instance);

        /// <summary>
        /// Static and takes no view instance; the name comes back as a BSTR pointer through
        /// pszName.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Evernote.NativeCore.dll", EntryPoint = "WebCamView_GetWebCamName")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        static extern bool WebCamView_GetWebCamName(ref IntPtr pszName, int webCamIndex);

        /// <summary>
        /// Mirrors the integer returned by WebCamView_GetWebCamCaptureState. Previewing shares the
        /// value 1 with captureRunning, so this enum cannot tell a running capture from a preview,
        /// and ToString of 1 may print either name. A native value outside 0 to 2 still casts
        /// without error.
        /// </summary>
        public enum WebCamCaptureState
        {
            captureStopped = 0,
            captureRunning,
            capturePaused,
            Previewing = captureRunning
        }
        
        private Dispatcher _dispatcher;
        public WebCamViewWrapper(IntPtr hwndParent, Dispatcher dispatcher)
        {
            // Every later instance call passes this pointer, so creation must happen before
            // anything else; the message loop is started here so callers need not start it after
            // construction.
            _nativeInstance = WebCamView_Create(hwndParent);
            _dispatcher = dispatcher;
            RunMessageLoop();
        }

        public IntPtr GetCamWindow()
        {
            return WebCamView_GetWindow(this);
        }

        public void RunMessageLoop()
        {
            WebCamView_RunMessageLoop(this);
        }

        public void MoveWindow(int x, int y, int width, int height)
        {
            WebCamView_MoveWindow(this, x, y, width, height);
        }

        public bool CaptureVideo(int webCamIndex)
        {
            return WebCamView_CaptureVideo(this, webCamIndex);
        }

        public bool TakeSnapshot()
        {
            return WebCamView_TakeSnapshot(this);
        }

        /// <summary>
        /// Returns an empty array, never null, when the native call reports no snapshot. Otherwise
        /// ArrayUtils.CreateArray turns the imageSize bytes at imageData into the result; a true
        /// result with imageSize 5000 yields a 5000-byte array.
        /// </summary>
        public byte[] GetSnapshotImage()
        {
            byte[] retVal = new byte[0];

            IntPtr imageData = new IntPtr(0);
            int imageSize = 0;
            if (WebCamView_GetSnapshotImage(this, ref imageData, ref imageSize))
            {
                Evernote.Common.Utils.ArrayUtils.CreateArray(imageData, imageSize, out retVal, true);
            }

            return retVal;
        }

        public void ShowPreview()
        {
            WebCamView_ShowPreview(this);
        }

        public void Close()
        {
            WebCamView_CloseWindow(this);
        }

        public bool GetWebCamPreviewSize(out int cx, out int cy)
        {
            // The out values are zeroed first because they must be assigned before they can be
            // passed by ref; after a false result they hold whatever the native call left, which
            // is zero if it wrote nothing.
            cx = 0;
            cy = 0;
            return WebCamView_GetWebCamPreviewSize(this, ref cx, ref cy);
        }

        public bool GetWebCamImageSize(out int cx, out int cy)
        {
            cx = 0;
            cy = 0;
            return WebCamView_GetWebCamImageSize(this, ref cx, ref cy);
        }

        public WebCamCaptureState GetWebCamCaptureState()
        {
            return (WebCamCaptureState)WebCamView_GetWebCamCaptureState(this);
        }

        /// <summary>
        /// Exceptions from the native call or from the BSTR conversion are logged and swallowed.
        /// The result is therefore an empty string on any failure, and also when the native call
        /// returns false.
        /// </summary>
        public static string GetWebCamName(int webCamIndex)
        {
            IntPtr pszFilename = IntPtr.Zero;
            string webCamName = "";
            try
            {
                if (WebCamView_GetWebCamName(ref pszFilename, webCamIndex))
                {
                    webCamName = pszFilename.ToStringUniFromBstr();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            
            return webCamName;
        }

        public static bool IsWebCamPresent
        {
            // Only index 0 is probed: a camera counts as present when the first device reports a
            // non-empty name.
            get{return !string.IsNullOrEmpty(GetWebCamName(0));}
        }

        public override void Dispose()
        {
            base.Dispose();
            // Tells the runtime not to run a finalizer on this object once it has been disposed
            // explicitly.
            GC.SuppressFinalize(this);
        }
    }
}
