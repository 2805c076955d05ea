/*
 * Embeds a native child window driven by a ChromeWrapper inside WPF layout, as the rendering
 * surface for note content in editor, printer or thumbnailer modes. BuildWindowCore creates the
 * child window and the wrapper. After that, loading, sizing, bitmap and metafile capture, and the
 * HtmlLoaded/HtmlLoadFailed events all delegate to the wrapper. Keyboard input reaching WPF is
 * partly forwarded to the native window so that navigation keys and registered ink shortcuts act
 * inside the content. Size messages refit the wrapper to its parent, and destroying the window
 * disposes the wrapper and clears the reference.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Evernote.Common.Logging;
using Evernote.Common.Utils;
using Evernote.Core.Entities;
using Evernote.Core.Helpers;
using Evernote.UI.Controllers;
using Evernote.UI.UIControllers;
using Evernote.UI.Utils;
using Message=System.Windows.Interop.MSG;
using Size = System.Drawing.Size;
using Point = System.Windows.Point;
using Image = System.Drawing.Image;

namespace Evernote.UI.Controls
{
    public class ChromiumHwndHost : HwndHost, IKeyboardInputSink, IThumbnailCreator
    {
        ChromeWrapper _chrome;
        private readonly NoteContentEditorType _noteContentEditorType;
        Note _currentNote;
        /// <summary>
        /// Explicit size used only in Printer mode, set through SetSize; zero means fall back to
        /// 800.
        /// </summary>
        private int _width, _height;
        /// <summary>
        /// Guards TranslateAccelerator against re-entry while a message is being handled; a nested
        /// call returns false straight away.
        /// </summary>
        private bool _processingMessage;
        private ChromeHWNDHostController _controller;
        public void SetSize(int w, int h)
        {
            _width = w;
            _height = h;
        }

        #region IKeyboardInputSink
        /// <summary>
        /// Returning true tells WPF the key was consumed. Only KEYDOWN and SYSKEYDOWN are examined,
        /// and everything else returns false so WPF handles it normally.
        /// </summary>
        public bool TranslateAccelerator(ref Message msg, ModifierKeys modifiers)
        {
            if(_processingMessage)
                return false;
            
            _processingMessage = true;
            try
            {
                var iMsg = msg.message;
                if (iMsg == (int)WinAPI.WinMessages.KEYDOWN || iMsg == (int)WinAPI.WinMessages.SYSKEYDOWN)
                {
                    if (ChromeWrapper == null)
                        return false;

                    var key = NativeControlKeyHelper.GetKey(msg.wParam.ToInt32());

                    // Arrow keys and Tab are always sent to the native window and claimed, which
                    // keeps WPF from also acting on them.
                    switch (key)
                    {
                        case Key.Left:
                        case Key.Right:
                        case Key.Tab:

                        case Key.Up:
                        case Key.Down:
                            {
                                ChromeWrapper.SendMessage(msg.message,msg.wParam, msg.lParam);
                                return true;
                            }
                        default:
                            {
                                // Other keys go to the native window only when the shortcut
                                // controller maps the key and modifiers to a chrome ink command;
                                // otherwise the break leads to returning false.
                                bool isChromeInkCommand = Evernote.UI.UIControllers.ShortcutController.Instance.HasChromeInkCommand(key, modifiers, true);

                                if(isChromeInkCommand)
                                {
                                    ChromeWrapper.SendMessage(msg.message,msg.wParam, msg.lParam);
                                    return true;
                                }
                                 
                            }
                            break;
                    }
                }
            }
            finally
            {
                _processingMessage = false;
            }
            return false;
        }
        
        /// <summary>
        /// Only characters typed with no modifier at all, not even Shift, are forwarded and
        /// claimed; any other character is left to WPF.
        /// </summary>
        public bool TranslateChar(ref Message msg, ModifierKeys modifiers)
        {
            if (ChromeWrapper == null)
                return false;

            if (modifiers == ModifierKeys.None)
            {
                ChromeWrapper.SendMessage(msg.message, msg.wParam, msg.lParam);
                return true;
            }

            return false;
        }
    
        public bool OnMnemonic(ref Message msg, ModifierKeys modifiers)
        {
            return false;
        }

        private string MsgToString(Message msg)
        {
            return string.Format("WM: {0}, wParam: {1}, lParam: {2}, hWnd: {3}", (WinAPI.WinMessages)msg.message, msg.wParam, msg.lParam, msg.hwnd);
        }

        public bool HasFocusWithin()
        {
            return ChromeWrapper != null && ChromeWrapper.IsFocused();
        }

        /// <summary>
        /// Returns the control's rectangle in the owning window's coordinates, from its top-left
        /// corner to the corner at ActualWidth/ActualHeight, which here are this class's
        /// mode-dependent sizes; Rect.Empty when not in a window.
        /// </summary>
        public Rect GetBounds()
        {
            Window wnd = Window.GetWindow(this);

            if (wnd == null)
                return Rect.Empty;

            return new Rect(TranslatePoint(new Point(), wnd), TranslatePoint(new Point(ActualWidth, ActualHeight), wnd));
        }
        #endregion
        public NoteContentEditorType NoteContentEditorType
        {
            get { return _noteContentEditorType; }
        }

        /// <summary>
        /// Resizes the hosting window through SafelyInvoker on this control's Dispatcher, then
        /// resizes the wrapper directly if it exists and is not disposed.
        /// </summary>
        public void SizeTo(int width, int height)
        {
            Action<int, int> action = SetWindowSize;
            SafelyInvoker.Invoke(Dispatcher, false, action, width, height);

            if (_chrome != null && !_chrome.IsDisposed)
            {
                _chrome.SizeTo(width, height);
            }
        }

        /// <summary>
        /// Errors while resizing the window are logged and not rethrown.
        /// </summary>
        private void SetWindowSize(int width, int height)
        {
            try
            {
                Window wnd = Window.GetWindow(this);

                if (wnd != null)
                {
                    wnd.Width = width;
                    wnd.Height = height;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        public bool IsInkCreator
        {
            get
            {
                return false;
            }
        }

        public object Args 
        {
            get;
            set;
        }

        public ChromiumHwndHost(NoteContentEditorType noteContentEditorType)
            : base()
        {
            _noteContentEditorType = noteContentEditorType;
            _controller = new ChromeHWNDHostController(this);
            
        }

        public ChromiumHwndHost()
            : this(NoteContentEditorType.IntegratedEditor)
        {
        }

        public ChromeWrapper ChromeWrapper { get { return _chrome; } }

        /// <summary>
        /// Hides the base property, so this replacement applies only when accessed through this
        /// type, as BuildWindowCore and GetBounds do. Thumbnailer is fixed at 800, Printer uses the
        /// SetSize width (or 800 while it is zero), and other modes use the layout width.
        /// </summary>
        public new double ActualWidth
        {
            get
            {
                if (_noteContentEditorType == NoteContentEditorType.Thumbnailer)
                    return 800d;

                return
                    _noteContentEditorType == NoteContentEditorType.Printer ? 
                    _width == 0 ? 800 : _width : 
                    base.ActualWidth;
            }
        }

        public new double ActualHeight
        {
            get
            {
                if (_noteContentEditorType == NoteContentEditorType.Thumbnailer)
                    return 800d;

                // E.g. Printer after SetSize(0, 600) gives width 800 and height 600.
                return _noteContentEditorType == NoteContentEditorType.Printer ? _height == 0 ? 800 : _height : base.ActualHeight;
            }
        }

        public void FitParent()
        {
            _chrome.FitParent();
        }

        /// <summary>
        /// These accessors reach into the wrapper, so subscribing is only possible after
        /// BuildWindowCore has assigned it.
        /// </summary>
        public event Action HtmlLoaded
        {
            add { _chrome.HtmlLoaded += value; }
            remove { _chrome.HtmlLoaded -= value; }
        }

        public event Action HtmlLoadFailed
        {
            add { _chrome.HtmlLoadFailed += value; }
            remove { _chrome.HtmlLoadFailed -= value; }
        }
        
        public Image GetBitMap(ThumbnailArgs args)
        {
            return _chrome.GetBitMap(args);
        }

        public void GetEmf(Metafile metafile, int width, int height)
        {
            _chrome.GetEmf(metafile, width, height);
        }

        /// <summary>
        /// Clamps the page width to the window width less two horizontal resize borders; e.g. a
        /// window 1000 wide with border 4 and a page 1200 wide gives 992, with the page height
        /// unchanged. Height is never clamped.
        /// </summary>
        public Size GetSize()
        {
            Size ret = _chrome.GetPageRect();
            var window = Window.GetWindow(this);

            if (window != null)
            {
                int sbWidth = SystemInformation.HorizontalResizeBorderThickness*2;
                if (ret.Width > window.Width - sbWidth)
                {
                    return new Size((int) window.Width - sbWidth, ret.Height);
                }
            }

            return ret;
        }
        
        public void LoadHTML(int uid, string s)
        {
            _chrome.LoadHTML(s);
        }

        /// <summary>
        /// The note becomes CurrentNote even when no load happens because the wrapper is missing or
        /// disposed.
        /// </summary>
        public void LoadNote(Note note, System.Windows.Threading.DispatcherPriority priority)
        {
            _currentNote = note;
            if (ChromeWrapper != null && !ChromeWrapper.Disposed)
            {
                ChromeWrapper.DisableCache(true);
                ChromeWrapper.DisableCache(false);
                LoadNoteInternal(note, priority);
            }
        }
        
        public void LoadNote(Note note)
        {
            LoadNote(note, System.Windows.Threading.DispatcherPriority.Normal);
        }

        public bool Disposed { get; protected set; }

        /// <summary>
        /// Marks the host disposed and detaches its controller before the base HwndHost disposal
        /// runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Disposed = true;
            if (_controller != null)
            {
                _controller.ClearControl();
                _controller = null;
            }
            base.Dispose(disposing);
        }

        public Note CurrentNote
        {
            get { return _currentNote; }
        }

        public event Action HandleCreated;
        
        /// <summary>
        /// Creates a plain static child window of the parent, sized from this class's
        /// ActualWidth/ActualHeight so that printer and thumbnailer modes get their fixed sizes,
        /// and wraps it in a ChromeWrapper. A thumbnailer host also registers itself with
        /// ThumbnailController as its image creator. HandleCreated fires after the wrapper exists,
        /// so handlers may use ChromeWrapper.
        /// </summary>
        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            Logger.Instance.Info(string.Format("Creating ChromiumHwndHost. Parent:{0}", hwndParent.Handle));
            const string nullString = null;

            IntPtr chromeWindow = WinAPI.CreateWindowEx(0, "static", nullString,
                WinAPI.WindowStyle.WS_CHILD,
                0, 0, (int)ActualWidth, (int)ActualHeight, hwndParent.Handle, IntPtr.Zero, IntPtr.Zero, 0);
            
            Logger.Instance.Info(string.Format("Creating ChromiumHwndHost. CreateWindowEx succeed. Core:{0}", chromeWindow));
            _chrome = new ChromeWrapper(chromeWindow, Dispatcher, _noteContentEditorType);

            Logger.Instance.Info("Creating ChromiumHwndHost.ChromeWrapper created");
            if(_noteContentEditorType == NoteContentEditorType.Thumbnailer)
                Evernote.UI.Controllers.ThumbnailController.Instance.SetCreator(this, Dispatcher);
            
            if (HandleCreated != null)
                HandleCreated();

            Logger.Instance.Info(string.Format("Creating ChromiumHwndHost. HandleCreated. Parent:{0}", hwndParent.Handle));
            return new HandleRef(null, chromeWindow);
        }
        
        /// <summary>
        /// Serialises loads of real note content; the empty-document path does not take this lock.
        /// </summary>
        private object _syncLoad = new object();

        /// <summary>
        /// A null note loads an empty HTML document instead; any failure is logged and not
        /// rethrown.
        /// </summary>
        private void LoadNoteInternal(Note note, System.Windows.Threading.DispatcherPriority priority)
        {
            try
            {
                if (note != null)
                {
                    lock (_syncLoad)
                    {
                        if(_chrome != null)
                            _chrome.LoadHTML(note.HtmlContent, priority);
                    }
                }
                else
                {
                    if(_chrome != null)
                        _chrome.LoadHTML("<html></html>", priority);
                } 
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }
        /// <summary>
        /// Disposes the wrapper and clears the field; errors are logged so that destruction still
        /// completes.
        /// </summary>
        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            try
            {
                if(ChromeWrapper != null)
                    ChromeWrapper.Dispose();

                _chrome = null;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// On SIZE the wrapper is refitted and the message marked handled; on QUIT the wrapper is
        /// disposed. The base WndProc still runs afterwards in both cases. If anything throws, the
        /// error is logged and the message is reported handled with a zero result.
        /// </summary>
        protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            IntPtr ret;
            try
            {
                switch (msg)
                {
                    case (int)WinAPI.WinMessages.SIZE:
                        if(!_chrome.Disposed)
                        {
                            _chrome.FitParent();
                            handled = true;
                        }
                        break;
                    case (int)WinAPI.WinMessages.QUIT:
                        if(!_chrome.Disposed)
                            _chrome.Dispose();
                        break;
                }

                ret = base.WndProc(hwnd, msg, wParam, lParam, ref handled);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
                handled = true;
                return IntPtr.Zero;
            }
            return ret;
        }
    }
}
