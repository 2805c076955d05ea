/*
 * Creates a native clipboard capture object bound to a callback pointer and exposes its window
 * handle, its hotkey id and a call to capture the clipboard. The base class frees it through
 * DeleteClipboardCapture.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Core.Base;

namespace Evernote.Core.NativeObjects
{
    public class ClipboardCapture : NativeObject
    {
        #region Native Functions

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "CreateClipboardCapture")]
        private static extern IntPtr CreateClipboardCapture(IntPtr callback);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "DeleteClipboardCapture")]
        [Destructor]
        private static extern void DeleteClipboardCapture(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "ClipboardCapture_GetHWND")]
        private static extern IntPtr ClipboardCapture_GetHWND(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "ClipboardCapture_GetHotkeyId")]
        private static extern uint ClipboardCapture_GetHotkeyId(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "ClipboardCapture_CaptureClipboard")]
        private static extern void ClipboardCapture_CaptureClipboard(IntPtr instance);

        #endregion

        /// <summary>
        /// Any NativeObject, such as a ClipboardCaptureCallback, can be passed here through its
        /// implicit IntPtr conversion; a null one becomes IntPtr.Zero.
        /// </summary>
        public ClipboardCapture(IntPtr callback)
        {
            _nativeInstance = CreateClipboardCapture(callback);
        }

        /// <summary>
        /// Queries the native object on every call instead of caching the handle.
        /// </summary>
        public IntPtr GetHWND()
        {
            return ClipboardCapture_GetHWND(this);
        }

        public uint GetHotkeyId()
        {
            return ClipboardCapture_GetHotkeyId(this);
        }

        public void CaptureClipboard()
        {
            ClipboardCapture_CaptureClipboard(this);
        }
    }
}
