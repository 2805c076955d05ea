/*
 * Extends ObservableCollection with a lock object, a Hashtable index from Uid to item, and helpers
 * for sorting, querying and synchronizing the list. The hiding Add, AddRange, Remove, RemoveAt and
 * Clear take the lock, call CheckReentrancy and keep the Uid index in step with the items, and the
 * add paths re-sort when AutoSort is set. Sorting moves each existing item to its position in an
 * ordered copy. Update reconciles the list with a new set of items by Uid, calling overridable
 * hooks around each removal, addition or match.
 */
namespace Evernote.Core.Entities {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;

    using Evernote.Common;
    using Evernote.Common.Logging;
    using Evernote.Core.Helpers;

    public class ObservableListSource<T> : ObservableCollection<T>, ICustomCollection where T: class, IUidProvider, INotifyPropertyChanged {
        /// <summary>
        /// Exposes the lock object so callers can hold it across several operations; Monitor locks
        /// are reentrant, so the methods here still work while a caller holds it.
        /// </summary>
        public object Sync {
            get {
                return _operation;
            }
        }

        readonly object _operation = new object();
        /// <summary>
        /// Maps Uid to item for the Contains(int) lookup; a second item with the same Uid
        /// overwrites the first item's entry.
        /// </summary>
        protected Hashtable _uidSorted = new Hashtable();

        public ObservableListSource() {
            _uidSorted = new Hashtable();
        }

        public event Action<IEnumerable, NotifyCollectionChangedAction> ItemCollectionChanged;

        public int NoteUid { get; set; }

        public bool IsLoading { get; set; }

        public bool AutoSort { get; set; }

        /// <summary>
        /// Default order is the ascending ToString of each item.
        /// </summary>
        public void Sort() {
            if (Items != null) {                
                Sort(e => e.ToString(), ListSortDirection.Ascending);
            }
        }

        public void Sort<TKey>(Func<T, TKey> keySelector) {
            Sort(keySelector, ListSortDirection.Ascending);
        }

        public void Sort<TKey>(Func<T, TKey> keySelector, ListSortDirection direction) {
            if (Items != null && keySelector != null) {
                lock (_operation) {
                    switch (direction) {
                        case ListSortDirection.Ascending:
                            ApplySort(Items.OrderBy(keySelector), false);
                            break;
                        case ListSortDirection.Descending:
                            ApplySort(Items.OrderByDescending(keySelector), false);
                            break;
                    }
                }
            }
        }

        public void Sort<TKey>(Func<T, TKey> keySelector, IComparer<TKey> comparer) {
            if (Items != null && keySelector != null) {
                // Passes useComparer as true, so items with non-positive Uids are moved like any
                // other item.
                ApplySort(Items.OrderBy(keySelector, comparer), true);
            }
        }

        /// <summary>
        /// Returns null for a null predicate or when nothing matches; the scan runs under the lock.
        /// </summary>
        public T FirstOrDefault(Func<T, bool> func) {
            if (func == null || Items == null) {
                return null;
            }

            lock (_operation) {
                foreach (T item in Items) {
                    if (func(item)) {
                        return item;
                    }
                }
            }

            return null;
        }

        public TResult[] Select<TResult>(Func<T, TResult> sel) {
            if (sel == null) {
                return null;
            }

            TResult[] results;
            lock (_operation) {
                // Results are copied into an array under the lock, so callers enumerate a snapshot
                // that later changes do not affect.
                results = Enumerable.Select(this, sel).ToArray();
            }

            return results;
        }

        public T[] Where(Func<T, bool> func) {
            if (func == null) {
                return null;
            }

            T[] results;
            lock (_operation) {
                results = Enumerable.Where(this, func).ToArray();
            }

            return results;
        }

        /// <summary>
        /// Items with Uid &lt;= 0 stay where they are unless a comparer sort asked for them, and
        /// each one skipped shifts later targets one place left. Example: sorted X (Uid 0), A, B
        /// gives invalidPos 1 after X, so A moves to 1 - 1 = 0 and B to 1. Targets are clamped to
        /// the range of the sorted copy, and items no longer in the list are ignored.
        /// </summary>
        void ApplySort(IEnumerable<T> sortedItems, bool useComparer) {
            try {
                lock (_operation) {
                    // The ordered sequence is evaluated lazily from Items and Move reorders Items,
                    // so it is turned into a list before any Move.
                    var items = sortedItems.ToList();
                    var invalidPos = 0;
                    foreach (T item in items) {
                        var index = IndexOf(item);
                        if (index < 0) {
                            continue;
                        }

                        if (item.Uid <= 0 && !useComparer) {
                            invalidPos++;
                            continue;
                        }

                        var newIndex = items.IndexOf(item) - invalidPos;
                        if (newIndex < 0) {
                            newIndex = 0;
                        } else if (newIndex > items.Count - 1) {
                            newIndex = items.Count - 1;
                        }
                        Move(index, newIndex);
                    }
                }
            } catch (Exception ex) {
                // Any failure during sorting is logged and swallowed, which can leave the list
                // partly reordered.
                Logger.Instance.Error(ex);
            }
        }

        protected void InvokeItemCollectionChanged(IEnumerable items, NotifyCollectionChangedAction action) {
            if (ItemCollectionChanged != null) {
                ItemCollectionChanged(items, action);
            }
        }

        public void AddRange(IEnumerable<T> items) {
            try {
                lock (_operation) {
                    if (items == null) {
                        return;
                    }

                    // The input is copied first, so it is enumerated fully before the list starts
                    // changing.
                    foreach (var item in items.ToArray()) {
                        // CheckReentrancy makes ObservableCollection throw if this runs from
                        // inside a CollectionChanged handler while more than one handler is
                        // attached.
                        CheckReentrancy();

                        if (!Contains(item)) {
                            _uidSorted[item.Uid] = item;
                            base.Add(item);
                        } 
                    }
                }
            } finally {
                // Runs in finally, so the list is sorted when AutoSort is set even if items was
                // null or an add threw.
                if (AutoSort) {
                    Sort();
                }
            }
        }

        new public bool Remove(T item) {
            lock (_operation) {
                CheckReentrancy();

                if (item != null) {
                    // A null item is logged and leaves the index untouched.
                    _uidSorted.Remove(item.Uid);
                } else {
                    Logger.Instance.Info(string.Format("ObservableListSource<{0}>: Trying to remove null item", typeof(T).Name));
                }
                return base.Remove(item);
            }
        }

        new public void RemoveAt(int index) {
            lock (_operation) {
                CheckReentrancy();

                // The item is read before removal so its Uid can be dropped from the index; an
                // out-of-range index throws here.
                T item = this[index];
                if (item != null) {
                    _uidSorted.Remove(item.Uid);
                }
                base.RemoveAt(index);
            }
        }

        new public int IndexOf(T item) {
            lock (_operation) {
                CheckReentrancy();
                return base.IndexOf(item);
            }
        }

        new public void Clear() {
            lock (_operation) {
                CheckReentrancy();
                _uidSorted.Clear();
                base.Clear();
            }
        }

        new public void Add(T item) {
            try {
                lock (_operation) {
                    CheckReentrancy();
                    if (!Contains(item)) {
                        _uidSorted[item.Uid] = item;
                        base.Add(item);
                    } 
                }
            } finally {
                if (AutoSort) {
                    Sort();
                }
            }
        }

        /// <summary>
        /// Hides the base Count so that reads take the lock; GetItem relies on it.
        /// </summary>
        new public int Count {
            get {
                int result;
                lock (_operation) {
                    result = base.Count;
                }
                return result;
            }
        }

        public virtual void Update(IEnumerable<T> newItems) {
            lock (_operation) {
                // A null or empty input clears the list.
                if (newItems == null || newItems.Count() == 0) {
                    CheckReentrancy();
                    Clear();
                    return;
                }

                // Example: current Uids {1, 2, 3} and new Uids {2, 3, 4} give remove {1}, add {4}
                // and same {2, 3}.
                var uids = new HashSet<int>(this.Select(n => n.Uid));
                var newItemsUids = new HashSet<int>(newItems.Select(n => n.Uid));

                var uidsToRemove = new HashSet<int>(uids.Except(newItemsUids));
                var uidsToAdd = new HashSet<int>(newItemsUids.Except(uids));
                var uidsIsSame = new HashSet<int>(newItemsUids.Intersect(uids));

                var itemsToRemove = this.Where(n => uidsToRemove.Contains(n.Uid)).ToArray();
                foreach (var item in itemsToRemove) {
                    BeforeItemRemove(item);
                    CheckReentrancy();
                    Remove(item);
                }

                // New items are appended in input order. For a matching Uid, an IClonable new item
                // has Copy called with the existing item, which stays in place; otherwise the
                // existing item is replaced by the new one at the end of the list. OnSameItem
                // always receives the existing instance.
                foreach (var newItem in newItems) {                    
                    if (uidsToAdd.Contains(newItem.Uid)) {
                        BeforeItemAdd(newItem);
                        CheckReentrancy();
                        Add(newItem);
                    } 
                    
                    if (uidsIsSame.Contains(newItem.Uid)) {
                        var item1 = newItem;
                        var item = this.First(i => i.Uid == item1.Uid);

                        if (newItem is IClonable) {
                            var clonable = (IClonable)newItem;
                            clonable.Copy(item);
                            OnSameItem(item);
                        } else {
                            CheckReentrancy();
                            Remove(item);
                            Add(newItem);
                            OnSameItem(item);
                        }                        
                    }
                }
            }
            
            // Sorting happens after the lock is released, once all removals and additions are
            // done.
            if (AutoSort) {
                Sort();
            }
        }

        public virtual void BeforeItemRemove(T item) {}

        public virtual void BeforeItemAdd(T item) {}

        public virtual void OnSameItem(T item) {}

        /// <summary>
        /// Inserts only instances of T that are not already present; when the item's ToString is
        /// empty, a matching Uid in the index also blocks the insert.
        /// </summary>
        public void InsertItem(int index, object item) {
            lock (_operation) {
                if (item is T && !Contains((T) item)) {
                    if (string.IsNullOrEmpty(item.ToString())) {
                        if (Contains(((T) item).Uid)) {
                            return;
                        }
                    }

                    CheckReentrancy();
                    base.Insert(index, (T) item);
                }
            }
        }

        /// <summary>
        /// Hashtable returns null for a missing key, so this is a plain membership test on Uid.
        /// </summary>
        bool Contains(int uid) {
            bool result;
            lock (_operation) {
                result = _uidSorted[uid] != null;
            }
            return result;
        }

        /// <summary>
        /// These object-typed members return false, -1 or null for values that are not a T.
        /// </summary>
        public bool RemoveItem(object item) {
            lock (_operation) {
                return item is T ? Remove((T) item) : false;
            }
        }

        public void MoveItem(int oldIndex, int newIndex) {
            lock (_operation) {
                // Equal indices are a no-op and raise no move notification.
                if (oldIndex != newIndex) {
                    CheckReentrancy();
                    base.MoveItem(oldIndex, newIndex);
                }
            }
        }

        

        public void Sort(IComparer<object> comparer) {
            if (comparer != null) {
                Sort(e => e, comparer);
            }
        }

        public bool ContainsItem(object item) {
            lock (_operation) {
                return item is T ? Contains((T) item) : false;
            }
        }

        /// <summary>
        /// Returns null instead of throwing for a negative or too large index.
        /// </summary>
        public object GetItem(int index) {
            if (index < 0) {
                return null;
            }
            lock (_operation) {
                return index > Count - 1 ? null : this[index];
            }
        }

        public int IndexOfItem(object item) {
            lock (_operation) {
                return item is T ? IndexOf((T)item) : -1;
            }
        }

        /// <summary>
        /// Handlers of these delegates return true to let an add or delete go ahead, which
        /// AttributeListSource checks before changing the list.
        /// </summary>
        public delegate bool ResultDoubleListAction<IUidProvider>(IEnumerable<T> baseItems, IEnumerable<T> items);

        public delegate bool ResultListAction<IUidProvider>(IEnumerable<T> items, T item);
    }
}
