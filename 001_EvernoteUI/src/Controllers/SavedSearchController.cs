/*
 * Singleton that keeps the UI list of saved searches in step with the database. It handles static
 * events from SavedSearch and SavedSearchListSource. Each handler records the affected items in a
 * pending collection, writes them in one transaction, and hooks a Committed callback. That
 * callback then edits the in-memory list and raises SavedSearchCreated, SavedSearchUpdated or
 * SavedSearchDeleted. A handler clears its pending collection when it starts, so only one
 * operation's items are held at a time. The list keeps a root entry at index 0 whose Items hold
 * the top-level searches; entries after it are a flat sorted copy that GetIndex positions into.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.Core.Helpers;
using Evernote.Core.Managers;
using Evernote.UI.Utils;

namespace Evernote.UI.Controllers {
    public class SavedSearchController {
  #region Private Constants

        /// <summary>
        /// Lock object used only by the lazy creation in Instance.
        /// </summary>
        private static readonly object _instanceSync = new object();

  #endregion

  #region Private Fields

        /// <summary>
        /// Created on first access to Instance and never replaced.
        /// </summary>
        private static SavedSearchController _instance;
        
        private readonly TransactionManager _transactionManager;
        private readonly SavedSearchManager _savedSearchManager;

        /// <summary>
        /// Index 0 is the root entry built in the constructor; its Items are the top-level
        /// searches, and any entries after index 0 come from UpdateSavedSearchSource or the commit
        /// callbacks.
        /// </summary>
        private readonly SavedSearchListSource _savedSearches;
 
        /// <summary>
        /// Pending collections: each is filled by an event handler and read by that operation's
        /// Committed callback.
        /// </summary>
        private readonly List<SavedSearch> _deletedSavedSearches;
        private readonly IDictionary<SavedSearch, SavedSearchChanges> _updatedSavedSearches;
        private readonly List<SavedSearch> _createdSavedSearches;

  #endregion

        public IListHelper<SavedSearch> SavedSearches { get { return _savedSearches; } }

        #region SavedSearchController | Instance { get; }

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both passed the outer test from each constructing one.
        /// </summary>
        public static SavedSearchController Instance
        {
            get
            {
                if (_instance == null)
                    lock (_instanceSync)
                        if (_instance == null)
                            _instance = new SavedSearchController();

                return _instance;
            }
        }

        #endregion

        private SavedSearchController()
        {
            _savedSearchManager = ApplicationController.Instance.Facade.SavedSearchManager;
            _transactionManager = ApplicationController.Instance.Facade.TransactionManager;

            _deletedSavedSearches = new List<SavedSearch>();
            _createdSavedSearches = new List<SavedSearch>();
            _updatedSavedSearches = new Dictionary<SavedSearch, SavedSearchChanges>();

            // Root entry at index 0, built the same way UpdateSavedSearchSource rebuilds it when
            // it is missing.
            _savedSearches = new SavedSearchListSource
                                {
                                    new SavedSearch(0, -2, string.Empty, string.Empty)
                                };
            // Seeds the root's children with a placeholder entry.
            _savedSearches[0].Items.BaseAdd(new SavedSearch(-1, 0, string.Empty, string.Empty));

            // These events are static, so this single instance handles changes raised by any
            // SavedSearch or any SavedSearchListSource.
            SavedSearch.UpdateSavedSearch += savedSearch_UpdateSavedSearch;
            SavedSearchListSource.CreateSavedSearches += _savedSearches_CreateSavedSearches;
            SavedSearchListSource.DeleteSavedSearches += _savedSearches_DeleteSavedSearches;
        }

        #region SavedSearchController | SavedSearchController | SavedSearchCreated, SavedSearchUpdated, SavedSearchDeleted { add, remove }

        public event Action<IEnumerable<SavedSearch>> SavedSearchCreated;
        public event Action<SavedSearch, SavedSearchChanges> SavedSearchUpdated;
        public event Action<IEnumerable<SavedSearch>> SavedSearchDeleted;

        #endregion

  #region Private Methods

        #region ResultListAction

        /// <summary>
        /// Creates each item in the database within one transaction. Returns the Commit result, or
        /// false if any step throws, in which case the exception is only logged.
        /// </summary>
        private bool _savedSearches_CreateSavedSearches(IEnumerable<SavedSearch> items,
                                                        SavedSearch parent)
        {
            var result = false;

            try
            {
                _createdSavedSearches.Clear();

                using (var tran = _transactionManager.CreateTransaction())
                {
                    foreach (var item in items)
                    {
                        var savedSearch = _savedSearchManager.CreateSavedSearch(tran,
                            item.Notebook, item.Description, item.Query);
                        _savedSearchManager.UpdateSavedSearch(tran, savedSearch);

                        // Copies the stored values back onto the UI item, so it carries the Uid
                        // assigned by the manager before it is inserted into the list on commit.
                        item.Uid = savedSearch.Uid;
                        item.Description = savedSearch.Description;
                        item.Notebook = savedSearch.Notebook;
                        item.Query = savedSearch.Query;
                        item.Parent = parent;

                        _createdSavedSearches.Add(item);
                    }

                    // The commit callback is hooked only when something was created; with empty
                    // input the transaction still commits.
                    if (_createdSavedSearches.Count > 0)
                        tran.Committed += tran_SavedSearchCreateCommited;
                    result = tran.Commit();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }

            return result;
        }

        #endregion

        #region ResultDoubleListAction

        /// <summary>
        /// baseItems are the UI entries to drop from the tree after commit; items are the entries
        /// actually deleted in the database.
        /// </summary>
        private bool _savedSearches_DeleteSavedSearches(IEnumerable<SavedSearch> baseItems,
                                                        IEnumerable<SavedSearch> items)
        {
            var result = false;
            try
            {
                _deletedSavedSearches.Clear();
                _deletedSavedSearches.AddRange(baseItems);
                using (var tran = _transactionManager.CreateTransaction())
                {
                    foreach (var item in items)
                        _savedSearchManager.DeleteSavedSearch(tran, item);

                    // Unlike creation, the callback is always hooked, and FireSavedSearchesDeleted
                    // skips the event when nothing was recorded.
                    tran.Committed += tran_DeleteSavedSearchesCommited;
                    result = tran.Commit();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }

            return result;
        }
 
        #endregion

        #region Entities's actions

        /// <summary>
        /// Writes one changed search. The commit callback repositions it if its parent changed and
        /// raises SavedSearchUpdated.
        /// </summary>
        private void savedSearch_UpdateSavedSearch(SavedSearch savedSearch)
        {
            try
            {
                _updatedSavedSearches.Clear();
                using (var tran = _transactionManager.CreateTransaction())
                {
                    // Changes is read before the manager call; that captured value is what the
                    // commit callback and the event receive.
                    var changes = savedSearch.Changes;
                    _savedSearchManager.UpdateSavedSearch(tran, savedSearch);

                    _updatedSavedSearches.Add(savedSearch, changes);

                    tran.Committed += tran_SavedSearchUpdateCommited;
                    tran.Commit();
                }
            }
            catch (TagCircularReferenceException)
            {
                // This exception type propagates to the code that raised UpdateSavedSearch; every
                // other exception is logged and swallowed, and the Commit result is ignored.
                throw;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
        #endregion

        /// <summary>
        /// Searches the tree depth-first by Uid and removes the first match, returning true once a
        /// removal succeeds.
        /// </summary>
        private static bool RemoveSavedSearch(IEnumerable<SavedSearch> savedSearches, SavedSearch savedSearch)
        {
            var result = false;
            // Iterates over a copy so that removing from the source collection does not disturb
            // the loop.
            IList<SavedSearch> list = new List<SavedSearch>(savedSearches);
            for (int i = 0; i < list.Count && !result; i++)
            {
                // Removes only when the match sits directly in this collection, found again by
                // Uid, so BaseRemove runs on the collection that holds it.
                if (list[i].Uid == savedSearch.Uid &&
                    savedSearches.FirstOrDefault(t => t.Uid == savedSearch.Uid) != null)
                    return ((SavedSearchListSource)savedSearches).BaseRemove(list[i]);
                // Otherwise descends into the child's Items; a true result ends the loop.
                if (list[i].Items != null && list[i].Items.Count > 0)
                    result = RemoveSavedSearch(list[i].Items, savedSearch);
            }

            return result;
        }

        /// <summary>
        /// Finds where an entry belongs in the flat list by sorting the root's children with the
        /// new entry. For example, if the children are A and C and the comparer places a new B
        /// between them, B sorts to 1 and the result is 2, just after root and A. If anything
        /// throws, the value reached so far is returned.
        /// </summary>
        private int GetIndex(SavedSearch savedSearch)
        {
            var result = 1;
            try
            {
                var list = SavedSearches[0].Items.ToList();
                // An unknown Uid is added to the copy; a known one starts from its parent's index,
                // or the root's index when there is no parent, which the sorted position replaces
                // whenever the copy holds more than one entry.
                if (list.FirstOrDefault(t => t.Uid == savedSearch.Uid) == null)
                    list.Add(savedSearch);
                else
                    result = SavedSearches.IndexOf(savedSearch.Parent
                                                   ?? SavedSearches[0]);
                list.Sort(new SavedSearchComparer());

                if (list.Count > 1)
                    result = list.IndexOf(savedSearch);

                // Adds one because the root occupies index 0 of SavedSearches.
                result++;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }

            return result;
        }

        #region Transaction's actions
       
        /// <summary>
        /// Inserts each created search into the flat list at its sorted position, then raises
        /// SavedSearchCreated with all of them.
        /// </summary>
        private void tran_SavedSearchCreateCommited(Transaction obj)
        {
            try
            {
                if (_createdSavedSearches != null && _createdSavedSearches.Count > 0)
                {
                    foreach (var item in _createdSavedSearches)
                    {
                        var index = GetIndex(item);
                        // Count > 1 means flat entries are present; Count >= index lets Insert
                        // also append at the end.
                        if (SavedSearches.Count > 1 &&
                            SavedSearches.Count >= index)
                            SavedSearches.Insert(index, item);
                    }

                    if (SavedSearchCreated != null)
                        SavedSearchCreated(_createdSavedSearches);

                    _createdSavedSearches.Clear();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
       
        /// <summary>
        /// Removes each recorded entry from the tree, then raises SavedSearchDeleted.
        /// </summary>
        private void tran_DeleteSavedSearchesCommited(Transaction obj)
        {
            try
            {
                foreach (var savedSearch in _deletedSavedSearches)
                    RemoveSavedSearch(SavedSearches, savedSearch);

                FireSavedSearchesDeleted(_deletedSavedSearches);

                _deletedSavedSearches.Clear();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Repositions entries whose parent changed, then raises SavedSearchUpdated for every
        /// recorded change.
        /// </summary>
        private void tran_SavedSearchUpdateCommited(Transaction obj)
        {
            try
            {
                if (_updatedSavedSearches != null && _updatedSavedSearches.Count > 0)
                {
                    // The events are raised from this copy, taken before any list edits.
                    var tmp = new Dictionary<SavedSearch, SavedSearchChanges>(_updatedSavedSearches);

                    foreach (var item in _updatedSavedSearches)
                    {
                        // Only a change equal to Parent moves an entry: it is removed from the
                        // flat list and reinserted at GetIndex's position, provided that position
                        // is at least 1 and within range.
                        if (item.Value == SavedSearchChanges.Parent)
                        {
                            var savedSearch = item.Key;
                            var parentIndex = SavedSearches.IndexOf(savedSearch);
                            if (parentIndex > -1)
                                SavedSearches.RemoveAt(parentIndex);
                            var index = GetIndex(savedSearch);
                            if (index > 0 && SavedSearches.Count >= index)
                                SavedSearches.Insert(index, savedSearch);
                        }
                    }

                    foreach (var item in tmp)
                        FireSavedSearchUpdated(item.Key, item.Value);

                    _updatedSavedSearches.Clear();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        #endregion
 
        /// <summary>
        /// True while the root holds fewer than 100 children. At 100 or more it shows the limit
        /// message and returns false.
        /// </summary>
        public bool ValidationAmountSavedSearches
        {
            get
            {
                if (SavedSearches[0].Items.Count < 100)
                    return true;

                ApplicationController.Instance.OverdrawCountMessage(Properties.Resources.SavedSearchListController_SavedSearchMaxTitle);
                return false;
            }
        }
        
        private void FireSavedSearchUpdated(SavedSearch savedSearch, SavedSearchChanges changes)
        {
            if (SavedSearchUpdated != null)
                SavedSearchUpdated(savedSearch, changes);
        }

        private void FireSavedSearchesDeleted(IEnumerable<SavedSearch> savedSearches)
        {
            // No event is raised for a null or empty sequence.
            if (SavedSearchDeleted != null && savedSearches != null && savedSearches.Count() > 0)
                SavedSearchDeleted(savedSearches);
        }

        /// <summary>
        /// Rebuilds the list from a freshly loaded set. If flat entries existed, they are removed
        /// and later rebuilt from the new top-level searches. A null argument clears each entry's
        /// Items, and an empty SavedSearches is left untouched.
        /// </summary>
        public void UpdateSavedSearchSource(List<SavedSearch> savedSearches)
        {
            if (SavedSearches != null && SavedSearches.Count > 0)
            {
                bool isAllSearch = false;
                if (SavedSearches.Count > 1)
                {
                    isAllSearch = true;
                    // Walks backwards down to index 1, so indices stay valid while entries after
                    // the root are removed.
                    for (int i = SavedSearches.Count - 1; i > 0; i--)
                        SavedSearches.BaseRemove(SavedSearches[i]);
                }
                // Restores the root entry if no entry with Uid 0 is left.
                if (SavedSearches.FirstOrDefault(t => t.Uid == 0) == null)
                    SavedSearches.BaseAdd(new SavedSearch(0, -2, string.Empty, string.Empty));

                if (savedSearches != null)
                {
                    // Only searches without a parent are passed on, sorted with
                    // SavedSearchComparer.
                    var sortedSavedSearches = savedSearches.Where(tag => tag.Parent == null).ToList();
                    sortedSavedSearches.Sort(new SavedSearchComparer());

                    foreach (var savedSearch in SavedSearches)
                        savedSearch.Items.Update(sortedSavedSearches);

                    // Re-adds the root's new children as flat entries, only when flat entries had
                    // existed before.
                    if (isAllSearch)
                        SavedSearches.BaseAddRange(SavedSearches[0].Items);
                }
                else
                    foreach (var savedSearch in SavedSearches)
                        savedSearch.Items.Update(null);
            }
        }

  #endregion
    }
}
