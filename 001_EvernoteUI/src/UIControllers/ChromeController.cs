using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Evernote.Common.Logging;
using Evernote.Common.Utils;
using Evernote.Core.Entities;
using Evernote.Core.NativeObjects.PDFView;
using Evernote.UI.Controllers;
using Evernote.UI.Controls;
using Evernote.UI.Entities;
using IComDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;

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
            get { return CurrentNote != null && CurrentNote.DecryptedRegion != null && CurrentNote.DecryptedRegion.ShowEncryptedText; }
        }

        public double EditorWidth
        {
            get { return _chromiumHwndHost.Width; }
            set { _chromiumHwndHost.Width = value; }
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
            try
            {
                ChromeWrapper wrapper = ChromeWrapper;
                wrapper.HtmlLoaded += ChromeWrapper_HtmlLoaded;
                wrapper.OnFocus += ChromeWrapper_OnFocus;
                wrapper.OnNavigation += ChromeWrapper_OnNavigation;
                wrapper.NewWindowOpen += ChromeWrapper_NewWindowOpen;
                wrapper.RenewCacheRequested += ChromeWrapper_RenewCacheRequested;
                if (IsNoteEditorType)
                {
                    wrapper.ContentChanged += ChromeWrapper_ContentChanged;
                    wrapper.GetNewFontSize += ChromeWrapper_GetNewFontSize;
                    wrapper.SpellCheck += ChromeWrapper_SpellCheck;
                    wrapper.CorrectWord += ChromeWrapper_CorrectWord;
                    wrapper.Paste += ChromeWrapper_Paste;
                    wrapper.DragEnterOrOver += ChromeWrapper_DragEnterOrOver;
                    wrapper.DragLeave += ChromeWrapper_DragLeave;
                    wrapper.Drop += ChromeWrapper_Drop;
                    wrapper.DragItemContents += ChromeWrapper_DragItemContents;

                    // The context menu subscribes to the wrapper itself; its encryption commands
                    // go to this editor's encryption controller.
                    _contextMenuController = new ChromeContextMenuController(_control, this);
                    _contextMenuController.Encrypt += ChromeEncryptionController.Encrypt;
                    _contextMenuController.Decrypt += ChromeEncryptionController.Decrypt;
                    _contextMenuController.EncryptionHrefChanged += ChromeEncryptionController.SetCurrentEncryptionSrc;
                }

                // The window may be built while the control is still being loaded, before the
                // toolbar and the browser dialogs have subscribed in their own Loaded handlers, so
                // the events are raised once the dispatcher is done with that.
                BeginInvoke(new Action(OnChromeWrapperCreated));
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private ChromeContextMenuController _contextMenuController;

        /// <summary>
        /// The editor's context menu; null for an editor that is no note editor.
        /// </summary>
        internal ChromeContextMenuController ContextMenuController
        {
            get { return _contextMenuController; }
        }
        private bool _loadInitialized;
        private string _pendingUrl;

        /// <summary>
        /// The integrated editor and the note dialogs' editors; not the printer, the thumbnailer
        /// or a web page's browser.
        /// </summary>
        private bool IsNoteEditorType
        {
            get { return _editorType == NoteContentEditorType.IntegratedEditor || _editorType == NoteContentEditorType.EditorDialog; }
        }

        private void OnChromeWrapperCreated()
        {
            try
            {
                if (Disposed || ChromeWrapper == null)
                {
                    return;
                }

                if (ChromeWrapperCreated != null)
                {
                    ChromeWrapperCreated(this, ChromeWrapper);
                }

                if (ChromeControlLoaded != null)
                {
                    ChromeControlLoaded();
                }

                // An address or a note given before the window existed is loaded now.
                if (_pendingUrl != null)
                {
                    string url = _pendingUrl;
                    _pendingUrl = null;
                    ChromeWrapper.LoadURL(url);
                }
                else if (!_loadInitialized && IsNoteEditorType)
                {
                    SetContent(CurrentNote);
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private void ChromeWrapper_HtmlLoaded()
        {
            IsContentLoaded = true;
            if (IsNoteEditorType)
            {
                HighlightSearch(true, true);
            }
        }

        private void ChromeWrapper_ContentChanged()
        {
            HasChanges = true;

            NoteViewController noteView = GetNoteViewController();
            if (noteView != null)
            {
                noteView.SetUndoRedoButtons(false);
            }
        }

        /// <summary>
        /// The note view whose text editor this is; null for the other editors.
        /// </summary>
        private NoteViewController GetNoteViewController()
        {
            List<NoteViewController> views = ExistingControllers.Instance.GetControllers<NoteViewController>();
            return views == null ? null : views.FirstOrDefault(v => v.Control != null && v.ChromeController == this);
        }

        /// <summary>
        /// The browser window got the focus: the keyboard focus follows it, so the program's keys
        /// reach the editor, and the editor counts as the last focused. Losing it raises
        /// ChromeFocusLost, on which the note view saves.
        /// </summary>
        private void ChromeWrapper_OnFocus(bool focused)
        {
            if (focused)
            {
                IsPreviousFocusedChrome = true;
                if (!_chromiumHwndHost.IsKeyboardFocused)
                {
                    Keyboard.Focus(_chromiumHwndHost);
                }
            }
            else if (ChromeFocusLost != null)
            {
                ChromeFocusLost();
            }
        }

        /// <summary>
        /// Addresses of the program's own scheme (native:...) go to CustomUriReceived. A click on a
        /// PDF page's previous or next arrow (drawn by PDFPreviewRenderer) turns the page, as the
        /// context menu does; the arrows of the first and last pages are disabled.
        /// </summary>
        private void ChromeWrapper_OnNavigation(string nodeName, ref string url, int clickCount, int x, int y,
            int elementWidth, int elementHeight, IntPtr element)
        {
            if (url != null && url.StartsWith("native:", StringComparison.OrdinalIgnoreCase) && CustomUriReceived != null)
            {
                CustomUriReceived(url);
            }
            else if (_contextMenuController != null && Resource.IsPdf(url))
            {
                int index, page;
                PDFDocument document = Facade.PDFDocumentManager.Get(Resource.GetResourceIdFromUrl(url, out index, out page));
                PDFPreviewRenderer.HitTestResult hit = document == null ? PDFPreviewRenderer.HitTestResult.Nowhere
                    : new PDFPreviewRenderer(document).HitTest(_chromiumHwndHost, x, y, elementWidth, elementHeight, document.PageCount);
                if (hit == PDFPreviewRenderer.HitTestResult.PrevPageIcon && page > 0 ||
                    hit == PDFPreviewRenderer.HitTestResult.NextPageIcon && page < document.PageCount - 1)
                {
                    _contextMenuController.SetPdfPage(url, hit == PDFPreviewRenderer.HitTestResult.NextPageIcon);
                }
            }
        }

        private bool ChromeWrapper_NewWindowOpen(string url, string cookie)
        {
            Func<string, string, bool> handlers = NewWindowOpen;
            return handlers != null && handlers(url, cookie);
        }

        /// <summary>
        /// A page of a PDF in the note (en-resource://database/12:0.page2.pdf) is drawn by
        /// PDFPreviewRenderer at the editor's width, from the document opened once from the
        /// resource's data; other resources are left to the browser.
        /// </summary>
        private bool ChromeWrapper_RenewCacheRequested(string resourceUrl, RenewCacheReason reason, int chromeWidth, int chromeHeight,
            ref bool isAsync, ref byte[] contents)
        {
            int index, page;
            int uid = Resource.GetResourceIdFromUrl(resourceUrl, out index, out page);
            if (uid <= 0 || !Resource.IsPdf(resourceUrl))
            {
                return false;
            }

            PDFDocument document = Facade.PDFDocumentManager.Get(uid) ?? Facade.PDFDocumentManager.Open(uid, Facade.ResourceManager.GetResourceData(uid));
            new PDFPreviewRenderer(document).RenderPreviewImage(Math.Max(page, 0), document.PageCount, _chromiumHwndHost, 0, 0, 0, 0, out contents);
            return true;
        }

        /// <summary>
        /// Larger (dir 0) or smaller font: the next of the program's font sizes above or below the
        /// current one, e.g. "14pt" gives "18pt" and "13pt" gives "12pt"; the size stays at the
        /// ends of the list and when it cannot be read.
        /// </summary>
        private void ChromeWrapper_GetNewFontSize(string oldValue, out string newValue, int dir)
        {
            newValue = oldValue;
            if (string.IsNullOrEmpty(oldValue))
            {
                return;
            }

            FontSizes fontSizes = AppCommands.Instance.FontSizes;
            FontSize current = fontSizes.GetFontSize(oldValue, FontSizes.RetValue.Exact);
            if (current == null)
            {
                return;
            }

            FontSize next = dir == 0
                ? fontSizes.FirstOrDefault(size => size.Pt > current.Pt)
                : fontSizes.LastOrDefault(size => size.Pt < current.Pt);
            if (next != null)
            {
                newValue = fontSizes.GetChromeFontSize(next);
            }
        }

        /// <summary>
        /// Set by a manual check that stopped on a misspelled word (see ExecuteCommand).
        /// </summary>
        private bool _misspellingFound;

        /// <summary>
        /// Marks the word when no active dictionary knows it: while typing only when checking as
        /// you type is on; in a manual check (the spelling dialog open) the word goes to the dialog
        /// with its suggestions and the check stops there, unless the dialog ignores it.
        /// </summary>
        private void ChromeWrapper_SpellCheck(string word, ref int misspellPos, ref int misspellLength, bool manualExecution,
            ref bool stopExecution)
        {
            if (string.IsNullOrEmpty(word) || (!manualExecution && !SpellCheckController.EnableCheckSpellingAsYouType))
            {
                return;
            }

            string core = word.Trim();
            CheckSpellingDialogController dialog = manualExecution ? CheckSpellingDialogController.CurrentController : null;
            if (core.Length == 0 || (dialog != null && dialog.IgnoreList.Contains(core))
                || SpellCheckController.Instance.CrossLanguageSpellCheck(core))
            {
                return;
            }

            misspellPos = word.IndexOf(core, StringComparison.Ordinal);
            misspellLength = core.Length;
            if (dialog != null)
            {
                _misspellingFound = true;
                stopExecution = true;
                dialog.SetMisspelledWord(core);
            }
        }

        /// <summary>
        /// The word the spelling dialog chose to put in place of the misspelled one.
        /// </summary>
        private bool ChromeWrapper_CorrectWord(string misspelledWord, out string correctWord, ref bool stopExecution)
        {
            correctWord = null;
            CheckSpellingDialogController dialog = CheckSpellingDialogController.CurrentController;
            if (dialog == null || dialog.DialogResult != CheckSpellingDialogResult.Replace
                || misspelledWord == null || dialog.CurrentMisspelledWord != misspelledWord.Trim() || string.IsNullOrEmpty(dialog.WordToReplace))
            {
                return false;
            }

            correctWord = dialog.WordToReplace;
            return true;
        }

        /// <summary>
        /// Files, Outlook attachments, pictures without text and the program's own clipboard
        /// package are pasted through NoteDragDropController, as resources and encrypted parts of
        /// the note; the browser pastes the rest itself.
        /// </summary>
        private void ChromeWrapper_Paste(string[] files, ref bool stopExecution)
        {
            IDataObject dataObject = files != null && files.Length > 0
                ? new DataObject(DataFormats.FileDrop, files)
                : Clipboard.GetDataObject();
            if (dataObject != null && (IsNoteDragDropData(dataObject) || dataObject.GetDataPresent(HtmlPackageData.CF_FORMAT))
                && InsertData(dataObject))
            {
                stopExecution = true;
            }
        }

        private static bool IsNoteDragDropData(IDataObject dataObject)
        {
            return dataObject.GetDataPresent(DataFormats.FileDrop) || OLDataObject.SupportsDropPaste(dataObject)
                || (NoteDragDropController.SupportPasteDrop(dataObject, NoteDragDropController.DataFormatType.KeyImageDataFormats)
                    && !NoteDragDropController.SupportPasteDrop(dataObject, NoteDragDropController.DataFormatType.KeyAllTextDataFormats));
        }

        /// <summary>
        /// Puts the data at the caret as NoteDragDropController makes it into a note: files and
        /// pictures become resources of the note, text and HTML its content. False when nothing
        /// came of it.
        /// </summary>
        public bool InsertData(IDataObject dataObject)
        {
            string html = PrepareHtmlToInsert(dataObject, false);
            if (string.IsNullOrEmpty(html))
            {
                return false;
            }

            // Run after the browser's own callback (such as the paste) has returned.
            BeginInvoke(new Func<EditorCommands, string, object>(ExecuteCommand), EditorCommands.InsertHTML, html);
            return true;
        }

        /// <summary>
        /// Builds the HTML of the data in a note of the same id, so that the resources it creates
        /// are stored with the shown note in one transaction, then adds those resources and any
        /// encrypted parts to the shown note. Null when there is no note or nothing came of it.
        /// </summary>
        private string PrepareHtmlToInsert(IDataObject dataObject, bool isDragDrop)
        {
            Note note = CurrentNote;
            if (note == null || dataObject == null || note.IsDeletedNote)
            {
                return null;
            }

            var part = new Note(note.Uid) { NotebookID = note.NotebookID };
            // The note's own encrypted parts keep their numbers taken.
            part.CryptedContents.AddRange(note.CryptedContents);
            Transaction tran = Facade.TransactionManager.CreateTransaction();
            try
            {
                if (!NoteDragDropController.PrepareNoteFromDataObject(ref part, ref tran, dataObject, isDragDrop)
                    || part == null || string.IsNullOrEmpty(part.HtmlContent))
                {
                    tran.Cancel();
                    return null;
                }
                tran.Commit();
            }
            finally
            {
                if (tran != null)
                {
                    tran.Dispose();
                }
            }

            note.Resources.AddRange(part.Resources);
            foreach (CryptedContent content in part.CryptedContents.Where(c => note.FindCryptedContent(c.Id) == null).ToList())
            {
                note.CryptedContents.Add(content);
                note.NoteChanges |= NoteChanges.CryptedContentsChange;
            }
            return HtmlPackageData.GetBodyContents(part.HtmlContent);
        }

        private void ChromeWrapper_DragEnterOrOver(IComDataObject dataObject, int cursorPositionX, int cursorPositionY)
        {
            NoteViewController noteView = GetNoteViewController();
            if (noteView != null)
            {
                noteView.OnDragOver(new DataObject(dataObject), cursorPositionX, cursorPositionY);
            }
        }

        private void ChromeWrapper_DragLeave(IComDataObject dataObject)
        {
            NoteViewController noteView = GetNoteViewController();
            if (noteView != null)
            {
                noteView.OnDragLeave(new DataObject(dataObject));
            }
        }

        /// <summary>
        /// The note view takes dropped tags; files, Outlook attachments and pictures without text
        /// become resources of the note (NoteDragDropController) and their HTML is inserted; the
        /// browser inserts anything else itself.
        /// </summary>
        private void ChromeWrapper_Drop(WebDropDataAdapter ptr, IComDataObject comDataObject, out string html)
        {
            html = null;
            var dataObject = new DataObject(comDataObject);
            NoteViewController noteView = GetNoteViewController();
            if (noteView != null && dataObject.GetDataPresent(DragObjectType.TagList.ToString()))
            {
                noteView.OnDrop(dataObject);
            }
            else if (IsNoteDragDropData(dataObject))
            {
                html = PrepareHtmlToInsert(dataObject, true);
            }
        }

        /// <summary>
        /// Something is dragged out of the editor: an image gets its file contents, and the drag
        /// is recorded as AppCommands.DragObject (the selection, with the note's encrypted parts)
        /// under the id the browser puts in the drag data, by which a drop on the note list knows
        /// it (NoteDragDropController).
        /// </summary>
        private void ChromeWrapper_DragItemContents(ref string url, out byte[] contents, out byte[] guid, int dragType)
        {
            Guid id = Guid.NewGuid();
            guid = id.ToByteArray();
            contents = (string.IsNullOrEmpty(url) ? null : GetResourceContents(url)) ?? new byte[0];

            string html = ChromeWrapper.GetSelectedHTML() ?? string.Empty;
            var data = new HtmlPackageData(HtmlPackageData.StartFragmentTag + html + HtmlPackageData.EndFragmentTag);
            if (CurrentNote != null)
            {
                data.CryptedContents.AddRange(CurrentNote.CryptedContents);
            }
            AppCommands.Instance.DragObject = new DragObject(id.ToString(), data, html, CurrentNote, (DragObject.DragTypes)dragType);
        }

        public void SetContent(Note note)
        {
            if (Disposed)
            {
                return;
            }

            // A note editor loads content set before the window existed in OnChromeWrapperCreated.
            _loadInitialized = ChromeWrapper != null;
            CurrentNote = note;
            IsContentLoaded = false;
            if (!_loadInitialized)
            {
                return;
            }

            _chromiumHwndHost.LoadNote(note);

            if (IsNoteEditorType)
            {
                if (note != null)
                {
                    IsContentEditable = !note.IsDeletedNote;
                }
                HighlightSearch(true, null);
            }
        }

        public void LoadUrl(string url)
        {
            if (ChromeWrapper == null)
            {
                _pendingUrl = url;
                return;
            }
            ChromeWrapper.LoadURL(url);
        }

        /// <summary>
        /// Deletes the note content.
        /// </summary>
        public void Clear()
        {
            ChromeWrapper.LoadHTML(string.Empty);
        }

        /// <summary>
        /// The page's HTML as the browser holds it; ChromeEncryptionController.GetContent gives it
        /// with a shown encrypted part encrypted again.
        /// </summary>
        public string GetContent()
        {
            return ChromeWrapper.GetHtml();
        }

        public void SetLockObject(object sync)
        {
            // The text editor's content is read from the browser; it takes no commit lock.
        }

        /// <summary>
        /// Writes the editor's content into the shown note, a shown encrypted part encrypted again.
        /// </summary>
        public void SaveNote()
        {
            try
            {
                if (CurrentNote == null || ChromeWrapper == null || ChromeWrapper.Disposed || !IsContentLoaded)
                {
                    return;
                }
                CurrentNote.HtmlContent = ChromeEncryptionController.GetContent(this, CurrentNote);
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        /// <summary>
        /// Makes the browser load the note's images again.
        /// </summary>
        public void RefreshNoteImages()
        {
            if (ChromeWrapper == null || ChromeWrapper.Disposed)
            {
                return;
            }
            foreach (ChromeImage image in ChromeWrapper.GetImageCollection())
            {
                image.RefreshImage();
            }
        }

        /// <summary>
        /// The stored bytes of the resource the address names, or else the image as the browser
        /// holds it.
        /// </summary>
        public byte[] GetResourceContents(string url)
        {
            int resourceId = Resource.GetResourceIdFromUrl(url);
            if (resourceId > 0)
            {
                return Facade.ResourceManager.GetResourceData(resourceId);
            }
            return ChromeWrapper == null ? null : ChromeWrapper.SafelyGetImageContents(url);
        }

        /// <summary>
        /// Turns the encrypted blocks of pasted or dropped HTML into the note's crypted contents
        /// and returns the HTML to normalize.
        /// </summary>
        public static string ProcessEncryptedData(HtmlPackageData data, string html, Note note)
        {
            if (string.IsNullOrEmpty(html) || data == null || data.CryptedContents == null || data.CryptedContents.Count == 0)
            {
                return html;
            }

            // Each block of the package is added to the note under the note's next free number,
            // and its images are pointed at that number.
            var numbers = new Dictionary<int, int>();
            return CryptSrcRegex.Replace(html, match =>
            {
                int index = int.Parse(match.Groups["index"].Value);
                int number;
                if (!numbers.TryGetValue(index, out number))
                {
                    CryptedContent content = data.CryptedContents.Find(c => c.Id == index);
                    if (content == null)
                    {
                        return match.Value;
                    }
                    number = note.GetCryptedContentsFreeIndex();
                    note.CryptedContents.Add(new CryptedContent(number, content.Crypted, content.Cipher, content.Length, content.Hint));
                    note.NoteChanges |= NoteChanges.CryptedContentsChange;
                    numbers.Add(index, number);
                }
                return CryptSrcPrefix + number;
            });
        }

        private const string CryptSrcPrefix = "en-resource://database/pprotect:";

        private static readonly Regex CryptSrcRegex = new Regex(Regex.Escape(CryptSrcPrefix) + @"(?<index>\d+)", RegexOptions.IgnoreCase);

        #endregion

        #region Commands

        public object ExecuteCommand(string command, string value)
        {
            // Enum.Parse throws for a name that is not an EditorCommands member.
            return ExecuteCommand((EditorCommands)Enum.Parse(typeof(EditorCommands), command), value);
        }

        /// <summary>
        /// Runs the command in the browser (the browser knows the program's own commands, such as
        /// ChangeFontSize, by the same names) and gives whether it ran; a manual spell check
        /// (CustomCommandSpellCheck) gives 1 when it stopped on a misspelled word, else 0.
        /// </summary>
        public object ExecuteCommand(EditorCommands command, string value)
        {
            if (ChromeWrapper == null || ChromeWrapper.Disposed)
            {
                return null;
            }

            if (command == EditorCommands.CustomCommandSpellCheck)
            {
                _misspellingFound = false;
                ChromeWrapper.ExecuteCoreCommand(command.ToString(), value);
                return _misspellingFound ? 1 : 0;
            }

            return ChromeWrapper.ExecuteCoreCommand(command.ToString(), value);
        }

        public bool HighlightSearch(bool clearPrevious, bool? forward)
        {
            return HighlightSearch(QueryDefinition.Instance.SearchTermsWithoutNegation, clearPrevious, forward);
        }

        /// <summary>
        /// Highlights the terms' words in the note, as "a;b" for the browser; without words the
        /// highlighting is cleared. True when there is no browser yet, as in the ink editor.
        /// </summary>
        public bool HighlightSearch(string[] terms, bool clearPrevious, bool? forward)
        {
            if (ChromeWrapper == null || ChromeWrapper.Disposed)
            {
                return true;
            }

            string[] words = (terms ?? new string[0]).Where(term => !string.IsNullOrEmpty(term))
                .SelectMany(term => term.Split(' ')).Where(word => word.Length > 0).ToArray();
            if (clearPrevious || words.Length == 0)
            {
                ChromeWrapper.ClearSearch();
            }
            if (words.Length == 0)
            {
                return false;
            }

            return ChromeWrapper.Find(string.Join(";", words));
        }

        public bool CanUndo()
        {
            return ChromeWrapper.CanUndo();
        }

        public bool CanRedo()
        {
            return ChromeWrapper.CanRedo();
        }

        /// <summary>
        /// Text, HTML, RTF, pictures, files and Outlook attachments (NoteDragDropController).
        /// </summary>
        public bool SupportPaste(IDataObject dataObject)
        {
            return NoteDragDropController.SupportPasteDrop(dataObject);
        }

        /// <summary>
        /// A selection inside a table can't be indented.
        /// </summary>
        public bool IndentDisabled()
        {
            return ChromeWrapper != null && !ChromeWrapper.Disposed && ChromeWrapper.SelectionInsideTable();
        }

        public bool LinkEnabled(HtmlLinkHelper? linkHelper)
        {
            return linkHelper.HasValue && linkHelper.Value.CanDoLinkOperation && IsContentEditable;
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
            if (ChromeWrapper != null && !ChromeWrapper.Disposed && ChromeWrapper.HasPopupOpened())
            {
                ChromeWrapper.ClosePopup();
            }
        }

        #endregion

        #region Focus and view

        /// <summary>
        /// Callers on other threads (the spell check task) wait for the dispatcher.
        /// </summary>
        public void Focus()
        {
            Invoke(new Action(FocusInternal));
        }

        private void FocusInternal()
        {
            if (_chromiumHwndHost == null || ChromeWrapper == null || ChromeWrapper.Disposed)
            {
                return;
            }
            Keyboard.Focus(_chromiumHwndHost);
            ChromeWrapper.SetFocus(true);
        }

        public void ActivatePreviouslyFocusedChrome()
        {
            if (IsPreviousFocusedChrome)
            {
                Focus();
            }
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
            ChromeWrapper wrapper = ChromeWrapper;
            if (wrapper != null)
            {
                wrapper.HtmlLoaded -= ChromeWrapper_HtmlLoaded;
                wrapper.OnFocus -= ChromeWrapper_OnFocus;
                wrapper.OnNavigation -= ChromeWrapper_OnNavigation;
                wrapper.NewWindowOpen -= ChromeWrapper_NewWindowOpen;
                wrapper.RenewCacheRequested -= ChromeWrapper_RenewCacheRequested;
                wrapper.ContentChanged -= ChromeWrapper_ContentChanged;
                wrapper.GetNewFontSize -= ChromeWrapper_GetNewFontSize;
                wrapper.SpellCheck -= ChromeWrapper_SpellCheck;
                wrapper.CorrectWord -= ChromeWrapper_CorrectWord;
                wrapper.Paste -= ChromeWrapper_Paste;
                wrapper.DragEnterOrOver -= ChromeWrapper_DragEnterOrOver;
                wrapper.DragLeave -= ChromeWrapper_DragLeave;
                wrapper.Drop -= ChromeWrapper_Drop;
                wrapper.DragItemContents -= ChromeWrapper_DragItemContents;
            }
            if (_contextMenuController != null)
            {
                _contextMenuController.Encrypt -= ChromeEncryptionController.Encrypt;
                _contextMenuController.Decrypt -= ChromeEncryptionController.Decrypt;
                _contextMenuController.EncryptionHrefChanged -= ChromeEncryptionController.SetCurrentEncryptionSrc;
                _contextMenuController.Dispose();
            }
            ChromeEncryptionController.Dispose();
            if (_chromiumHwndHost != null)
            {
                _chromiumHwndHost.Dispose();
            }
            base.Dispose();
        }

        #endregion
    }
}
