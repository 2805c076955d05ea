/*
 * Fetches a note's thumbnail bytes as a high-priority task. Unless RenewImage is set, it first
 * returns a cached image from the thumbnail store. Otherwise it queues a render request on
 * ThumbnailController and blocks its worker thread until the controller's Loaded callback hands
 * back bytes or the timeout passes. ThumbnailLoaded stores the bytes and signals _resetEvent,
 * which ExecuteInternal waits on, so LoadedThumbnail stays null on timeout or on a failed render.
 */
using System;
using System.Threading;
using Evernote.Common.Logging;
using Evernote.Core;
using Evernote.Core.Entities;
using Evernote.Core.TaskProcessorCore;
using Evernote.UI.Entities;

namespace Evernote.UI.Controllers
{
    public class LoadThumbnailTask : Task
    {
        public int NoteUid { get; protected set; }
        public bool RenewImage { get; set; }
        public int? PredefinedSize { get; set; }
        /// <summary>
        /// Starts unsignalled and is only ever set by ThumbnailLoaded, so each task instance waits
        /// for one render.
        /// </summary>
        private ManualResetEvent _resetEvent = new ManualResetEvent(false);
        public byte[] LoadedThumbnail { get; set; }

        /// <summary>
        /// Milliseconds ExecuteInternal waits for the render callback before giving up.
        /// </summary>
        public const int ThumbnailCreateTimeout = 20000;
                
        public LoadThumbnailTask(int uid)
        {
            NoteUid = uid;
            Priority = TaskPrioirty.Highest;
            RemoveTasks = RemoveTasksHandler;
        }

        /// <summary>
        /// Matches another LoadThumbnailTask with the same NoteUid. Once this task is pending
        /// cancellation it matches nothing.
        /// </summary>
        private bool RemoveTasksHandler(Task arg)
        {
            if (PendingCancelation)
            {
                return false;
            }

            if (arg is LoadThumbnailTask)
            {
                LoadThumbnailTask pendingTask = (LoadThumbnailTask)arg;
                if (pendingTask.NoteUid == NoteUid)
                {
                    return true;
                }
            }

            return false;
        }

        protected override object ExecuteInternal()
        {
            if (PendingCancelation)
            {
                return null;
            }

            if (!RenewImage)
            {
                if (!ApplicationController.Instance.Facade.Connected)
                {
                    return null;
                }

                // PredefinedSize overrides the controller's current size number; for example, null
                // with CurrentSizeNumber 32 reads the entry stored for size 32.
                int sizeNumber = this.PredefinedSize ?? ThumbnailController.Instance.CurrentSizeNumber;
                byte[] data = ApplicationController.Instance.Facade.ThumbnailStoreManager.GetThumbnail(NoteUid, sizeNumber);

                // A missing or empty cached image falls through to rendering.
                if (data != null && data.Length > 0)
                {
                    return data;
                }
            }

            if (PendingCancelation)
            {
                return null;
            }

            ThumbnailController.ThumbnailNoteArgs args = new ThumbnailController.ThumbnailNoteArgs();


            args.Note = new Note(NoteUid);
            args.Rerender = RenewImage;
            args.TaskPriority = ThumbnailController.ThumbnailNoteArgs.Priority.High;
            // The controller invokes this with the PNG bytes, or with null if badging or saving
            // throws.
            args.Loaded = ThumbnailLoaded;
            args.PredefinedSize = this.PredefinedSize;

            ThumbnailController.Instance.LoadThumbnailAsync(args);



            // Blocks this task's thread; on timeout LoadedThumbnail keeps whatever it holds,
            // normally null.
            if (!_resetEvent.WaitOne(ThumbnailCreateTimeout))
            {
                Logger.Instance.Info(String.Format("LoadThumbnailTask: thumbnail creation was timed out. NoteUid {0}", NoteUid));
            }

            return this.LoadedThumbnail;
        }

        private void ThumbnailLoaded(byte[] thumbnail)
        {
            this.LoadedThumbnail = thumbnail;
            _resetEvent.Set();
        }
    }
}
