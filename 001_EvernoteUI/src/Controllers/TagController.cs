/*
 * Keeps the tag tree shown in the UI in step with the tag database. A single, lazily created
 * controller owns a flat list of tags headed by a hidden root, and a CollectionViewSource filters
 * that list for the tree view. Edits arrive in two ways: as public calls (adding or removing notes
 * on tags, restoring notes, refreshing after sync) or as static events raised by Tag and
 * TagListSource. Each edit opens a transaction through the tag manager, records what changed in
 * the shared _createdTags, _updatedTags or _deletedTags fields, and hooks a Committed handler. The
 * handler then places tags at sorted positions in the flat list, raises TagCreated, TagUpdated or
 * TagDeleted, and may ask for a view refresh. Because those change collections are shared fields,
 * every operation clears them before filling them, and the commit handlers read them afterward.
 */
namespace Evernote.UI.Controllers
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using Evernote.Common.Logging;
    using Evernote.Core.Entities;
    using Evernote.Core.Helpers;
    using Evernote.Core.Managers;
    using Evernote.Core.NativeObjects;
    using Evernote.UI.Entities;
    using Evernote.UI.UIControllers;
    using Evernote.UI.Utils;
    using Evernote.UI.Properties;

    /// <summary>
    /// Obtained through Instance only. Its constructor subscribes to static events on Tag and
    /// TagListSource, so once it exists every tag edit, creation or deletion raised through those
    /// events in the process is persisted by this controller.
    /// </summary>
    public class TagController
    {
        #region fields

        /// <summary>
        /// Uid of the placeholder tag with an empty name. The view filter checks it to decide
        /// whether the placeholder may be shown.
        /// </summary>
        public const int EmptyTagUid = -1;
        /// <summary>
        /// Uid of the hidden root, whose SubTags hold the top-level tags. Code below also treats
        /// Uid 0 on an ordinary tag as a tag not yet stored in the database.
        /// </summary>
        public const int RootTagUid = 0;

        private static TagController _instance;
        private static readonly object _instanceSync = new object();

        /// <summary>
        /// A single static placeholder shared by the whole process. The constructor hangs it under
        /// a fresh root, and UpdateTagSource re-adds it to the root's children after sync.
        /// </summary>
        private static readonly Tag EmptyTag = new Tag { Uid = EmptyTagUid, Name = string.Empty };

        private readonly TransactionManager _transactionManager;
        private readonly TagManager _tagManager;
        private readonly TagListSource _tags;
        private readonly CollectionViewSource _tagsSource;

        /// <summary>
        /// Filled by _tags_DeleteTags and read by tran_DeleteTagCommited, which fires TagDeleted
        /// with these tags and then clears the list.
        /// </summary>
        private readonly List<Tag> _deletedTags;
        /// <summary>
        /// Tags changed in the current operation, with the flags that tran_TagUpdateCommited uses
        /// to decide whether to move a tag in the flat list. Dictionary.Add throws on a tag that is
        /// already present, so callers that may add a tag twice remove it first.
        /// </summary>
        private readonly IDictionary<Tag, TagChanges> _updatedTags;
        /// <summary>
        /// In-memory tags that received database uids in the current transaction.
        /// tran_TagCreateCommited inserts them into the view and clears the list.
        /// </summary>
        private readonly IList<Tag> _createdTags;

        /// <summary>
        /// Maps tag name to note uids pending removal from that tag. Calls merge into it, and
        /// RemoveNotesAndAddNewNoteToTagsView consumes it and sets it back to null.
        /// </summary>
        private IDictionary<string, IList<int>> _noteTags;
        /// <summary>
        /// Uids of tags to show while HideUnusedTags is on. A null value makes the filter accept
        /// every ordinary tag.
        /// </summary>
        private HashSet<int> _visibleTagsWithParents;

        /// <summary>
        /// Carried from one filter callback to the next within a single pass of the view.
        /// _hasAcceptedItem tells whether an ordinary tag was accepted since the last root or
        /// placeholder item was filtered.
        /// </summary>
        private bool _hasAcceptedItem;
        private bool _isAcceptedEmptyTag;

        #endregion

        #region Constructor
        
        /// <summary>
        /// The sort and hide options must be read before the view is wired, because the filter
        /// reads HideUnusedTags as soon as the view evaluates items.
        /// </summary>
        private TagController()
        {
            //sort options
            TagViewSort = ApplicationContext.TagViewSort;
            HideUnusedTags = ApplicationContext.HideUnusedTags;

            //manager for db operations
            _tagManager = ApplicationController.Instance.Facade.TagManager;
            // The tag manager asks this controller for in-memory Tag objects by uid or by name, so
            // lookups reuse the objects already shown instead of new ones.
            _tagManager.OnGetCachedTagsRequest += TagManager_OnGetCachedTagsRequest;
            _tagManager.OnGetCachedTagsByNamesRequest += TagManager_OnGetCachedTagsByNamesRequest;
            _transactionManager = ApplicationController.Instance.Facade.TransactionManager;

            //Deleted tags in data base and Deleted by user
            _deletedTags = new List<Tag>();

            //New tags in db // _createdTags will contain only selected items
            _createdTags = new List<Tag>();

            //need to update info about tags in db
            _updatedTags = new Dictionary<Tag, TagChanges>();

            // The view's Source is set further down, only after the root item exists.
            _tagsSource = new CollectionViewSource();
            
            #region create root item

            //empty item at the top of the list
            try
            {
                // The parent is assigned inside BeginEdit/EndEdit. The finally block ensures
                // EndEdit runs even if the assignment throws.
                EmptyTag.BeginEdit();
                EmptyTag.ParentTag = new Tag { Uid = RootTagUid, Name = string.Empty };
            }
            finally
            {
                EmptyTag.EndEdit();
            }
            
            // The placeholder becomes a child of the root, but the flat list built next contains
            // only the root itself.
            EmptyTag.ParentTag.SubTags.BaseAdd(EmptyTag);

            //create root item
            _tags = new TagListSource
                        {
                            EmptyTag.ParentTag // root item
                        };

            #endregion

            //source for treeview
            _tagsSource.Source = Tags;
            // The filter runs for each item every time the view refreshes; see _tagsSource_Filter
            // for the state it keeps between items.
            _tagsSource.Filter += _tagsSource_Filter;

            //event from tag object when tag object was edited on fly
            Tag.UpdateTag += tag_UpdateTag;
            //event from tags object when was user added new one (for example in tag-autocomplete control)
            TagListSource.CreateTags += _tags_CreateTags;
            //event from tags object when was user deleted one
            TagListSource.DeleteTags += _tags_DeleteTags;
        }

        #endregion

        #region Instance

        /// <summary>
        /// Double-checked locking. The unlocked null test avoids taking the lock once the instance
        /// exists, and the second test inside the lock stops two threads from each building a
        /// controller and subscribing the static events twice.
        /// </summary>
        public static TagController Instance
        {
            get
            {
                if (_instance == null)
                    lock (_instanceSync)
                    {
                        if (_instance == null)
                            _instance = new TagController();
                    }
                return _instance;
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// The flat list bound to the tree. Index 0 is always the hidden root, which is why many
        /// methods use Tags[0] as the default parent.
        /// </summary>
        public IListHelper<Tag> Tags
        {
            get
            {
                return _tags;
            }
        }

        /// <summary>
        /// Filtered view over Tags. Calling Refresh on it reruns _tagsSource_Filter for every item.
        /// </summary>
        public System.ComponentModel.ICollectionView TagsView
        {
            get
            {
                return _tagsSource.View;
            }
        }

        /// <summary>
        /// Read once from ApplicationContext in the constructor. Passed to every TagComparer built
        /// here, so it decides the insertion positions computed by GetIndex.
        /// </summary>
        public TagViewSort TagViewSort { get; set; }

        /// <summary>
        /// Read at construction. RefreshTagsView and the filter use it to hide tags with no notes.
        /// tran_TagCreateCommited can switch it off.
        /// </summary>
        public bool HideUnusedTags { get; set; }

        /// <summary>
        /// Contains all tag names from database
        /// </summary>
        public IList<string> AllTagsName
        {
            get
            {
                return _tagManager.AllTagsName;
            }
        }

        #endregion

        #region events !

        /// <summary>
        /// Receives a copy of the tags created in the committed transaction, taken before
        /// _createdTags is cleared.
        /// </summary>
        public event Action<IEnumerable<Tag>> TagCreated;

        public event Action<IDictionary<Tag, string>> TagUpdated;
        /// <summary>
        /// The dictionary maps each updated tag to the name subscribers should use to find it: the
        /// old name after a rename, otherwise the current name.
        /// </summary>
        private void FireTagUpdated(IDictionary<Tag, string> updatedTags)
        {
            if (TagUpdated != null)
                TagUpdated(updatedTags);
        }

        public event Action<IEnumerable<Tag>> TagDeleted;
        /// <summary>
        /// Nothing is raised for a null or empty array, so subscribers never see an empty deletion.
        /// </summary>
        private void FireTagDeleted(Tag[] tags)
        {
            if ((TagDeleted != null) && tags != null && tags.Length > 0)
                TagDeleted(tags);
        }

        /// <summary>
        /// Raised at the start of RefreshTagsView, before the visible set is rebuilt.
        /// </summary>
        public event Action BeforeRefreshTagsView;

        /// <summary>
        /// Receives each filtered item, whether it was accepted, and the current visible-uid set
        /// (null when no set was built).
        /// </summary>
        public event Action<object, bool, HashSet<int>> AcceptingItem;

        /// <summary>
        /// Raised from UpdateTagSource's finally block, so it fires even when the update failed.
        /// </summary>
        public event Action UpdatedTagSource;

        #endregion

        #region methods

        /// <summary>
        /// Names are looked up under the list's Sync lock so the tree is not changed mid-walk.
        /// Matches are gathered into a local list and appended to the caller's list only after the
        /// lock is released. Names with no matching tag are skipped.
        /// </summary>
        private void TagManager_OnGetCachedTagsByNamesRequest(string[] names, List<Tag> tagList)
        {
            var list = new List<Tag>();
            lock (_tags.Sync)
            {
                foreach (var s in names)
                {
                    var tag = Tag.FindTagByName(_tags, s);
                    if (tag != null)
                    {
                        list.Add(tag);
                    }
                }
            }

            tagList.AddRange(list);
        }

        /// <summary>
        /// Intersect can return null, so the caller's list is appended to only when some uids
        /// matched.
        /// </summary>
        private void TagManager_OnGetCachedTagsRequest(int[] tagUids, List<Tag> tagList)
        {
            var listTags = _tags.Intersect(tagUids);
            if (listTags != null)
            {
                tagList.AddRange(listTags);
            }
        }

        /// <summary>
        /// Each key in tags is either an int uid or a name. A true value adds the notes to the tag
        /// and a false value removes them. Removals are applied first, then additions. A name with
        /// no existing tag makes a new database tag. Everything runs in one transaction, and the
        /// view is patched from the commit handlers. TagCircularReferenceException reaches the
        /// caller; other errors are only logged.
        /// </summary>
        public void AddRemoveNotesToTags(Hashtable tags, HashSet<int> notes)
        {
            try
            {
                /*true - add, false - remove*/
                var addTags = new HashSet<object>();
                var removeTags = new HashSet<object>();
                var createTags = new HashSet<Tag>();

                // Casting entry.Value to bool throws for a non-bool value. The outer catch logs it
                // and nothing is written.
                foreach (DictionaryEntry entry in tags)
                {
                    if ((bool)entry.Value)
                    {
                        addTags.Add(entry.Key);
                    }
                    else
                    {
                        removeTags.Add(entry.Key);
                    }
                }

                //count of elements is small, no need to clear existing objects
                _updatedTags.Clear();
                _createdTags.Clear();

                // Note objects are gathered from the current note list and from open note windows.
                // A uid found in neither is silently left out of the note-side edits, though the
                // tag's own Notes still change.
                var selectedNotes = GetNotes(notes);

                bool committed;
                using (var tran = _transactionManager.CreateTransaction())
                {
                    Tag removeTag;
                    foreach (var removeTagUid in removeTags)
                    {
                        // A non-int key is looked up by its string form as a name. A key with no
                        // matching tag is skipped.
                        removeTag = removeTagUid is int ? Tag.FindTagByUid(Tags, (int)removeTagUid) : Tag.FindTagByName(Tags, removeTagUid.ToString());
                        if (removeTag != null)
                        {
                            try
                            {
                                removeTag.BeginEdit();
                                // The tag's note list is edited by uid, while the loop below edits
                                // each Note's tag list by name, since a note's Tag objects may not
                                // be the same instances as the ones in the tree.
                                removeTag.Notes.RemoveRange(notes);
                            }
                            finally
                            {
                                removeTag.EndEdit();
                            }

                            _tagManager.UpdateTag(tran, removeTag);
                            // If the same tag is reached twice (say once by uid and once by name),
                            // Dictionary.Add throws. The outer catch logs it and the transaction
                            // is not committed.
                            _updatedTags.Add(removeTag, TagChanges.Notes);

                            foreach (var note in selectedNotes)
                            {
                                var tag = removeTag;
                                var tmpTag = note.Tags.FirstOrDefault(t => t.Name == tag.Name);
                                if (tmpTag != null)
                                {
                                    note.Tags.Remove(tmpTag);
                                }
                            }
                        }
                    }

                    // Starts as every selected note. Notes that hit the tag limit are dropped
                    // after each tag, and the loop stops early once no notes remain.
                    var itemsNotFind = selectedNotes;
                    foreach (var addTagUid in addTags)
                    {
                        if (itemsNotFind.Count == 0)
                            break;

                        //creating new tag
                        var tag = addTagUid is int
                                     ? Tag.FindTagByUid(Tags, (int)addTagUid)
                                     : Tag.FindTagByName(Tags, addTagUid.ToString());
                        // Stands in for an int uid not found in the tree, so the loop below can
                        // still run on it.
                        if (tag == null)
                            tag = new Tag();

                        //name added for existing tag
                        bool newTag = tag.Uid == 0 && !(addTagUid is int);
                        Tag tagToUpdate = null;
                        if (newTag)
                        {
                            // Two objects represent a new tag. tag is the in-memory instance that
                            // joins the tree after commit, and tagToUpdate is the database record
                            // returned by CreateTag, which collects the note uids.
                            tag = new Tag();
                            tagToUpdate = _tagManager.CreateTag(tran, addTagUid.ToString());
                            createTags.Add(tag);
                        }

                        //like toolbar what add or remove and no uid exists 
                        //essential add and remove too many times from data base

                        //add new tag to all selected notes
                        var notesTooMuchTags = new List<int>();
                        foreach (var note in itemsNotFind)
                        {
                            var tagInNote = note.Tags.FirstOrDefault(t => t.Name == tag.Name);
                            // A note gains the tag when it lacks a tag of that name and has fewer
                            // than 99 tags, or whenever the tag is newly created. A note with 99
                            // tags and no match is recorded in notesTooMuchTags instead.
                            if ((tagInNote == null && note.Tags.Count < 99) || tagToUpdate != null)
                            {
                                //add unique tags to Tag list
                                if (tagToUpdate != null)
                                {
                                    try
                                    {
                                        tagToUpdate.BeginEdit();
                                        tagToUpdate.Notes.Add(note.Uid);
                                    }
                                    finally
                                    {
                                        tagToUpdate.EndEdit();
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        tag.BeginEdit();
                                        tag.Notes.Add(note.Uid);
                                    }
                                    finally
                                    {
                                        tag.EndEdit();
                                    }
                                }

                                try
                                {
                                    //fix tag in note name for push on server side
                                    note.Tags.AutoSort = false;
                                    note.Tags.Add(tag);
                                }
                                finally
                                {
                                    note.Tags.AutoSort = true;
                                }
                            }
                            else
                            {
                                if (note.Tags.Count >= 99)
                                {
                                    notesTooMuchTags.Add(note.Uid);
                                }
                            }
                        }

                        //tagToUpdate contains (will) all tags from selected notes
                        _tagManager.UpdateTag(tran, tagToUpdate ?? tag);
                        // Copies the stored record into the in-memory tag and gives it the new uid
                        // and the root as parent. The ParentTag flag is cleared so the update
                        // handler does not treat the new tag as a move.
                        if ((tag.Uid == 0) && (tagToUpdate != null))
                        {
                            tagToUpdate.Copy(tag);
                            try
                            {
                                tag.BeginEdit();
                                tag.Uid = tagToUpdate.Uid;
                                tag.ParentTag = Tags[0];
                                tag.Changes &= ~TagChanges.ParentTag;
                            }
                            finally
                            {
                                tag.EndEdit();
                            }
                            _createdTags.Add(tag);
                        }

                        //check for really bind tag..(some time after remove happened something and bound tag was removed)
                        if ((tag.Notes == null) || (tag.Notes.Count == 0))
                        {
                            _tagManager.DeleteTag(tran, tag.Uid);
                            _createdTags.Remove(tag);
                        }
                        else if (tagToUpdate == null)
                        {
                            // Only existing tags go to _updatedTags; new tags are reported through
                            // _createdTags. A tag already added there by the removal pass makes
                            // Add throw, which the outer catch logs.
                            _updatedTags.Add(tag, TagChanges.Notes);
                        }

                        // Notes at the limit are excluded from later tags in this call. For
                        // example, a note with 99 tags is skipped for all remaining added tags.
                        if (notesTooMuchTags.Count > 0)
                        {
                            itemsNotFind = itemsNotFind.Where(n => !notesTooMuchTags.Contains(n.Uid)).ToList();
                        }
                    }


                    /*save async in database*/
                    foreach (var note in selectedNotes)
                    {
                        NoteController.Instance.UpdateNote(note, tran, null, null, true);
                    }

                    // Handlers are attached only when there is something to report, and they run
                    // only if Commit succeeds.
                    if (_createdTags.Count > 0)
                    {
                        tran.Committed += tran_TagCreateCommited;
                    }

                    if (_updatedTags.Count > 0)
                    {
                        tran.Committed += tran_TagUpdateCommited;
                    }

                    committed = tran.Commit();
                }

                // In-memory changes that the transaction did not carry (new tags under the root,
                // re-sorting note tags) are applied only after a successful commit.
                if (committed)
                {
                    if (createTags.Count > 0)
                    {
                        Tags[0].SubTags.BaseAddRange(createTags);
                    }

                    foreach (var note in selectedNotes)
                    {
                        note.Tags.Sort();
                    }
                }
            }
            catch (TagCircularReferenceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// When HideUnusedTags is on, rebuilds the set of uids to show: the tags of the given notes
        /// plus their parents, plus selectedTags. The view is then refreshed, which runs the filter
        /// again. When the option is off, the set is left as it is and the filter ignores it.
        /// </summary>
        public void RefreshTagsView(int[] notes, HashSet<int> selectedTags)
        {
            try
            {
                if (BeforeRefreshTagsView != null)
                {
                    BeforeRefreshTagsView();
                }

                if (HideUnusedTags)
                {
                    /*in any case need refresh tag if user change hide unused tags in settings;
                   * notes can be null or empty if no note selected,
                   * in this case hide unused tags will be hidden other tag (example: no visual updatation for current note in tag)*/

                    _visibleTagsWithParents = null;
                    // With no notes selected the set ends up empty, apart from selectedTags. With
                    // HideUnusedTags on, that hides every ordinary tag that is not selected.
                    if (notes != null)
                    {
                        HashSet<int> hs;
                        // Only the first set (tags with their parents) is kept; the second out
                        // value is discarded.
                        _tagManager.GetNotesTags(notes, out _visibleTagsWithParents, out hs);
                    }
                    
                    if (_visibleTagsWithParents == null)
                    {
                        _visibleTagsWithParents = new HashSet<int>();
                    }

                    // Selected tags stay visible even when none of the given notes carry them.
                    if (selectedTags != null)
                    {
                        foreach (var tag in selectedTags)
                        {
                            _visibleTagsWithParents.Add(tag);
                        }
                    }
                }

                // Refresh makes the view call _tagsSource_Filter for every item in Tags.
                _tagsSource.View.Refresh();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }


        /// <summary>
        /// Если Item name != null
        /// Hide unused tags
        /// Hide - hide tags
        /// Not hide - show tags
        /// Если Item == null (name =empty)
        /// Hide unused tags
        /// Hide - not hide tags (visible = visible)
        /// Not Hide - hide tags (visible == visible)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _tagsSource_Filter(object sender, FilterEventArgs e)
        {
            // Depends on the view filtering items in sequence. Root and placeholder items reset
            // _hasAcceptedItem, and the first accepted ordinary tag after them sets it. The
            // placeholder is therefore shown only if no ordinary tag was accepted before it in the
            // pass, or when HideUnusedTags is on. For example, the sequence root, A (accepted),
            // placeholder hides the placeholder with the option off. A Uid-0 item with a non-empty
            // name is always rejected. Items that are not Tags are accepted.
            var accepted = true;

            /*Hide all tags is permition for empty tag (we must have indent for selected item  - binding id `A:B`)*/
            if (e.Item is Tag)
            {
                var tag = (Tag)e.Item;

                //hide item not contains name
                if (tag.Uid != RootTagUid)
                {
                    if (tag.Uid == EmptyTagUid)
                    {
                        /*permit show empty tag if 
                     * 1) sourc not contains any item
                     * 2) user no select hide unused tags option*/

                        //counter exists tags in database
                        accepted = !_hasAcceptedItem || HideUnusedTags;
                    }
                    else
                    {
                        /*show notes if 
                         *1) User no select hide unused tags
                         *2) tag contains in collection */

                        accepted = !HideUnusedTags || _visibleTagsWithParents == null || _visibleTagsWithParents.Contains(((Tag)e.Item).Uid);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(tag.Name))
                    {
                        accepted = false;
                    }
                }

                if (tag.Uid == RootTagUid || tag.Uid == EmptyTagUid)
                {
                    //counter for `name == ""`
                    if (string.IsNullOrEmpty(tag.Name))
                    {
                        _hasAcceptedItem = false;
                        if (tag.Uid == EmptyTagUid)
                        {
                            // Remembered so tran_TagCreateCommited knows to refresh the view when
                            // the placeholder was being shown.
                            _isAcceptedEmptyTag = accepted;
                        }
                    }
                }
                else if (!_hasAcceptedItem)
                {
                    _hasAcceptedItem = accepted;
                }
            }

            e.Accepted = accepted;
            
            if (AcceptingItem != null)
            {
                // Raised for every item, including items that are not Tags.
                AcceptingItem(e.Item, e.Accepted, _visibleTagsWithParents);
            }
        }

        /// <summary>
        /// Handles TagListSource.CreateTags. Items with Uid 0 are created in the database with
        /// their notes, and the others are existing tags being moved. All are attached to parent in
        /// one transaction. Returns whether the commit succeeded; other errors are logged and give
        /// false.
        /// </summary>
        private bool _tags_CreateTags(IEnumerable<Tag> items, Tag parent)
        {
            var result = false;
            try
            {
                // Shared with the commit handlers, so they are emptied before this transaction
                // fills them.
                _createdTags.Clear();
                _updatedTags.Clear();
                using (var tran = _transactionManager.CreateTransaction())
                {
                    Tag createTag;
                    foreach (var tag in items)
                    {
                        if (tag.Uid == 0)
                        {
                            createTag = _tagManager.CreateTag(tran, tag.Name);
                            if (createTag == null)
                            {
                                // When creation fails, the remaining items are skipped. Tags
                                // already processed are still committed below.
                                break;
                            }
                            try
                            {
                                createTag.BeginEdit();
                                createTag.Notes.AddRange(tag.Notes);
                            }
                            finally
                            {
                                createTag.EndEdit();
                            }
                        }
                        else
                            createTag = tag;

                        // For existing tags this assignment is the move itself.
                        createTag.ParentTag = parent;

                        _tagManager.UpdateTag(tran, createTag);

                        // The caller's object receives the database uid and parent so the
                        // autocomplete and the tree hold the stored identity. Its notes then gain
                        // the tag inside the same transaction.
                        if (tag.Uid == 0)
                        {
                            tag.Uid = createTag.Uid;
                            tag.ParentTag = createTag.ParentTag;
                            
                            _createdTags.Add(tag);
                            // update notes after create new tag
                            if (tag.Notes != null && tag.Notes.Count() > 0)
                            {
                                UpdateNote(tran, tag, tag.Notes, TagChanging.Add);
                            }
                        }
                        else
                        {
                            // Recorded with the ParentTag flag only, which makes
                            // tran_TagUpdateCommited treat the entry as a drag and reposition the
                            // tag.
                            _updatedTags.Add(createTag, TagChanges.ParentTag);
                        }  
                    }

                    if (_createdTags.Count > 0)
                    {
                        tran.Committed += tran_TagCreateCommited;
                    }

                    if (_updatedTags.Count > 0)
                    {
                        tran.Committed += tran_TagUpdateCommited;
                    }

                    result = tran.Commit();
                }
            }
            catch (TagCircularReferenceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }

            return result;
        }

        /// <summary>
        /// Resolves note uids to Note objects. Notes come first from the current note list, then
        /// from open NoteViewDialogController windows whose NoteUid is in the first out array of
        /// GetDifference. Any failure is logged and gives an empty list, so callers never get null.
        /// </summary>
        private static IList<Note> GetNotes(IEnumerable<int> uids)
        {
            try
            {
                var selectedUids = uids.ToArray();
                int[] notesToFindInSeparateWindowsOrLoad;
                int[] existingNotes;

                //prepare first parameter for get difference
                NoteController.Instance.CurrentNoteSource.GetDifference(selectedUids, out notesToFindInSeparateWindowsOrLoad, out existingNotes);

                // Intersect can return null, so an empty list stands in before dialog notes are
                // appended.
                var list = NoteController.Instance.CurrentNoteSource.Intersect(selectedUids) ?? new List<Note>();

                var controllers = ExistingControllers.Instance.GetControllers<NoteViewDialogController>();

                if (controllers != null)
                {
                    list.AddRange(controllers.Where(c => notesToFindInSeparateWindowsOrLoad.Contains(c.NoteUid)).Select(ct => ct.CurrentNote).ToList());
                }

                return list;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return new List<Note>();
        }

        /// <summary>
        /// Add or remove Tag for selected notes
        /// </summary>
        /// <param name="updateNotes">Notes that need to update</param>
        /// <param name="tag">Tag that need to add or remove</param>
        /// <param name="tagChanging">selected change type</param>
        /// <returns>Notes that have more then 100 tags</returns>
        private static HashSet<int> UpdateNote(Transaction tran, Tag tag, IEnumerable<int> updateNotes, TagChanging tagChanging)
        {
            // Adds, removes or toggles (AddRemove) the tag, matched by name, on each of the given
            // notes, and saves the changed ones in tran. Returns the uids of notes that already
            // had 99 tags and so could not gain it. A null tran throws inside the try, which the
            // method's own catch logs, so the result is then an empty set. A null tag or uid set
            // also gives an empty set.
            var notesTooMuchTags = new HashSet<int>();
            try
            {
                if (tran == null)
                {
                    throw new ArgumentNullException("tran");
                }

                if (tag == null || updateNotes == null)
                {
                    return notesTooMuchTags;
                }

                /*load notes that need to change*/
                var notes = GetNotes(updateNotes);

                foreach (var note in notes)
                {
                    /*add for control list in context menu */
                    if (updateNotes.Contains(note.Uid))
                    {
                        var isNoteChanged = false;
                        var findTag = note.Tags.FirstOrDefault(t => t.Name == tag.Name);

                        if (findTag == null)
                        {
                            // AddRemove flips the tag: a note without the tag gains it, and a note
                            // with it loses it.
                            if (tagChanging == TagChanging.Add || tagChanging == TagChanging.AddRemove)
                            {
                                /*empty tag for note does not removed*/
                                if (note.Tags.Count < 99)
                                {
                                    note.Tags.Add(tag);
                                    isNoteChanged = true;
                                }
                                else
                                {
                                    notesTooMuchTags.Add(note.Uid);
                                }
                            }
                        }
                        else
                        {
                            if (tagChanging == TagChanging.AddRemove || tagChanging == TagChanging.Remove)
                            {
                                note.Tags.Remove(findTag);
                                isNoteChanged = true;
                            }
                        }

                        if (isNoteChanged)
                        {
                            // A note is saved only when its tags actually changed.
                            NoteController.Instance.UpdateNote(note, tran, null, null, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }

            return notesTooMuchTags;
        }

        /// <summary>
        /// Handles TagListSource.DeleteTags. baseItems are what TagDeleted later reports, and items
        /// are the tags actually removed from the database. Each tag is first taken off its notes,
        /// then deleted, all in one transaction. Returns whether the commit succeeded.
        /// </summary>
        private bool _tags_DeleteTags(IEnumerable<Tag> baseItems, IEnumerable<Tag> items)
        {
            var result = false;
            try
            {
                _deletedTags.Clear();

                _deletedTags.AddRange(baseItems);
                using (var tran = _transactionManager.CreateTransaction())
                {
                    foreach (var tag in items)
                    {
                        if (tag.Notes != null && tag.Notes.Count > 0)
                        {
                            UpdateNote(tran, tag, tag.Notes, TagChanging.Remove);
                        }
                        
                        _tagManager.DeleteTag(tran, tag.Uid);
                    }

                    // Attached unconditionally, so TagDeleted and the refresh check run after any
                    // successful commit, even when items was empty.
                    tran.Committed += tran_DeleteTagCommited;
                    result = tran.Commit();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// Handles Tag.UpdateTag, raised when a tag is edited in place. Notes listed in
        /// NotesChanged are toggled on the tag first. Notes that hit the tag limit are taken back
        /// out of the tag's note list. The tag is then saved and reported through
        /// tran_TagUpdateCommited.
        /// </summary>
        private void tag_UpdateTag(Tag tag)
        {
            try
            {
                _updatedTags.Clear();
                using (var tran = _transactionManager.CreateTransaction())
                {
                    /*Update note's count to deleted or undeleted tag removed from all notes or add to all notes*/
                    var notesChangedCount = tag.NotesChanged == null ? 0 : tag.NotesChanged.Count();
                    if (notesChangedCount > 0)
                    {
                        var lostNotes = UpdateNote(tran, tag, tag.NotesChanged, TagChanging.AddRemove);
                        // Example: NotesChanged holds 3 notes and all 3 are at the limit, so 3 − 3
                        // = 0 and the method returns without committing. With 1 note lost it
                        // continues and saves the other 2.
                        if (lostNotes.Count > 0)
                        {
                            try
                            {
                                tag.BeginEdit();
                                tag.Notes.RemoveRange(lostNotes);
                            }
                            finally
                            {
                                tag.EndEdit();
                            }

                            if (notesChangedCount - lostNotes.Count <= 0)
                            {
                                return; // all notes lost
                            }
                        }
                    }

                    // Read before UpdateTag runs. These flags decide how the commit handler moves
                    // the tag in the view.
                    var tagChanges = tag.Changes;
                    _tagManager.UpdateTag(tran, tag);
                    _updatedTags.Add(tag, tagChanges);

                    tran.Committed += tran_TagUpdateCommited;
                    tran.Commit();
                }
            }
            catch (TagCircularReferenceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// if tag was deleted and user do undo action ,do not full update view only add it again
        /// </summary>
        /// <param name="tags"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        public static bool RemoveTag(IEnumerable<Tag> tags, Tag tag)
        {
            // Depth-first search by uid through the given level and the SubTags of each item. When
            // found, the tag is removed with BaseRemove from the level that holds it, which must
            // be a TagListSource or the cast throws. The search stops at the first removal, and
            // the result tells whether one happened.
            var result = false;
            var list = new List<Tag>(tags);
            for (var index = 0; (index < list.Count) && !result; index++)
            {
                if (list[index].Uid == tag.Uid)
                {
                    if (tags.FirstOrDefault(t => t.Uid == tag.Uid) != null)
                    {
                        return ((TagListSource) tags).BaseRemove(list[index]);
                    }
                }

                if ((list[index].SubTags != null) && (list[index].SubTags.Count > 0))
                {
                    // A false result from this branch lets the loop go on to the next sibling.
                    result = RemoveTag(list[index].SubTags, tag);
                }
            }

            return result;
        }

        /// <summary>
        /// При добавлении заметки в корзину автоматически удаляются все теги заметок. При восстановлении заметки назад они остаются удаленными.
        /// </summary>
        /// <param name="notes"></param>
        public void AddNoteAfterRestore(int[] notes)
        {
            // Runs when notes are restored. Reads each note's tag uids from the database into a
            // map from tag uid to note uids, then hands the map to the main window's dispatcher to
            // update the view. For example, note 5 with tags {1,2} and note 7 with {2} give
            // {1:[5], 2:[5,7]}.
            IDictionary<int,IList<int>> dictionary;
            int[] nts;
            try
            {
                if (notes != null && notes.Count() > 0)
                {
                    dictionary = new Dictionary<int, IList<int>>();
                    foreach (var note in notes)
                    {
                        _tagManager.Facade.CurrentENBase.GetNoteTags(note, out nts);
                        foreach (var tag in nts)
                        {
                            if (dictionary.ContainsKey(tag))
                            {
                                dictionary[tag].Add(note);
                            }
                            else
                            {
                                dictionary.Add(tag, new List<int>(){note});
                            }
                        }
                    }

                    // BeginInvoke queues the work, so the tag objects are changed on the UI thread
                    // after this method returns.
                    SafelyInvoker.BeginInvoke(BaseController.GetMainWindow().Dispatcher, new Action<IDictionary<int, IList<int>>>(AddNoteToTagsViewAfterRestore), dictionary);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Adds each restored note back to its in-memory tag when missing, then reports the tags
        /// through the update handler. No transaction exists here, so the handler is called
        /// directly with null.
        /// </summary>
        private void AddNoteToTagsViewAfterRestore(IDictionary<int,IList<int>> dictionary)
        {
            try
            {
                _updatedTags.Clear();

                foreach (var item in dictionary)
                {
                    var curItem = item;
                    var tag = Tag.FindTagByUid(Tags, curItem.Key);
                    if (tag != null)
                    {
                        try
                        {
                            tag.BeginEdit();
                            foreach (var note in curItem.Value)
                            {
                                if (!tag.Notes.Contains(note))
                                {
                                    // Removing and re-adding keeps one entry per tag, whatever
                                    // number of notes it gains.
                                    if (_updatedTags.ContainsKey(tag))
                                    {
                                        _updatedTags.Remove(tag);
                                    }
                                    tag.Notes.Add(note);
                                    _updatedTags.Add(tag, TagChanges.Notes);
                                }
                            }
                        }
                        finally
                        {
                            tag.EndEdit();
                        }
                    }
                }

                if (_updatedTags.Count > 0)
                {
                    tran_TagUpdateCommited(null);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Returns null when the lookup throws; the error is only logged.
        /// </summary>
        public IDictionary<string, IList<int>> GetDictionaryTagNotes(int[] notes)
        {
            IDictionary<string, IList<int>> nTags = null;
            try
            {
                nTags = _tagManager.GetDictionaryTagNotes(notes);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return nTags;
        }

        /// <summary>
        /// Merges noteTags into the pending _noteTags. A name already present has its uids
        /// appended, and a new name is added with the caller's list. The view update is then queued
        /// on the UI dispatcher. Several calls before the queued work runs all pile up in one
        /// _noteTags.
        /// </summary>
        public void RemoveAllNotesFromTagsAndAddNewNoteToTags(IDictionary<string, IList<int>> noteTags, int? addNoteUid)
        {
            try
            {
                if (_noteTags == null)
                {
                    _noteTags = noteTags;
                }
                else
                {
                    foreach (var pair in noteTags)
                    {
                        if (_noteTags.ContainsKey(pair.Key))
                        {
                            foreach (var noteUid in pair.Value)
                            {
                                _noteTags[pair.Key].Add(noteUid);
                            }
                        }
                        else
                        {
                            // The caller's list itself is stored, so a later merge appends uids
                            // into that list.
                            _noteTags.Add(pair);
                        }
                    }
                }

                SafelyInvoker.BeginInvoke(Application.Current.Dispatcher, new Action<int?>(RemoveNotesAndAddNewNoteToTagsView), addNoteUid);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Loads the tag-to-notes map from the database for the given notes, then merges it as
        /// above.
        /// </summary>
        public void RemoveAllNotesFromTagsAndAddNewNoteToTags(int[] notes, int? addNoteUid)
        {
            try
            {
                RemoveAllNotesFromTagsAndAddNewNoteToTags(GetDictionaryTagNotes(notes), addNoteUid);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Same merge, but when a transaction is given the view update waits for its commit. In
        /// that case no note is added, since the commit handler passes null.
        /// </summary>
        public void RemoveAllNotesFromTagsAndAddNewNoteToTags(Transaction transaction,int[] notes, int? addNoteUid)
        {
            try
            {
                var noteTags = _tagManager.GetDictionaryTagNotes(notes);
                if (_noteTags == null)
                {
                    _noteTags = noteTags;
                }
                else
                {
                    foreach (var pair in noteTags)
                    {
                        if (_noteTags.ContainsKey(pair.Key))
                        {
                            foreach (var noteUid in pair.Value)
                            {
                                _noteTags[pair.Key].Add(noteUid);
                            }
                        }
                        else
                        {
                            _noteTags.Add(pair);
                        }
                    }
                }

                if (transaction != null)
                {
                    // Removing first keeps a single subscription even when this is called several
                    // times for the same transaction.
                    transaction.Committed -= transaction_Committed;
                    transaction.Committed += transaction_Committed;
                }
                else
                {
                    SafelyInvoker.BeginInvoke(Application.Current.Dispatcher, new Action<int?>(RemoveNotesAndAddNewNoteToTagsView), addNoteUid);
                }

                //  _noteTags dispose from RemoveNotesAndAddNewNoteToTagsView function
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void transaction_Committed(Transaction obj)
        {
            try
            {
                // A null addNoteUID means only removals are applied.
                RemoveNotesAndAddNewNoteToTagsView(null);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// For each tag named in _noteTags, removes the listed notes from the tag's in-memory list.
        /// Adds addNoteUID when it is positive and missing. Changed tags are reported through the
        /// update handler with no transaction. _noteTags is always reset afterward, so the next
        /// merge starts empty.
        /// </summary>
        private void RemoveNotesAndAddNewNoteToTagsView(int? addNoteUID)
        {
            try
            {
                if (_noteTags != null && _noteTags.Count > 0)
                {
                    _updatedTags.Clear();
                    Tag tag;
                    bool isTagChanged, isTagChangedSpecial;
                    foreach (var pair in _noteTags)
                    {
                        tag = Tag.FindTagByName(Tags, pair.Key);
                        if (tag != null)
                        {
                            try
                            {
                                isTagChanged = _updatedTags.Keys.Contains(tag);
                                isTagChangedSpecial = false;
                                tag.BeginEdit();
                                foreach (var noteUid in pair.Value)
                                {
                                    isTagChangedSpecial = tag.Notes.Remove(noteUid); // remove note from list if contains
                                }
                                int nUID = (addNoteUID.HasValue ? addNoteUID.GetValueOrDefault() : 0);
                                // Example: addNoteUID 12 with a tag lacking 12 adds it. Null, 0 or
                                // a negative value adds nothing.
                                if (addNoteUID.GetValueOrDefault() > 0 && addNoteUID.HasValue && !tag.Notes.Contains(nUID)) // add note to tag list if contain tag and <> actuall note
                                {
                                    tag.Notes.Add(nUID);
                                    isTagChangedSpecial = true;
                                }

                                if (isTagChangedSpecial && !isTagChanged)
                                {
                                    _updatedTags.Add(tag, TagChanges.Notes);
                                }
                            }
                            finally
                            {
                                tag.EndEdit();
                            }
                        }
                    }

                    if (_updatedTags.Count > 0)
                    {
                        // Called directly because this runs outside any transaction.
                        tran_TagUpdateCommited(null);
                    }
                }

                _noteTags = null;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Get TagNote UIDs
        /// </summary>
        /// <param name="uid">Tag uid</param>
        /// <returns>list note's UIDs</returns>
        public int[] GetNotes(int uid)
        {
            // Asks the tag manager for the uids of the notes attached to tag uid.
            return _tagManager.GetNotesTag(uid);
        }

        public int GetTagsCount(List<Notebook> notebooks)
        {
            return _tagManager.GetTagsCount(notebooks);
        }

        public int GetTagsCount(List<Notebook> notebooks, Tag tag)
        {
            return _tagManager.GetTagsCount(notebooks, tag);
        }

        #region static helpers

        /// <summary>
        /// Get index for Tags collection if SortByNoteCount
        /// </summary>
        /// <param name="tags"></param>
        /// <param name="tag"></param>
        /// <param name="index"></param>
        public static void GetReallyIndex(IList<Tag> tags, Tag tag, ref int index)
        {
            // Follows the last child of tag downward while each one is in the flat list, leaving
            // index at the deepest such descendant, which is the last row of the tag's visible
            // subtree. Example: B's last child B2 has last child X, so index ends at X's position.
            if ((tag.SubTags).Count > 0)
            {
                var current = tag.SubTags[(tag.SubTags).Count - 1];
                if (tags.Contains(current))
                {
                    index = tags.IndexOf(current);
                    GetReallyIndex(tags, current, ref index);
                }
            }
        }

        private void GetVisibleItems(ref IList<Tag> tags, Tag tag)
        {
            // Adds tag's descendants that are in the flat list to tags, in tree order. A child
            // missing from the list is skipped along with its subtree. Errors are logged, and the
            // list keeps what was gathered so far.
            try
            {
                foreach (var item in tag.SubTags)
                {
                    if (Tags.Contains(item))
                    {
                        tags.Add(item);
                        GetVisibleItems(ref tags, item);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Get index for Tags collection if SortByAlphabet
        /// </summary>
        /// <param name="tags"></param>
        /// <param name="tag"></param>
        /// <param name="comparer"></param>
        /// <returns></returns>
        public static int GetIndex(IList<Tag> tags, Tag tag, IComparer<Tag> comparer)
        {
            // Returns the flat-list position where tag should go among its siblings (the parent's
            // SubTags, or the root's if it has no parent) in comparer order. Example: siblings [A,
            // C] and new tag B sort to [A, B, C], so the result is one past the end of A's visible
            // subtree. If B sorts first, the result is the row right after the parent. A lone
            // sibling also goes right after the parent. On error the result is 1, just below the
            // root.
            var result = 1;
            try
            {
                var sortTagsElements =
                    (tag.ParentTag != null) ? tag.ParentTag.SubTags.ToList() : tags[0].SubTags.ToList();

                if (sortTagsElements.FirstOrDefault(t => t.Uid == tag.Uid) == null)
                {
                    // A tag not yet among its siblings is added to the copy so the sort can give
                    // it a position.
                    sortTagsElements.Add(tag);
                }
                else
                {
                    result = tags.IndexOf(tag.ParentTag ?? tags[0]);
                }

                sortTagsElements.Sort(comparer);
                if (sortTagsElements.Count > 1)
                {
                    result = sortTagsElements.IndexOf(tag);
                    if (result > 0)
                    {
                        var currTag = sortTagsElements[result - 1];
                        result = tags.IndexOf(currTag);
                        GetReallyIndex(tags, currTag, ref result);
                    }
                    else
                    {
                        result += tags.IndexOf(tag.ParentTag ?? tags[0]);
                    }
                }
                else
                {
                    result = tags.IndexOf(tag.ParentTag ?? tags[0]);
                }

                // Turns "the row to insert after" into the insertion index.
                result++;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }

            return result;
        }

        #endregion

        #region private Transaction events

        /// <summary>
        /// Runs after a creation commit. Inserts each created tag at its sorted position, fires
        /// TagCreated with a copy, then clears _createdTags. A tag with no notes sets
        /// HideUnusedTags to false so it can appear; the value is not restored here. The refresh
        /// depends on the value held on entry or on whether the placeholder was showing.
        /// </summary>
        private void tran_TagCreateCommited(Transaction obj)
        {
            try
            {
                var lhideUnusedTags = HideUnusedTags;

                if (_createdTags != null && _createdTags.Count > 0)
                {
                    foreach (var t in _createdTags)
                    {
                        if (t.Notes.Count == 0)
                        {
                            HideUnusedTags = false;
                        }

                        // Skipped when the flat list holds only the root, since then there are no
                        // rows to place the tag among.
                        if ((t.ParentTag != null) && Tags.Count > 1)
                        {
                            var index = GetIndex(Tags, t, new TagComparer { TagViewSort = TagViewSort });


                            // Insert accepts an index equal to Count (append), so only a larger
                            // index is skipped.
                            if (Tags.Count >= index)
                                Tags.Insert(index, t);
                        }
                    }

                    if (TagCreated != null)
                    {
                        #region callback for TagAutocompleteTextBox

                        // Copied before the clear below, so subscribers keep the tags.
                        var tmp = _createdTags.ToArray();
                        TagCreated(tmp);
                        #endregion
                    }

                    _createdTags.Clear();
                }

                if (lhideUnusedTags || _isAcceptedEmptyTag)
                {
                    AppCommands.Instance.RefreshTagsView();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void tran_DeleteTagCommited(Transaction obj)
        {
            // Stays −1 if reading the root's children throws, and −1 does not force the refresh on
            // its own.
            var localItemsCount = -1;
            try
            {
                // Counts the root's children, less those among the deleted tags. For example, 3
                // children with 2 deleted gives 1, which forces the refresh below.
                localItemsCount = Tags[0].SubTags.Count;

                foreach (var tag in _deletedTags)
                {
                    if (Tags[0].SubTags.Contains(tag))
                    {
                        localItemsCount--;
                    }
                }
                FireTagDeleted(_deletedTags.ToArray());
                _deletedTags.Clear();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            finally
            {
                // In finally, so a refresh still happens after an error. Triggers when hiding is
                // on, when the root has fewer than two children, or when exactly one remains.
                if (HideUnusedTags || Tags[0].SubTags.Count < 2 || localItemsCount == 1)
                {
                    AppCommands.Instance.RefreshTagsView();
                }
            }
        }

        /*called while user add/remove note to/from selected tag and while drag tag*/
        private void tran_TagUpdateCommited(Transaction obj)
        {
            // Runs after an update commit, or is called directly with null. Each updated tag that
            // was renamed, moved, or changed notes under note-count sorting is taken out of the
            // flat list with its visible descendants and placed again by GetIndex. TagUpdated then
            // fires with the name subscribers should look for, and _updatedTags is cleared.
            bool refreshView = false;
            try
            {
                if (_updatedTags != null && _updatedTags.Count > 0)
                {
                    // A snapshot of the flags, used to build the names reported in TagUpdated.
                    var changes = new Dictionary<Tag, TagChanges>(_updatedTags);
                    var parentTagUpdate = new List<Tag>();

                    // Starts with every updated uid and loses each one as it is processed, so the
                    // comparer gets the uids of tags still waiting to be placed.
                    var ids = new List<int>(_updatedTags.Keys.Select(t => t.Uid));
                    /*Tags to add or remove notes need get list of elements for TagComparer!*/

                    foreach (var pair in _updatedTags)
                    {
                        var currentTag = pair.Key;

                        //all calculate need dor tags that not updated
                        ids.Remove(currentTag.Uid);

                        // True only when the flags are exactly ParentTag, which is how a drag is
                        // recorded. A tag with other flags set as well is not treated this way.
                        var isPropertyNameChanges = (pair.Value == TagChanges.ParentTag);
                        var isPropertyOldNameChanges = ((pair.Value & TagChanges.OldName) == TagChanges.OldName);
                        var isPropertyNoteChanges = ((pair.Value & TagChanges.Notes) == TagChanges.Notes);

                        //don't try update view if tags not visual element
                        refreshView = refreshView || isPropertyNoteChanges || isPropertyNameChanges;

                        if (isPropertyOldNameChanges || isPropertyNameChanges || (isPropertyNoteChanges && TagViewSort == TagViewSort.SortByNoteCount))
                        {
                            if (isPropertyNoteChanges && TagViewSort == TagViewSort.SortByNoteCount && !isPropertyNameChanges)
                            {
                                // Under note-count sorting, a tag absent from the flat list has no
                                // row to move.
                                if (Tags.FirstOrDefault(t => t.Uid == currentTag.Uid) == null)
                                {
                                    continue;
                                }
                            }

                            IList<Tag> items = new List<Tag>{ currentTag };
                            GetVisibleItems(ref items, currentTag);

                            foreach (var element in items)
                            {
                                var foundIndex = Tags.IndexOf(element);
                                if (foundIndex > -1)
                                {
                                    // The tag and its visible descendants leave the list before
                                    // GetIndex runs, so their old rows do not skew the position.
                                    Tags.RemoveAt(foundIndex);
                                }
                            }

                            //Tag drag checking
                            if (isPropertyNameChanges)
                            {
                                // The dragged tag is taken out of its old parent and added to its
                                // new parent's SubTags, so GetIndex finds it among its new
                                // siblings.
                                RemoveTag(Tags, currentTag);
                                parentTagUpdate.Add(currentTag);
                                currentTag.ParentTag.SubTags.BaseAddRange(parentTagUpdate);
                            }

                            var newIndex = GetIndex(Tags, currentTag, new TagComparer{ TagViewSort = TagViewSort, NotIncludedUids = ids});

                            /*promo fix for tags dragged and inserted to root*/
                            if (isPropertyNameChanges)
                            {
                                // For a move, once the index is computed the tag is taken back out
                                // of the new parent's SubTags and out of the flat list; this
                                // branch inserts nothing.
                                foreach (var item in parentTagUpdate)
                                {
                                    if (item.Uid == currentTag.Uid)
                                    {
                                        currentTag.ParentTag.SubTags.BaseRemove(item);
                                        Tags.BaseRemove(item);
                                    }
                                }
                            }
                            else if ((newIndex > 0) && Tags.Count >= newIndex)
                            {
                                //insert tag item without parent element
                                for (var i = items.Count - 1; i > -1; i--)
                                {
                                    Tags.Insert(newIndex, items[i]);
                                }
                            }
                        }
                    }

                    var names = new Dictionary<Tag, string>();
                    foreach (var item in changes)
                    {
                        // The old name is reported only when the OldName flag is set and OldName
                        // is not empty; otherwise the current name.
                        names.Add(item.Key, ((item.Value & TagChanges.OldName) == TagChanges.OldName) && (!string.IsNullOrEmpty(item.Key.OldName)) ? item.Key.OldName : item.Key.Name);
                    }

                    FireTagUpdated(names);
                    _updatedTags.Clear();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            finally
            {
                // In finally, so the refresh decision stands even if repositioning threw part-way.
                if (HideUnusedTags)
                {
                    if (refreshView)
                    {
                        AppCommands.Instance.RefreshTagsView();
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Asks the tag manager whether a tag with this name exists.
        /// </summary>
        public bool TagExists(string name)
        {
            return _tagManager.TagExist(name);
        }

        /// <summary>
        /// Validation amount for Tags 
        /// <example>Users may not add more than XX tags to a single note. Notes</example>
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public bool ValidationAmountTags(UIElement control)
        {
            // Counts every tag name known to the tag manager, not the tags on one note. At 100000
            // names the check passes; at 100001 it shows the limit message over control's window
            // and returns false.
            if (AllTagsName.Count > 100000)
            {
                ApplicationController.Instance.OverdrawCountMessage(BaseController.GetParentWindow(control), Resources.TagController_TagsMaxTitle);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Update after Synchroniation
        /// </summary>
        /// <param name="tags"></param>
        public void UpdateTagSource(List<Tag> tags)
        {
            // Runs after sync. The root's children are replaced with the synced top-level tags
            // (those with no parent), sorted by the current mode, and the placeholder is appended
            // last. The flat list is then rebuilt under the Sync lock. Finally the view is
            // refreshed. Only top-level tags go back into the flat list here.
            try
            {
                if (Tags != null && Tags.Count > 0)
                {
                    // Taken before the rebuild. Top-level rows are reinserted only if the list
                    // showed more than the root.
                    var visible = (Tags.Count > 1);
                    if (tags != null)
                    {
                        var currTags = tags.Where(tag => tag.ParentTag == null).ToList();
                        currTags.Sort(new TagComparer {TagViewSort = TagViewSort});

                        Tag rootTag;
                        lock (_tags.Sync)
                        {
                            rootTag = _tags[0];
                            rootTag.SubTags.Update(currTags);
                            rootTag.SubTags.BaseAdd(EmptyTag);

                            int i;
                            // The decrement and increment cancel, so i stays 1 and the entry at
                            // position 1 is removed until two entries remain. For example, 5
                            // entries drop to the root plus the last one.
                            for (i = 1; i < Tags.Count - 1; i--, i++)
                            {
                                Tags.RemoveAt(i);
                            }

                            if (visible)
                            {
                                // Inserts every root child except the last, which is the
                                // placeholder added above, at positions 1, 2, and so on. Children
                                // [A, B, placeholder] put A at 1 and B at 2.
                                for (i = 0; i < rootTag.SubTags.Count - 1; i++)
                                {
                                    Tags.Insert(i+1, rootTag.SubTags[i]);
                                }
                            }
                        }

                        AppCommands.Instance.RefreshTagsView();
                    }
                    else
                    {
                        // With no synced list, each listed tag's SubTags receives Update(null).
                        foreach (var tag in Tags)
                        {
                            tag.SubTags.Update(null);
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
                if (UpdatedTagSource != null)
                {
                    UpdatedTagSource();
                }
            }
        }

        #endregion

    }
}
