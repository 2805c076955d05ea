/*
 * Hosts a native webcam window inside WPF. BuildWindowCore creates a WebCamViewWrapper under the
 * parent handle with this host's Dispatcher and returns the camera window's handle.
 * DestroyWindowCore does nothing.
 */
using System.Runtime.InteropServices;
using System.Windows.Interop;
using Evernote.Core.NativeObjects;
using System.Windows.Threading;

namespace Evernote.UI.Controls
{
    public class WebCamHwndHost : HwndHost
    {
        public WebCamViewWrapper WebCam { get; protected set; }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            WebCam = new WebCamViewWrapper(hwndParent.Handle, Dispatcher);
            return new HandleRef(null, WebCam.GetCamWindow());
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
        }
    }
}
