/*
 * Receives native requests to run a deferred native call and queues each one as a task on the
 * shared task processor. When the task runs, it hands the same pointer and priority back to the
 * native side. The callback is registered in the constructor, and disposing this manager releases
 * it.
 */
using System;
using Evernote.Common.Logging;
using Evernote.Core.NativeObjects;
using Evernote.Core.TaskProcessorCore;
using Evernote.Core.TaskProcessorCore.Database;

namespace Evernote.Core.Managers
{
    public class GlobalCallbackManager : BaseManager
    {
        private readonly GlobalCallback _globalCallback;

        public GlobalCallbackManager(Facade facade)
            : base(facade)
        {
            _globalCallback = new GlobalCallback();
            InitCallbacks();
        }

        #region Callbacks

        private void InitCallbacks()
        {
            _globalCallback.EnqueueTask = OnEnqueueTask;
            _globalCallback.SetCallbacks();
        }

        /// <summary>
        /// The int priority is narrowed to a byte before it becomes a TaskPrioirty, so only its low
        /// 8 bits are kept. For example, 258 becomes 2. The method always returns true.
        /// </summary>
        private bool OnEnqueueTask(IntPtr pdpc, int taskPriority)
        {
            NativeDPCTask.Schedule(pdpc, (TaskProcessorCore.TaskPrioirty)(byte)taskPriority);

            return true;
        }

        #endregion Callbacks

        #region Nested

        /// <summary>
        /// A database task that carries one native pointer and runs it later on the task processor.
        /// </summary>
        class NativeDPCTask : DatabaseTask
        {
            readonly IntPtr _pdpc;

            /// <summary>
            /// Creates the task and pushes it to TaskProcessorController.Instance. It is the only
            /// way to build one, because the constructor is protected.
            /// </summary>
            public static void Schedule(IntPtr pdpc, TaskPrioirty taskPriority)
            {
                var nativeDPCTask = new NativeDPCTask(pdpc, taskPriority);
                TaskProcessorController.Instance.PushTask(nativeDPCTask);
            }

            protected NativeDPCTask(IntPtr pdpc, TaskPrioirty taskPriority)
            {
                _pdpc = pdpc;
                Priority = taskPriority;
            }

            /// <summary>
            /// Returns null, because the native call produces no result to hand back.
            /// </summary>
            protected override object ExecuteInternal()
            {
                GlobalWrapper.ExecuteTask(_pdpc, (byte)Priority);

                return null;
            }
        }

        #endregion Nested

        #region Dispose

        public override void Dispose()
        {
            if (!_disposed)
            {
                _globalCallback.Dispose();

                base.Dispose();
            }
        }

        #endregion Dispose
    }
}
