using System;
using System.Windows;
using Evernote.Common.Logging;
using Evernote.Common.Utils;
using Evernote.Core.Entities;
using Evernote.UI.Controllers;
using Evernote.UI.Controls;
using Evernote.UI.Entities;

namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// The text note's editor, the twin of InkController for ink notes: it hosts the native
    /// browser (ChromiumHwndHost and its ChromeWrapper) in a ChromeControl, loads a note's content
    /// into it, runs the editor commands, tracks changes and hands the content back for saving;
    /// encrypted blocks go through its ChromeEncryptionController.
    /// </summary>
    public class ChromeController : BaseController<ChromeControl>, INoteContentEditor
    {
        private readonly object _syncObject = new object();

        private NoteContentEditorType _editorType;
        private ChromiumHwndHost _chromiumHwndHost;
        private object _commitLock;
        private bool _hasChanges;

        #region Constructors

        public ChromeController(ChromeControl control, NoteContentEditorType type) : base(control)
        {
            _editorType = type;
            ChromeEncryptionController = new ChromeEncryptionController(control);
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised once the browser's window and wrapper exist.
        /// </summary>
        public event Action ChromeControlLoaded;

        /// <summary>
        /// Raised when the browser loses the keyboard focus.
        /// </summary>
        public event Action ChromeFocusLost;

        /// <summary>
        /// Raised with this controller and the new wrapper when the browser's wrapper is created.
        /// </summary>
        public event Action<ChromeController, ChromeWrapper> ChromeWrapperCreated;

        /// <summary>
        /// Raised with an address of the program's own scheme that the page asked for.
        /// </summary>
        public event Action<string> CustomUriReceived;

        /// <summary>
        /// Raised with an address and its cookies when the page opens a new window; a handler
        /// returns true when it opened the window itself.
        /// </summary>
        public event Func<string, string, bool> NewWindowOpen;

        public event Action DataLoaded
        {
            add
            {
                if (ChromeWrapper != null)
                {
                    ChromeWrapper.HtmlLoaded += value;
                }
            }
            remove
            {
                if (ChromeWrapper != null)
                {
                    ChromeWrapper.HtmlLoaded -= value;
                }
            }
        }

        #endregion

        #region Properties

        public ChromiumHwndHost ChromiumHwndHost
        {
            get { return _chromiumHwndHost; }
        }

        public ChromeWrapper ChromeWrapper
        {
            get { return _chromiumHwndHost != null ? _chromiumHwndHost.ChromeWrapper : null; }
        }

        public ChromeEncryptionController ChromeEncryptionController { get; private set; }

        public NoteContentEditorType EditorType
        {
            get { return _editorType; }
            set { _editorType = value; }
        }

        public Note CurrentNote { get; set; }

        /// <summary>
        /// True once the note's content has finished loading into the browser.
        /// </summary>
        public bool IsContentLoaded { get; private set; }

        public bool HasChanges
        {
            get
            {
                lock (_syncObject)
                {
                    return _hasChanges;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _hasChanges = value;
                }
            }
        }

        public bool IsPreviousFocusedChrome { get; set; }

        public bool IsFocused
        {
            get { return ChromeWrapper != null && ChromeWrapper.IsFocused(); }
        }

        public IBrowserWrapper Tag
        {
            get { return ChromeWrapper; }
        }

        public bool IsInkEditor
        {
            get { return false; }
        }

        public bool IsNoteEditor
        {
            get { return true; }
        }

        public bool IsContentEditable
        {
            get
            {
                if (ChromeWrapper == null || ChromeWrapper.Disposed)
                {
                    return false;
                }

                return ChromeWrapper.IsEditable();
            }
            set
            {
                if (ChromeWrapper != null && !ChromeWrapper.Disposed)
                {
                    ChromeWrapper.SetEditable(value);
                }
            }
        }

        public bool ShowEncryptionText
        {
            get { throw new NotImplementedException("ROUND2B"); }
        }

        public double EditorWidth
        {
            get { return _chromiumHwndHost.Width; }
            set { _chromiumHwndHost.Width = value; }
        }

        protected object CommitLock
        {
            get
            {
                if (_commitLock == null)
                    _commitLock = new object();

                return _commitLock;
            }
        }

        #endregion

        #region Loading

        /// <summary>
        /// Creates the browser's window host and places it in the control: as its content for
        /// the editors, as a visual child only for the hidden printer and thumbnailer.
        /// </summary>
        public void ParentLoaded()
        {
            _chromiumHwndHost = new ChromiumHwndHost(_editorType);
            _chromiumHwndHost.HandleCreated += _chromiumHwndHost_HandleCreated;
            if (_editorType == NoteContentEditorType.Printer || _editorType == NoteContentEditorType.Thumbnailer)
            {
                _control.AddVisualChild(_chromiumHwndHost);
            }
            else
            {
                _control.Content = _chromiumHwndHost;
            }
        }

        /// <summary>
        /// The browser's window exists: wires the wrapper's events, creates the context menu
        /// controller, raises ChromeWrapperCreated and ChromeControlLoaded, and loads a note set
        /// before the window existed.
        /// </summary>
        private void _chromiumHwndHost_HandleCreated()
        {
            throw new NotImplementedException("ROUND2B");
        }

        public void SetContent(Note note)
        {
            throw new NotImplementedException("ROUND2B");
        }

        public void LoadUrl(string url)
        {
            throw new NotImplementedException("ROUND2B");
        }

        /// <summary>
        /// Deletes the note content.
        /// </summary>
        public void Clear()
        {
            ChromeWrapper.LoadHTML(string.Empty);
        }

        public string GetContent()
        {
            throw new NotImplementedException("ROUND2B");
        }

        public void SetLockObject(object sync)
        {
            _commitLock = sync;
        }

        public void SaveNote()
        {
            throw new NotImplementedException("ROUND2B");
        }

        public void RefreshNoteImages()
        {
            throw new NotImplementedException("ROUND2B");
        }

        public byte[] GetResourceContents(string url)
        {
            throw new NotImplementedException("ROUND2B");
        }

        /// <summary>
        /// Turns the encrypted blocks of pasted or dropped HTML into the note's crypted contents
        /// and returns the HTML to normalize.
        /// </summary>
        public static string ProcessEncryptedData(HtmlPackageData data, string html, Note note)
        {
            throw new NotImplementedException("ROUND2B");
        }

        #endregion

        #region Commands

        public object ExecuteCommand(string command, string value)
        {
            // Enum.Parse throws for a name that is not an EditorCommands member.
            return ExecuteCommand((EditorCommands)Enum.Parse(typeof(EditorCommands), command), value);
        }

        public object ExecuteCommand(EditorCommands command, string value)
        {
            throw new NotImplementedException("ROUND2B");
        }

        public bool HighlightSearch(bool clearPrevious, bool? forward)
        {
            throw new NotImplementedException("ROUND2B");
        }

        public bool HighlightSearch(string[] terms, bool clearPrevious, bool? forward)
        {
            throw new NotImplementedException("ROUND2B");
        }

        public bool CanUndo()
        {
            return ChromeWrapper.CanUndo();
        }

        public bool CanRedo()
        {
            return ChromeWrapper.CanRedo();
        }

        public bool SupportPaste(IDataObject dataObject)
        {
            throw new NotImplementedException("ROUND2B");
        }

        public bool IndentDisabled()
        {
            throw new NotImplementedException("ROUND2B");
        }

        public bool LinkEnabled(HtmlLinkHelper? linkHelper)
        {
            throw new NotImplementedException("ROUND2B");
        }

        public SelectionStyle? GetCurrentSelectionStyle()
        {
            if (ChromeWrapper == null || ChromeWrapper.Disposed)
            {
                return null;
            }
            return ChromeWrapper.GetSelectionStyle();
        }

        public string GetSelectedText()
        {
            return ChromeWrapper.GetSelectedText();
        }

        public string GetSelectedNodeTag()
        {
            return ChromeWrapper.GetSelectedNodeTag();
        }

        public string GetLinkContent()
        {
            return ChromeWrapper.GetLinkContent();
        }

        /// <summary>
        /// Opens the resource the address names in an external editor.
        /// </summary>
        public void EditResource(string resourceUrl)
        {
            InkController.EditResource(resourceUrl);
        }

        public void EditResource(string resourceUrl, string openWithFormat)
        {
            InkController.EditResource(resourceUrl, openWithFormat);
        }

        public void HidePdfToolTip()
        {
            throw new NotImplementedException("ROUND2B");
        }

        #endregion

        #region Focus and view

        public void Focus()
        {
            throw new NotImplementedException("ROUND2B");
        }

        public void ActivatePreviouslyFocusedChrome()
        {
            throw new NotImplementedException("ROUND2B");
        }

        public void SetVisibility(bool isVisible)
        {
            Action<bool> visAction = InternalSetVisibility;
            Invoke(visAction, isVisible);
        }

        private void InternalSetVisibility(bool isVisible)
        {
            StylableChromeControl scc = _control.GetStylableChromeControl();
            if (scc != null)
            {
                Visibility newvis = isVisible ? Visibility.Visible : Visibility.Collapsed;
                scc.Visibility = newvis;

                if (scc.Parent != null)
                {
                    FrameworkElement fe = (FrameworkElement)scc.Parent;
                    fe.Visibility = newvis;
                }
            }
        }

        public Rect GetBounds()
        {
            if (_chromiumHwndHost == null || Disposed || IsShuttingDown)
            {
                return Rect.Empty;
            }

            return _chromiumHwndHost.GetBounds();
        }

        public void ScrollContents(int dx, int dy)
        {
            if (Disposed || ChromeWrapper == null || ChromeWrapper.Disposed || IsShuttingDown)
            {
                return;
            }
            // As in the ink editor: one notch of the wheel per call, its sign from dy.
            if (dy != 0)
            {
                IntPtr wParam = new IntPtr(WinAPI.MakeLong(0, System.Windows.Forms.SystemInformation.MouseWheelScrollDelta / 12 * (dy > 0 ? 1 : -1)));
                SendMessage(WinAPI.WM_MOUSEWHEEL, wParam, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Sends a message to the browser window.
        /// </summary>
        public IntPtr SendMessage(uint message, IntPtr wParam, IntPtr lParam)
        {
            if (Disposed || ChromeWrapper == null || ChromeWrapper.Disposed || IsShuttingDown)
            {
                return IntPtr.Zero;
            }
            return ChromeWrapper.SendMessage((int)message, wParam, lParam);
        }

        #endregion

        #region Dispose

        public override void Dispose()
        {
            if (_chromiumHwndHost != null)
            {
                _chromiumHwndHost.Dispose();
            }
            base.Dispose();
        }

        #endregion
    }
}
