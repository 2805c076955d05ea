/*
 * Keeps a SavedSearch child list. Its public Add, AddRange, Remove and RemoveRange first ask the
 * static CreateSavedSearches or DeleteSavedSearches handler, and they change the list only when
 * that handler returns true or has no subscriber. The Base methods change the list directly,
 * bypass the handlers and raise an item notification from a finally block. Parent is the search
 * that owns the list and is passed to CreateSavedSearches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Evernote.Core.Entities;
using Evernote.Core.Helpers;
using Evernote.Core.NativeObjects;
using Evernote.Core.Managers;
namespace Evernote.Core.Entities
{
    public class SavedSearchListSource : ObservableListSource<SavedSearch>, IListHelper<SavedSearch>, IList<SavedSearch>, ICollection<SavedSearch>, IEnumerable<SavedSearch>, IEnumerable
    {
#region Properties

        /// <summary>
        /// Refilled on every RemoveRange and handed to DeleteSavedSearches together with
        /// _rootSavedSearch; here both receive the same items.
        /// </summary>
        private readonly IList<SavedSearch> _savedSearches;
        private readonly IList<SavedSearch> _rootSavedSearch;

        
        public static event ResultDoubleListAction<SavedSearch> DeleteSavedSearches;

        public static event ResultListAction<SavedSearch> CreateSavedSearches;

        public SavedSearch Parent { get; internal set; }


        public System.Windows.Threading.Dispatcher CurrentDispatcher
        {
            get
            {
                return BindableObject.Dispatcher;
            }
        }

        private bool CheckDispatcher
        {
            get
            {
                return CurrentDispatcher != null;
            }
        }


#endregion Properties



#region Methods

        public SavedSearchListSource()
        {
            _savedSearches = new List<SavedSearch>();
            _rootSavedSearch = new List<SavedSearch>(); 
        }


        public new bool Remove(SavedSearch item)
        {
            return RemoveRange(new List<SavedSearch> { item });
        }

        /// <summary>
        /// Null items give true. Otherwise the result is the handler's answer ANDed with whether at
        /// least one local removal succeeded, and a false answer from the handler removes nothing
        /// locally.
        /// </summary>
        public new bool RemoveRange(IEnumerable<SavedSearch> items)
        {
            var result = true;
            if (items != null)
            {
                _savedSearches.Clear();
                _rootSavedSearch.Clear();
                foreach (SavedSearch ss in items)
                {
                    _rootSavedSearch.Add(ss);
                    _savedSearches.Add(ss);
                }

                // The snapshot is taken before the handler runs, so the removal loop is unaffected
                // by changes the handler makes to the lists it receives.
                var removeTagsUids = new List<SavedSearch>(_savedSearches);


                if (DeleteSavedSearches != null)
                {
                    result = DeleteSavedSearches(_rootSavedSearch, _savedSearches);
                }


                if (result && removeTagsUids.Count > 0)
                {
                    var resultTags = false;
                    // Items are removed in reverse order of the given sequence.
                    for (int i = removeTagsUids.Count - 1; i > -1; i--)
                    {
                        CheckReentrancy();
                        resultTags |= BaseRemove(removeTagsUids[i]);
                    }
                    result &= resultTags;
                }
            }
            return result;
        }

        public new void AddRange(IEnumerable<SavedSearch> items)
        {
            var result = true;
            // With no subscriber, or with null items, result stays true and the items go straight
            // to BaseAddRange.
            if (items != null && CreateSavedSearches != null)
            {
                result = CreateSavedSearches(items, Parent);
            }
            if (result)
            {
                BaseAddRange(items);
            }
        }

        public new void Add(SavedSearch item)
        {
            if (item != null)
            {
                // An item with no Uid and an empty description is added locally without calling
                // CreateSavedSearches.
                if (item.Uid < 1 && string.IsNullOrEmpty(item.Description))
                {
                    BaseAdd(item);
                    return;
                }
                AddRange(new List<SavedSearch> { item });
            }
        }

        public void BaseAdd(SavedSearch item)
        {
            if (item != null)
            {
                BaseAddRange(new List<SavedSearch> { item });
            }
        }

        public void BaseAddRange(IEnumerable<SavedSearch> items)
        {
            try
            {
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        CheckReentrancy();
                        base.Add(item);
                    }
                }
            }
            finally
            {
                // This runs even if an add throws, and it reports the whole items sequence, not
                // only the items added before the failure.
                InvokeItemCollectionChanged(items, NotifyCollectionChangedAction.Add);
            }
        }

        public bool BaseRemoveRange(IEnumerable<SavedSearch> items)
        {
            var result = false;
            foreach (var item in items)
            {
                result |= BaseRemove(item);
            }
            return result;
        }

        public bool BaseRemove(SavedSearch item)
        {
            try
            {
                CheckReentrancy();
                var result = base.Remove(item);
                
                return result;
            }
            finally
            {
                // The Remove notification is raised whether or not base.Remove found the item.
                InvokeItemCollectionChanged(new List<SavedSearch> { item }, NotifyCollectionChangedAction.Remove);
            }
        }

        int IList<SavedSearch>.IndexOf(SavedSearch item)
        {
            return IndexOf(item);
        }

        void IList<SavedSearch>.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        void ICollection<SavedSearch>.Clear()
        {
            Clear();
        }

        int ICollection<SavedSearch>.Count
        {
            get
            {
                return Count;
            }
        }

#endregion Methods
    }
}
