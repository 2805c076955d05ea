/*
 * Drives a native sync built from an ENBase, a SyncService and a SyncCallback, and exposes the
 * note ids it reports afterwards. Synchronize lets only one caller run a sync at a time through
 * the _sync monitor; a second caller gets false at once instead of waiting. CancelSync does not
 * take that lock, so another thread can call it while Synchronize is running. GetUpdatedNotes and
 * GetSentNotes each build a managed int array from the native pointer and count.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Common.Utils;
using Evernote.Core.Base;
using Evernote.Core.Exceptions;
using System.Threading;

namespace Evernote.Core.NativeObjects
{
    public class Sync : NativeObject
    {
        #region dll native methods
        [DllImport("Evernote.NativeCore.dll")]
        private static extern IntPtr SyncCreate(IntPtr enBase, IntPtr syncService, IntPtr pSyncCallback);
        [DllImport("Evernote.NativeCore.dll"), Destructor]
        private static extern void SyncDelete(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool SyncSync(IntPtr instance,
            [MarshalAs(UnmanagedType.LPWStr)] string pszUserName,
            [MarshalAs(UnmanagedType.LPWStr)] string pszPassword, int flags, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern bool SyncGetUpdatedNotes(IntPtr instance, out IntPtr updatedNotes, out int count, out ENError error);
        [DllImport("Evernote.NativeCore.dll")]
        private static extern bool SyncGetSentNotes(IntPtr instance, out IntPtr updatedNotes, out int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void SyncCancelSync(IntPtr instance);


        #endregion

        /// <summary>
        /// Only Synchronize locks on this object.
        /// </summary>
        private readonly object _sync = new object();

        #region ctr
        public Sync(ENBase enBase, SyncService syncService, SyncCallback syncCallback)
        {
            // All three objects are converted to their native handles; the managed wrappers are
            // not stored here.
            _nativeInstance = SyncCreate(enBase, syncService, syncCallback);
        }
        #endregion

        public void CancelSync()
        {
            SyncCancelSync(this);
        }

        public bool Synchronize(string userName, string userPassword, int flags)
        {

            // TryEnter with no timeout returns at once, so a false result from Synchronize means
            // either that a sync is already running or that the native sync returned false.
            if (!Monitor.TryEnter(_sync))
            {
                return false;
            }
            try
            {
                ENError error;
                bool res = SyncSync(this, userName, userPassword, flags, out error);
                // A native error becomes an exception here, and the finally block still releases
                // the lock.
                ExceptionManager.ThrowException(error);
                return res;
            }
            finally
            {
                Monitor.Exit(_sync);
            }

        }

        public bool GetUpdatedNotes(out int[] updatednotes)
        {
            ENError error;
            IntPtr updatedNotesPtr;
            int notesCount;
            bool res = SyncGetUpdatedNotes(this, out updatedNotesPtr, out notesCount, out error);
            // Builds updatednotes from the native pointer and count with ArrayUtils.CreateArray;
            // GetSentNotes does the same for sent notes.
            ArrayUtils.CreateArray(updatedNotesPtr, notesCount, out updatednotes, true);
            return res;
        }
        public bool GetSentNotes(out int[] sentnotes)
        {
            ENError error;
            IntPtr sentNotesPtr;
            int notesCount;
            bool res = SyncGetSentNotes(this, out sentNotesPtr, out notesCount, out error);
            ArrayUtils.CreateArray(sentNotesPtr, notesCount, out sentnotes, true);
            return res;
        }
    }
}
