/*
 * Creates a native screen-capture callback object and hands it three managed delegates. The public
 * fields are read only when SetCallbacks runs, so they must be assigned first, and SetCallbacks
 * must run again after any change before native code sees it.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Core.Base;

namespace Evernote.Core.NativeObjects
{
    public class ScreenCaptureCallback : NativeObject
    {
        [DllImport("Evernote.NativeCore.dll")]
        private static extern IntPtr CreateScreenCaptureCallback();

        [DllImport("Evernote.NativeCore.dll"), Destructor]
        private static extern void DeleteScreenCaptureCallback(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void SetScreenCaptureCallbackDelegates(IntPtr instance, 
            ScreenCaptureCreatedEventHandler ScreenCaptureCreated, 
            ScreenCaptureDestroyedEventHandler ScreenCaptureDestroyed,
            ScreenCaptureEventHandler ScreenCapture);

        public ScreenCaptureCallback()
        {
            _nativeInstance = CreateScreenCaptureCallback();
        }

        /// <summary>
        /// Holding the delegates in fields keeps them reachable for as long as this object is,
        /// which matters while native code can still call them.
        /// </summary>
        public ScreenCaptureCreatedEventHandler ScreenCaptureCreated;

        public ScreenCaptureDestroyedEventHandler ScreenCaptureDestroyed;

        public ScreenCaptureEventHandler ScreenCapture;


        public void SetCallbacks()
        {
            SetScreenCaptureCallbackDelegates(this, ScreenCaptureCreated, ScreenCaptureDestroyed, ScreenCapture);
        }
    }
}
