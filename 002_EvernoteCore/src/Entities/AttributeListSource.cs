/*
 * Child list of an Attribute that routes additions and removals through static events before
 * changing the collection. Add and AddRange ask CreateAttributes, passing the owning attribute as
 * parent, and add the items only when it returns true. Remove and RemoveRange first gather each
 * root and all its descendants, ask DeleteAttributes, and only then take them out. The Base*
 * methods skip those events, change the underlying ObservableListSource directly, and raise
 * ItemCollectionChanged after each add or remove.
 */
namespace Evernote.Core.Entities {
    using System; 
    using System.Collections.Generic;

    using System.Windows.Threading;

    using Evernote.Common;
    using Evernote.Core.Helpers;

    public class AttributeListSource : ObservableListSource<Attribute>, IListHelper<Attribute> {
        /// <summary>
        /// Scratch lists filled by RemoveRange: every root together with all its descendants, and
        /// the roots alone; each call clears and reuses them.
        /// </summary>
        readonly IList<Attribute> _attributes;
        readonly IList<Attribute> _rootAttributes;

        public Attribute Parent { get; internal set; }

        public Dispatcher CurrentDispatcher {
            get { return BindableObject.Dispatcher; }
        }

        private bool CheckDispatcher {
            get { return CurrentDispatcher != null; }
        }

        public AttributeListSource() {
            _attributes = new List<Attribute>();
            _rootAttributes = new List<Attribute>();
        }

        /// <summary>
        /// Appends the attribute and then, recursively, its descendants to _attributes in
        /// pre-order; root A with child B and grandchild C gives A, B, C.
        /// </summary>
        void RemoveSubAttributes(Attribute attribute) {
            if (attribute == null) {
                return;
            }
            _attributes.Add(attribute);
            if (attribute.SubAttributes.Count > 0) {
                foreach (var attr in attribute.SubAttributes) {
                    RemoveSubAttributes(attr);
                }
            }
        }

        new public bool Remove(Attribute item) {
            return RemoveRange(new List<Attribute> { item });
        }

        public static event ResultDoubleListAction<Attribute> DeleteAttributes;

        public bool RemoveRange(IEnumerable<Attribute> items) {
            bool result = true;
            if (items != null) {
                _attributes.Clear();
                _rootAttributes.Clear();
                foreach (var item in items) {
                    _rootAttributes.Add(item);
                    RemoveSubAttributes(item);
                }
                // Copy taken before the handler receives the live _attributes list, so the loop
                // below works on the set as it was collected.
                var list = new List<Attribute>(_attributes);

                // A handler returning false vetoes the whole removal; with no handler attached,
                // the removal goes ahead.
                if (DeleteAttributes != null) {
                    result = DeleteAttributes(_rootAttributes, _attributes);
                }
      

                if (result && list.Count > 0) {
                    var toRemove = false;
                    // Walks the copy backwards, so with A, B, C the grandchild C is handled first.
                    // Each attribute's children are cleared and it is removed from this list, and
                    // the result stays true only if at least one BaseRemove succeeded.
                    for (int x = list.Count - 1; x > -1; x--) {
                        CheckReentrancy();
                        list[x].SubAttributes.Clear();
                        toRemove |= BaseRemove(list[x]);
                    }
                    result &= toRemove;
                }
            }

            return result;
        }

        public static event ResultListAction<Attribute> CreateAttributes;

        public void AddRange(IEnumerable<Attribute> items) {
            bool result = true;
            if (items != null) {
                // With no handler attached, result stays true and the items are added without
                // confirmation; with null items the handler is skipped and BaseAddRange receives
                // null.
                if (CreateAttributes != null) {
                    result = CreateAttributes(items, Parent);
                }
            }  
         
            if (result) {
                BaseAddRange(items);
            }
        }

        new public void Add(Attribute item) {
            if (item != null) {
                // An item with no positive Uid and an empty name is added directly without asking
                // CreateAttributes; anything else goes through AddRange and its confirmation.
                if (item.Uid <= 0 && string.IsNullOrEmpty(item.Name)) {
                    BaseAdd(item);
                } else {
                    AddRange(new List<Attribute> { item });
                }                
            }
        }

        public void BaseAdd(Attribute item) {
            if (item != null) {
                BaseAddRange(new List<Attribute> { item });
            }
        }

        /// <summary>
        /// Items already in the list are skipped. The finally block raises ItemCollectionChanged
        /// with the whole input, skipped items included, even if an add throws.
        /// </summary>
        public void BaseAddRange(IEnumerable<Attribute> items) {
            try {
                if (items != null) {
                    foreach (var item in items) {
                        if (!Contains(item)) {
                            CheckReentrancy();

                            base.Add(item);
                        }
                    }
                }
            } finally {
                InvokeItemCollectionChanged(items, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
            }
        }

        public bool BaseRemoveRange(IEnumerable<Attribute> items) {
            bool removeResult = false;
            foreach (var item in items) {
                removeResult |= BaseRemove(item);
            }
            return removeResult;
        }

        /// <summary>
        /// The Remove notification is raised even when the item was not in the list and base.Remove
        /// returns false.
        /// </summary>
        public bool BaseRemove(Attribute item) {
            try {
                return base.Remove(item);
            } finally {
                InvokeItemCollectionChanged(new List<Attribute> { item }, System.Collections.Specialized.NotifyCollectionChangedAction.Remove);
            }
        }

 

        #region IList<Attribute> Members

        int IList<Attribute>.IndexOf(Attribute c) {
            return IndexOf(c);
        }

        void IList<Attribute>.RemoveAt(int c) {
            RemoveAt(c);
        }

        #endregion

        #region ICollection<Attribute> Members

        void ICollection<Attribute>.Clear() {
            Clear();
        }

        int ICollection<Attribute>.Count {
            get { return Count; }
        }

        #endregion
    }
}
