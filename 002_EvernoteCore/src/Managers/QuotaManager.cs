/*
 * Tracks the account's remaining upload quota and relays quota events from the native ENBase.
 * Upload totals are cached in _uploaded and _uploadLimit. They are re-read only after the open
 * callback or a qualifying transaction commit sets _refreshUploadInfo. Remaining quota then also
 * subtracts a delta fetched through a database task. Native callbacks are registered once in the
 * constructor and released in Dispose.
 */
using System;
using Evernote.Core.NativeObjects;
using Evernote.Core.TaskProcessorCore;
using Evernote.Core.TaskProcessorCore.Database;

namespace Evernote.Core.Managers
{
    public class QuotaManager : BaseManager
    {
        private readonly ENBaseCallback _enbaseCallback;

        public event Action QuotaChanged;

        private long _uploaded;
        private long _uploadLimit;
        /// <summary>
        /// Starts false, so both cached totals keep their default of zero until OnENBaseOpened or a
        /// commit sets this flag.
        /// </summary>
        private bool _refreshUploadInfo;
        public QuotaManager(Facade facade)
            : base(facade)
        {
            _enbaseCallback = new ENBaseCallback(facade.CurrentENBase);

            InitCallbacks();
        }

        private void EnsureUploadInfo()
        {
            if(_refreshUploadInfo)
            {
                // The flag is cleared before fetching, so each signal causes one refresh. When
                // disconnected, the totals are reset to zero instead of being read.
                _refreshUploadInfo = false;
            }else
            {
                return;
            }
            if (Facade.Connected)
            {
                _uploaded = GetSyncUploaded();
                _uploadLimit = GetAcctUploadLimit();

            }
            else
            {
                _uploaded = 0;
                _uploadLimit = 0;
            }
        }

        public bool IsQuotaExceeded()
        {
            // Zero counts as exceeded. For example, limit 100, uploaded 60 and delta 40 give 0, so
            // this returns true.
            return GetRemainingQuota() <= 0;
        }

        public long GetRemainingQuota()
        {
            EnsureUploadInfo();
            return _uploadLimit - _uploaded - GetQuotaHitDeltaIdDBThread();
        }

        public long GetUploadLimit()
        {
            EnsureUploadInfo();
            return _uploadLimit;
        }

        public long GetQuotaHitDelta()
        {
            return Facade.CurrentENBase.GetQuotaHitDelta();
        }
        
        public long GetQuotaHitDeltaIdDBThread()
        {
            // Queued at Highest priority and awaited with WaitOne, so the caller blocks until a
            // database processor has run it. A null result is read as zero.
            var task = new GetQuotaHitDeltaTask();
            task.Priority = TaskPrioirty.Highest;
            TaskProcessorController.Instance.PushTask(task);
            task.WaitOne();
            return task.Result == null ? 0 : (long)task.Result;
        }

        public long GetSyncUploaded()
        {
            return Facade.CurrentENBase.GetSyncUploaded();
        }

        public long GetAcctUploadLimit()
        {
            return Facade.CurrentENBase.GetAcctUploadLimit();
        }

        public event Action<IntPtr, QuotaManager> QuotaExceeded;

        private void InitCallbacks()
        {
            _enbaseCallback.ENBaseUpgrade = OnENBaseUpgrade;
            _enbaseCallback.ENBaseOpening = OnENBaseOpening;
            _enbaseCallback.ENBaseOpened = OnENBaseOpened;
            _enbaseCallback.ENBaseClosing = OnENBaseClosing;
            _enbaseCallback.ENBaseQuotaExceeded = OnENBaseQuotaExceeded;
            _enbaseCallback.ENBaseTranCommitted = OnENBaseTranCommitted;

            _enbaseCallback.SetCallbacks();
        }

        private void OnENBaseUpgrade(IntPtr tran, out bool cancel)
        {
            cancel = false;
        }

        private void OnENBaseOpening(IntPtr enbase, out bool cancel)
        {
            cancel = false;
        }

        private void OnENBaseOpened(IntPtr enbase)
        {
            _refreshUploadInfo = true;
        }

        private void OnENBaseClosing(IntPtr enbase)
        {
        }

        private void OnENBaseQuotaExceeded(IntPtr tran, out bool cancel)
        {
            // Cancel is set to true whether or not anyone is subscribed to QuotaExceeded.
            cancel = true;

            if (QuotaExceeded != null)
            {
                QuotaExceeded(tran, this);
            }
        }

        private void OnENBaseTranCommitted(IntPtr tran, int flags)
        {
            // A refresh happens only when all three low bits are set. QuotaChanged fires only when
            // the bit with value 2 is clear. Flags 7 refresh the totals but fire no event; flags 5
            // skip the refresh but fire the event.
            if ((flags & 7) == 7)
            {
                _refreshUploadInfo = true;
            }

            if ((flags & 2) != 2)
            {
                if (QuotaChanged != null)
                {
                    QuotaChanged();
                }
            }
        }

        public override void Dispose()
        {
            if (!_disposed)
            {
                _enbaseCallback.Dispose();

                base.Dispose();
            }
        }
    }

    public class GetQuotaHitDeltaTask : DatabaseTask
    {
		protected override object ExecuteInternal()
        {
            return Facade.CurrentENBase.GetQuotaHitDelta();
        }
    }
}
