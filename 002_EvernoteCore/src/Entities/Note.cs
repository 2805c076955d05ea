/*
 * Holds a note's fields and tracks which of them changed. Most setters act only when the value
 * differs: they OR a NoteChanges flag into _noteChanges and most also raise a property-changed
 * notification. GetLoadFieldsFromChanges turns those flags into NoteLoad fields, and the Copy
 * methods transfer fields between notes and then clear the flags. Size limits come from a static
 * MaxNoteSize. Content that would break the limit is rejected and resource list changes are
 * cancelled, with handlers of static events told the offending length. While an edit is open
 * (BeginEdit/EndEdit), Title and resource-list changes are not flagged. NoteResourceIndex keeps a
 * separate counter per resource uid.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Evernote.Common.Constants;
using Evernote.Common.Logging;
using Evernote.Core.Helpers;
using Evernote.Core.NativeObjects;

namespace Evernote.Core.Entities
{
    public class Note : BindableObject, IUidProvider
    {
        /// <summary>
        /// Static, so SetMaxNoteSize changes the limit for every Note at once. It is compared
        /// against resource data sizes plus content length, as summed by CalcNoteSize.
        /// </summary>
        private static int MaxNoteSize = ApplicationConstants.MaxNoteSize;
        // max size for note content property
        public const int MaxNoteContentSize = 5242880;
        /// <summary>
        /// Backing delegates for the static events below. They are raised from
        /// _resources_ListItemsChanging and SetContents with the note and the size that broke the
        /// limit.
        /// </summary>
        private static Action<Note, int> MaxNoteSizeExceededEvent;
        private static Action<Note, int> MaxNoteContentSizeExceededEvent;

        private int _uid;// Allocated in constructor
        
        public object Tag { get; set; }
        public bool JustCreated { get; set; }

        /// <summary>
        /// Object meta-data depends on the way it was created.
        /// </summary>
        public enum CreatedBy
        {
            /// <summary>
            /// Is Clipped from a web page.
            /// </summary>
            Clipper,
            /// <summary>
            /// Was created during the import of an old folder tree.
            /// </summary>
            FolderImport,
            /// <summary>
            /// Normally created within the application.
            /// </summary>
            Normal,
            /// <summary>
            /// User has the same underlying value as Normal, so a note created by the user and one
            /// created normally cannot be told apart.
            /// </summary>
            User = Normal
        }

        public CreatedBy Creator { get; set; }

        /// <summary>
        /// The NotebookID setter relies on SetValue on this field to report whether the value
        /// actually changed.
        /// </summary>
        private StoryObject<int> _notebookID;
        private string _author;
        private string _source;
        private string _sourceApp;
        private string _sourceURL;
        private string _title;
        private string _content;
        private ListHelper<int> _resourceId;
        /// <summary>
        /// Only set internally or by Copy, and Copy gives the destination the same array as the
        /// source.
        /// </summary>
        private int [] _previousTagIDs;
        readonly private ListHelper<CryptedContent> _cryptedContents;

        private ListHelper<Resource> _resources;
        
        private DateTime _dateCreated;
        private DateTime? _dueDate;
        private DateTime _dateUpdated;
        /// <summary>
        /// Accumulated change flags. Property setters OR flags in, and the Copy methods reset it to
        /// None after assigning fields.
        /// </summary>
        private NoteChanges _noteChanges;
        private NoteLoad _loadedFields;

        private double _altitude;
        private double _longitude;
        private string _geoCountry;
        private string _geoAdminLevel1;
        private string _geoAdminLevel2;
        private string _geoAdminLevel3;
        private RecoStatus _noteRecoStatus;
        private double _latitude;
        private string _htmlContent;
        private bool _isDeletedNote;
        private readonly NoteResourceIndex _resourceIndexer;

        public Note() : this(0)
        {
        }
        
        /// <summary>
        /// The uid is stored without notification and handed to the tag list. Tag, resource and
        /// resource-id list events are hooked here so that later list changes reach the change
        /// flags and the size check.
        /// </summary>
        public Note(int uid)
        {
            Creator = CreatedBy.Normal;
            this._uid = uid;
            _resourceId = new ListHelper<int>();
            _resources = new ListHelper<Resource>();
            if (_tags == null)
            {
                _tags = new ObservableListSource<Tag> { AutoSort = true };
            }
            else
            {
                _tags.Clear();
            }
            // Hooked so that tag adds and removes mark NoteChanges.Tags (see
            // TagCollectionChanged).
            _tags.CollectionChanged += _tags_CollectionChanged;
            _tags.NoteUid = uid;
            _cryptedContents = new ListHelper<CryptedContent>();
            _resourceIndexer = new NoteResourceIndex();
            // Both the resource-id list and the resource list share one handler, which
            // re-announces NoteSize and flags Resources.
            _resourceId.ListItemsChanged += resources_ListItemsChanged;
            _resources.ListItemsChanged += resources_ListItemsChanged;
            _resources.ListItemsChanging += _resources_ListItemsChanging;
            // Increments the static counter shared by all notes and stores the result, so the
            // first note constructed gets 1 and the next gets 2.
            NoteNum = _num = ++_num;
        }


        /// <summary>
        /// Affects every Note, including those already constructed, because MaxNoteSize is static.
        /// </summary>
        public static void SetMaxNoteSize(int noteSize)
        {
            MaxNoteSize = noteSize;
        }

        public static int GetNoteUID(Note note)
        {
            // A null note maps to uid 0, which is also the uid of a note made with the
            // parameterless constructor.
            return note == null ? 0 : note.Uid;
        }

        /// <summary>
        /// Add and remove are marked Synchronized, so subscriptions from different threads are
        /// serialised on a lock for this static event.
        /// </summary>
        public static event Action<Note, int> MaxNoteSizeExceeded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { MaxNoteSizeExceededEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { MaxNoteSizeExceededEvent -= value; }
        }

        public static event Action<Note, int> MaxNoteContentSizeExceeded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { MaxNoteContentSizeExceededEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { MaxNoteContentSizeExceededEvent -= value; }
        }

        /// <summary>
        /// The same NoteResourceIndex instance for the note's lifetime, created in the constructor.
        /// </summary>
        public NoteResourceIndex ResourceIndexer
        {
            get
            {
                return _resourceIndexer;
            }
        }

        /// <summary>
        /// Re-set the object bindings when setting changed.
        /// </summary>
        public bool IsDeletedNote
        {
            get { return _isDeletedNote; }
            set
            {
                if (value != _isDeletedNote)
                {
                    _isDeletedNote = value;
                    RaisePropertyChanged("IsDeletedNote");
                }
            }
        }

        public int TodoCount { get; set; }

        /// <summary>
        /// Copy from source note to destination note the requested fields
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="load"></param>
        public static void Copy(Note source, Note destination, NoteLoad load)
        {
            if (load == NoteLoad.None)
                return;

            if ((load & NoteLoad.Size) == NoteLoad.Size)
                destination.Size = source._size;

            if ((load & NoteLoad.Sync) == NoteLoad.Sync)
                destination.SyncRequired = source._syncRequired;

            if ((load & NoteLoad.Title) == NoteLoad.Title)
                destination.Title = source._title;

            if ((load & NoteLoad.DateUpdated) == NoteLoad.DateUpdated)
                destination.DateUpdated = source._dateUpdated;

            if ((load & NoteLoad.Author) == NoteLoad.Author)
                destination.Author = source._author;

            // Clearing the flags makes the destination count as unchanged after it has been filled
            // from the source.
            destination.NoteChanges = NoteChanges.None;
        }

        /// <summary>
        /// Returns the fields which are needed to be loaded according to existing note changes
        /// </summary>
        /// <param name="changes"></param>
        /// <returns></returns>
        public static NoteLoad GetLoadFieldsFromChanges(NoteChanges changes)
        {
            if (changes == NoteChanges.None)
                return NoteLoad.None;

            NoteLoad loadFields = NoteLoad.None;

            if ((changes & NoteChanges.Notebook) == NoteChanges.Notebook)
                loadFields |= NoteLoad.Notebook;

            if ((changes & NoteChanges.Author) == NoteChanges.Author)
                loadFields |= NoteLoad.Author;

            if ((changes & NoteChanges.Source) == NoteChanges.Source)
                loadFields |= NoteLoad.Source;

            if ((changes & NoteChanges.SourceApp) == NoteChanges.SourceApp)
                loadFields |= NoteLoad.SourceApp;

            if ((changes & NoteChanges.SourceURL) == NoteChanges.SourceURL)
                loadFields |= NoteLoad.SourceURL;

            if ((changes & NoteChanges.Title) == NoteChanges.Title)
                loadFields |= NoteLoad.Title;

            if ((changes & NoteChanges.Content) == NoteChanges.Content)
                loadFields |= NoteLoad.Content;

            if ((changes & NoteChanges.Resources) == NoteChanges.Resources)
                loadFields |= NoteLoad.Resources;

            if ((changes & NoteChanges.Tags) == NoteChanges.Tags)
                loadFields |= NoteLoad.Tags;

            if ((changes & NoteChanges.DateCreated) == NoteChanges.DateCreated)
                loadFields |= NoteLoad.DateCreated;

            if ((changes & NoteChanges.DueDate) == NoteChanges.DueDate)
                loadFields |= NoteLoad.DueDate;

            if ((changes & NoteChanges.DateUpdated) == NoteChanges.DateUpdated)
                loadFields |= NoteLoad.DateUpdated;

            if ((changes & NoteChanges.Longitude) == NoteChanges.Longitude)
                loadFields |= NoteLoad.Longitude;

            if ((changes & NoteChanges.Latitude) == NoteChanges.Latitude)
                loadFields |= NoteLoad.Latitude;

            if ((changes & NoteChanges.Altitude) == NoteChanges.Altitude)
                loadFields |= NoteLoad.Altitude;


            return loadFields;
        }

        public static void Copy(Note source, Note destination)
        {
            Copy(source, destination, false, false);
        }
        
        /// <summary>
        /// Copies every field through the destination's setters and then clears its change flags.
        /// The resource-id list and previous tag array are shared with the source rather than
        /// duplicated. Tags and resources are copied only when asked.
        /// </summary>
        public static void Copy(Note source, Note destination, bool copyResources, bool copyTags)
        {
            destination.NotebookID = source._notebookID;
            destination.Author = source._author;
            destination.Source = source._source;
            destination.SourceApp = source._sourceApp;
            destination.SourceURL = source.SourceURL;
            // Title is assigned inside an edit so the setter skips the Title flag, and the finally
            // block ends the edit even if assignment throws.
            try
            {
                destination.BeginEdit();
                destination.Title = source._title;
            }
            finally
            {
                destination.EndEdit();
            }
            // This goes through SetContents with limit checking, so it is measured against the
            // destination's current resources. Those are the resources before any copyResources
            // replacement below. When the check fails, the destination keeps its old content and
            // the content-size event fires.
            destination.Content = source._content;
            destination.HtmlContent = source._htmlContent;
            destination._resourceId = source._resourceId;
            destination._previousTagIDs = source._previousTagIDs;
            destination.Creator = source.Creator;

            if (copyTags)
            {
                destination.BeginEdit();
                destination.Tags.Clear();
                if (source._tags != null)
                {
                    // The source's tag list is locked on its Sync object while its items are
                    // added, so the list is not read while another holder of that lock changes it.
                    lock (source._tags.Sync)
                        destination.Tags.AddRange(source._tags);
                }
                destination.EndEdit();
            }

            if (copyResources)
            {
                // Builds a new list from a snapshot array; the Resource objects themselves are
                // shared with the source. The new list gets the same event handlers as the
                // constructor attaches.
                Resource[] resources = new Resource[source.Resources.Count];
                source.Resources.CopyTo(resources);
                // Assigning the field directly bypasses the Resources setter, so no Resources flag
                // is added here.
                destination._resources = new ListHelper<Resource>(resources);
                destination._resources.ListItemsChanged += destination.resources_ListItemsChanged;
                destination._resources.ListItemsChanging += destination._resources_ListItemsChanging;
            }

            destination.DateCreated = source._dateCreated;
            destination.DueDate = source._dueDate;
            destination.DateUpdated = source._dateUpdated;
            destination.Longitude = source._longitude;
            destination.NoteRecoStatus = source._noteRecoStatus;
            destination.Latitude = source._latitude;
            destination.Altitude = source._altitude;
            destination.Size = source._size;
            destination.SyncRequired = source._syncRequired;
            destination.ContentType = source.ContentType;
            destination.GeoCountry = source.GeoCountry;
            destination.GeoAdminLevel1 = source.GeoAdminLevel1;
            destination.GeoAdminLevel2 = source.GeoAdminLevel2;
            destination.GeoAdminLevel3 = source.GeoAdminLevel3;
            // Resets the flags accumulated by all the setter calls above, leaving the copy with no
            // pending changes.
            destination.NoteChanges = NoteChanges.None;
        }

        /// <summary>
        /// Only settable inside the assembly; IsInk just compares it with ContentType.Ink.
        /// </summary>
        public ContentType ContentType { get; internal set; }

        public bool IsInk
        {
            get { return ContentType == ContentType.Ink; }
        }
        
        public double Longitude
        {
            get { return _longitude; }
            set
            {
                if (_longitude != value)
                {
                    _longitude = value;
                    _noteChanges |= NoteChanges.Longitude;
                    RaisePropertyChanged("Longitude");
                }
            }
        }
        
        public string GeoCountry
        {
            get { return _geoCountry; }
            set
            {
                if (_geoCountry != value)
                {
                    _geoCountry = value;
                    _noteChanges |= NoteChanges.GeoCountry;
                    RaisePropertyChanged("GeoCountry");
                }
            }
        }
        
        public string GeoAdminLevel1
        {
            get { return _geoAdminLevel1; }
            set
            {
                if (_geoAdminLevel1 != value)
                {
                    _geoAdminLevel1 = value;
                    _noteChanges |= NoteChanges.GeoAdminLevel1;
                    RaisePropertyChanged("GeoAdminLevel1");
                }
            }
        }
        
        public string GeoAdminLevel2
        {
            get { return _geoAdminLevel2; }
            set
            {
                if (_geoAdminLevel2 != value)
                {
                    _geoAdminLevel2 = value;
                    _noteChanges |= NoteChanges.GeoAdminLevel2;
                    RaisePropertyChanged("GeoAdminLevel2");
                }
            }
        }
        
        public string GeoAdminLevel3
        {
            get { return _geoAdminLevel3; }
            set
            {
                if (_geoAdminLevel3 != value)
                {
                    _geoAdminLevel3 = value;
                    _noteChanges |= NoteChanges.GeoAdminLevel3;
                    RaisePropertyChanged("GeoAdminLevel3");
                }
            }
        }
        
        /// <summary>
        /// Unlike the location setters around it, this raises a notification but adds no
        /// NoteChanges flag.
        /// </summary>
        public RecoStatus NoteRecoStatus
        {
            get { return _noteRecoStatus; }
            set
            {
                if (_noteRecoStatus != value)
                {
                    _noteRecoStatus = value;
                    RaisePropertyChanged("NoteRecoStatus");
                }
            }
        }
        
        public double Latitude
        {
            get { return _latitude; }
            set
            {
                if (_latitude != value)
                {
                    _latitude = value;
                    _noteChanges |= NoteChanges.Latitude;
                    RaisePropertyChanged("Latitude");
                }
            }
        }

        public double Altitude
        {
            get { return _altitude; }
            set
            {
                if (_altitude != value)
                {
                    _altitude = value;
                    _noteChanges |= NoteChanges.Altitude;
                    RaisePropertyChanged("Altitude");
                }
            }
        }        
        /// <summary>
        /// Only a change to a tag's Name makes the Tags property re-announce itself; other tag
        /// property changes are ignored.
        /// </summary>
        private void Tags_NotifyItemsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                RaisePropertyChanged("Tags");
            }
        }

        /// <summary>
        /// Remembers the action of the latest tag collection event so that TagCollectionChanged,
        /// which takes no arguments, can branch on it.
        /// </summary>
        private NotifyCollectionChangedAction _actionTagChanged;

        private void _tags_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _actionTagChanged = e.Action;
            TagCollectionChanged();
        }

        /// <summary>
        /// Sets _internalChanging during the sort so that moves caused by sorting are not flagged
        /// as tag edits. It still raises Tags once in the finally block, whether or not the sort
        /// throws.
        /// </summary>
        private void TagsSort()
        {
            try
            {
                _internalChanging = true;
                Tags.Sort();
            }
            finally
            {
                RaisePropertyChanged("Tags");
                _internalChanging = false;
            }
        }

        
        /// <summary>
        /// Ignored while an internal sort runs. Remove and Move raise Tags, but Move adds no flag
        /// because order is not a change. Add and Remove set NoteChanges.Tags, and Add raises no
        /// notification here. Other actions such as Reset or Replace do nothing.
        /// </summary>
        public void TagCollectionChanged()
        {
            if (!_internalChanging)
            {
                if (_actionTagChanged == NotifyCollectionChangedAction.Remove || _actionTagChanged == NotifyCollectionChangedAction.Move)
                {
                    RaisePropertyChanged("Tags");
                }
                if (_actionTagChanged == NotifyCollectionChangedAction.Move)
                {
                    return;
                }

                if (_actionTagChanged == NotifyCollectionChangedAction.Remove || _actionTagChanged == NotifyCollectionChangedAction.Add)
                {
                    _noteChanges = _noteChanges | NoteChanges.Tags;
                }
            }
        }


        /// <summary>
        /// Called before resource list changes. When the note's size is already over MaxNoteSize it
        /// sets cancel and reports that total to MaxNoteSizeExceeded handlers. The delegate is
        /// copied to a local first so an unsubscribe between check and call cannot null it.
        /// </summary>
        void _resources_ListItemsChanging(ref bool cancel, IEnumerable<Resource> items)
        {
            int itemsSize = 0;

            int newTotalSize = NoteSize + itemsSize;

            if (newTotalSize > MaxNoteSize)
            {
                cancel = true;
                var dlg = MaxNoteSizeExceededEvent;
                if (dlg != null)
                {
                    dlg(this, newTotalSize);
                }
            }
        }

        /// <summary>
        /// Sums the Crypted lengths of all crypted contents in the package, or returns 0 when the
        /// package's string form is empty. An exception, including a null package, is logged and
        /// whatever was summed so far is returned.
        /// </summary>
        public double CalculateEncryptionsLength(HtmlPackageData htmlPackageData)
        {
            double encryptionsLen = 0;
            try
            {
                if (string.IsNullOrEmpty(htmlPackageData.ToString()))
                {
                    return encryptionsLen;
                }
                foreach (CryptedContent c in htmlPackageData.CryptedContents)
                {
                    encryptionsLen += c.Crypted.Length;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return encryptionsLen;
        }

        /// <summary>
        /// False when either the new content or current content is null. Otherwise it adds current
        /// content length, new content string length and crypted lengths and compares with &gt;=
        /// MaxNoteContentSize. For example, 5,000,000 + 200,000 + 42,880 equals the limit and
        /// returns true.
        /// </summary>
        public bool WillExceedMaxCryptedContentSizeLength(HtmlPackageData newContent)
        {
            if (newContent != null && Content != null && Content.Length + newContent.ToString().Length + CalculateEncryptionsLength(newContent) >= MaxNoteContentSize)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Strictly greater than: a note whose total lands exactly on MaxNoteSize is still
        /// accepted.
        /// </summary>
        public bool WillExceedMaxSize(long additionalSize)
        {
            if (NoteSize + additionalSize > MaxNoteSize)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Counts resources, optionally only those whose uid is in resourcesToCount, plus the
        /// current content when requested, plus the candidate content length. SetContents passes
        /// false so the content being replaced is not counted twice.
        /// </summary>
        public bool WillContentExceedMaxSize(string content, bool includeCurrentContent, IEnumerable<int> resourcesToCount)
        {
            if (CalcNoteSize(includeCurrentContent, resourcesToCount) + (content == null ? 0 : content.Length) > MaxNoteSize)
                return true;
            else
                return false;
        }

        public bool WillContentExceedMaxSize(string content, bool includeCurrentContent)
        {
            return WillContentExceedMaxSize(content, includeCurrentContent, null);
        }

        /// <summary>
        /// Raises NoteSize on every list change, but adds the Resources flag only when no edit is
        /// open.
        /// </summary>
        private void resources_ListItemsChanged()
        {
            RaisePropertyChanged("NoteSize");
            if (!IsEditing)
            {
                _noteChanges |= NoteChanges.Resources;
            }
        }

        public int Uid
        {
            get { return _uid; }
            // Internal setter that always raises Uid, even when the value is unchanged.
            internal set
            {
                _uid = value;
                RaisePropertyChanged("Uid");
            }
        }

        /// <summary>
        /// Exposes the internal list itself, so callers adding or removing items change the note's
        /// state directly.
        /// </summary>
        public List<CryptedContent> CryptedContents 
        { 
            get { return _cryptedContents; }
        }

        /// <summary>
        /// Returns the lowest id from 1 upward that no crypted content uses. For example, ids
        /// {1,2,4} give 3, and ids {1,2,3} give 4. With n items, only ids 1..n need testing, since
        /// one of them must be free unless all are taken.
        /// </summary>
        public int GetCryptedContentsFreeIndex()
        {
            if (CryptedContents.Count == 0)
                return 1;

            for (int i = 0; i < CryptedContents.Count; i++)
            {
                int testingIndex = i + 1;
                CryptedContent foundCc = CryptedContents.Find(cc => cc.Id == testingIndex);
                if (foundCc == null)
                    return testingIndex;
            }

            return CryptedContents.Count + 1;
        }

        public CryptedContent FindCryptedContent(int index)
        {
            // Returns null when no crypted content has that id.
            return CryptedContents.Find(cc => cc.Id == index);
        }

        public StoryObject<int> NotebookID
        {
            get { return _notebookID; }
            // Flag and notification happen only when SetValue reports a change, not on a plain
            // comparison here.
            set
            {
                if (_notebookID.SetValue(value))
                {
                    _noteChanges |= NoteChanges.Notebook;
                    RaisePropertyChanged("NotebookID");
                }
            }
        }

        /// <summary>
        /// Forces bound views to re-read NotebookID without changing it; FireRefreshTags does the
        /// same for Tags.
        /// </summary>
        public void FireRefreshNotebook()
        {
            RaisePropertyChanged("NotebookID");
        }
        
        public void FireRefreshTags()
        {
            RaisePropertyChanged("Tags");
        }
        
        public string Author
        {
            get { return _author; }
            set
            {
                if (_author != value)
                {
                    _author = value;
                    _noteChanges |= NoteChanges.Author;
                    RaisePropertyChanged("Author");
                }
            }
        }
        
        /// <summary>
        /// Flags the change but raises no property notification, as does SourceApp below.
        /// </summary>
        public string Source
        {
            get { return _source; }
            set
            {
                if (_source != value)
                {
                    _source = value;
                    _noteChanges |= NoteChanges.Source;
                }
            }
        }
        
        public string SourceApp
        {
            get { return _sourceApp; }
            set
            {
                if (_sourceApp != value)
                {
                    _sourceApp = value;
                    _noteChanges |= NoteChanges.SourceApp;
                }
            }
        }
        
        public string SourceURL
        {
            get { return _sourceURL; }
            set
            {
                if (_sourceURL != value)
                {
                    _sourceURL = value;
                    // Called after _sourceURL is assigned, so SetBaseUrl's non-empty check sees
                    // the new value.
                    SetBaseUrl(value);
                    _noteChanges |= NoteChanges.SourceURL;
                    RaisePropertyChanged("SourceURL");
                }
            }
        }

        public void SetBaseUrl(string url)
        {
            Uri uri = null;
            if (string.IsNullOrEmpty(url) || Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                if (!string.IsNullOrEmpty(_sourceURL) && uri != null)
                {
                    string segmentToRemove = uri.GetComponents(
                        UriComponents.Scheme | UriComponents.Host | UriComponents.Port | UriComponents.Path,
                        UriFormat.UriEscaped);
                    string fileToRemove = uri.GetComponents(UriComponents.Path, UriFormat.UriEscaped);
                    // The Path component has no leading slash, so it is empty for a root URL and
                    // no segment is cut.
                    if (!string.IsNullOrEmpty(fileToRemove))
                    {
                        if (!segmentToRemove.EndsWith("/"))
                        {
                            int lastUrlDelimiter = segmentToRemove.LastIndexOf('/');
                            if (lastUrlDelimiter > 0 && lastUrlDelimiter <= segmentToRemove.Length)
                            {
                                segmentToRemove = segmentToRemove.Substring(0, lastUrlDelimiter);
                            }
                        }
                    }
                    // Trimming removes the trailing slash of directory URLs and root URLs.
                    BaseUrl = segmentToRemove.Trim('/');
                }
            }
        }

        public string BaseUrl { get; private set; }

        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    RaisePropertyChanged("Title");
                    // During an edit the title still notifies bindings but is not recorded as a
                    // change.
                    if (!IsEditing)
                    {
                        _noteChanges |= NoteChanges.Title;
                    }
                }
            }
        }
        
        public string Content
        {
            get { return _content; }
            // Always checks limits; SetContents(value, false) is the way to bypass the check.
            set
            {
                SetContents(value, true);
            }
        }

        /// <summary>
        /// Set note contents
        /// </summary>
        /// <param name="contents">setting contents</param>
        /// <param name="checkLimits">should check content size limit after setting</param>
        public void SetContents(string contents, bool checkLimits)
        {
            // Setting the same content does nothing, including no limit check and no flag.
            if (_content != contents)
            {
                // Measured against resources plus the new content only, because the content being
                // replaced is about to go.
                if (checkLimits && WillContentExceedMaxSize(contents, false))
                {
                    // When the limit is hit the content is left unchanged and handlers get the
                    // rejected length, which is 0 for null contents.
                    var dlg = MaxNoteContentSizeExceededEvent;

                    if (dlg != null)
                    {
                        dlg(this, contents == null ? 0 : contents.Length);
                    }

                    return;
                }

                // Raises no property notification, unlike most other setters.
                _content = contents;
                _noteChanges |= NoteChanges.Content;
            }
        }

        public int[] PreviousTagIDs 
        {
            get { return this._previousTagIDs; }
            internal set { this._previousTagIDs = value; } 
        }

        public ObservableListSource<Evernote.Core.Entities.Tag> Tags
        {
            get { return _tags; }
        }
        
        public DateTime DateCreated
        {
            get { return _dateCreated; }
            set
            {
                if (_dateCreated != value)
                {
                    _dateCreated = value;
                    RaisePropertyChanged("DateCreated");
                    _noteChanges |= NoteChanges.DateCreated;
                }
            }
        }
        
        public DateTime? DueDate
        {
            get { return _dueDate; }
            set
            {
                if (_dueDate != value)
                {
                    _dueDate = value;
                    _noteChanges |= NoteChanges.DueDate;
                    RaisePropertyChanged("DueDate");
                }
            }
        }

        /// <summary>
        /// Sets the DateUpdated property
        /// </summary>
        public DateTime DateUpdated
        {
            get { return _dateUpdated; }
            set
            {
                if (_dateUpdated != value)
                {
                    _dateUpdated = value;
                    _noteChanges |= NoteChanges.DateUpdated;
                    RaisePropertyChanged("DateUpdated");
                }
            }
        }

        /// <summary>
        /// Forces the DateUpdated property to be bound to UI
        /// </summary>
        public void OnBindingDateUpdated()
        {
            RaisePropertyChanged("DateUpdated");
        }

        /// <summary>
        /// Setting this replaces all flags at once; the Copy methods use it to clear them.
        /// </summary>
        public NoteChanges NoteChanges
        {
            get { return _noteChanges; }
            set { _noteChanges = value; }
        }

        /// <summary>
        /// Indicate should the force note date updated while saving.
        /// </summary>
        /// <returns></returns>
        public bool ShouldForceDateUpdated()
        {
            return !HasFlag(this.NoteChanges, NoteChanges.DateUpdated) && 
                   !HasFlag(this.NoteChanges, NoteChanges.DateCreated) && 
                   !HasFlag(this.NoteChanges, NoteChanges.GeoCountry) &&
                   !HasFlag(this.NoteChanges, NoteChanges.GeoAdminLevel1) &&
                   !HasFlag(this.NoteChanges, NoteChanges.GeoAdminLevel2) &&
                   !HasFlag(this.NoteChanges, NoteChanges.GeoAdminLevel3) &&
                   !HasFlag(this.NoteChanges, NoteChanges.Tags) &&
                   !HasFlag(this.NoteChanges, NoteChanges.DueDate) &&
                   this.NoteChanges != NoteChanges.None;
        }

        /// <summary>
        /// Check if the object has a flag in the note changes
        /// </summary>
        /// <param name="flagsSet">the note changes</param>
        /// <param name="flagToCheck">the relevant flag</param>
        /// <returns>true if the object has the flag</returns>
        private static bool HasFlag(NoteChanges flagsSet, NoteChanges flagToCheck)
        {
            return (flagsSet & flagToCheck) == flagToCheck;
        }

        public NoteLoad LoadedFields
        {
            get { return _loadedFields; }
            set { _loadedFields = value; }
        }

        public ListHelper<Resource> Resources
        {
            get { return _resources; }
            set
            {
                // Compared by reference, so assigning a list with identical items but a different
                // instance still flags Resources.
                if (!ReferenceEquals(_resources, value))
                {
                    _resources = value;
                    _noteChanges |= NoteChanges.Resources;
                }
            }
        }

        /// <summary>
        /// True as soon as one resource is not deleted. No resources, or an exception while
        /// enumerating, which is logged, gives false.
        /// </summary>
        public bool CanSaveAttachments()
        {
            try
            {
                if (_resources != null && _resources.Count > 0)
                {
                    foreach (Resource resource in _resources)
                    {
                        if (!resource.IsDeleted)
                            return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return false;
        }
        
        /// <summary>
        /// Includes current content; equals resource data sizes plus content length as computed by
        /// CalcNoteSize.
        /// </summary>
        public int NoteSize
        {
            get { return CalcNoteSize(true); }
        }

        /// <summary>
        /// Sums DataSize of non-deleted resources, limited to uids in resourcesToCount when that is
        /// non-null, then adds content length if asked. For example, resources of 1000 and 2000
        /// bytes with the second deleted, plus 500 characters of content, give 1500. With no
        /// resource list the result is 0, content included.
        /// </summary>
        private int CalcNoteSize(bool includeContents, IEnumerable<int> resourcesToCount)
        {
            int uploadSize = 0;
            if (_resources != null)
            {
                foreach (Resource resource in _resources)
                {
                    if (!resource.IsDeleted)
                    {
                        if (resourcesToCount == null || resourcesToCount.Contains(resource.Uid))
                            uploadSize += (int) resource.DataSize;
                    }
                }

                if (includeContents)
                {
                    uploadSize += _content == null? 0: _content.Length;
                }
            }

            return uploadSize;
        }

        private int CalcNoteSize(bool includeContents)
        {
            return CalcNoteSize(includeContents, null);
        }

        public string HtmlContent
        {
            get { return _htmlContent; }
            set
            {
                if (_htmlContent != value)
                {
                    _htmlContent = value;
                    // HTML changes raise ConvertEnml rather than Content, and
                    // GetLoadFieldsFromChanges has no mapping for it.
                    _noteChanges |= NoteChanges.ConvertEnml;
                }
            }
        }
        
        /// <summary>
        /// Internal setter that notifies but adds no change flag; SyncRequired below behaves the
        /// same way but is public.
        /// </summary>
        public uint Size
        {
            get { return this._size; }
            internal set
            {
                if (this._size != value)
                {
                    this._size = value;
                    this.RaisePropertyChanged("Size");
                }
            }
        }

        public bool SyncRequired
        {
            get { return this._syncRequired; }
            set
            {
                if (this._syncRequired != value)
                {
                    this._syncRequired = value;
                    this.RaisePropertyChanged("SyncRequired");
                }
            }
        }

        public override string ToString()
        {
            // Reads _notebookID.Value and _resources.Count directly; tags count is 0 when there is
            // no tag list.
            return string.Format("Uid: {0}, Title: {1}, NotebookId: {2}, Author: {3}, Resources: {4}, SourceURL: '{5}', TagsCount: {6}", 
                _uid, 
                _title, 
                _notebookID.Value, 
                _author, 
                _resources.Count,
                _sourceURL,
                _tags != null ? _tags.Count : 0);
        }



        /// <summary>
        /// Encapsulates the decryption state of a note.
        /// </summary>
        public class DecryptedContext
        {
            public readonly bool ShowEncryptedText;
            public readonly string CurrentPass;
            public readonly string CurrentHint;
            public int CurrentEncryptionIndex;
            public readonly int DisplayedEncryptionIndex;
            public readonly IntPtr CurrentEncryptionContainer;
            public DecryptedContext(){}
            public DecryptedContext(bool showEncryptedText, string currentPass, string currentHint, 
                int currentEncryptionIndex, int displayedEncryptionIndex, IntPtr currentEncryptionContainer)
            {
                this.ShowEncryptedText = showEncryptedText;
                this.CurrentPass = currentPass;
                this.CurrentHint = currentHint;
                this.CurrentEncryptionIndex = currentEncryptionIndex;
                this.DisplayedEncryptionIndex = displayedEncryptionIndex;
                this.CurrentEncryptionContainer = currentEncryptionContainer;
            }
        }

        /// <summary>
        /// Whatever internal value the note has currently decrypted (shown)
        /// </summary>
        public DecryptedContext DecryptedRegion;

        /// <summary>
        /// Shared across all notes and only incremented in the constructor; NoteNum keeps each
        /// note's own value.
        /// </summary>
        static int _num;
        public int NoteNum;

        /// <summary>
        /// True only while TagsSort runs, telling TagCollectionChanged to ignore the sort's
        /// collection events.
        /// </summary>
        bool _internalChanging;
        private uint _size;
        private bool _syncRequired;
        private readonly ObservableListSource<Tag> _tags;
    }

    /// <summary>
    /// Keeps a per-resource index counter.
    /// </summary>
    public class NoteResourceIndex
    {
        readonly Dictionary<int, int> _hastTable;
        public NoteResourceIndex()
        {
            _hastTable = new Dictionary<int, int>();
        }

        public int GetResourceIndex(int resourceUid)
        {
            // TryGetValue leaves index at 0 when the uid is absent, so missing entries need no
            // separate check.
            int index;
            _hastTable.TryGetValue(resourceUid, out index);
            return index;
        }

        /// <summary>
        /// Creates the entry on first use, so the first call for a uid stores 1 and the second
        /// stores 2.
        /// </summary>
        public void IncreaseIndex(int resourceUid)
        {
            int index;
            _hastTable.TryGetValue(resourceUid, out index);
            _hastTable[resourceUid] = ++index;
        }

        public void Clear()
        {
            _hastTable.Clear();
        }
    }
}
