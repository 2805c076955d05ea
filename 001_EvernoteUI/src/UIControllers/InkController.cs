/*
 * Hosts an ink editor inside a WPF control and passes loading, saving, commands, scrolling, focus
 * and search highlighting to the InkWrapper that the host exposes. ParentLoaded must run first
 * because it creates the InkHwndHost, and several members use that host without a null check. When
 * the host's window handle exists, the handle-created handler hooks content-change, focus and load
 * events, raises InkControlLoaded and loads CurrentNote if SetContent had not yet reached a live
 * handle. Search highlighting reads the query's non-negated terms, expands leading or trailing '*'
 * terms against the note's plain text, and sends the words to InkWrapper.Find as one
 * semicolon-separated string. The static EditResource methods send attachments to the external
 * editor manager, whose results reload the affected note views or queue a size-limit check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using Evernote.Common;
using Evernote.Common.Utils;
using Evernote.Core.Entities;
using Evernote.Core.Managers;
using Evernote.Core.TaskProcessorCore;
using Evernote.UI.Controls;
using Evernote.UI.Controllers;
using Evernote.UI.Properties;
using Evernote.UI.Entities;
using Evernote.UI.Tasks.Database;
using Evernote.Common.Logging;

namespace Evernote.UI.UIControllers
{
    public class InkController : BaseController<InkControl>, INoteContentEditor
    {
        /// <summary>
        /// Guards only _hasChanges, through the HasChanges property.
        /// </summary>
        private readonly object _syncObject = new object();

        /// <summary>
        /// Set at construction. It decides IsEditable, which changes event wiring and how the host
        /// is parented, and it is passed to the InkHwndHost created in ParentLoaded.
        /// </summary>
        private NoteContentEditorType _editorType;
        /// <summary>
        /// Null until ParentLoaded runs. EditorWidth, IsContentEditable, SetContent, Clear and
        /// GetContent dereference it without a check.
        /// </summary>
        private InkHwndHost _inkHwndHost;
        /// <summary>
        /// Created lazily by CommitLock or replaced through SetLockObject, so several controllers
        /// can share one lock object.
        /// </summary>
        private object _commitLock = null;
        /// <summary>
        /// Set to true by InkWrapper_ContentChanged. Nothing in this class sets it back to false.
        /// </summary>
        private bool _hasChanges = false;
        /// <summary>
        /// Holds IsLoaded as it was at the last SetContent call. When SetContent ran before the
        /// handle existed, this stays false and the handle-created handler loads CurrentNote again
        /// into the now-live host.
        /// </summary>
        private bool _loadInitialized = false;
        
        #region PasteSupportedFormats

        /// <summary>
        /// Clipboard formats that SupportPaste accepts. One matching name is enough, and the match
        /// is case-sensitive.
        /// </summary>
        public readonly HashSet<string> inkFormats = new HashSet<string>()
                                {
                                    "EverNote RMP",
                                    "Ritemail internal format",
                                    DataFormats.Bitmap,
                                    DataFormats.Dib,
                                    DataFormats.MetafilePicture,
                                    DataFormats.EnhancedMetafile,
                                    "CF_DIBV5"
                                };

        #endregion

        #region Constructors

        public InkController(InkControl control, NoteContentEditorType type) : base(control)
        {
            _editorType = type;

            // Size warnings are subscribed only for editable editor types. These handlers are
            // static-event subscriptions and are removed in Dispose.
            if (IsEditable)
            {
                Note.MaxNoteSizeExceeded += Note_MaxNoteSizeExceeded;
                Note.MaxNoteContentSizeExceeded += Note_MaxNoteContentSizeExceeded;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns Rect.Empty before ParentLoaded has created the host, and after disposal or
        /// during shutdown.
        /// </summary>
        public Rect GetBounds()
        {
            if (_inkHwndHost == null || Disposed || IsShuttingDown)
            {
                return Rect.Empty;
            }

            return _inkHwndHost.GetBounds();
        }

        public void ScrollContents(int dx, int dy)
        {
            if (Disposed || (InkWrapper == null) || InkWrapper.Disposed || IsShuttingDown)
            {
                return;
            }
            // dy > 0 is "scroll toward" (ScrollUp), dy < 0 is "scroll away" (ScrollDown)
            if (dy != 0)
            {
                // Only the sign of dy is used. With the usual wheel delta of 120 the integer
                // division gives 10, so a notch sends +10 or -10 in the wheel-amount word, with 0
                // key-state flags in the other word.
                IntPtr wParam = new IntPtr(WinAPI.MakeLong(0, System.Windows.Forms.SystemInformation.MouseWheelScrollDelta / 12 * (dy > 0 ? 1 : -1))); // divide by 12 = " scrolling one notch moves the window by what would be 1/4 inch on screen "
                if (Logger.Instance.IsDebugEnabled)
                {
                    Logger.Instance.Debug($"InkController. Sending WM_MOUSEWHEEL: wParam=({wParam})");
                }
                SendMessage(WinAPI.WM_MOUSEWHEEL, wParam, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Sends a message to the ink window
        /// </summary>
        public IntPtr SendMessage(uint message, IntPtr wParam, IntPtr lParam)
        {
            // Returns IntPtr.Zero when there is no live wrapper, which a caller cannot tell apart
            // from a message result of zero.
            if (Disposed || (InkWrapper == null) || InkWrapper.Disposed || IsShuttingDown)
            {
                return IntPtr.Zero;
            }
            return WinAPI.SendMessage(InkWrapper.GetInkHwnd(), message, wParam, lParam);
        }

        #endregion

        #region properties

        /// <summary>
        /// Throws before ParentLoaded because _inkHwndHost is still null.
        /// </summary>
        public double EditorWidth
        {
            get { return _inkHwndHost.Width; }
            set { _inkHwndHost.Width = value; }
        }

        #endregion

        #region INoteContentEditor implemtation

        /// <summary>
        /// Does nothing when no live wrapper exists. Failures inside the save are logged and not
        /// rethrown.
        /// </summary>
        public void SaveNote()
        {
            try
            {
                if (InkWrapper == null || InkWrapper.Disposed)
                {
                    return;
                }
                InkWrapper.SaveNote(0);
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private bool isPreviousFocusedChrome;

        public bool IsPreviousFocusedChrome
        {
            get { return this.isPreviousFocusedChrome; }
            set { this.isPreviousFocusedChrome = value; }
        }

        /// <summary>
        /// Example: formats {"Text", "Bitmap"} intersect inkFormats to {"Bitmap"}, so the result is
        /// true. A null data object or an empty format list gives false.
        /// </summary>
        public bool SupportPaste(IDataObject dataObject)
        {
            if (dataObject != null)
            {
                string[] formats = dataObject.GetFormats();
                if (formats != null && formats.Length > 0)
                {
                    formats = inkFormats.Intersect(formats).ToArray();
                    if (formats.Count() > 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The ink editor has no encryption text, link content or selected text to offer, so these
        /// members return constants.
        /// </summary>
        public bool ShowEncryptionText => false;

        public string GetLinkContent()
        {
            return String.Empty;
        }

        /// <summary>
        /// CanUndo and CanRedo call the wrapper without a null check, so they need the host's
        /// handle to exist.
        /// </summary>
        public bool CanUndo()
        {
            return InkWrapper.CanUndo();
        }

        public bool CanRedo()
        {
            return InkWrapper.CanRedo();
        }

        /// <summary>
        /// The getter reports false when the wrapper is missing or disposed, and the setter is then
        /// ignored. Both still require ParentLoaded to have run.
        /// </summary>
        public bool IsContentEditable
        {
            get
            {
                if (_inkHwndHost.InkWrapper == null || _inkHwndHost.InkWrapper.Disposed)
                {
                    return false;
                }

                return _inkHwndHost.InkWrapper.IsEditable();
            }
            set
            {
                if (_inkHwndHost.InkWrapper != null && !_inkHwndHost.InkWrapper.Disposed)
                {
                    _inkHwndHost.InkWrapper.SetEditable(value);
                }
            }
        }

        /// <summary>
        /// Forwards to the wrapper's HtmlLoaded event. A subscription made while InkWrapper is null
        /// is dropped without notice.
        /// </summary>
        public event Action DataLoaded
        {
            add
            {
                if (InkWrapper != null)
                {
                    InkWrapper.HtmlLoaded += value;
                }
            }
            remove
            {
                if (InkWrapper != null)
                {
                    InkWrapper.HtmlLoaded -= value;
                }
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Reading and writing use different state. The getter depends only on the editor type
        /// (Default or EditorDialog), while the setter only pushes editability to the wrapper, so
        /// setting it does not change what the getter returns.
        /// </summary>
        private bool IsEditable
        {
            get
            {
                return (EditorType == NoteContentEditorType.Default || EditorType == NoteContentEditorType.EditorDialog);
            }
            set
            {
                if (_inkHwndHost != null && _inkHwndHost.InkWrapper != null)
                {
                    _inkHwndHost.InkWrapper.SetEditable(value);
                }
            }
        }

        public NoteContentEditorType EditorType
        {
            get
            {
                return _editorType;
            }
            set
            {
                _editorType = value;
            }
        }

        /// <summary>
        /// Created on first read unless SetLockObject has already supplied a shared object.
        /// </summary>
        protected object CommitLock
        {
            get
            {
                if (_commitLock == null)
                    _commitLock = new object();

                return _commitLock;
            }
        }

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

        public Note CurrentNote { get; set; }

        /// <summary>
        /// Null until ParentLoaded has created the host, or while the host has no wrapper.
        /// </summary>
        public InkWrapper InkWrapper => _inkHwndHost != null ? _inkHwndHost.InkWrapper : null;

        #endregion

        /// <summary>
        /// Becomes true in the handle-created handler, before the note is loaded there.
        /// </summary>
        public bool IsLoaded
        {
            get;
            private set;
        }

        public void SetLockObject(object obj)
        {
            _commitLock = obj;
        }

        /// <summary>
        /// Re-runs highlighting after each load in editable editors, clearing earlier highlights
        /// and searching forward.
        /// </summary>
        private void InkWrapper_HtmlLoaded()
        {
            if (IsEditable)
            {
                HighlightSearch(true, true);
            }
        }

        /// <summary>
        /// The static event is raised for any note, so the dialog appears only when the Uid matches
        /// the note shown here.
        /// </summary>
        void Note_MaxNoteContentSizeExceeded(Note note, int size)
        {
            if (CurrentNote != null && note.Uid == CurrentNote.Uid)
            {
                var dialog = MessageBoxController.CreateMessageBoxSmall(GetTopWindow(), Resources.MessageBox_NoteContentSizeExceeded,
                        MessageBoxButton.OK);
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Same Uid check as the content-size handler, but failures while showing the dialog are
        /// logged.
        /// </summary>
        void Note_MaxNoteSizeExceeded(Note note, int size)
        {
            try
            {
                if (CurrentNote != null && note.Uid == CurrentNote.Uid)
                {
                    var dialog = MessageBoxController.CreateMessageBoxSmall(GetTopWindow(), Resources.MessageBox_NoteSizeExceeded,
                            MessageBoxButton.OK);
                    dialog.ShowDialog();
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        /// <summary> Fires when the HWndHost for the control is created </summary>
        public event Action InkControlLoaded;

        /// <summary>
        /// Creates hwnd host and parents it
        /// </summary>
        public void ParentLoaded()
        {
            // A new host is created on each call. The HandleCreated handler is attached before the
            // host enters the visual tree, so it is in place when the window handle is created.
            _inkHwndHost = new InkHwndHost(_editorType);
            _inkHwndHost.HandleCreated += _inkHwndHost_HandleCreated;
            if (IsEditable)
            {
                // Editable editors make the host the control's content. Other types add it as a
                // visual child.
                _control.Content = _inkHwndHost;
            }
            else
            {
                _control.AddVisualChild(_inkHwndHost);
            }
        }

        /// <summary>
        /// Triggered when the hwnd for InkHwndHost is created
        /// </summary>
        private void _inkHwndHost_HandleCreated()
        {
            try
            {

                // Set before loading so that SetContent, called below, records _loadInitialized as
                // true.
                IsLoaded = true;
                if (IsEditable)
                {
                    // Content-change tracking and focus handling are wired only for editable
                    // editors. HtmlLoaded is wired for every type, and its handler checks
                    // IsEditable itself.
                    InitNoteChangedTriggers();

                    _inkHwndHost.InkWrapper.OnFocus += InkWrapper_GotFocus;
                }

                _inkHwndHost.InkWrapper.HtmlLoaded += InkWrapper_HtmlLoaded;

                if (InkControlLoaded != null)
                {
                    InkControlLoaded();
                }

                // Loads CurrentNote here when an earlier SetContent ran before the handle existed.
                // If SetContent was never called, this loads a null note.
                if (!_loadInitialized)
                {
                    SetContent(CurrentNote);
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        #region configure resource

        /// <summary>
        /// Opens the resource in an external editor
        /// </summary>
        public static void EditResource(string resourceUrl)
        {
            EditResource(resourceUrl, null);
        }

        public static void EditResource(string resourceUrl, string openWithFormat)
        {
            int index;
            // Resource ids of zero or less, as parsed from the URL, are ignored.
            int resourceId = Resource.GetResourceIdFromUrl(resourceUrl, out index);
            if (resourceId > 0)
            {
                EditResource(resourceId, index, openWithFormat);
            }
        }

        public static void EditResource(int resourceId, int index, string openWithFormat)
        {
            // What becomes of the changes made in the attachment's program comes back through these.
            ExternalEditorManager manager = ApplicationController.Instance.Facade.ExternalEditorManager;
            // Removing each handler before adding it keeps one subscription per static handler,
            // however many times attachments are opened.
            manager.ResourceUpdated -= ExternalEditorManager_ResourceUpdated;
            manager.ResourceUpdated += ExternalEditorManager_ResourceUpdated;
            manager.ResourceEditFailed -= ExternalEditorManager_ResourceEditFailed;
            manager.ResourceEditFailed += ExternalEditorManager_ResourceEditFailed;
            manager.OpenResource(resourceId, index, openWithFormat);
        }

        /// <summary>
        /// An attachment changed in its program was stored anew: the note views showing its note
        /// load the note again, so that their next save keeps the change.
        /// </summary>
        private static void ExternalEditorManager_ResourceUpdated(int uid, int index, int uidNew, int indexNew)
        {
            // Reloads every open note view whose current note holds a resource with the updated
            // uid.
            List<NoteViewController> views = ExistingControllers.Instance.GetControllers<NoteViewController>();
            if (views == null)
            {
                return;
            }

            foreach (NoteViewController view in views)
            {
                Note note = view.CurrentNote;
                if (note != null && note.Resources.Any(resource => resource.Uid == uid))
                {
                    view.ReloadNoteAfterSync();
                }
            }
        }

        /// <summary>
        /// A changed attachment was not stored: the user is told when it would make its note larger
        /// than the account allows.
        /// </summary>
        private static void ExternalEditorManager_ResourceEditFailed(int uid, int index, string fileName, int size)
        {
            // The check runs as a queued task. Only a result that is a bool equal to true raises
            // the note-limit error; false or non-bool results are ignored.
            var task = new CheckResourceEditExceedsLimitTask(uid, index, fileName, size);
            task.ExecuteCompleted += (t, e) =>
            {
                if (e.Result is bool && (bool)e.Result)
                {
                    NoteController.Instance.FireNoteLimitError(Resources.NoteLimit_FreeUserModifyAttachmentMessage,
                        Resources.NoteLimit_AnyUserModifyAttachmentFormat(fileName));
                }
            };
            TaskProcessorController.Instance.PushTask(task);
        }

        #endregion

        #region Note changes related methods

        /// <summary>
        /// Register triggers for detecting changes in the note content, in order to update the note content after changes
        /// </summary>
        private void InitNoteChangedTriggers()
        {
            if (IsEditable)
            {
                // The content-change handler is attached only once the host's wrapper exists,
                // which is why this runs from the handle-created handler.
                _inkHwndHost.InkWrapper.ContentChanged += InkWrapper_ContentChanged;
            }        
        }

        private void InkWrapper_ContentChanged()
        {
            // Marks the note as changed, then refreshes the undo and redo buttons of the focused
            // note view.
            HasChanges = true;

            var controller = NoteViewController.GetFocusedNoteController();
            controller.SetUndoRedoButtons(false);
        }
        #endregion

        #region Dispose

        public override void Dispose()
        {
            // Static events hold this instance, so both handlers are removed here. Removing a
            // handler that was never added, as in non-editable editors, has no effect in C#.
            Note.MaxNoteSizeExceeded -= Note_MaxNoteSizeExceeded;
            Note.MaxNoteContentSizeExceeded -= Note_MaxNoteContentSizeExceeded;
            if (_inkHwndHost != null)
            {
                _inkHwndHost.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// Loads the note into the host, makes deleted notes read-only, then highlights the current
        /// search. It needs ParentLoaded to have run.
        /// </summary>
        public void SetContent(Note note)
        {
            if (Disposed)
            {
                return;
            }

            // False when called before the handle exists, so the handle-created handler loads the
            // note again.
            _loadInitialized = IsLoaded;

            CurrentNote = note;

            // Loading comes before setting editability because the IsEditable setter acts on the
            // wrapper. A null note is loaded but leaves editability unchanged.
            _inkHwndHost.LoadNote(note);

            if (note != null)
            {
                IsEditable = !note.IsDeletedNote;
            }

            // Clears earlier highlights and passes no search direction.
            HighlightSearch(true, null);
        }

        #region Commands

        public object ExecuteCommand(string command, string value)
        {
            // Enum.Parse throws ArgumentException for a name that is not an InkCommands member,
            // and the match is case-sensitive.
            return ExecuteCommand((InkCommands)Enum.Parse(typeof(InkCommands), command), value);
        }

        public object ExecuteCommand(InkCommands command, string value)
        {
            InkWrapper.ExecuteCommand(command, value);
            return null;
        }

        /// <summary>
        /// Editor commands are not handled by the ink editor; this always returns null.
        /// </summary>
        public object ExecuteCommand(EditorCommands command, string value)
        {
            return null;

        }
        #endregion

        #region INoteContentEditor

        public void Focus()
        {
            InkWrapper.SetWebViewFocus();
        }

        /// <summary>
        /// Always false, whatever the wrapper's real focus state is.
        /// </summary>
        public bool IsFocused => false;

        public IBrowserWrapper Tag
        {
            get
            {
                return InkWrapper;
            }
        }

        public bool IsInkEditor => true;

        public bool IsNoteEditor => false;

        /// <summary>
        /// Runs InternalSetVisibility through the base class's Invoke.
        /// </summary>
        public void SetVisibility(bool isVisible)
        {
            Action<bool> visAction = InternalSetVisibility;
            Invoke(visAction, isVisible);
        }

        public string GetSelectedText()
        {
            return String.Empty;
        }

        public string GetSelectedNodeTag()
        {
            return String.Empty;
        }

        /// <summary>
        /// Collapses or shows both the stylable ink control and its parent, so that neither takes
        /// layout space while hidden. Nothing happens when the stylable control is missing.
        /// </summary>
        private void InternalSetVisibility(bool isVisible)
        {
            StylableInkControl sic = _control.GetStylableInkControl();
            if (sic != null)
            {
                Visibility newvis = isVisible ? Visibility.Visible : Visibility.Collapsed;
                sic.Visibility = newvis;

                if (sic.Parent != null)
                {
                    FrameworkElement fe = (FrameworkElement) sic.Parent;
                    fe.Visibility = newvis;
                }
            }
        }

        /// <summary>
        /// Deletes the note content
        /// </summary>
        public void Clear()
        {
            // Clearing is done by loading empty HTML into the wrapper.
            _inkHwndHost.InkWrapper.LoadHTML(0, String.Empty);
        }

        /// <summary>
        /// Gets the note content
        /// </summary>
        public string GetContent()
        {
            return _inkHwndHost.InkWrapper.GetHtml();
        }

        /// <summary>
        /// The overload that takes explicit terms does nothing and returns false. Highlighting uses
        /// the current query instead.
        /// </summary>
        public bool HighlightSearch(string[] terms, bool clearPrevious, bool? forward)
        {
            return false;
        }

        /// <summary>
        /// The main HiglightSearch method. Tries to find the query terms in the note and highlight them.
        /// In addition supports wildcards search (suffix/prefix).
        /// </summary>
        public bool HighlightSearch(bool clearPrevious, bool? forward)
        {
            // Returns true when there is no wrapper yet, so the search counts as handled.
            if (InkWrapper == null)
            {
                return true;
            }

            if (clearPrevious)
            {
                InkWrapper.ClearSearch();
            }

            IEnumerable<string> streamOfQueryWords = GetWordsToHighlignt();
            // An empty word list clears highlights even when clearPrevious is false. Find is then
            // called with an empty string.
            if (streamOfQueryWords.Count() == 0)
            {
                InkWrapper.ClearSearch();
            }

            // Example: the words ["cat", "dog"] become "cat*;dog*". Each word gets a trailing '*'
            // and the words are joined by ';'.
            string wordsSeparatedWithSemicolon = "";

            bool isFirstWord = true;
            foreach (string word in streamOfQueryWords)
            {
                if (isFirstWord)
                {
                    isFirstWord = false;
                }
                else
                {
                    wordsSeparatedWithSemicolon += ";";
                }
                wordsSeparatedWithSemicolon += word;
                wordsSeparatedWithSemicolon += "*";
            }
            return InkWrapper.Find(wordsSeparatedWithSemicolon);
        }

        /// <summary>
        /// For each non-empty, non-negated term, the note's full plain text is fetched only when
        /// the term holds a '*'. Multi-word terms are split on spaces and each word is expanded
        /// separately. Example: "red *car" gives "red" unchanged plus the note words matched by
        /// "*car". A double space yields an empty word, which is passed through as it is.
        /// </summary>
        private IEnumerable<string> GetWordsToHighlignt()
        {
            string[] searchTerms = QueryDefinition.Instance.SearchTermsWithoutNegation;

            List<string> searchWordsList = new List<string>();

            foreach (string term in searchTerms)
            {
                if (!string.IsNullOrEmpty(term))
                {
                    string notePlainText = null;
                    if (CheckIfNeedWildCast(term))
                    {
                        notePlainText = InkWrapper.GetPlainText(Int32.MaxValue);
                    }

                    if (term.Contains(' '))
                    {
                        string[] allWords = term.Split(' ');
                        foreach (string word in allWords)
                        {
                            searchWordsList.AddRange(TryGetWildcardWords(word, notePlainText));
                        }
                    }
                    else
                    {
                        searchWordsList.AddRange(TryGetWildcardWords(term, notePlainText));
                    }
                }

            }

            return searchWordsList;
        }
        /// <summary>
        /// True when a '*' appears anywhere in the term, not only at its ends.
        /// </summary>
        private static bool CheckIfNeedWildCast(string queryWord)
        {
            return queryWord != null && queryWord.Contains('*');
        }

        /// <summary>
        /// Returns whole words which need to be hilighted instead of word wildcard query for *text* queries
        /// example: in the note there are words "+search ,search: -search -search+ search. search\text !@#$%^&*(:"search\t" !@#$%^&*(+"search\t   ", search!res, search^abs&drof(*"search\t   " text text text "search\t   !@#$%^&*(something.something2!@#$%^&*(something-something2!@#$%^&*(something+
        /// and query is "*search*"
        /// as highlight we need to return  "+search ,search: -search" and so on
        /// </summary>
        private static IEnumerable<string> TryGetWildcardWords(string query, string notePlainText)
        {
            // A word without a '*' at either end is returned as it is, even if it has a '*'
            // inside.
            if (!query.StartsWith("*") && !query.EndsWith("*"))
            {
                return new[] { query };
            }

            string[] noteWords = new string[] { };

            if (!string.IsNullOrEmpty(notePlainText))
            {
                // The note text is cut into words at spaces and common punctuation, so "search,"
                // and "(search" both yield "search".
                noteWords = notePlainText.Split(new char[] { ' ', ',', ':', ';', '-', '+', '(', ')', '"', '\'', '\\', '.', '/' });
            }

            List<string> queryResWordList = new List<string>();
            bool equalFromBegin = false;
            // A leading '*' takes precedence. For "*abc*" only the leading stars are removed, so
            // the search is for the literal "abc*".
            if (query.StartsWith("*"))
            {
                equalFromBegin = true;
                query = query.TrimStart('*');
            }
            else if (query.EndsWith("*"))
            {
                query = query.TrimEnd('*');
            }

            // A query made only of stars returns no words.
            if (query.Length == 0)
            {
                return queryResWordList;
            }

            foreach (string noteWord in noteWords)
            {
                // The containment test is ordinal and case-sensitive.
                if (noteWord.Contains(query))
                {
                    string tmp = noteWord;
                    int wordLen = noteWord.Length;
                    if (equalFromBegin)
                    {
                        // With a leading '*', the word is cut after the last occurrence of the
                        // query's final character. Example: query "ear" in "yearly" has its last
                        // 'r' at index 3, so the cut at 4 gives "year".
                        int queryRightBorder = noteWord.LastIndexOf(query.Last()) + 1;

                        if (queryRightBorder < wordLen)
                        {
                            tmp = noteWord.Remove(queryRightBorder);
                        }
                    }
                    else
                    {
                        // With a trailing '*', characters are removed from the start up to one
                        // before the query's first character. Example: query "ear" in "shears"
                        // finds 'e' at index 2, giving a border of 1, so the result is "hears". A
                        // border of 0 or less keeps the whole word.
                        int queryLeftBorder = noteWord.IndexOf(query.First()) - 1;

                        if (queryLeftBorder > 0)
                        {
                            tmp = noteWord.Remove(0, queryLeftBorder);
                        }
                    }

                    // Repeated matches are added once, so the find string has no duplicates.
                    if (!queryResWordList.Contains(tmp))
                    {
                        queryResWordList.Add(tmp);
                    }
                }
            }

            return queryResWordList;
        }

        #endregion
        
        /// <summary>
        /// _focused holds the last focus state reported by the wrapper. _processingFocus keeps the
        /// guarded block below from running again while it is already running.
        /// </summary>
        private bool _focused;
        private bool _processingFocus;

        private void InkWrapper_GotFocus(bool focused)
        {
            try
            {
                // While a sync is running, a lost-focus report on a focused editor moves focus
                // back to the host and the wrapper. The guarded block below then stores the
                // reported false.
                if (SyncController.Instance.IsProcessing && !focused && _focused)
                {
                    _focused = true;
                    Keyboard.Focus(_inkHwndHost);
                    InkWrapper.SetFocus();
                }

                if (!_processingFocus)
                {
                    _processingFocus = true;
                    // Only a change from unfocused to focused moves keyboard focus to the host and
                    // the wrapper.
                    if (focused && !_focused)
                    {
                        _focused = true;
                        Keyboard.Focus(_inkHwndHost);
                        InkWrapper.SetFocus();
                    }

                    _focused = focused;

                    _processingFocus = false;
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }
    }
}
