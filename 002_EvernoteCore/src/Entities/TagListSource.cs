/*
 * Keeps a tag child list. Its public add and remove calls go through the static CreateTags and
 * DeleteTags handlers before changing the list, while the Base methods change it directly. Removal
 * works on whole subtrees: RemoveRange collects each given tag with all its descendants, passes
 * both the roots and the full set to DeleteTags, and then removes the full set locally. BaseRemove
 * also removes the tag's descendants that are in this list and detaches the tag from the sub-lists
 * of the tags here. Intersect maps Uids to tags, and Update refreshes the items recursively and
 * resets each ParentTag to this list's Parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using Evernote.Core.Helpers;
using Evernote.Core.Managers;

namespace Evernote.Core.Entities
{
    public class TagListSource : ObservableListSource<Tag>, IListHelper<Tag>, IList<Tag>, ICollection<Tag>, IEnumerable<Tag>, IEnumerable
    {
#region Properties

        /// <summary>
        /// Every tag being removed, descendants included; refilled on each RemoveRange.
        /// </summary>
        private readonly IList<Tag> _tags;
        /// <summary>
        /// Only the tags that were passed to RemoveRange.
        /// </summary>
        private readonly IList<Tag> _rootTags;

        public static event ResultDoubleListAction<Tag> DeleteTags;

        public static event ResultListAction<Tag> CreateTags;

        public Tag Parent { get; internal set; }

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

        public TagListSource()
        {
            _tags = new List<Tag>();
            _rootTags = new List<Tag>();
        }

        /// <summary>
        /// Only collects: it adds the tag and then its descendants, depth first, to _tags.
        /// </summary>
        private void RemoveSubtags(Tag tag)
        {
            if (tag == null)
            {
                return;
            }
            _tags.Add(tag);
            if (tag.SubTags.Count > 0)
            {
                foreach (Tag subtag in tag.SubTags)
                {
                    RemoveSubtags(subtag);
                }
            }
        }
        public new bool Remove(Tag item)
        {
            return RemoveRange(new List<Tag> { item });
        }

        public new bool RemoveRange(IEnumerable<Tag> items)
        {
            var result = true;
            if (items != null)
            {
                _tags.Clear();
                _rootTags.Clear();
                foreach (var item in items)
                {
                    _rootTags.Add(item);
                    RemoveSubtags(item);
                }

                // Example: removing A, whose child B has a child C, gives _rootTags [A] and _tags
                // [A, B, C], and the reverse loop then removes C, B and A in that order. The
                // snapshot is taken before DeleteTags runs, so changes the handler makes do not
                // affect the loop.
                var removeTagsUids = new List<Tag>(_tags);


                if (DeleteTags != null)
                {
                    result = DeleteTags(_rootTags, _tags);
                }


                if (result && removeTagsUids.Count > 0)
                {
                    var resultTags = false;
                    for (int i = removeTagsUids.Count - 1; i > -1; i--)
                    {
                        resultTags |= BaseRemove(removeTagsUids[i]);
                    }
                    // The result is true only if DeleteTags agreed, or had no subscriber, and at
                    // least one local removal succeeded. Null items give true.
                    result &= resultTags;
                }
            }
            return result;
        }

        public new void AddRange(IEnumerable<Tag> items)
        {
            var result = true;
            if (items != null && CreateTags != null)
            {
                result = CreateTags(items, Parent);
            }
            if (result)
            {
                BaseAddRange(items);
            }
        }

        public new void Add(Tag item)
        {
            if (item != null)
            {
                // A tag with no Uid and an empty name is added locally without calling CreateTags.
                if (item.Uid < 1 && string.IsNullOrEmpty(item.Name))
                {
                    BaseAdd(item);
                    return;
                }
                AddRange(new List<Tag> { item });
            }
        }


        public void BaseAdd(Tag item)
        {
            if (item != null)
            {
                BaseAddRange(new List<Tag> { item });
            }
        }

        public void BaseAddRange(IEnumerable<Tag> items)
        {
            try
            {
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        // Tags already present are skipped, so adding the same tag twice leaves
                        // one entry, although the notification still lists every given item.
                        if (!this.Contains(item) && !Items.Contains(item))
                        {
                            CheckReentrancy();
                            base.Add(item);
                        }
                    }
                }
            }
            finally
            {
                // This runs even if an add throws, and it reports the whole items sequence.
                InvokeItemCollectionChanged(items, NotifyCollectionChangedAction.Add);
            }
        }

        public bool BaseRemoveRange(IEnumerable<Tag> items)
        {
            var result = false;
            foreach (var item in items)
            {
                result |= BaseRemove(item);
            }
            return result;
        }

        public bool BaseRemove(Tag item)
        {
            try
            {
                CheckReentrancy();
                // The tag's descendants that are in this list are removed recursively, through
                // RemoveItem, before the tag itself.
                foreach (Tag subtag in item.SubTags)
                {
                    RemoveItem(subtag);
                }

                // Any tag in this list whose sub-tags contain the item loses it through that
                // sub-list's own BaseRemove, which raises its own notification.
                for (int i = 0; i < Items.Count; i++)
                {
                    if (Items[i].SubTags.Contains(item))
                    {
                        int itemIndex = i;
                        Items[i].SubTags.BaseRemove(item);
                        i = itemIndex;
                    }
                }

                var result = base.Remove(item);

                return result;
            }
            finally
            {
                // The Remove notification is raised whether or not base.Remove found the item.
                InvokeItemCollectionChanged(new List<Tag> { item }, NotifyCollectionChangedAction.Remove);
            }
        }

        int IList<Tag>.IndexOf(Tag item)
        {
            return IndexOf(item);
        }

        void IList<Tag>.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        void ICollection<Tag>.Clear()
        {
            Clear();
        }

        int ICollection<Tag>.Count
        {
            get
            {
                return Count;
            }
        }


        /// <summary>
        /// Recurses only while the tag is in this list, so a tag that is absent stops the recursion
        /// even if its children are present.
        /// </summary>
        private void RemoveItem(Tag tag)
        {
            if (Contains(tag))
            {
                foreach (Tag item in tag.SubTags)
                {
                    RemoveItem(item);
                }
                base.Remove(tag);
            }
        }

        public List<Tag> Intersect(int[] uids)
        {
            // An empty list returns null rather than an empty list.
            if (Count == 0)
                return null;
            var result = new List<Tag>();
            lock (Sync)
            {
                // Each Uid is looked up in the base class's _uidSorted while holding Sync, falling
                // back to a depth-first search of the sub-tags. Uids that are not found are
                // skipped, repeated Uids give repeated entries, and results follow input order.
                for (var i = 0; i < uids.Length; i++)
                {
                    var note = _uidSorted[uids[i]] as Tag;
                    if (note != null)
                    {
                        result.Add(note);
                    }
                    else
                    {
                        note = Tag.FindTagByUid(Items, uids[i]);
                        if (note != null)
                        {
                            result.Add(note);
                        }
                    }
                }
            }

            
            return result;
        }

        public override void Update(IEnumerable<Tag> newItems)
        {
            base.Update(newItems);
            foreach (Tag updatedItem in Items)
            {
                // First requires every Uid now in Items to appear in newItems; otherwise it throws
                // InvalidOperationException.
                var similarTag = newItems.First(ni => ni.Uid == updatedItem.Uid);
                if (similarTag != null)
                {
                    updatedItem.SubTags.Update(similarTag.SubTags);
                }
                try
                {
                    // ParentTag is assigned inside BeginEdit/EndEdit, and the assignment still
                    // sets the Parent flag on the tag.
                    updatedItem.BeginEdit();
                    updatedItem.ParentTag = Parent;
                }
                finally
                {
                    updatedItem.EndEdit();
                }
            }
        }

#endregion Methods
    }
}
