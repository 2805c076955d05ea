/*
 * Creates a native sync callback object and registers eight managed delegates with it for sync
 * start, finish, commit, progress and logging events. SetCallbacks passes the current field
 * values, so the fields must be assigned before it is called. Dispose first registers null for all
 * eight and then releases the native object.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Core.Base;

namespace Evernote.Core.NativeObjects
{
    public class SyncCallback : NativeObject
    {
        [DllImport("Evernote.NativeCore.dll")]
        private static extern IntPtr CreateSyncCallback();

        [DllImport("Evernote.NativeCore.dll"), Destructor]
        private static extern void DeleteSyncCallback(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void SetSyncCallbackDelegates(IntPtr instance, 
            SyncStartFinishEventHandler externalSyncStart, 
            SyncStartFinishEventHandler externalSyncFinishEventHandler,
            SyncCommitEventHandler externalSyncCommitting, 
            SyncCommitEventHandler externalSyncComitted, 
            SyncProgressEventHandler externalSyncProgress,
            SyncLogStatusEventHandler logEventHandler, 
            SyncLogWithMessageEventHandler sycLogWithMessageEventHandler,
            SyncLogMsgEventHandler msg);

        public SyncCallback()
        {
            _nativeInstance = CreateSyncCallback();
        }

        /// <summary>
        /// The fields keep the delegates reachable for as long as this object is.
        /// </summary>
        public SyncCommitEventHandler SyncCommited;
       
        public SyncCommitEventHandler SyncCommitting;

        public SyncStartFinishEventHandler SyncFinished;

        public SyncProgressEventHandler SyncProgress;

        public SyncStartFinishEventHandler SyncStarting;

        public SyncLogStatusEventHandler LogEventHandler;

        public SyncLogWithMessageEventHandler LogWithMessageEventHandler;
        public SyncLogMsgEventHandler Msg;

        public void SetCallbacks()
        {

            // The argument order follows the native signature, not the field order: starting and
            // finished first, then committing before committed, then progress and the three log
            // handlers.
            SetSyncCallbackDelegates(this, SyncStarting, SyncFinished, 
                SyncCommitting, SyncCommited, SyncProgress, LogEventHandler, LogWithMessageEventHandler, Msg);
        }

        public override void Dispose()
        {
            try
            {
                // Every delegate is replaced by null before base.Dispose releases the native
                // instance; the finally block makes sure base.Dispose runs even if this call
                // throws.
                SetSyncCallbackDelegates(this, null, null, null, null, null, null, null, null);
            }
            finally
            {
                base.Dispose();
            }
        }
    }
}
