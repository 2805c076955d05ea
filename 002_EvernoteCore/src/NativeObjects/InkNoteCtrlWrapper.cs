/*
 * Hosts a native ink-note control inside a parent window. The constructor creates the control from
 * a base pointer and a window handle, and each public method forwards one call with the stored
 * handle. Events flow back through the managed delegates handed over by SetDelegates. Output goes
 * either to the control's own window, sized by Resize or ResizeToParent, or into a caller's device
 * context through DrawDC. The code enforces no call order.
 */
using System;
using System.Runtime.InteropServices;

namespace Evernote.Core.NativeObjects
{
    using Base;

    public class InkNoteCtrlWrapper : NativeObject
    {
        #region native methods

        [DllImport("Evernote.NativeCore.dll")]
        private static extern IntPtr InkNoteCtrl_Create(IntPtr pENBase, IntPtr hwndParent);

        /// <summary>
        /// This import is tagged [Destructor], and nothing in this class calls it directly.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_Destroy")]
        [Destructor]
        private static extern void InkNoteCtrl_Destroy(IntPtr instance);

        //
        // NOTE:  If you change this, be sure to change vHIL::ENBase::InkNoteKeydownDelegate!
        //
        public delegate void OnKeydownHandler(int keyCode,
                                              [MarshalAs(UnmanagedType.I1)] bool ctrlKey,
                                              [MarshalAs(UnmanagedType.I1)] bool shiftKey,
                                              [MarshalAs(UnmanagedType.I1)] bool altKey,
                                              [MarshalAs(UnmanagedType.I1)] ref bool handled);
        /// <summary>
        /// Each delegate is marshalled as a native function pointer that is valid only while the
        /// managed delegate stays reachable. The caller must therefore hold references to all seven
        /// for as long as the control can raise events. In OnKeydownHandler the three modifier
        /// flags and handled are one-byte bools. handled is passed by reference, so the handler can
        /// set it and the native side reads it back.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        public static extern void InkNoteCtrl_SetDelegates(IntPtr instance, Action onInkLoaded,
                                                           Action onInkLoadFailed, Action onInkSaved,
                                                           Action onInkSaveFailed, Action onInkSetFocus,
                                                           Action onInkKillFocus, OnKeydownHandler onInkKeyDown);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void InkNoteCtrl_RunMessageLoop(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void InkNoteCtrl_Resize(IntPtr instance, int width, int height);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void InkNoteCtrl_ResizeToParent(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern int InkNoteCtrl_GetNote(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void InkNoteCtrl_LoadNote(IntPtr instance, int uid);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void InkNoteCtrl_SaveNote(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void InkNoteCtrl_Reset(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool InkNoteCtrl_IsModified(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void InkNoteCtrl_GetPageSize(IntPtr instance, ref int width, ref int height);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void InkNoteCtrl_DrawDC(IntPtr instance, IntPtr hdc, int width, int height);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void InkNoteCtrl_SetFocus(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void InkNoteCtrl_HighlightWords(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)]string words);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void InkNoteCtrl_RemoveHighlighting(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool InkNoteCtrl_CanUndo(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool InkNoteCtrl_CanRedo(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void InkNoteCtrl_Undo(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void InkNoteCtrl_Redo(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void InkNoteCtrl_Clear(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void InkNoteCtrl_Copy(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void InkNoteCtrl_Cut(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void InkNoteCtrl_Paste(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void InkNoteCtrl_SelectAll(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool InkNoteCtrl_HasSelection(IntPtr instance);

        #endregion

        public InkNoteCtrlWrapper(IntPtr pENBase, IntPtr hwndParent)
        {
            _nativeInstance = InkNoteCtrl_Create(pENBase, hwndParent);
        }

        public void SetDelegates(Action onInkLoaded,
                                 Action onInkLoadFailed,
                                 Action onInkSaved,
                                 Action onInkSaveFailed,
                                 Action onInkSetFocus,
                                 Action onInkKillFocus,
                                 OnKeydownHandler onInkKeyDown)
        {
            // The delegates pass through unchanged, so the lifetime rule on
            // InkNoteCtrl_SetDelegates applies to whoever supplies them.
            InkNoteCtrl_SetDelegates(this, onInkLoaded, onInkLoadFailed, onInkSaved, onInkSaveFailed, onInkSetFocus, onInkKillFocus, onInkKeyDown);
        }

        public void RunMessageLoop()
        {
            // This is a synchronous call, so the calling thread stays inside native code until the
            // loop returns.
            InkNoteCtrl_RunMessageLoop(this);
        }

        public void Resize(int width, int height)
        {
            // Resize passes explicit dimensions. ResizeToParent passes only the handle, and the
            // parent is the window given at creation.
            InkNoteCtrl_Resize(this, width, height);
        }

        public void ResizeToParent()
        {
            InkNoteCtrl_ResizeToParent(this);
        }

        public void LoadNote(int uid)
        {
            // Nothing comes back from this call itself. The delegates registered with SetDelegates
            // are the managed side's channel for native events.
            InkNoteCtrl_LoadNote(this, uid);
        }

        public void GetPageSize(ref int width, ref int height)
        {
            // width and height are passed by reference, so the native side receives the caller's
            // values and writes the page size back into them.
            InkNoteCtrl_GetPageSize(this, ref width, ref height);
        }

        public void DrawDC(IntPtr hdc, int width, int height)
        {
            // hdc is a device-context handle owned by the caller, and width and height give the
            // drawing size handed to native code.
            InkNoteCtrl_DrawDC(this, hdc, width, height);
        }

        public void SetFocus()
        {
            InkNoteCtrl_SetFocus(this);
        }
    }
}
