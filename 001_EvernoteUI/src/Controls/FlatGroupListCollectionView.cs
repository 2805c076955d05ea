using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Evernote.Core.Entities;

namespace Evernote.UI.Controls
{
    /// <summary>
    /// The note list's view. Without grouping it is a plain list of notes. With a group
    /// description its items are flattened: each group (a CollectionViewGroup, drawn as a header)
    /// followed by all its notes, so the wrap panel lays the headers out itself; a collapsed group
    /// keeps its notes' places, the panel only hides them. Groups reports null for that reason,
    /// and BaseGroups gives the groups themselves.
    /// </summary>
    public class FlatGroupListCollectionView : BaseNoteCollectionView
    {
        // Collapsed groups by name, so the state survives the regrouping each refresh does.
        private readonly HashSet<object> _collapsedGroups = new HashSet<object>();
        private List<object> _flatItems;

        public FlatGroupListCollectionView(IList<Note> notes)
            : base((IList)notes)
        {
        }

        /// <summary>
        /// The groups, or null when the view is not grouped.
        /// </summary>
        public ReadOnlyObservableCollection<object> BaseGroups
        {
            get { return base.Groups; }
        }

        public override ReadOnlyObservableCollection<object> Groups
        {
            get { return null; }
        }

        private List<object> FlatItems
        {
            get
            {
                if (_flatItems == null)
                {
                    var items = new List<object>();
                    foreach (CollectionViewGroup group in BaseGroups)
                    {
                        items.Add(group);
                        items.AddRange(group.Items);
                    }
                    _flatItems = items;
                }
                return _flatItems;
            }
        }

        public override int Count
        {
            get { return BaseGroups == null ? base.Count : FlatItems.Count; }
        }

        public override bool IsEmpty
        {
            get { return BaseGroups == null ? base.IsEmpty : FlatItems.Count == 0; }
        }

        public override object GetItemAt(int index)
        {
            return BaseGroups == null ? base.GetItemAt(index) : FlatItems[index];
        }

        public override int IndexOf(object item)
        {
            return BaseGroups == null ? base.IndexOf(item) : FlatItems.IndexOf(item);
        }

        public override bool Contains(object item)
        {
            return BaseGroups == null ? base.Contains(item) : FlatItems.Contains(item);
        }

        protected override IEnumerator GetEnumerator()
        {
            return BaseGroups == null ? base.GetEnumerator() : FlatItems.GetEnumerator();
        }

        /// <summary>
        /// Any change rebuilds the flat list; while grouped it is announced as a reset, since the
        /// positions the base view reports do not count the headers.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            _flatItems = null;
            if (BaseGroups != null && args.Action != NotifyCollectionChangedAction.Reset)
                args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
            base.OnCollectionChanged(args);
        }

        public static bool GetIsCollapsed(CollectionViewGroup group, ICollectionView view)
        {
            var flatView = view as FlatGroupListCollectionView;
            return flatView != null && group != null && flatView._collapsedGroups.Contains(group.Name);
        }

        /// <summary>
        /// Collapses or expands the group shown by element (its header or a part of it), in the
        /// view of the list the element belongs to.
        /// </summary>
        public static void SetIsCollapsed(FrameworkElement element, bool value)
        {
            var group = element.DataContext as CollectionViewGroup;
            if (group == null)
                return;
            for (DependencyObject parent = element; parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                var parentElement = parent as FrameworkElement;
                var view = parentElement == null ? null : parentElement.DataContext as FlatGroupListCollectionView;
                if (view != null)
                {
                    if (value)
                        view._collapsedGroups.Add(group.Name);
                    else
                        view._collapsedGroups.Remove(group.Name);
                    return;
                }
            }
        }
    }
}
