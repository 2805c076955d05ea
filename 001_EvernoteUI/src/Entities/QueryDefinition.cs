/*
 * Holds the one shared search query as a list of QueryToken objects and turns it into what the UI
 * and note loading ask for: tag names, the notebook name, attribute tokens, plain search words and
 * a full query string. Many readers and writers take _tokensGuard around the token list. Removals
 * that scan the list first copy it through GetTokensSnapshot, so the live list is not changed
 * while it is being enumerated. Callers edit the tokens with SetTags, SetNotebookName, Any,
 * RemoveTag and similar members, then call FireQueryDefinitionChangedEvent. That method tells
 * QueryDefinitionChanged listeners and, when a reload is asked for, raises ShouldLoadNotes with
 * GenerateQuery's text and a notebook id. While TrashSelected is set, loads go out with an empty
 * query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Evernote.Common.Logging;
using Evernote.UI.Controllers;
using Evernote.Core.TaskProcessorCore;
using Evernote.Core.Entities;

namespace Evernote.UI.Entities
{
    // Static context to be used in query requests
    public class QueryDefinition : INotifyPropertyChanged {

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Bit flags naming what part of the query changed; values combine with |. All is
        /// Notebook|IncludedTags|AnyExpression|SearchNext|IncludedAttributes = 1+2+8+32+128 = 171,
        /// so it does not carry SavedSearch, SearchPrev or Trash, and
        /// FireQueryDefinitionChangedEvent tests the Trash bit on its own.
        /// </summary>
        [Flags]
        public enum  ReasonOfChange {
            None = 0,
            Notebook = 1,
            IncludedTags = 2,
            AnyExpression = 8,
            All = Notebook | IncludedTags | AnyExpression | SearchNext | IncludedAttributes,
            SavedSearch = 16,
            SearchNext = 32,
            SearchPrev = 64,
            IncludedAttributes = 128,
            Trash = 256
        }

        private int _notesCount;
        private QueryTokens _queryTokens;
        private bool _trashSelected;
        private static QueryDefinition _instance;
        /// <summary>
        /// Lock object for the token list in the members that take it; _instanceSync below only
        /// serialises creation of the singleton.
        /// </summary>
        private readonly object _tokensGuard = new object();

        private static readonly object _instanceSync = new object();
        /// <summary>
        /// Lazily created singleton; the second null check inside the lock stops two threads that
        /// both saw null from each building an instance.
        /// </summary>
        public static QueryDefinition Instance {
            get {
                if(_instance == null) {
                    lock(_instanceSync) {
                        if(_instance == null) {
                            _instance = new QueryDefinition();
                        }
                    }
                }
                return _instance;
            }
        }

        private QueryDefinition() {
            _notesCount = 0;
            _queryTokens = new QueryTokens();
        }

        /// <summary>
        /// Write-only; swaps in a whole new QueryTokens list in place of the current one.
        /// </summary>
        public QueryTokens QueryTokens {
            set { _queryTokens = value; }
        }

        /// <summary>
        /// Returns a snapshot of the current tokens for safe enumeration on worker threads.
        /// </summary>
        public IEnumerable<QueryToken> GetTokensSnapshot() {
            // Copies under the lock so a caller can enumerate the copy, and even remove from the
            // live list meanwhile, without a collection-modified exception.
            lock(_tokensGuard) {
                return new List<QueryToken>(_queryTokens.Tokens);
            }
        }

		/// <summary>
		/// True as soon as one token is a plain tag filter, meaning tag: that is not negated and
		/// does not end in *; so -tag:x and tag:x* do not count.
		/// </summary>
		public bool hasTags {
			get
			{
                lock(_tokensGuard) {
                    foreach(QueryToken qt in _queryTokens.Tokens) {
                        if(qt.hasExactMatchTagOperator) {
                            return true;
                        }
                    }
                }
                return false;
			}
		}

        /// <summary>
        /// Names of exact-match tag tokens in list order; a quoted name comes back without its
        /// outer quotes and with escaped quotes restored, so tag:"my tag" yields my tag.
        /// </summary>
        public string[] IncludedTags {
            get {
                lock(_tokensGuard) {
                    List<string> tags = new List<string>();
                    foreach(QueryToken qt in _queryTokens.Tokens) {
                        if(qt.hasExactMatchTagOperator) {
                            tags.Add(qt.TermWithoutStrippingQuotes);
                        }
                    }
                    return tags.ToArray();
                }
            }
        }

        public List<QueryToken> IncludedAttributes {
            get {
                lock(_tokensGuard) {
                    List<QueryToken> attributes = new List<QueryToken>();
                    foreach(QueryToken qt in _queryTokens.Tokens) {
                        if(qt.hasCreatedOperator || qt.hasResourceOperator ||
                           qt.hasSourceOperator || qt.hasUpdatedOperator || qt.hasDueOperator ||
                           qt.hasAttachmentOperator || qt.hasEncryptionOperator || qt.hasToDoOperator) {
                            attributes.Add(qt);
                        }
                    }
                    return attributes;
                }
            }
        }

        /// <summary>
        /// Gives the notebook token's name without outer quotes, or an empty string when there is
        /// none; the loop keeps the last one seen, and QueryTokens.Add keeps notebook: to a single
        /// token.
        /// </summary>
        public string NotebookName {
            get {
                string notebookName = string.Empty;
                lock(_tokensGuard) {
                    foreach(QueryToken qt in _queryTokens.Tokens) {
                        if(qt.hasNotebookOperator) {
                            notebookName = qt.TermWithoutStrippingQuotes;
                        }
                    }
                }
                return notebookName;
            }
        }
		
        public String SavedSearchName { get; set; }

        // The terms are *not* negated and *not * preceded by an operator
		public String[] SearchTermsWithoutNegation {
			get {
                lock(_tokensGuard) {
                    List<String> searchTerms = new List<string>();
                    foreach(QueryToken qt in _queryTokens.Tokens) {
                        // Only bare words pass: no operator and no leading -. Trim takes commas,
                        // dots, slashes and plus signs off both ends, so hello, becomes hello.
                        if(!qt.hasOperator() && !qt.Negated) {
                            //*** Treat "created:20070620 and" as a known word to prevent letter "and" from being striped out
                            qt.FromSearchField = true;
                            // Setting FromSearchField above is a side effect of reading: it marks
                            // the token so ClearSearchString removes it later.
                            string term = qt.Term;
                            searchTerms.Add(term.Trim(new char[] { ',', '.', '/', '+' }));
                        }
                    }
                    return searchTerms.ToArray();
                }
			}
		}

        public string[] SearchTermsWithNegation {
            get {
                lock(_tokensGuard) {
                    List<String> searchTerms = new List<string>();
                    foreach(QueryToken qt in _queryTokens.Tokens) {
                        // Unlike SearchTermsWithoutNegation this keeps negated words and reads
                        // tokenString, so the leading - stays: -foo. becomes -foo.
                        if(!qt.hasOperator()) {
                            //*** Treat "created:20070620 and" as a known word to prevent letter "and" from being striped out
                            qt.FromSearchField = true;
                            string term = qt.tokenString;
                            searchTerms.Add(term.Trim(new char[] { ',', '.', '/', '+' }));
                        }
                    }
                    return searchTerms.ToArray();
                }
            }
        }

		/// <summary>
		/// Removes bare, non-negated words only; operator tokens and negated words such as -foo
		/// stay. The snapshot is taken while the same thread already holds the lock (Monitor locks
		/// are re-entrant), and iterating it is what lets Remove run inside the loop.
		/// </summary>
		public void ClearSearchTerms() {
            lock(_tokensGuard) {
                IEnumerable<QueryToken> tokens = GetTokensSnapshot();
                foreach(QueryToken qt in tokens) {
                    if(!qt.hasOperator() && !qt.Negated) {
                        _queryTokens.Remove(qt);
                    }
                }
            }
		}

		/// <summary>
		/// Removes every token flagged FromSearchField, a flag set by the search-term getters above
		/// and by QueryStringParser.GetNormalizedTokensStrings when they read tokens.
		/// </summary>
		public void ClearSearchString() {
			IEnumerable<QueryToken> tokens = GetTokensSnapshot();
			foreach (QueryToken qt in tokens) {
				if (qt.FromSearchField) {
					_queryTokens.Remove(qt);
				}
			}
		}

		/// <summary>
		/// Joins the tokenString of every token except notebook:, any: and any tag: token, negated
		/// or prefix ones included, each followed by a space; notebook:A foo -tag:x created:2007
		/// gives "foo created:2007 ".
		/// </summary>
		public String GetAdditionalTermsAsString {
			get {
                lock(_tokensGuard) {
                    StringBuilder sb = new StringBuilder();
                    foreach(QueryToken qt in _queryTokens.Tokens) {
                        if(!qt.hasNotebookOperator && !qt.hasAnyOperator && !qt.hasTagOperator) {
                            sb.Append(qt.tokenString);
                            sb.Append(" ");
                        }
                    }
                    return sb.ToString();
                }
			}
		}

        public int NotesCount {
            get {
                return _notesCount;
            }
            // Notifies on any change, and also when 0 is set while already 0: setting 0 twice
            // raises PropertyChanged both times, while setting 5 twice raises it once.
            set {
                if(_notesCount != value) {
                    _notesCount = value;
                    OnPropertyChanged("NotesCount");
                } else {
                    if(_notesCount == 0) {
                        OnPropertyChanged("NotesCount");
                    }
                }
            }
        }

        /// <summary>
        /// any: is a marker token with an empty term; the getter reports whether one is present.
        /// </summary>
        public bool Any {
            get {
                lock(_tokensGuard) {
                    foreach(QueryToken qt in _queryTokens.Tokens) {
                        if(qt.hasAnyOperator) {
                            return true;
                        }
                    }
                    return false;
                }
            }
            // Adds an any: token only if none is found, or removes the first one found; the
            // removal runs after the loop has ended, not inside the enumeration.
            set {
                lock(_tokensGuard) {
                    QueryToken anyToken = null;
                    foreach(QueryToken qt in _queryTokens.Tokens) {
                        if(qt.hasAnyOperator) {
                            anyToken = qt;
                            break;
                        }
                    }
                    if(value) {
                        if(anyToken == null) {
                            _queryTokens.Add(QueryToken.CreateTokenWithAnyOperator());
                        }
                    } else {
                        if(anyToken != null) {
                            _queryTokens.Remove(anyToken);
                        }
                    }
                }
            }
        }

        // The trash can is a virtual notebook, so to remove confusion we have a separate property focused on it
        public bool TrashSelected {
            get {
                return _trashSelected;
            }
            // Setting it raises no event; SetNotebookName and the non-trash reload path of
            // FireQueryDefinitionChangedEvent set it back to false.
            set {
                _trashSelected = value;
            }
        }

        /// <summary>
        /// Raised first by FireQueryDefinitionChangedEvent with the reason flags; ShouldLoadNotes
        /// then receives the query text, the notebook id and the load reason.
        /// </summary>
        public event Action<ReasonOfChange> QueryDefinitionChanged;
        public event Action<string, int, Evernote.UI.Controllers.ReasonOfNoteLoad> ShouldLoadNotes;

		/// <summary>
		/// Removes the first exact-match tag whose unquoted name equals name (ordinal,
		/// case-sensitive) and returns true; returning right after Remove keeps the foreach from
		/// stepping over the changed list.
		/// </summary>
		public bool RemoveTag( string name ) {
            lock(_tokensGuard) {
                foreach(QueryToken qt in _queryTokens.Tokens) {
                    if(qt.hasExactMatchTagOperator && qt.TermWithoutStrippingQuotes == name) {
                        _queryTokens.Remove( qt );
                        return true;
                    }
                }
            }
            return false;
		}

		/// <summary>
		/// Edits the matching tag token in place: newName is quoted if it holds *, -, a space, a
		/// quote or &amp;, and the Term setter rebuilds the text with tag: in front, so renaming
		/// old to my tag gives tag:"my tag".
		/// </summary>
		public bool RenameTag( string oldName, string newName ) {
            lock(_tokensGuard) {
                foreach(QueryToken qt in _queryTokens.Tokens) {
                    if(qt.hasExactMatchTagOperator && qt.TermWithoutStrippingQuotes == oldName) {
                        QueryToken.QuoteString( ref newName );
                        qt.Term = newName;
                        return true;
                    }
                }
            }
            return false;
		}

		/// <summary>
		/// Replaces the exact-match tag filters with one token per element of tags and leaves
		/// negated and prefix tag tokens alone. Each element is cast to Tag, and Add skips a token
		/// whose text is already in the list.
		/// </summary>
		internal void SetTags (IEnumerable tags) {
            IEnumerable<QueryToken> tokens = GetTokensSnapshot();
            foreach(QueryToken qt in tokens) {
                if(qt.hasTagOperator && !qt.Negated && !qt.IsPrefixMatch) {
                    lock(_tokensGuard) {
                        _queryTokens.Remove(qt);
                    }
                }
            }
            foreach(Evernote.Core.Entities.Tag tag in tags) {
                QueryToken newToken = QueryToken.CreateExactMatchTagToken(tag.Name);
                lock(_tokensGuard) {
                    _queryTokens.Add(newToken);
                }
            }
        }

		/// <summary>
		/// Same in-place rename as RenameTag, applied to the notebook: token whose unquoted name
		/// equals oldName.
		/// </summary>
		public bool RenameNotebook( string oldName, string newName ) {
            lock(_tokensGuard) {
                foreach(QueryToken qt in _queryTokens.Tokens) {
                    if(qt.hasNotebookOperator && qt.TermWithoutStrippingQuotes == oldName) {
                        QueryToken.QuoteString( ref newName );
                        qt.Term = newName;
                        return true;
                    }
                }
            }
            return false;
		}

        /// <summary>
        /// Always clears the trash flag. A non-empty name becomes a notebook: token, and Add drops
        /// the earlier notebook: token because that operator may appear only once.
        /// </summary>
        public void SetNotebookName(String name) {
            _trashSelected = false;
            if(name == string.Empty) { // Empty notebook name really means remove the notebook name token form the token list
                lock(_tokensGuard) {
                    IEnumerable<QueryToken> tokens = GetTokensSnapshot();
                    foreach(QueryToken qt in tokens) {
                        if(qt.hasNotebookOperator) {
                            _queryTokens.Remove(qt);
                        }
                    }
                }
            } else {
                QueryToken newToken = QueryToken.CreateNotebookToken(name);
                _queryTokens.Add(newToken);
            }
        }

        /// <summary>
        /// Starts from id -1 when trash is selected and 0 otherwise, takes the selected notebook's
        /// Uid when there is one, and fetches that notebook's note ids through
        /// GetNotebookNotesTask.
        /// </summary>
        private int[] GetSearchNotesSet() {
            int? notebookUid = _trashSelected ? -1 : 0;
            if(NotebookController.Instance.SelectedNotebook != null) {
                notebookUid = NotebookController.Instance.SelectedNotebook.Uid;
            }
            
            if(notebookUid != null) {
                GetNotebookNotesTask task = new GetNotebookNotesTask((int) notebookUid);
                // On a thread in the Database category the task runs inline; any other thread
                // queues it at Critical priority and blocks in WaitOne until it has run, then
                // reads the result as int[].
                if(TaskProcessorController.Instance.IsThreadCategory(System.Threading.Thread.CurrentThread, "Database")) {
                    task.Execute();
                } else {
                    // This task ends up being called in the DB queue
                    task.Priority = TaskPrioirty.Critical;
                    TaskProcessorController.Instance.PushTask(task);
                    task.WaitOne(); 
                }
                return (int[])task.Result;
            }
            return null;
        }

        /// <summary>
        /// Same id rule as GetSearchNotesSet: -1 for trash, 0 for none, else the selected
        /// notebook's Uid, which wins even while trash is selected.
        /// </summary>
        private int SelectedNotebook {
            get {
                int notebook = _trashSelected ? -1 : 0;
                if(NotebookController.Instance.SelectedNotebook != null) {
                    notebook = NotebookController.Instance.SelectedNotebook.Uid;
                }
                return notebook;
            }
        }

        /// <summary>
        /// Puts the notebook token first, then "any: " only if some other token exists, then every
        /// remaining token in list order with a trailing space. Example: [foo, notebook:Work, any:,
        /// tag:x] gives "notebook:Work any: foo tag:x ", while a list holding only any: gives an
        /// empty string.
        /// </summary>
        public string GenerateQuery() {
            StringBuilder query = new StringBuilder();
            QueryToken notebookToken = null;
            bool hasAnyOperator = false;
            bool hasWords = false;
            
            // Iterate through and put Notebook token at the front
            foreach(QueryToken qt in _queryTokens.Tokens) {
                if(qt.hasNotebookOperator) {
                    notebookToken = qt;
                    continue;
                }
                if(qt.hasAnyOperator) {
                    hasAnyOperator = true;
                    continue;
                }
                hasWords = true;
            }
            if(notebookToken != null) {
                query.Append(notebookToken.tokenString);
                query.Append(" ");
            }
            if(hasAnyOperator) {
                if(hasWords) {
                    query.Append("any: ");
                }
            }
            
            foreach(QueryToken qt in _queryTokens.Tokens) {
                if(!qt.hasNotebookOperator && !qt.hasAnyOperator) {
                    query.Append(qt.tokenString);
                    query.Append(" ");
                }
            }
            return query.ToString();
        }

        protected void OnPropertyChanged(string name) {
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot leave it null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if(handler != null) {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Zeroes the count without raising PropertyChanged and empties the tokens and the saved
        /// search name; TrashSelected keeps its value.
        /// </summary>
        internal void Reset() {
            _notesCount = 0;
            _queryTokens.Clear();
            SavedSearchName = string.Empty;
        }

        /// <summary>
        /// Listeners are told first; notes then reload only when reloadNotes is ReloadNotes and
        /// ShouldLoadNotes has subscribers. Any exception from either handler is logged and
        /// swallowed.
        /// </summary>
        public void FireQueryDefinitionChangedEvent(ReasonOfChange reason, ReloadNotesPolicy reloadNotes) {
            try {
                Action<ReasonOfChange> changed = QueryDefinitionChanged;
                if(changed != null) {
                    changed(reason);
                }
                if(reloadNotes == ReloadNotesPolicy.ReloadNotes) {
                    Action<string, int, Evernote.UI.Controllers.ReasonOfNoteLoad> shouldLoad = ShouldLoadNotes;
                    if(shouldLoad != null) {
                        // Checks a single bit, so Trash|Notebook also takes this branch; it loads
                        // with an empty query only while trash is selected, and otherwise does
                        // nothing.
                        if((reason & ReasonOfChange.Trash) == ReasonOfChange.Trash) {
                            if(_trashSelected == true) {
                                string query = "";
                                shouldLoad(query, SelectedNotebook, Evernote.UI.Controllers.ReasonOfNoteLoad.Regular);
                            }
                        } else {
                            _trashSelected = false;
                            // If we aren't specifically changing to trash, then the current selection must not be the trash, otherwise
                            // we wouldn't be doing a general action that wants to fire this off
                            ReloadNotes();
                        }
                    }
                }
            } catch(Exception e) {
                Logger.Instance.Error(e);
            }
        }

        public void ReloadNotes() {
            ReloadNotes(Evernote.UI.Controllers.ReasonOfNoteLoad.Regular);
        }

        /// <summary>
        /// Reads the trash flag once: while it is set the query is empty, otherwise it is
        /// GenerateQuery's text; either way SelectedNotebook supplies the id, and nothing runs
        /// without subscribers.
        /// </summary>
        public void ReloadNotes(Evernote.UI.Controllers.ReasonOfNoteLoad reason) {
            Action<string, int, Evernote.UI.Controllers.ReasonOfNoteLoad> shouldLoad = ShouldLoadNotes;
            if(shouldLoad != null) {
                string query = string.Empty;
                bool trashSelected = _trashSelected;
                if(trashSelected == false) {
                    query = GenerateQuery();
                }
                shouldLoad(query, SelectedNotebook, reason);
            }
        }

        /// <summary>
        /// Returns the note ids from GetSearchNotesSet, or null after logging if the fetch throws.
        /// </summary>
        public IEnumerable<int> GetCurrentNotesList() {
            try {
                int [] noteLids = GetSearchNotesSet();
                return noteLids;
            } catch(Exception e) {
                Logger.Instance.Error(e);
                return null;
            }
        }

        /// <summary>
        /// QueryToken does not override Equals, so this removes that exact object.
        /// </summary>
        internal void RemoveToken(QueryToken queryToken) {
            lock(_tokensGuard) {
                _queryTokens.Remove(queryToken);
            }
        }

        /// <summary>
        /// Returns true when the list is empty or every token is a notebook: token; notebookName
        /// gets the last notebook name seen, or empty. Example: [notebook:A] gives true and A,
        /// [notebook:A, foo] gives false.
        /// </summary>
        public bool IsQueryContainOnlyNotebookTerm(out string notebookName) {
            notebookName = string.Empty;
            bool containsNotebookTerm = false;
            bool containsSomethingElse = true;
            lock(_tokensGuard) {
                foreach(QueryToken qt in _queryTokens.Tokens) {
                    containsSomethingElse = false;
                    if(qt.hasNotebookOperator) {
                        notebookName = qt.TermWithoutStrippingQuotes;
                        continue;
                    }
                    containsNotebookTerm = true;
                }
            }
            return containsSomethingElse || !containsNotebookTerm;
        }
    }
}
