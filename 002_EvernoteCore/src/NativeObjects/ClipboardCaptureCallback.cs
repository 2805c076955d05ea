/*
 * Hands four managed delegates to a native callback object so native code can report that a
 * clipboard capture was created, destroyed, ready or failed. Callers assign the public delegate
 * fields first and then call SetCallbacks. The base class frees the native object through
 * DeleteClipboardCaptureCallback.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Core.Base;

namespace Evernote.Core.NativeObjects
{
    public class ClipboardCaptureCallback : NativeObject
    {
        /// <summary>
        /// These fields keep the delegates referenced while this wrapper lives; a function pointer
        /// marshaled from a delegate stops being valid once that delegate is garbage collected.
        /// </summary>
        public ClipboardCaptureCreatedEventHandler ClipboardCaptureCreated;
        public ClipboardCaptureDestroyedEventHandler ClipboardCaptureDestroyed;
        public ClipboardCaptureReadyEventHandler ClipboardCaptureReady;
        public ClipboardCaptureFailedEventHandler ClipboardCaptureFailed;

        #region Native Functions

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "CreateClipboardCaptureCallback")]
        private static extern IntPtr CreateClipboardCaptureCallback();

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "DeleteClipboardCaptureCallback")]
        [Destructor]
        private static extern void DeleteClipboardCaptureCallback(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "SetClipboardCaptureCallbackDelegates")]
        private static extern void SetClipboardCaptureCallbackDelegates(IntPtr instance,
                                                                        ClipboardCaptureCreatedEventHandler ClipboardCaptureCreated,
                                                                        ClipboardCaptureDestroyedEventHandler ClipboardCaptureDestroyed,
                                                                        ClipboardCaptureReadyEventHandler ClipboardCaptureReady,
                                                                        ClipboardCaptureFailedEventHandler ClipboardCaptureFailed);

        #endregion

        public ClipboardCaptureCallback()
        {
            _nativeInstance = CreateClipboardCaptureCallback();
        }

        public void SetCallbacks()
        {
            // The field values are marshaled as they are now, so later changes reach native code
            // only after another SetCallbacks call; an unassigned field is passed as null.
            SetClipboardCaptureCallbackDelegates(this,
                                                 ClipboardCaptureCreated,
                                                 ClipboardCaptureDestroyed,
                                                 ClipboardCaptureReady,
                                                 ClipboardCaptureFailed);
        }
    }
}
