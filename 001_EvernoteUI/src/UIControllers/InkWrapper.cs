/*
 * Wraps a native ink-note control so the rest of the UI can drive it through IBrowserWrapper. The
 * constructor creates the native instance under a static lock, queues the native message loop on
 * the WPF dispatcher, and registers managed callbacks that the native side invokes for load, save,
 * focus and key events. Most public methods check the Disposed flag and then forward to a native
 * entry point, either directly on the caller's thread or through SafelyInvoker on the dispatcher.
 * Dispose and the render and load paths share the _sync lock, so the native instance is not
 * destroyed while another of these calls is running.
 */
#region

using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using Evernote.Core.Base;
using Evernote.UI.Controllers;
using Evernote.Common.Logging;
using Evernote.Common.Utils;
using Evernote.Core.Helpers;
using Evernote.UI.Entities;
using Evernote.UI.Utils;
using Evernote.Core.NativeObjects;

#endregion

namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// Native entry points are called with this as the instance argument. GetPageRectInternal is
    /// the one method that passes the _nativeInstance field instead.
    /// </summary>
    public class InkWrapper : NativeObject, IBrowserWrapper
    {
        /// <summary>
        /// Parent window handle that was given to the constructor.
        /// </summary>
        private readonly IntPtr _hwnd;
        /// <summary>
        /// Window of the native control. It is read once, right after creation and inside the same
        /// _syncInstance lock, and GetInkHwnd returns it.
        /// </summary>
        private readonly IntPtr _inkHwnd;
        /// <summary>
        /// Static lock shared by every wrapper, so only one native control is created at a time.
        /// </summary>
        private static readonly object _syncInstance = new object();
        /// <summary>
        /// Static count of wrappers. The constructor increments it and the first successful Dispose
        /// decrements it.
        /// </summary>
        private static int _shells;
        /// <summary>
        /// Starts signalled because it is constructed with true. htmlLoaded, htmlLoadFailed and the
        /// finally block of GetHtmlInternal signal it again. As an AutoResetEvent it releases one
        /// waiter and then resets.
        /// </summary>
        private readonly AutoResetEvent _loadEvent;
        /// <summary>
        /// True for Printer and Thumbnailer editors. The value is passed to native creation as the
        /// readOnly flag, and it also leaves the content-changed callback unset.
        /// </summary>
        private readonly bool _isNotEditor;
        /// <summary>
        /// Dispatcher on which the message loop runs and to which most public calls are marshalled.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// The delegates handed to native code are kept in readonly fields so they stay reachable
        /// for the wrapper's lifetime. If the garbage collector reclaimed one, the native side
        /// would be left calling a dead function pointer.
        /// </summary>
        private readonly Action _internalHtmlLoaded;
        private readonly Action _internalHtmlLoadFailed;
        private readonly Action _internalContentChanged;
        private readonly Action _internalSetFocus;
        private readonly Action _internalKillFocus;
        private readonly OnKeydownHandler _internalKeydown;
        /// <summary>
        /// Multicast targets behind the public events. The private callbacks invoke them when the
        /// native control reports a change.
        /// </summary>
        private Action _htmlLoadedEvents;
        private Action _htmlLoadFailedEvents;
        private Action _contentChangedEvents;
        private Action<bool> _focusEvents;

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_Create")]
        private static extern IntPtr InkNoteCtrl_Create(IntPtr pENBase, IntPtr hwnd, bool readOnly);

        /// <summary>
        /// Registers the seven native callbacks in this order: loaded, load failed, saved, save
        /// failed, set focus, kill focus, key down.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_SetDelegates")]
        public static extern void InkNoteCtrl_SetDelegates(IntPtr instance, Action onInkLoaded, Action onInkLoadFailed,
            Action onInkSaved, Action onInkSaveFailed, Action onInkSetFocus, Action onInkKillFocus,
            OnKeydownHandler onInkKeyDown);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_GetWindow")]
        private static extern IntPtr InkNoteCtrl_GetWindow(IntPtr instance);

        /// <summary>
        /// Started through BeginInvoke on the dispatcher by the constructor, wrapped in
        /// InkMessageLoopRunner.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_RunMessageLoop")]
        private static extern void InkNoteCtrl_RunMessageLoop(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_Resize")]
        private static extern void InkNoteCtrl_Resize(IntPtr instance, int width, int height);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_ResizeToParent")]
        private static extern void InkNoteCtrl_ResizeToParent(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_LoadNote")]
        private static extern void InkNoteCtrl_LoadNote(IntPtr instance, int uid);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_SaveNote")]
        private static extern void InkNoteCtrl_SaveNote(IntPtr instance, int forceSave);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_GetPageSize")]
        private static extern void InkNoteCtrl_GetPageSize(IntPtr instance, ref int width, ref int height);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_DrawDC")]
        private static extern void InkNoteCtrl_DrawDC(IntPtr instance, IntPtr hdc, int width, int height);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_HighlightWords")]
        private static extern void InkNoteCtrl_HighlightWords(IntPtr instance,
            [MarshalAs(UnmanagedType.LPWStr)] string words);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_RemoveHighlighting")]
        private static extern void InkNoteCtrl_RemoveHighlighting(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_ExecuteCommand")]
        private static extern void InkNoteCtrl_ExecuteCommand(IntPtr instance,
            [MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.LPWStr)] string value);

        /// <summary>
        /// The pen and recognition getters hand back a BSTR through the out pointer. The public
        /// getters turn it into a string with ToStringUniFromBstr.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_GetPenType")]
        private static extern void InkNoteCtrl_GetPenType(IntPtr instance, out IntPtr pType);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_GetPenWidth")]
        private static extern void InkNoteCtrl_GetPenWidth(IntPtr instance, out IntPtr pWidth);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_GetPenColor")]
        private static extern void InkNoteCtrl_GetPenColor(IntPtr instance, out IntPtr pColor);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_GetRecoMode")]
        private static extern void InkNoteCtrl_GetRecoMode(IntPtr instance, out IntPtr pRecoMode);

        /// <summary>
        /// The native function returns a one-byte bool, so the return value is marshalled as I1
        /// instead of the default four-byte BOOL.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_GetReadOnly")]
        [return : MarshalAs(UnmanagedType.I1)]
        private static extern bool InkNoteCtrl_GetReadOnly(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_SetReadOnly")]
        private static extern void InkNoteCtrl_SetReadOnly(IntPtr instance, bool readOnly);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_SetFocus")]
        private static extern void InkNoteCtrl_SetFocus(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_Destroy")]
        private static extern void InkNoteCtrl_Destroy(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNote_GetInkRecoCopyrightString")]
        private static extern void InkNote_GetInkRecoCopyrightString(out IntPtr pCopyright,
            [MarshalAs(UnmanagedType.LPWStr)] string newLine);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_CanUndo")]
        [return : MarshalAs(UnmanagedType.I1)]
        private static extern bool InkNoteCtrl_CanUndo(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_CanRedo")]
        [return : MarshalAs(UnmanagedType.I1)]
        private static extern bool InkNoteCtrl_CanRedo(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNoteCtrl_HasSelection")]
        [return : MarshalAs(UnmanagedType.I1)]
        private static extern bool InkNoteCtrl_HasSelection(IntPtr instance);

        /// <summary>
        /// Guards every Disposed check that is paired with a native call. This stops Dispose from
        /// destroying the native instance while a draw or load is in progress.
        /// </summary>
        private readonly object _sync = new object();

        /// <summary>
        /// The message loop is queued asynchronously, so the constructor does not block on it. The
        /// native instance is then created and its window read inside the static lock. Finally, the
        /// callbacks are stored in fields and registered with the native side.
        /// </summary>
        public InkWrapper(IntPtr parentWindow, Dispatcher dispatcher, NoteContentEditorType type)
        {
            EditorType = type;
            // For example, a Thumbnailer wrapper gets _isNotEditor = true, so its native control
            // is created read-only.
            _isNotEditor = (type == NoteContentEditorType.Printer || type == NoteContentEditorType.Thumbnailer);
            _shells++;
            _dispatcher = dispatcher;
            SafelyInvoker.BeginInvoke(dispatcher, (Action) InkMessageLoopRunner);
            _loadEvent = new AutoResetEvent(true);
            var tmpHwnd = parentWindow;
            _hwnd = parentWindow;
            IntPtr instance;
            lock (_syncInstance)
            {
                instance = InkNoteCtrl_Create(ApplicationController.Instance.Facade.CurrentENBase, tmpHwnd, _isNotEditor);
                _inkHwnd = InkNoteCtrl_GetWindow(instance);
            }
            _nativeInstance = instance;
            _internalHtmlLoaded = htmlLoaded;
            _internalHtmlLoadFailed = htmlLoadFailed;
            if (!_isNotEditor)
            {
                _internalContentChanged = internalContentChanged;
            }

            _internalSetFocus = InkSetFocus;
            _internalKillFocus = InkKillFocus;
            _internalKeydown = InkKeydown;
            // The same content-changed delegate fills both the saved and the save-failed slots, so
            // either outcome raises ContentChanged. For Printer and Thumbnailer wrappers the field
            // was never assigned, so both slots receive null.
            InkNoteCtrl_SetDelegates(instance, _internalHtmlLoaded, _internalHtmlLoadFailed, _internalContentChanged,
                _internalContentChanged, _internalSetFocus, _internalKillFocus, _internalKeydown);
        }

        public IntPtr GetInkHwnd()
        {
            return _inkHwnd;
        }

        public NoteContentEditorType EditorType { get; set; }

        public bool Disposed { get; protected set; }

        #region InternalImplementation

        #region InkUICallbacks

        /// <summary>
        /// Reached on the dispatcher thread through ExecuteCoreCommand.
        /// </summary>
        private void InternalExecuteCommand(string name, string value)
        {
            InkNoteCtrl_ExecuteCommand(this, name, value);
        }

        /// <summary>
        /// Subscriber exceptions are logged rather than allowed to propagate back into the native
        /// caller.
        /// </summary>
        private void internalContentChanged()
        {
            try
            {
                if (null != _contentChangedEvents)
                {
                    _contentChangedEvents();
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        private void InternalRenewCache(string url, byte[] contents)
        {
        }

        /// <summary>
        /// Returns true for any URL, so DropCache reports true whenever the dispatcher call
        /// completes.
        /// </summary>
        private bool InternalDropCache(string cachedUrl)
        {
            return true;
        }
        #endregion

        #region Loading Events

        /// <summary>
        /// The load event is signalled before subscribers run, so a waiter is released even if a
        /// handler throws.
        /// </summary>
        private void htmlLoaded()
        {
            _loadEvent.Set();
            if (null != _htmlLoadedEvents)
            {
                _htmlLoadedEvents();
            }
        }

        private void htmlLoadFailed()
        {
            _loadEvent.Set();
            if (null != _htmlLoadFailedEvents)
            {
                _htmlLoadFailedEvents();
            }
        }

        #endregion

        #region Focus Events

        /// <summary>
        /// OnFocus subscribers receive true here and false from InkKillFocus.
        /// </summary>
        private void InkSetFocus()
        {
            if (null != _focusEvents)
            {
                _focusEvents(true);
            }
        }

        private void InkKillFocus()
        {
            if (null != _focusEvents)
            {
                _focusEvents(false);
            }
        }
        #endregion

        #region Keydown related

        /// <summary>
        /// Translates the native key code and the three modifier flags into WPF Key and
        /// ModifierKeys. It then asks the shortcut controller to handle the key. The result is
        /// written back through the ref parameter, which tells the native side whether the key was
        /// consumed.
        /// </summary>
        private void InkKeydown(int keyCode, bool ctrlKey, bool shiftKey, bool altKey, ref bool handled)
        {
            Key key = NativeControlKeyHelper.GetKey(keyCode);
            ModifierKeys modifierKeys = NativeControlKeyHelper.GetModifierKeys(ctrlKey, shiftKey, altKey);
            handled = ShortcutController.Instance.ChromeInkKeydown(key, modifierKeys, false);
        }
        #endregion

        #endregion

        /// <summary>
        /// Runs on the dispatcher. Any exception from the native loop is logged so it does not
        /// escape into the dispatcher.
        /// </summary>
        private void InkMessageLoopRunner()
        {
            try
            {
                InkNoteCtrl_RunMessageLoop(this);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        #region Internal Implementation

        #region Render Methods

        /// <summary>
        /// Draws the control into a new width-by-height bitmap through the bitmap's HDC, holding
        /// _sync so the control cannot be destroyed mid-draw. If the wrapper is already disposed,
        /// the bitmap comes back blank. If Bitmap rejects the size, for example GetBitMap(0, 100),
        /// the ArgumentException is logged with Width=0 and Height=100 attached, and null is
        /// returned.
        /// </summary>
        private Bitmap GetBitMapInternal(int width, int height)
        {
            Bitmap bitmap = null;
            try
            {
                bitmap = new Bitmap(width, height);
                using (Graphics gdst = Graphics.FromImage(bitmap))
                {
                    IntPtr hdcDest = gdst.GetHdc();

                    lock (_sync)
                    {
                        if (!Disposed)
                        {
                            InkNoteCtrl_DrawDC(this, hdcDest, width, height);
                        }
                    }

                    gdst.ReleaseHdc(hdcDest);
                }
            }
            catch (Exception e)
            {
                e.Data["Width"] = width;
                e.Data["Height"] = height;
                Logger.Instance.Error(e);
            }
            return bitmap;
        }

        #endregion

        #region Printing Methods

        /// <summary>
        /// page_number is not read. The DC is obtained and released at once.
        /// </summary>
        private void PrintInternal(Graphics graphics, int page_number)
        {
            IntPtr hdcDest = graphics.GetHdc();
            // Graphics.GetHdc() locks the destination surface and makes GDI calls
            // illegal on it. Let Html freely make use of system resources by releasing
            // the DC.
            graphics.ReleaseHdc(hdcDest);
        }
        #endregion

        #region Loading Methods

        /// <summary>
        /// The native control loads by uid alone. htmlString only appears in the error log. The
        /// Disposed check and the load share one _sync section, so Dispose cannot run between them.
        /// </summary>
        private void LoadHTMLInternal(int uid, string htmlString)
        {
            try
            {
                lock (_sync)
                {
                    if (Disposed)
                    {
                        return;
                    }
                    InkNoteCtrl_LoadNote(this, uid);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e + "tried to load string: <<<'" + htmlString + "'>>>.");
            }
        }

        #endregion

        #region SearchMethods

        /// <summary>
        /// Highlights the words under _sync and returns false whether or not anything matched.
        /// </summary>
        private bool FindInternal(String find)
        {
            lock (_sync)
            {
                HighlightSearchWords(find);
            }
            return false;
        }

        private void ClearSearchInternal()
        {
            lock (_sync)
            {
                ClearSearchHightlighting();
            }
        }

        /// <summary>
        /// Returns null when the wrapper is disposed or no content pointer is available.
        /// </summary>
        private string GetHtmlInternal()
        {
            try
            {
                lock (_sync)
                {
                    if (Disposed)
                    {
                        return null;
                    }
                    IntPtr pPageContentChars = IntPtr.Zero;
                    IntPtr pReserved = IntPtr.Zero;
                    int pcch = 0;
                    if (pReserved != IntPtr.Zero)
                    {
                        ToStringAnsiFromPtr(pReserved);
                    }
                    if (pPageContentChars == IntPtr.Zero)
                    {
                        return null;
                    }
                    byte[] pageContentBytes;
                    ArrayUtils.CreateArray(pPageContentChars, pcch, out pageContentBytes, true);
                    string result = Encoding.UTF8.GetString(pageContentBytes);
                    return result;
                }
            }
            finally
            {
                // Runs on every exit path, including the early null returns and any exception, so
                // _loadEvent always ends up signalled.
                _loadEvent.Set();
            }
        }

        #endregion

        #endregion

        #region String Marshaling

        private string ToStringAnsiFromPtr(IntPtr ptr)
        {
            return ptr.ToStringAnsiFromCOAlloc();
        }

        private string ToStringUniFromPtr(IntPtr ptr)
        {
            return ptr.ToStringUniFromCOAlloc();
        }
        /// <summary>
        /// Called at the top of the public methods. It throws ObjectDisposedException once Dispose
        /// has set the flag.
        /// </summary>
        private void VerifyDisposed()
        {
            if (Disposed)
            {
                throw new ObjectDisposedException("InkWrapper");
            }
        }
        #endregion

        #region externally-callable methods

        #region Focus

        /// <summary>
        /// Marshals the native focus call synchronously onto the dispatcher. SetFocus, by contrast,
        /// calls native code directly on the caller's thread.
        /// </summary>
        public void SetWebViewFocus()
        {
            VerifyDisposed();
            Action del = InternalSetWebViewFocus;
            SafelyInvoker.Invoke(_dispatcher, del);
        }

        private void InternalSetWebViewFocus()
        {
            InkNoteCtrl_SetFocus(this);
        }

        public void SetFocus()
        {
            VerifyDisposed();
            InkNoteCtrl_SetFocus(this);
        }

        #endregion

        #region Field Accessors
        /// <summary>
        /// Calls native code directly on the caller's thread, without the dispatcher.
        /// </summary>
        public bool GetReadOnly()
        {
            VerifyDisposed();
            bool readonlyResult;
            readonlyResult = InkNoteCtrl_GetReadOnly(this);
            return readonlyResult;
        }

        public void SetReadOnly(bool readOnly)
        {
            VerifyDisposed();
            InkNoteCtrl_SetReadOnly(this, readOnly);
        }

        /// <summary>
        /// The flag is forwarded as an int on the caller's thread.
        /// </summary>
        public void SaveNote(int forseSave)
        {
            VerifyDisposed();
            InkNoteCtrl_SaveNote(this, forseSave);
        }

        /// <summary>
        /// Runs InternalDropCache synchronously on the dispatcher and unboxes its bool result.
        /// </summary>
        public bool DropCache(string resourceUrl)
        {
            VerifyDisposed();
            DropCacheEventHandler del = InternalDropCache;
            return (bool) SafelyInvoker.Invoke(_dispatcher, del, resourceUrl);
        }

        public void ExecuteCoreCommand(string name, string value)
        {
            VerifyDisposed();
            Action<string, string> del = InternalExecuteCommand;
            SafelyInvoker.Invoke(_dispatcher, del, name, value);
        }

        /// <summary>
        /// Does nothing when url is null or empty or contents is null. For example, RenewCache("",
        /// data) returns without dispatching.
        /// </summary>
        public void RenewCache(string url, byte[] contents)
        {
            VerifyDisposed();
            if (!string.IsNullOrEmpty(url) && contents != null)
            {
                Action<string, byte[]> del = InternalRenewCache;
                SafelyInvoker.Invoke(_dispatcher, del, url, contents);
            }
        }

        /// <summary>
        /// Defined as the inverse of GetReadOnly. SetEditable likewise writes the inverted value
        /// through SetReadOnly.
        /// </summary>
        public bool IsEditable()
        {
            return !(GetReadOnly());
        }

        public void SetEditable(bool ediable)
        {
            SetReadOnly(!ediable);
        }
        #endregion

        #region Printing

        public byte[] GetImageContents(String url)
        {
            IntPtr ptr;
            int cnt;
            byte[] result;
            lock (_sync)
            {
                ptr = IntPtr.Zero;
                cnt = 0;
                ArrayUtils.CreateArray(ptr, cnt, out result, false);
            }
            return result;
        }

        private delegate byte[] GetImageHandler(string url);

        /// <summary>
        /// Runs GetImageContents on the dispatcher. The as cast yields null, rather than throwing,
        /// if the result is not a byte array.
        /// </summary>
        public byte[] SafelyGetImageContents(string url)
        {
            VerifyDisposed();
            GetImageHandler del = GetImageContents;
            object result = SafelyInvoker.Invoke(_dispatcher, del, url);
            return result as byte[];
        }

        public void LoadURL(string url)
        {

        }

        /// <summary>
        /// Renders synchronously on the dispatcher and returns the bitmap, or null if rendering
        /// failed.
        /// </summary>
        public Bitmap GetBitMap(int width, int height)
        {
            VerifyDisposed();
            GetBitmapEventHandler del = GetBitMapInternal;
            return (Bitmap) SafelyInvoker.Invoke(_dispatcher, del, width, height);
        }

        /// <summary>
        /// devmode is not read and the method returns 0 in every case.
        /// </summary>
        public int StartPrintSession(IntPtr devmode, Graphics graphics)
        {
            VerifyDisposed();
            IntPtr hdcDest = graphics.GetHdc();
            int result = 0;
            // Graphics.GetHdc() locks the destination surface and makes GDI calls
            // illegal on it. Let Html freely make use of system resources by releasing
            // the DC.
            graphics.ReleaseHdc(hdcDest);
            return result;
        }

        public void EndPrintSession()
        {
        }

        /// <summary>
        /// Forwards to PrintInternal synchronously on the dispatcher.
        /// </summary>
        public void PrintPage(Graphics graphics, int page_number)
        {
            VerifyDisposed();
            PrintContentEventHandler del = PrintInternal;
            SafelyInvoker.Invoke(_dispatcher, del, graphics, page_number);
        }
        #endregion

        #region Loading

        /// <summary>
        /// Resizes the native control to its parent directly on the caller's thread.
        /// </summary>
        public void FitParent()
        {
            VerifyDisposed();
            InkNoteCtrl_ResizeToParent(this);
        }

        /// <summary>
        /// Queues the load with BeginInvoke at the given priority and returns before loading
        /// starts. Completion is reported later through HtmlLoaded or HtmlLoadFailed.
        /// </summary>
        public void LoadHTML(int uid, String s, DispatcherPriority priority)
        {
            VerifyDisposed();
            Action<int, string> load = LoadHTMLInternal;
            SafelyInvoker.BeginInvoke(_dispatcher, load, priority, uid, s);
        }

        public void LoadHTML(int uid, String s)
        {
            LoadHTML(uid, s, DispatcherPriority.Normal);
        }

        #endregion

        #region Lifecycle

        /// <summary>
        /// Idempotent: the first call sets Disposed, destroys the native instance, decrements the
        /// shared count and disposes the base, all under _sync. Later calls return at once. Calls
        /// waiting on _sync afterwards see Disposed and skip their native work. Exceptions are
        /// logged, not rethrown.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                lock (_sync)
                {
                    if (Disposed)
                    {
                        return;
                    }
                    Disposed = true;
                    InkNoteCtrl_Destroy(this);
                    _shells--;
                    var shells = _shells;
                    base.Dispose();
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }
        #endregion

        #region Searching

        /// <summary>
        /// Synchronous on the dispatcher. With FindInternal as shown, the result is false.
        /// </summary>
        public bool Find(string findStr)
        {
            VerifyDisposed();
            FindEventHandler del = FindInternal;
            return (bool)SafelyInvoker.Invoke(_dispatcher, del, findStr);
        }

        /// <summary>
        /// Synchronous on the dispatcher. The as cast turns a non-string result into null.
        /// </summary>
        public string GetHtml()
        {
            VerifyDisposed();
            return SafelyInvoker.Invoke(_dispatcher, (GetHtmlEventHandler) GetHtmlInternal) as string;
        }

        public void ClearSearch()
        {
            VerifyDisposed();
            Action del = ClearSearchInternal;
            SafelyInvoker.Invoke(_dispatcher, del);
        }

        #endregion

        #region Commands

        public event Action HtmlLoaded
        {
            // Can not definitively note in what thread this happens in ShellHtml version
            // Events could be happening on multiple threads simultaneously
            add { lock (this) { _htmlLoadedEvents += value; } }
            remove { lock (this) { _htmlLoadedEvents -= value; } }
        }

        public event Action HtmlLoadFailed
        {
            // Can not definitively note in what thread this happens in ShellHtml version
            // Events could be happening on multiple threads simultaneously
            add { lock (this) { _htmlLoadFailedEvents += value; } }
            remove { lock (this) { _htmlLoadFailedEvents -= value; } }
        }

        public event Action ContentChanged
        {
            // Can not definitively note in what thread this happens in ShellHtml version
            // Events could be happening on multiple threads simultaneously
            add { lock (this) { _contentChangedEvents += value; } }
            remove { lock (this) { _contentChangedEvents -= value; } }
        }

        /// <summary>
        /// Receives true when the native control gains focus and false when it loses it.
        /// </summary>
        public event Action<bool> OnFocus
        {
            add { lock (this) { _focusEvents += value; } }
            remove { lock (this) { _focusEvents -= value; } }
        }

        public void ModifyHref(string href, string content, string style)
        {
        }

        /// <summary>
        /// Sends the enum member's name as the command string, with a null value sent as an empty
        /// string. Any failure, including ObjectDisposedException from VerifyDisposed, is logged
        /// with Command and Value attached instead of being thrown.
        /// </summary>
        public void ExecuteCommand(InkCommands name, string value)
        {
            try
            {
                VerifyDisposed();
                ExecuteCoreCommand(name.ToString(), value ?? "");
            }
            catch (Exception e)
            {
                e.Data["Command"] = name.ToString();
                e.Data["Value"] = value;
                Logger.Instance.Error(e);
            }
        }

        #endregion

        #region ContentHandling

        //Is not supported by our control.
        public string GetPlainText(int maxChars)
        {
            VerifyDisposed();
            GetTextEventHandler del = GetPlainTextInternal;
            return (string) SafelyInvoker.Invoke(_dispatcher, del, maxChars);
        }

        //Is not implemented
        public void PerformRenewCache(RenewCacheReason reason)
        {
            VerifyDisposed();
            Action<RenewCacheReason> del = PerformRenewCacheInternal;
            SafelyInvoker.Invoke(_dispatcher, del, reason);
        }
        //Is not implemented
        public void ReplaceLinkWithText(string href, string text)
        {
            VerifyDisposed();
            Action<string, string> del = ReplaceLinkWithTextInternal;
            SafelyInvoker.Invoke(_dispatcher, del, href, text);
        }

        private string GetPlainTextInternal(int maxChars)
        {
            var a = IntPtr.Zero;
            return ToStringUniFromPtr(a);
        }

        private void PerformRenewCacheInternal(RenewCacheReason reason)
        {
        }

        public void ReplaceLinkWithTextInternal(string href, string text)
        {

        }
        #endregion
        #region Misc

        /// <summary>
        /// width and height start at 0, so a failing native call yields a 0-by-0 Size.
        /// </summary>
        private Size GetPageRectInternal()
        {
            int width = 0, height = 0;
            try
            {
                InkNoteCtrl_GetPageSize(_nativeInstance, ref width, ref height);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
            return new Size(width, height);
        }

        /// <summary>
        /// Runs on the dispatcher. Any exception, including use after Dispose, is logged and
        /// Size.Empty is returned.
        /// </summary>
        public Size GetPageRect()
        {
            try
            {
                VerifyDisposed();
                GetPageBoundsHandler del = GetPageRectInternal;
                return (Size) SafelyInvoker.Invoke(_dispatcher, del);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
                return Size.Empty;
            }
        }

        /// <summary>
        /// On a disposed wrapper, VerifyDisposed throws inside the try, so the exception is logged
        /// instead of reaching the caller.
        /// </summary>
        public void SizeTo(int width, int height)
        {
            try
            {
                VerifyDisposed();
                if (!Disposed)
                {
                    Action<int, int> del = SizeToInternal;
                    SafelyInvoker.Invoke(_dispatcher, del, width, height);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        private void SizeToInternal(int width, int height)
        {
            InkNoteCtrl_Resize(this, width, height);
        }

        /// <summary>
        /// Calls native code on the current thread. FindInternal calls it on the dispatcher while
        /// holding _sync.
        /// </summary>
        public void HighlightSearchWords(string words)
        {
            VerifyDisposed();
            InkNoteCtrl_HighlightWords(this, words);
        }

        public void ClearSearchHightlighting()
        {
            VerifyDisposed();
            InkNoteCtrl_RemoveHighlighting(this);
        }

        /// <summary>
        /// Converts the BSTR returned through the out pointer into a managed string.
        /// </summary>
        public string GetPenType()
        {
            VerifyDisposed();
            IntPtr bstrPenType;
            InkNoteCtrl_GetPenType(this, out bstrPenType);
            return bstrPenType.ToStringUniFromBstr();
        }

        public string GetPenWidth()
        {
            VerifyDisposed();
            IntPtr bstrPenWidth;
            InkNoteCtrl_GetPenWidth(this, out bstrPenWidth);
            return bstrPenWidth.ToStringUniFromBstr();
        }

        public string GetPenColor()
        {
            VerifyDisposed();
            IntPtr bstrPenColor;
            InkNoteCtrl_GetPenColor(this, out bstrPenColor);
            return bstrPenColor.ToStringUniFromBstr();
        }

        public string GetRecoMode()
        {
            VerifyDisposed();
            IntPtr bstrRecoMode;
            InkNoteCtrl_GetRecoMode(this, out bstrRecoMode);
            return bstrRecoMode.ToStringUniFromBstr();
        }

        /// <summary>
        /// Queried directly on the caller's thread. CanRedo and HasSelection follow the same
        /// pattern.
        /// </summary>
        public bool CanUndo()
        {
            VerifyDisposed();
            return InkNoteCtrl_CanUndo(this);
        }

        public bool CanRedo()
        {
            VerifyDisposed();
            return InkNoteCtrl_CanRedo(this);
        }

        public bool HasSelection()
        {
            VerifyDisposed();
            return InkNoteCtrl_HasSelection(this);
        }

        public static string GetInkRecoCopyrightString()
        {
            // Uses "\n\r" as the default separator, which is line feed followed by carriage
            // return.
            return GetInkRecoCopyrightString("\n\r");
        }

        public static string GetInkRecoCopyrightString(string newLine)
        {
            IntPtr pbstrCopyright;
            InkNote_GetInkRecoCopyrightString(out pbstrCopyright, newLine);
            return pbstrCopyright.ToStringUniFromBstr();
        }
        #endregion
        #endregion

        #region Delegates

        /// <summary>
        /// Typed delegates let SafelyInvoker.Invoke carry arguments and a return value back from
        /// the dispatcher thread.
        /// </summary>
        private delegate bool DropCacheEventHandler(string resource);

        private delegate bool FindEventHandler(string find);

        private delegate Bitmap GetBitmapEventHandler(int width, int height);

        private delegate string GetHtmlEventHandler();

        private delegate Size GetPageBoundsHandler();

        private delegate void PrintContentEventHandler(Graphics graphics, int n);

        private delegate string GetTextEventHandler(int maxChars);

        /// <summary>
        /// Signature of the native key-down callback. Each bool is a single byte, and handled is
        /// passed by reference so InkKeydown can write the decision back.
        /// </summary>
        public delegate void OnKeydownHandler(int keyCode, [MarshalAs(UnmanagedType.I1)] bool ctrlKey, [MarshalAs(UnmanagedType.I1)] bool shiftKey, [MarshalAs(UnmanagedType.I1)] bool altKey,
            [MarshalAs(UnmanagedType.I1)] ref bool handled);

        #endregion
    }
}
