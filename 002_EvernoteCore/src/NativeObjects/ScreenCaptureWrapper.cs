/*
 * Starts native screen capture by passing the native handle of a ScreenCaptureCallback; the native
 * int result is discarded.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Core.Base;

namespace Evernote.Core.NativeObjects
{
    public class ScreenCaptureWrapper : NativeObject
    {
        [DllImport("Evernote.NativeCore.dll")]
        static extern int ScreenCapture_Start(IntPtr callback);

        public static void StartScreenCapture(ScreenCaptureCallback callback)
        {
            ScreenCapture_Start(callback);
        }
    }
}
