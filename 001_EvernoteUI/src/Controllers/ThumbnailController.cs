/*
 * Renders note thumbnails on a dedicated background thread and caches them as PNG bytes per note
 * and size number. Callers enqueue ThumbnailNoteArgs through LoadThumbnailAsync, and ProcessQueue
 * waits on _event, takes one request at a time and calls CreateThumbnail. CreateThumbnail loads
 * the note, picks the ink or non-ink IThumbnailCreator registered through SetCreator and starts an
 * asynchronous HTML load. The creator's HtmlLoaded event leads to HandleHtmlLoaded, which captures
 * a bitmap, scales and badges it, stores it and reports the bytes through the request's Loaded
 * callback. _creatorSync allows one render in flight, and database open/close and application exit
 * events pause, flush or stop the queue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Evernote.Common.Logging;
using Evernote.Core;
using Evernote.Core.Entities;
using Evernote.Core.Managers;
using Evernote.Core.TaskProcessorCore;
using Evernote.Core.TaskProcessorCore.Database;
using Evernote.UI.Entities;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Drawing.Imaging;

namespace Evernote.UI.Controllers
{
    public class ThumbnailController
    {
        private static readonly object _instanceSync = new object();
        private const int DefaultWidth = 800;
        private const int DefaultTextNotesWidth = 800;
        private static ThumbnailController _instance;
        private readonly ApplicationContext _context;
        /// <summary>
        /// Signalled when no render is in progress. CreateThumbnail resets it before starting a
        /// load, and HandleHtmlLoaded, HtmlLoadFailed, an exception in CreateThumbnail or a
        /// database close set it again.
        /// </summary>
        private readonly ManualResetEvent _creatorSync;
        /// <summary>
        /// Wakes the queue worker. It is set when work is queued, the database opens or closes, or
        /// the app exits, and reset when the queue is empty or has just been flushed.
        /// </summary>
        private readonly ManualResetEvent _event;
        /// <summary>
        /// Starts signalled. It is reset while requests are queued and set by the worker once the
        /// queue drains, so outside code can wait for idle through EmptyQueueEvent.
        /// </summary>
        private readonly ManualResetEvent _emptyQueueEvent = new ManualResetEvent(true);
        private readonly Action _processHtmlLoaded;
        private readonly Thread _queueWorker;
        /// <summary>
        /// Shared by callers and the worker under _syncQueue. High-priority requests are inserted
        /// at the front, normal ones appended, and the worker always takes index 0.
        /// </summary>
        private readonly List<ThumbnailNoteArgs> _thumbnailQueue;
        private bool _closeApp;
        /// <summary>
        /// Holds at most one creator per key: true for ink notes, false for the rest. The worker
        /// sleeps while none is registered.
        /// </summary>
        private Dictionary<bool, IThumbnailCreator> _creators;
        /// <summary>
        /// The note being rendered; HandleHtmlLoaded reads it to choose the creator and
        /// BadgeAndSave stores under its Uid.
        /// </summary>
        private Note _note;
        /// <summary>
        /// True while the database is closing and false again after it opens. While it is true the
        /// worker flushes the queue and CreateThumbnail does not start a render.
        /// </summary>
        private bool _resetQueue;
        private object _syncQueue = new object();
        /// <summary>
        /// Serializes the thumbnail store writes and deletes made from this class.
        /// </summary>
        private object _readWriteLock = new object();
        private readonly Regex _imageFinder;
        private readonly Regex _srcFinder;
        private readonly ThumbnailBadger _thumbnailBadger;
        private int _currentNoteViewWidth;
        /// <summary>
        /// Maps size numbers to square pixel bounds, from 8 (50x50) up to 64 (800x800).
        /// </summary>
        private readonly Dictionary<int, System.Windows.Size> _sizes;
        public readonly int BiggestSize;
        public readonly int SmallestSize;

        public int CurrentSizeNumber { get; protected set; }

        private ThumbnailController()
        {
            _sizes = new Dictionary<int, System.Windows.Size>();
            _sizes.Add(8, new System.Windows.Size(50, 50));
            _sizes.Add(16, new System.Windows.Size(200, 200));
            _sizes.Add(32, new System.Windows.Size(400, 400));
            _sizes.Add(48, new System.Windows.Size(600, 600));
            _sizes.Add(64, new System.Windows.Size(800, 800));

            SmallestSize = 8;
            BiggestSize = 64;
            CurrentSizeNumber = 32;

            _thumbnailQueue = new List<ThumbnailNoteArgs>();
            _creatorSync = new ManualResetEvent(true);
            _thumbnailBadger = new ThumbnailBadger();


            _creators = new Dictionary<bool, IThumbnailCreator>();
            _processHtmlLoaded = HandleHtmlLoaded;

            // Reads ApplicationController state during construction, which happens on the first
            // Instance access.
            _context = ApplicationController.Instance.CurrentContext;
            ApplicationController.Instance.OnApplicationClosing += Current_Exit;

            Facade facade = ApplicationController.Instance.Facade;
            // The worker starts active only if a database is already connected; otherwise it waits
            // until a request is queued or the database opens.
            _event = new ManualResetEvent(facade.Connected);
            facade.OnBeforeDatabaseClose += facade_OnBeforeDatabaseClose;
            facade.OnAfterDatabaseClose += facade_OnAfterDatabaseClose;
            facade.OnAfterDatabaseOpen += facade_OnAfterDatabaseOpen;

            // _imageFinder matches whole <img> tags, and _srcFinder pulls the src attribute out of
            // one tag for ImageFinderEvaluator.
            _imageFinder = new Regex("<img[^>]+>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            _srcFinder = new Regex(@"src=""(?<src>[^""]+)*""", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // A background thread does not keep the process alive; it loops until Current_Exit
            // sets _closeApp.
            _queueWorker = new Thread(ProcessQueue) { IsBackground = true, Name = "ThumbnailController.ProcessQueue" };
            _queueWorker.Start();

            _currentNoteViewWidth = DefaultWidth;
        }

        public static ThumbnailController Instance
        {
            get
            {
                // Double-checked locking: the unlocked test skips the lock once the instance
                // exists, and the locked test stops two threads from both constructing it.
                if (null == _instance)
                {
                    lock (_instanceSync)
                    {
                        if (null == _instance)
                        {
                            _instance = new ThumbnailController();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Picks the first size entry whose box holds both dimensions. With entries visited as
        /// added, 300x250 gives 32, while 900x100 fits none and falls back to BiggestSize 64.
        /// </summary>
        public void SetCurrentSizeNumber(System.Windows.Size size)
        {
            foreach (var item in _sizes)
            {
                if (size.Width <= item.Value.Width && size.Height <= item.Value.Height)
                {
                    CurrentSizeNumber = item.Key;
                    return;
                }
            }

            CurrentSizeNumber = BiggestSize;
        }

        /// <summary>
        /// Same lookup as SetCurrentSizeNumber, but it leaves CurrentSizeNumber unchanged.
        /// </summary>
        public int GetSizeNumber(System.Windows.Size size)
        {
            foreach (var item in _sizes)
            {
                if (size.Width <= item.Value.Width && size.Height <= item.Value.Height)
                {
                    return item.Key;
                }
            }

            return BiggestSize;
        }

        public Note CurrentNote
        {
            get { return _note; }
        }

        public int CurrentNoteViewWidth
        {
            get { return _currentNoteViewWidth; }
            set { _currentNoteViewWidth = value; }
        }

        public ManualResetEvent EmptyQueueEvent
        {
            get { return _emptyQueueEvent; }
        }

        /// <summary>
        /// Flags the queue for flushing and wakes the worker to do it, unless the app is shutting
        /// down.
        /// </summary>
        private void facade_OnBeforeDatabaseClose(CloseDatabaseArguments obj)
        {
            _resetQueue = true;
            if (!ApplicationController.Instance.IsShuttingDown)
                _event.Set();
        }

        /// <summary>
        /// Setting _event releases the worker from WaitOne so it can see _closeApp and return.
        /// </summary>
        private void Current_Exit(CancelEventArgs obj)
        {
            _closeApp = true;
            _event.Set();
        }

        private void facade_OnAfterDatabaseOpen()
        {
            _resetQueue = false;
            _event.Set();
        }

        /// <summary>
        /// Parks the worker and releases any render lock left by an unfinished load. It then
        /// unloads each registered creator so none keeps data from the closed database.
        /// </summary>
        private void facade_OnAfterDatabaseClose()
        {
            _event.Reset();
            _creatorSync.Set();
            _note = null;
            // A creator that has not been registered through SetCreator yet is skipped.
            IThumbnailCreator creator = GetCreator(true);
            if (creator != null)
            {
                creator.LoadNote(null);
                creator.Args = null;
            }

            creator = GetCreator(false);
            if (creator != null)
            {
                creator.LoadNote(null);
                creator.Args = null;
            }
        }

        /// <summary>
        /// Drops normal-priority requests and keeps high-priority ones in order; for example, [High
        /// A, Normal B, High C] becomes [A, C].
        /// </summary>
        public void ResetQueue()
        {
            ThumbnailNoteArgs[] dataList;
            lock (_syncQueue)
            {
                dataList = _thumbnailQueue.Where(arg => arg.TaskPriority == ThumbnailNoteArgs.Priority.High).ToArray();
                _thumbnailQueue.Clear();
                _thumbnailQueue.InsertRange(0, dataList);
            }
        }

        /// <summary>
        /// Worker loop run on _queueWorker. It handles one request per pass and resets _event once
        /// the queue is empty, sleeping until new work or a database or app event arrives.
        /// </summary>
        private void ProcessQueue()
        {
            while (!_closeApp)
            {
                _event.WaitOne();
                if (_closeApp)
                    return;
                try
                {
                    Facade facade = ApplicationController.Instance.Facade;
                    // Flush during a database close; resetting _event parks the worker until the
                    // database reopens or new work arrives.
                    if (_resetQueue)
                    {
                        lock (_syncQueue)
                        {
                            _thumbnailQueue.Clear();
                            _event.Reset();
                        }

                        continue;
                    }

                    ThumbnailNoteArgs args;
                    Note note;

                    if (facade.Connected)
                    {
                        // Creators are registered from outside through SetCreator, so the worker
                        // polls every 200 ms until one exists.
                        if (_creators.Count == 0)
                        {
                            Thread.Sleep(200);
                            continue;
                        }

                        args = null;
                        note = null;
                        int count;
                        lock (_syncQueue)
                        {
                            count = _thumbnailQueue.Count;
                            if (count > 0)
                            {
                                // Keeps the idle signal off while an item is being handled.
                                _emptyQueueEvent.Reset();
                                if (!facade.Connected)
                                {
                                    _thumbnailQueue.Clear();
                                    continue;
                                }
                                // The front item is the most recently queued high-priority request
                                // if any, otherwise the oldest normal one.
                                args = _thumbnailQueue[0];
                                if (args != null)
                                {
                                    note = args.Note;
                                    _thumbnailQueue.RemoveAt(0);
                                }
                            }
                            else if (_note != null)
                            {
                                // With the queue empty, the HTML and content held on the last
                                // rendered note are cleared.
                                ClearNote(_note);
                            }
                        }
                        if (args != null && note != null && facade.Connected)
                        {
                            // Returns once the creator starts loading. Rendering finishes later in
                            // HandleHtmlLoaded, and the next CreateThumbnail blocks on
                            // _creatorSync until then.
                            CreateThumbnail(args);
                        }
                    }
                    // Checked again after the work, so the worker sleeps and EmptyQueueEvent is
                    // set only when nothing remains.
                    lock (_syncQueue)
                    {
                        int count = _thumbnailQueue.Count;

                        if (count <= 0)
                        {
                            _emptyQueueEvent.Set();
                            _event.Reset();
                        }
                    }
                }
                catch (Exception e) // there are some errors when app is closing
                {
                    Logger.Instance.Error(e);
                }
            }
        }

        /// <summary>
        /// Prepares a note and hands it to a creator; the bitmap is captured later, when the
        /// creator raises HtmlLoaded.
        /// </summary>
        public void CreateThumbnail(ThumbnailNoteArgs args)
        {
            try
            {
                Note note = args.Note;

                if (note == null)
                {
                    return;
                }

                // WaitOne without a timeout blocks until the previous render releases
                // _creatorSync; resetting it claims the creator for this note.
                if (!_resetQueue && _creatorSync.WaitOne())
                {
                    _creatorSync.Reset();

                    NoteController.LoadNoteArgs loadArgs = new NoteController.LoadNoteArgs
                    {
                        Note = note,
                        FieldsToLoad = NoteLoad.Resources,
                        ResourceLoad = ResourceLoad.None
                    };

                    NoteController.LoadNoteTask loadNoteTask = new NoteController.LoadNoteTask(NoteController.Instance, loadArgs);
                    TaskProcessorController.Instance.PushTask(loadNoteTask);
                    // Blocks the worker until the note's resources are loaded through the task
                    // processor.
                    loadNoteTask.WaitOne();

                    // Generates HTML only when the note has none, again waiting for the task to
                    // finish.
                    if (string.IsNullOrEmpty(note.HtmlContent))
                    {
                        CreateHtmlContentTask createHtml = new CreateHtmlContentTask(note);
                        createHtml.Priority = TaskPrioirty.High;
                        TaskProcessorController.Instance.PushTask(createHtml);
                        createHtml.WaitOne();
                    }
                   


                    _note = note;

                    IThumbnailCreator creator = GetCreator(note);
                    
                    // A different note still held by the creator has its content cleared before it
                    // is replaced.
                    if (creator.CurrentNote != null && creator.CurrentNote != note)
                    {
                        ClearNote(creator.CurrentNote);
                    }
                    if (!creator.IsInkCreator)
                    {
                        // For non-ink notes with a PDF resource, each <img> tag is passed through
                        // ImageFinderEvaluator.
                        if (note.Resources.Count(res => res.IsPdf()) > 0
                            && !String.IsNullOrEmpty(note.HtmlContent))
                        {
                            note.HtmlContent = _imageFinder.Replace(note.HtmlContent, ImageFinderEvaluator);
                        }
                    }

                    creator.Args = args;

                    if (!creator.IsInkCreator)
                    {
                        NoteSummaryFlags noteSummary = _thumbnailBadger.GetNoteSummaryInDB(note);
                        args.NoteSummary = noteSummary;
                        // Both text-only and other notes render at 800 pixels wide;
                        // GetImageForDrawing later compares the content width against this value.
                        args.InitialRenderWidth = noteSummary.HasOnlyTextContent() ? DefaultTextNotesWidth : DefaultWidth;
                        creator.SizeTo(args.InitialRenderWidth, 0);
                    }

                    // The load is asynchronous, and completion arrives through HtmlLoaded or
                    // HtmlLoadFailed, each of which releases _creatorSync.
                    creator.LoadNote(note, DispatcherPriority.ApplicationIdle);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
                // Releases the render lock so the next request can proceed after a failure.
                _creatorSync.Set();
            }
        }


        /// <summary>
        /// Rewrites one matched &lt;img&gt; tag. When the src URL yields a height other than -1,
        /// src is replaced by a pdf resource URL with the same width and height 0; other tags stay
        /// unchanged.
        /// </summary>
        private String ImageFinderEvaluator(Match match)
        {
            string matchValue = match.Value;
            Match imageMatch = _srcFinder.Match(matchValue);

            string src = imageMatch.Groups["src"].Value;

            int wNote, hNote;

            int resourceId = Resource.GetResourceIdFromUrl(src, out wNote, out hNote);

            if (hNote != -1)
            {
                
                return matchValue.Replace(src,Resource.GetResourceUrl(resourceId, wNote, 0,"pdf"));
            }
            return matchValue;
        }



        private void ClearNote(Note note)
        {
            note.HtmlContent = null;
            note.Content = null;
        }

        /// <summary>
        /// Runs when the creator finishes loading HTML: it captures and stores the thumbnail, then
        /// unloads the creator if nothing else is queued. The finally releases _creatorSync on
        /// every path, including errors, a missing creator or a disconnected database.
        /// </summary>
        private void HandleHtmlLoaded()
        {
            try
            {
                Facade facade = ApplicationController.Instance.Facade;
                if (facade.Connected)
                {
                    IThumbnailCreator creator = GetCreator(_note);

                    if (creator == null)
                    {
                        return;
                    }


                    ThumbnailNoteArgs args = creator.Args as ThumbnailNoteArgs;


                    System.Drawing.Image image = GetImageForDrawing(creator, args);

                    BadgeAndSave(creator, image, args);

                    // If another request is waiting, the creator and _note are left for
                    // CreateThumbnail to replace.
                    lock (_syncQueue)
                    {
                        if (_thumbnailQueue.Count == 0)
                        {
                            creator.Args = null;
                            creator.LoadNote(null);
                            _note = null;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            finally
            {
                _creatorSync.Set();
            }
        }

        /// <summary>
        /// Scales or badges the bitmap, encodes it as PNG, stores it for _note.Uid under the size
        /// number and passes the bytes to args.Loaded. Nothing is saved without a user name or a
        /// current note. On an exception the pending callback gets null and the exception is
        /// rethrown to HandleHtmlLoaded, and the image is disposed in every case.
        /// </summary>
        private void BadgeAndSave(IThumbnailCreator creator, Image image, ThumbnailNoteArgs args)
        {
            try
            {
                if (image != null)
                {
                    if (String.IsNullOrEmpty(_context.UserName))
                    {
                        return;
                    }
                    if (_note != null)
                    {
                        // A request with PredefinedSize keeps its own size and others use the
                        // current one; for example, 32 maps to 400x400.
                        int sizeNumber = args.PredefinedSize ?? CurrentSizeNumber;

                        System.Windows.Size size = GetSizeByNumber(sizeNumber);

                        if (!creator.IsInkCreator)
                        {
                            NoteSummaryFlags noteSummary;
                            if (args.NoteSummary != null)
                            {
                                noteSummary = args.NoteSummary.Value;
                            }
                            else
                            {
                                noteSummary = _thumbnailBadger.GetNoteSummary(_note);
                            }

                            _thumbnailBadger.NormalizeScale(ref image, noteSummary, _note.Resources.Where(r => !r.IsDeleted).Count() > 0, (int)size.Width, (int)size.Height);
                            _thumbnailBadger.DrawBadge(ref image, _note, noteSummary);
                        }
                        else
                        {
                            // Ink bitmaps are resized only when the target is not the largest size
                            // number.
                            if (sizeNumber != BiggestSize)
                            {
                                _thumbnailBadger.AdjustToSize(ref image, (int)size.Width, (int)size.Height);
                            }
                        }

                        byte[] data = null;
                        using (MemoryStream stream = new MemoryStream())
                        {
                            image.Save(stream, ImageFormat.Png);
                            // Store writes share _readWriteLock with DeleteNote.
                            lock (_readWriteLock)
                            {

                                data = stream.ToArray();
                                ApplicationController.Instance.Facade.ThumbnailStoreManager.AddThumbnail(_note.Uid, sizeNumber, data);

                            }

                        }

                        if (args != null && args.Loaded != null)
                        {
                            args.Loaded(data);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                if (creator.Args != null)
                {
                    var noteArgs = creator.Args as ThumbnailNoteArgs;
                    if (noteArgs != null && noteArgs.Loaded != null)
                    {
                        noteArgs.Loaded(null);
                    }
                    creator.Args = null;
                }
                throw;
            }
            finally
            {
                if (image != null)
                {
                    image.Dispose();
                }
            }
        }

        /// <summary>
        /// An unknown size number falls back to the first entry, and an empty table falls back to
        /// 200x200.
        /// </summary>
        private System.Windows.Size GetSizeByNumber(int sizeNumber)
        {
            System.Windows.Size toReturn;
            if (_sizes.TryGetValue(sizeNumber, out toReturn))
            {
                return toReturn;
            }
            else if (_sizes.Count == 0)
            {
                return new System.Windows.Size(200, 200);
            }
            else
            {
                return _sizes.Values.First();
            }
        }

        /// <summary>
        /// Chooses the capture rectangle from the creator's content size, then asks the creator for
        /// a bitmap. Non-text content narrower than InitialRenderWidth is laid out 20 pixels wider
        /// than measured and measured again. Non-text captures are capped at twice the width in
        /// height, so 400x1000 becomes 400x800. Text-only captures are capped at 800 high and
        /// widened to at least square, so 300x500 becomes 500x500.
        /// </summary>
        private Image GetImageForDrawing(IThumbnailCreator creator, ThumbnailNoteArgs noteArgs)
        {
            var contentSize = creator.GetSize();
            int width = contentSize.Width;
            int height = contentSize.Height;
            // Without a summary the note is treated as text-only.
            bool onlyTextContent = true;

            if (noteArgs.NoteSummary != null)
            {
                onlyTextContent = noteArgs.NoteSummary.Value.HasOnlyTextContent();
            }


            if (width < noteArgs.InitialRenderWidth && !onlyTextContent)
            {
                creator.SizeTo(width + 20, 0);

                contentSize = creator.GetSize();
                width = contentSize.Width;
                height = contentSize.Height;
            }



            // A zero height, or a zero width for ink, falls back to an 800x800 capture.
            if ((creator.IsInkCreator && width == 0) || height == 0)
            {
                width = DefaultWidth;
                height = DefaultWidth;
            }

            if (!onlyTextContent)
            {
                if (width * 2 < height)
                {
                    height = width * 2;
                }


            }
            else
            {
                if (height > 800)
                {
                    height = 800;
                }

                if (width < height)
                {
                    width = height;
                }
            }


            Image drawImage;
            ThumbnailArgs thumbArgs = new ThumbnailArgs(width, height);

            if (creator.IsInkCreator)
            {
                drawImage = creator.GetBitMap(thumbArgs);
            }
            else
            {
                int scaledWidth;
                int scaledHeight;
                double scaleFactor;

                // Non-ink bitmaps are drawn scaled, with one factor for both axes.
                ThumbnailBadger.CalculateThumbnailSize(width, height, out scaledWidth, out scaledHeight, out scaleFactor);

                thumbArgs.ScaledWidth = scaledWidth;
                thumbArgs.ScaledHeight = scaledHeight;
                thumbArgs.ScaleX = scaleFactor;
                thumbArgs.ScaleY = scaleFactor;

                drawImage = creator.GetBitMap(thumbArgs);
            }

            return drawImage;
        }

        /// <summary>
        /// Rerender first deletes every stored size of the note. High priority puts the request at
        /// the front so it runs ahead of earlier requests.
        /// </summary>
        private void InternalLoadThumbnailAsync(ThumbnailNoteArgs args)
        {
            if (args.Rerender)
            {
                DeleteNote(args.Note.Uid);
            }

            lock (_syncQueue)
            {
                if (args.TaskPriority == ThumbnailNoteArgs.Priority.High)
                {
                    _thumbnailQueue.Insert(0, args);
                }
                else
                {
                    _thumbnailQueue.Add(args);
                }

                _event.Set();
                _emptyQueueEvent.Reset();
            }
        }

        /// <summary>
        /// Removes the stored image for every size number. Errors are logged, and once one delete
        /// throws, the remaining sizes are skipped.
        /// </summary>
        public void DeleteNote(int uid)
        {
            try
            {
                foreach (int sizeNumber in _sizes.Keys)
                {
                    lock (_readWriteLock)
                    {
                        ApplicationController.Instance.Facade.ThumbnailStoreManager.DeleteThumbnail(uid, sizeNumber);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Registers one creator per ink flag, and later creators with the same flag are ignored.
        /// </summary>
        public void SetCreator(IThumbnailCreator creator, Dispatcher dispatcher)
        {
            if (!_creators.ContainsKey(creator.IsInkCreator))
            {
                _creators.Add(creator.IsInkCreator, creator);
                creator.HtmlLoaded += _creator_HtmlLoaded;
                creator.HtmlLoadFailed += _creator_HtmlLoadFailed;
            }

        }

        /// <summary>
        /// Returns null for a null note or when no creator with the note's ink flag is registered.
        /// </summary>
        private IThumbnailCreator GetCreator(Note note)
        {
            IThumbnailCreator creator = null;

            if (note == null)
            {
                return null;
            }

            _creators.TryGetValue(note.IsInk, out creator);
            return creator;
        }

        private IThumbnailCreator GetCreator(bool ink)
        {
            IThumbnailCreator creator = null;
            _creators.TryGetValue(ink, out creator);
            return creator;
        }

        private void _creator_HtmlLoadFailed()
        {
            _creatorSync.Set();
        }

        private void _creator_HtmlLoaded()
        {
            _processHtmlLoaded();
        }
        /// <summary>
        /// Database task that fills in a note's HTML through the note manager; CreateThumbnail
        /// pushes it and waits.
        /// </summary>
        public class CreateHtmlContentTask : DatabaseTask
        {
            private readonly Note _note;

            public CreateHtmlContentTask(Note note)
            {
                _note = note;
            }
            protected override object ExecuteInternal()
            {
                Facade.NoteManager.CreateHtmlContent(_note);
                return null;
            }

        }

        /// <summary>
        /// One render request. Loaded receives the PNG bytes or null, and CreateThumbnail fills in
        /// InitialRenderWidth and NoteSummary for non-ink notes.
        /// </summary>
        public class ThumbnailNoteArgs
        {
            public enum Priority
            {
                High,
                Normal
            }

            Priority _taskPriority = Priority.Normal;

            public Note Note;
            public bool Rerender;
            public Action<byte[]> Loaded;
            public int? PredefinedSize;

            internal Priority TaskPriority
            {
                get { return _taskPriority; }
                set { _taskPriority = value; }
            }

            public int InitialRenderWidth;
            public NoteSummaryFlags? NoteSummary;
        }
        /// <summary>
        /// Clears the idle signal before queueing, so a waiter on EmptyQueueEvent does not see idle
        /// in between.
        /// </summary>
        public void LoadThumbnailAsync(ThumbnailNoteArgs args)
        {
            _emptyQueueEvent.Reset();
            InternalLoadThumbnailAsync(args);
        }

        public void DeleteThumbnail(int uid)
        {
            DeleteNote(uid);
        }

        public void DeleteThumbnail(Note note)
        {
            if (note != null)
            {
                DeleteNote(note.Uid);
            }
        }

        public void DeleteThumbnails(int[] notes)
        {
            if (notes != null && notes.Length > 0)
            {
                foreach (int uid in notes)
                {
                    DeleteNote(uid);
                }
            }
        }

        public void DeleteThumbnails(IEnumerable<Note> notes)
        {
            if (notes != null)
            {
                foreach (Note note in notes)
                {
                    DeleteThumbnail(note);
                }
            }
        }
    }
}
