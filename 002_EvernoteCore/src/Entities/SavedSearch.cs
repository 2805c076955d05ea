/*
 * Models a saved search as a bindable tree node with a description, a query, a notebook number, a
 * parent and a child list, and its static finders walk that tree depth first. Setting Description
 * or Query adds a flag to Changes and may raise the static UpdateSavedSearch event before raising
 * the property change. The child list is a SavedSearchListSource whose Parent points back to this
 * search, and changes to that list surface as an "Items" property change.
 */
using System.Collections.Generic;
using System;
using Evernote.Core.Helpers;
using Evernote.Core.NativeObjects;
using Evernote.Core.Entities;
using System.Collections.Specialized;
using Evernote.Core.Managers;
using System.Runtime.CompilerServices;
namespace Evernote.Core.Entities
{
    public class SavedSearch : BindableObject, IUidProvider
    {
        private string _query;
        private string _description;
        private SavedSearch _parent;
        private readonly SavedSearchListSource _items;
        /// <summary>
        /// Shared by all instances; subscribers receive the search whose Description or Query just
        /// changed.
        /// </summary>
        public static event Action<SavedSearch> UpdateSavedSearch;
        public int Uid { get; set; }

        public int Notebook { get; set; }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    // Flags accumulate with OR, so after changing both properties Changes holds
                    // Description and Query until something assigns it again.
                    Changes |= SavedSearchChanges.Description;
                    // Searches with Uid 0 or less, and edits made while IsEditing is true, change
                    // locally without notifying subscribers.
                    if (!IsEditing && UpdateSavedSearch != null && Uid > 0)
                        UpdateSavedSearch(this);
                    RaisePropertyChanged("Description");
                }
            }
        }

        public bool IsEditing { get; set; }
        public string Query
        {
            get
            {
                return _query;
            }
            set
            {
                if (_query != value)
                {
                    _query = value;
                    Changes |= SavedSearchChanges.Query;
                    if (!IsEditing && UpdateSavedSearch != null && Uid > 0)
                        UpdateSavedSearch(this);
                    RaisePropertyChanged("Query");
                }
            }
        }
        public SavedSearchChanges Changes { get; set; }
        public SavedSearch Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                if (_parent != value)
                {
                    _parent = value;
                    RaisePropertyChanged("Parent");
                }
            }
        }
        public IListHelper<SavedSearch> Items => _items;


        public SavedSearch(int uid, int notebook, string description, string query)
        {
            Uid = uid;
            Changes = SavedSearchChanges.None;
            // The child list points back to this search so that CreateSavedSearches can receive
            // the owner of new children.
            _items = new SavedSearchListSource { Parent = this };
            _items.CollectionChanged += _items_CollectionChanged;
            Notebook = notebook;
            // The fields are set directly, so construction leaves Changes at None and raises no
            // update event.
            _description = description;
            _query = query;
        }

        void _items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("Items");
        }

        public static SavedSearch FindSavedSearchByDescription(IEnumerable<SavedSearch> savedSearches, string description)
        {
            SavedSearch ss;
            // Pre-order depth-first: each search is tested before its children. The comparison is
            // ordinal and ignores case, so "Work" matches a search described "WORK", and the first
            // match wins. Returns null when nothing matches.
            foreach (SavedSearch savedSearch in savedSearches)
            {
                if (String.Compare(savedSearch.Description, description, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return savedSearch;
                }
                if (savedSearch.Items != null && savedSearch.Items.Count > 0)
                {
                    ss = FindSavedSearchByDescription(savedSearch.Items, description);
                    if (ss != null)
                        return ss;
                }
            }
            return null;
        }
        public static SavedSearch FindSavedSearchByUid(IEnumerable<SavedSearch> savedSearches, int uid)
        {
            SavedSearch ss;
            foreach (SavedSearch savedSearch in savedSearches)
            {
                // Uses the same traversal order with an exact Uid comparison, returning the first
                // match or null.
                if (savedSearch.Uid == uid)
                {
                    return savedSearch;
                }
                if (savedSearch.Items != null && savedSearch.Items.Count > 0)
                {
                    ss = FindSavedSearchByUid(savedSearch.Items, uid);
                    if (ss != null)
                        return ss;
                }
            }
            return null;
        }


        public override string ToString()
        {
            return string.Format("{0}", _description);
        }
    }
}
