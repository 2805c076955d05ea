/*
 * Wraps a native AutoTran and registers each wrapper in a static dictionary keyed by its native
 * pointer, so TryFind can map a pointer back to its managed transaction while the wrapper is
 * registered. Commit, Fail, Cancel and Reset pass through to the native object. After Fail or
 * Cancel, Commit returns false without calling the native commit. Dispose clears the tracked
 * notes, unregisters the wrapper and disposes the native object, while the finalizer only
 * unregisters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Evernote.Common;
using Evernote.Common.Logging;
using Evernote.Core.Exceptions;
using Evernote.Core.Managers;
using Evernote.Core.NativeObjects;
using Evernote.Core.TaskProcessorCore;

namespace Evernote.Core.Entities
{
    public class Transaction : IDisposable
    {
        public const uint PreferedTransactionSize = 0x1900000; //26214400

        /// <summary>
        /// Every access to this dictionary takes the _sync lock.
        /// </summary>
        private static Dictionary<IntPtr, Transaction> _activeManagedTransactions;
        private static object _sync;

        private AutoTran _autoTran;

        private bool _committed;
        private bool _disposed;
        private bool _rolledBack;

        public HashSet<Note> UpdatedNotes { get; protected set; }

        private object _tag;
        public object Tag
        {
            get { return _tag; }
            set
            {
                _tag = value;
                // A Note assigned to Tag is also added to UpdatedNotes, and it stays there when
                // Tag changes later, until Dispose clears the set.
                if (value is Note)
                {
                    UpdatedNotes.Add(value as Note);
                }
            }
        }

        public List<Task> TaskListTag { get; protected set; }

        static Transaction()
        {
            _sync = new object();
            _activeManagedTransactions = new Dictionary<IntPtr, Transaction>();
        }

        public bool ForbidLimitNotifications { get; set; }

        public Transaction(AutoTran autoTran)
        {
            TaskListTag = new List<Task>();
            UpdatedNotes = new HashSet<Note>();
            _autoTran = autoTran;
            lock (_sync)
            {
                // Dictionary.Add throws ArgumentException if a wrapper for the same native pointer
                // is already registered.
                _activeManagedTransactions.Add(_autoTran.NativePtr, this);
            }
        }

        public Facade Facade { get; internal set; }
        public uint Size { get { return _autoTran.Size; } }


        public void Dispose()
        {
            if (!_disposed)
            {
                UpdatedNotes.Clear();

                // A transaction whose Size is 0 is reset before it is disposed.
                if (Size == 0)
                    _autoTran.Reset();

                // This must run before _autoTran is set to null, because it reads NativePtr.
                RemoveFromActiveTran();
                GC.SuppressFinalize(this);

                _autoTran.Dispose();
                _autoTran = null;
                _disposed = true;
            }
        }

        ~Transaction()
        {
            if (!_disposed)
                RemoveFromActiveTran();
        }

        private void RemoveFromActiveTran()
        {
            lock (_sync)
            {
                _activeManagedTransactions.Remove(_autoTran.NativePtr);
            }
        }

        public static Transaction TryFind(IntPtr nativePtr)
        {
            Transaction result = null;
            lock (_sync)
            {
                _activeManagedTransactions.TryGetValue(nativePtr, out result);
            }

            return result;
        }

        public void Reset()
        {
            _autoTran.Reset();
        }

        public event Action<Transaction> Committed;

        public bool Commit()
        {
            if (!_rolledBack)
            {
                ENError error;

                _committed = _autoTran.Commit(out error);

                if (Committed != null && _committed)
                {
                    Committed(this);
                }

                // A native error is logged as an EvernoteBaseException and makes Commit return
                // false, even if Committed has already fired.
                if (error.ErrorCode != NativeObjects.ErrorCodes.Ok)
                {
                    var ex = new EvernoteBaseException(error.GetDescription());
                    Logger.Instance.Error(ex);
                    return false;
                }

                return _committed;
            }
            return false;
        }

        public bool Fail()
        {
            _rolledBack = true;
            return _autoTran.Rollback();
        }

        public bool Cancel()
        {
            _rolledBack = true;
            return _autoTran.Cancel();
        }

        /// <summary>
        /// Returns null for a null wrapper, and also for a disposed one, because Dispose sets
        /// _autoTran to null.
        /// </summary>
        public static implicit operator AutoTran(Transaction nativeClass)
        {
            return nativeClass != null ? nativeClass._autoTran : null;
        }
    }
}
