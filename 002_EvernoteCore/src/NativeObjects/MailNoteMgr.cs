/*
 * Two wrappers work together to send notes by mail through native code. MailNoteMgrCallback
 * creates a native callback object, and its SetCallbacks hands that object five managed delegates.
 * MailNoteMgrWrapper is built from a base pointer, a sync-service pointer, credentials and a
 * callback pointer, and forwards send requests. Each public method of MailNoteMgrWrapper first
 * checks IsDisposed and throws ObjectDisposedException once the object is disposed.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Core.Base;
using Evernote.Common.Logging;

namespace Evernote.Core.NativeObjects
{
    public class MailNoteMgrCallback : NativeObject
    {
        #region native methods

        [DllImport("Evernote.NativeCore.dll")]
        private static extern IntPtr CreateMailNoteMgrCallback();

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "DeleteMailNoteMgrCallback")]
        [Destructor]
        private static extern void DeleteMailNoteMgrCallback(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void SetMailNoteMgrCallbackDelegates(
            IntPtr instance, 
            MailStartingEventHandler MailStarting,
            MailFinishedEventHandler MailFinished,
            MailProgressEventHandler MailProgress,
            MailLogEventHandler MailLog,
            MailMsgEventHandler MailMsg);
        #endregion

        /// <summary>
        /// These fields keep the delegates referenced for the object's lifetime, which keeps them
        /// reachable while native code holds their function pointers. Assign them before calling
        /// SetCallbacks.
        /// </summary>
        public MailStartingEventHandler MailStarting;
        public MailFinishedEventHandler MailFinished;
        public MailProgressEventHandler MailProgress;
        public MailLogEventHandler MailLog;
        public MailMsgEventHandler MailMsg;

        public MailNoteMgrCallback()
        {
            _nativeInstance = CreateMailNoteMgrCallback();
        }

        public void SetCallbacks()
        {
            // The field values are read at this moment. Reassigning a field later has no effect on
            // native code until SetCallbacks runs again, and a field still null goes across as a
            // null function pointer.
            SetMailNoteMgrCallbackDelegates(
                this, 
                MailStarting, 
                MailFinished, 
                MailProgress, 
                MailLog, 
                MailMsg);
        }
    }

    public class MailNoteMgrWrapper : NativeObject
    {
        #region native methods

        [DllImport("Evernote.NativeCore.dll")]
        private static extern IntPtr CreateMailNoteMgr(IntPtr pBase, IntPtr pSyncService, [MarshalAs(UnmanagedType.LPWStr)]string userName, [MarshalAs(UnmanagedType.LPWStr)]string password, IntPtr pCallback);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "DeleteMailNoteMgr")]
        [Destructor]
        private static extern void DeleteMailNoteMgr(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern int MailNoteMgr_SendNotes(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)]string to, [MarshalAs(UnmanagedType.LPWStr)]string cc, [MarshalAs(UnmanagedType.LPWStr)]string subject, [MarshalAs(UnmanagedType.LPWStr)]string message, int[] notes, int count);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool MailNoteMgr_SendLater(IntPtr instance, int id);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool MailNoteMgr_SendDone(IntPtr instance, int id);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern int MailNoteMgr_GetError(IntPtr instance);

        #endregion

        public MailNoteMgrWrapper(IntPtr pBase, IntPtr pSyncService, string userName, string password, IntPtr pCallback)
        {
            // Both userName and password are marshalled as UTF-16 string pointers, and this class
            // keeps no copy of either.
            _nativeInstance = CreateMailNoteMgr(pBase, pSyncService, userName, password, pCallback);
        }

        public int SendNotes(string to, string cc, string subject, string message, int[] notes)
        {
            VerifyDisposed();
            // notes.Length supplies the count, and the array itself goes across as a pointer to
            // its first element. A null notes array throws before the native call. The native int
            // result is returned as is.
            int ret = MailNoteMgr_SendNotes(this, to, cc, subject, message, notes, notes.Length);
            return ret;
        }

        public bool SendLater(int id)
        {
            VerifyDisposed();
            return MailNoteMgr_SendLater(this, id);
        }

        public bool SendDone(int id)
        {
            VerifyDisposed();
            return MailNoteMgr_SendDone(this, id);
        }
        
        public int GetError()
        {
            VerifyDisposed();
            return MailNoteMgr_GetError(this);
        }

        /// <summary>
        /// This guard is shared by all four public methods, so disposal is detected in managed code
        /// before the handle is passed to native code.
        /// </summary>
        private void VerifyDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("MailNoteMgrWrapper", "Can't access diposed object");
            }
        }
    }
}
