/*
 * Renders one row of a flattened tree inside a TreeList, a list control whose flat items source
 * holds every visible row. Expanding a row inserts its child data items into that flat collection
 * right after it, sorted by the owner's comparer in tree view. Collapsing removes those children
 * together with their own descendants. The row's indentation Level comes from the owner's
 * ParentLevel map, which is filled in when ParentItem is set. Rows share state through the owning
 * TreeList: the ExpandedItems, DisableDropItems and DisabledParentItems sets, plus the
 * AllowUnselect and DisableItemSelect flags that the selection, focus and mouse overrides set
 * before triggering selection and reset afterwards. The Loaded and Unloaded handlers hook each
 * other in turn, so each load re-reads expansion, drop and collection state, and in tree view
 * removes a row whose parent is no longer expanded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Evernote.Core.Helpers;

namespace Evernote.UI.Controls.CustomTreeView
{
    internal class TreeListItem : ListBoxItem
    {
        #region Dependency properties

        /// <summary>
        /// Defaults to false; each change, whether from code, the arrow keys or a click, runs
        /// IsExpandedChanged, which records the state in tree view and inserts or removes child
        /// rows.
        /// </summary>
        public static DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(TreeListItem), new PropertyMetadata(false, new PropertyChangedCallback(IsExpandedChanged)));

        /// <summary>
        /// Read-only flag set by OnDragEnter when the owner's focused-row drag check does not
        /// apply, and cleared on drag leave, drop, preview drop, select and unselect.
        /// </summary>
        public static DependencyPropertyKey IsDragOverPropertyKey = DependencyProperty.RegisterReadOnly("IsDragOver", typeof(bool), typeof(TreeListItem), new PropertyMetadata(false));
        public static DependencyProperty IsDragOverProperty = IsDragOverPropertyKey.DependencyProperty;

        public static readonly DependencyProperty NotBaseTextForegroundProperty = DependencyProperty.Register("NotBaseTextForeground", typeof(SolidColorBrush), typeof(TreeListItem));

        /// <summary>
        /// Defaults to Header. A Header parent adds no indentation to its children, since
        /// OnParentItemChanged adds 0 for it and 1 for other kinds, and only a Header row clears
        /// the other rows when RemoveItem gets removeAll.
        /// </summary>
        public static DependencyProperty KindProperty = DependencyProperty.Register("Kind", typeof(ItemKind), typeof(TreeListItem), new PropertyMetadata(ItemKind.Header));

        /// <summary>
        /// Data item of the parent row; setting it recomputes this row's Level and the owner's
        /// ParentLevel entries through OnParentItemChanged.
        /// </summary>
        public static DependencyProperty ParentItemProperty = DependencyProperty.Register("ParentItem", typeof(object), typeof(TreeListItem), new PropertyMetadata(new PropertyChangedCallback(OnParentItemChanged)));

        /// <summary>
        /// Set on load from whether this row's data item is in the owner's DisabledParentItems.
        /// </summary>
        private static readonly DependencyPropertyKey IsHideExpanderPropertyKey = DependencyProperty.RegisterReadOnly("IsHideExpander", typeof(bool), typeof(TreeListItem), new PropertyMetadata(false));
        public static DependencyProperty IHideExpanderProperty = IsHideExpanderPropertyKey.DependencyProperty;

        /// <summary>
        /// Kept equal to Items being non-null and non-empty by ItemsChanged.
        /// </summary>
        private static readonly DependencyPropertyKey HasItemsPropertyKey = DependencyProperty.RegisterReadOnly("HasItems", typeof(bool), typeof(TreeListItem), new PropertyMetadata(false));
        public static DependencyProperty HasItemsProperty = HasItemsPropertyKey.DependencyProperty;

        /// <summary>
        /// Indentation depth, written only by OnParentItemChanged and OnContentChanged.
        /// </summary>
        private static readonly DependencyPropertyKey LevelPropertyKey = DependencyProperty.RegisterReadOnly("Level", typeof(int), typeof(TreeListItem), new PropertyMetadata(0));
        public static DependencyProperty LevelProperty = LevelPropertyKey.DependencyProperty;

        /// <summary>
        /// Child data items of this row; replacing the collection reruns ItemsChanged, and while
        /// the row is loaded it also listens to the collection's ItemCollectionChanged event.
        /// </summary>
        public static DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(ICustomCollection), typeof(TreeListItem), new PropertyMetadata(new PropertyChangedCallback(OnItemsChanged)));

        /// <summary>
        /// Defaults to true; when false, OnSelected puts the previous selection back, and a click
        /// on the focused row without pointer movement toggles expansion instead.
        /// </summary>
        public static readonly DependencyProperty SelectableProperty = DependencyProperty.Register("Selectable", typeof(bool), typeof(TreeListItem), new PropertyMetadata(true));

        /// <summary>
        /// Only in Single mode does ItemsChanged report HasItems to the owner through
        /// ChangeListGroupSingleItemsSelection.
        /// </summary>
        public static DependencyProperty ItemsSelectionModeProperty = DependencyProperty.Register("ItemsSelectionMode", typeof(SelectionMode), typeof(TreeListItem), new PropertyMetadata(SelectionMode.Single));

        #endregion

        /// <summary>
        /// Cached TreeList found by the Owner getter; stays null until a visual ancestor is found
        /// or the internal setter assigns it.
        /// </summary>
        private TreeList _owner;

        #region Public props

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        public bool IsDragOver
        {
            get { return (bool)GetValue(IsDragOverProperty); }
            private set { SetValue(IsDragOverPropertyKey, value); }
        }

        public SolidColorBrush NotBaseTextForeground
        {
            get { return (SolidColorBrush)GetValue(NotBaseTextForegroundProperty); }
            set { SetValue(NotBaseTextForegroundProperty, value); }
        }

        public ItemKind Kind
        {
            get { return (ItemKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }

        /// <summary>
        /// ParentLevel maps a data item to the Level its child rows take. Nothing changes if the
        /// owner is unknown, the new value is null or the parent row has no generated container.
        /// Example: a non-Header parent at Level 2 gives this row Level 3, stores 3 under
        /// ParentItem and 4 under this row's DataContext; under a Header parent at Level 0 the row
        /// stays at 0 and its children get 1.
        /// </summary>
        private static void OnParentItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeListItem item = (TreeListItem)d;
            if (item.Owner != null && e.NewValue != null)
            {
                TreeListItem parentItem = (TreeListItem)item.Owner.ItemContainerGenerator.ContainerFromItem(e.NewValue);
                if (parentItem != null)
                {
                    int parentLevel = parentItem.Level;
                    int kind = (parentItem.Kind == ItemKind.Header ? 0 : 1);
                    int level = parentLevel + kind;
                    item.Level = level;
                    int subItemChildLevel = item.Level + 1;
                    // Each entry is added if missing and overwritten only when its stored value
                    // differs.
                    if (item.Owner.ParentLevel.ContainsKey(item.ParentItem))
                    {
                        if (!level.Equals(item.Owner.ParentLevel[item.ParentItem]))
                        {
                            item.Owner.ParentLevel[item.ParentItem] = level;
                        }
                    }
                    else { item.Owner.ParentLevel.Add(item.ParentItem, level); }

                    if (item.Owner.ParentLevel.ContainsKey(item.DataContext))
                    {
                        if (!subItemChildLevel.Equals(item.Owner.ParentLevel[item.DataContext]))
                        {
                            item.Owner.ParentLevel[item.DataContext] = subItemChildLevel;
                        }
                    }
                    else { item.Owner.ParentLevel.Add(item.DataContext, subItemChildLevel); }
                }
            }
        }

        public object ParentItem
        {
            get { return GetValue(ParentItemProperty); }
            set { SetValue(ParentItemProperty, value); }
        }

        /// <summary>
        /// Keeps the flat source collection in step with expansion; exceptions are logged and
        /// swallowed, so a failure part way leaves rows placed only as far as the loop got.
        /// </summary>
        private static void IsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                TreeListItem item = (TreeListItem)d;
                if (item.DataContext != null)
                {
                    TreeList treeList = item.Owner;
                    // ExpandedItems only tracks expansion in tree view; in list view
                    // TreeListItem_Loaded expands every row regardless.
                    if (treeList.View == View.Tree)
                    {
                        if ((bool)e.NewValue)
                        {
                            treeList.ExpandedItems.Add(item.DataContext);
                        }
                        else
                        {
                            treeList.ExpandedItems.Remove(item.DataContext);
                        }
                    }
                    // The owner is notified in both views, before any child rows are inserted or
                    // removed.
                    treeList.InvokeIsExpandedChanged(item.DataContext, (bool)e.NewValue);

                    if (item.Items != null && item.Items.Count > 0)
                    {
                        // Rows are edited in the owner's source collection, unwrapped from a
                        // ListCollectionView when one is used, so inserts and removals go to the
                        // data rather than to the view.
                        ICustomCollection collection = (ICustomCollection)((treeList.ItemsSource is ListCollectionView) ? ((ListCollectionView)treeList.ItemsSource).SourceCollection : treeList.ItemsSource);
                        bool value;
                        if (bool.TryParse(e.NewValue.ToString(), out value))
                        {
                            if (value)
                            {
                                // Sorting the children first makes them land below the parent in
                                // comparer order.
                                if (treeList.View == View.Tree)
                                {
                                    item.Items.Sort(treeList.Comparer);
                                }

                                int parentItemIndex;
                                int itemIndex;
                                int itemCount = collection.Count;
                                // _index is the 1-based offset below the parent where the next
                                // child belongs; _lastItemIndex is the flat index of the last
                                // child placed or accepted, or -1 before any.
                                int _lastItemIndex = -1, _index = 1;

                                foreach (object subItem in item.Items)
                                {
                                    itemIndex = -1;
                                    if (collection.ContainsItem(subItem))
                                    {
                                        // In list view a child that already has a row stays where
                                        // it is and is neither moved nor duplicated.
                                        if (treeList.View == View.List) { continue; }
                                        itemIndex = collection.IndexOfItem(subItem);
                                    }
                                    parentItemIndex = collection.IndexOfItem(item.DataContext);
                                    // The target offset is _index plus any rows added since
                                    // itemCount was last snapshotted. Example: parent at 4 in an
                                    // untouched 10-row collection gives 10 - 10 + 1 = 1, so the
                                    // first child targets 5; after that insert itemCount is 11 and
                                    // _index is 2, so the next child targets 4 + (11 - 11 + 2) =
                                    // 6.
                                    itemCount = collection.Count - itemCount + _index;
                                    parentItemIndex += itemCount;

                                    if (itemIndex != -1)
                                    {
                                        // A child already at its target is kept, and GetNextIndex
                                        // counts its expanded descendant rows so the next child
                                        // goes after them; a kept child with two descendant rows
                                        // adds 1 + 2 to _index. A null count stops placing the
                                        // remaining children.
                                        if (itemIndex == parentItemIndex)
                                        {
                                            int? nextIndex = GetNextIndex(treeList, subItem, itemIndex);
                                            if (!nextIndex.HasValue) { return; }
                                            if (nextIndex != -1 || !nextIndex.HasValue)
                                            {
                                                _lastItemIndex = parentItemIndex;
                                                itemCount = collection.Count;
                                                _index++;
                                                _index += nextIndex.Value;
                                                continue;
                                            }
                                        }

                                        // A child found elsewhere stays in place when no sibling
                                        // from this row's Items lies between the previously placed
                                        // child and it. Otherwise it is removed with its
                                        // descendants and reinserted at the target, whose offset
                                        // is recomputed because the removal shifted rows.
                                        if (_lastItemIndex != -1)
                                        {
                                            var contains = false;
                                            for (int i = _lastItemIndex + 1; i < itemIndex; i++)
                                            {
                                                if (item.Items.ContainsItem(collection.GetItem(i)))
                                                {
                                                    contains = true;
                                                    break;
                                                }
                                            }
                                            if (!contains)
                                            {
                                                _lastItemIndex = itemIndex;
                                                itemCount = collection.Count;
                                                _index++;
                                                continue;
                                            }
                                        }

                                        item.RemoveItem(subItem, false);
                                        itemCount = collection.Count;
                                        parentItemIndex = collection.IndexOfItem(item.DataContext);
                                        itemCount = collection.Count - itemCount + _index;
                                        parentItemIndex += itemCount;
                                    }

                                    // The offset advances only if the insert actually grew the
                                    // collection.
                                    collection.InsertItem(parentItemIndex, subItem);
                                    if (collection.Count != itemCount)
                                    {
                                        _lastItemIndex = parentItemIndex;
                                        itemCount = collection.Count;
                                        _index++;
                                    }
                                }
                            }
                            else
                            {
                                // Collapsing removes every child row, and through RemoveItem their
                                // descendants; the last child is passed removeAll, which clears
                                // other rows when this row is a Header.
                                item.RemoveItems(item.Items);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { Evernote.Common.Logging.Logger.Instance.Error(ex); }
        }

        public bool IsHideExpander
        {
            get { return (bool)GetValue(IHideExpanderProperty); }
            private set { SetValue(IsHideExpanderPropertyKey, value); }
        }

        public bool HasItems
        {
            get { return (bool)GetValue(HasItemsProperty); }
            private set { SetValue(HasItemsPropertyKey, value); }
        }

        public int Level
        {
            get { return (int)GetValue(LevelProperty); }
            private set { SetValue(LevelPropertyKey, value); }
        }

        private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeListItem item = (TreeListItem)d;
            item.ItemsChanged();
        }

        public ICustomCollection Items
        {
            get { return (ICustomCollection)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public bool Selectable
        {
            get { return (bool)GetValue(SelectableProperty); }
            set { SetValue(SelectableProperty, value); }
        }

        public SelectionMode ItemsSelectionMode
        {
            get { return (SelectionMode)GetValue(ItemsSelectionModeProperty); }
            set { SetValue(ItemsSelectionModeProperty, value); }
        }

        /// <summary>
        /// Walks up the visual tree on first use and caches the first TreeList ancestor; while no
        /// ancestor is found it returns null and searches again on the next call.
        /// </summary>
        public TreeList Owner
        {
            get
            {
                if (_owner == null)
                {
                    DependencyObject parent = this;
                    while ((parent = VisualTreeHelper.GetParent(parent)) != null)
                    {
                        if (parent is TreeList || parent == null)
                        {
                            _owner = (TreeList)parent;
                            break;
                        }
                    }
                }
                return _owner;
            }
            internal set
            {
                _owner = value;
            }
        }

        /// <summary>
        /// Counts the rows taken by subItem's visible descendants directly below flat index
        /// indexSubItem. It returns 0 when subItem is not in ExpandedItems, null when it is
        /// expanded but has no generated container or no Items, and -1 when a child is not where it
        /// is expected. The n-th child must sit at indexSubItem + n; for example, subItem at 5 with
        /// collapsed children at 6 and 7 returns 2. A -1 or null from a nested call is returned
        /// unchanged.
        /// </summary>
        public static int? GetNextIndex(TreeList treeList, object subItem, int indexSubItem)
        {
            int? childOffsetIndex = 0;
            if (treeList.ExpandedItems.Contains(subItem))
            {
                TreeListItem subItemControl = (TreeListItem)treeList.ItemContainerGenerator.ContainerFromIndex(indexSubItem);
                if (subItemControl != null && subItemControl.Items != null)
                {
                    if (treeList.View == View.Tree)
                    {
                        // Sorted the same way IsExpandedChanged sorts before inserting, so the
                        // expected child order matches the inserted order.
                        subItemControl.Items.Sort(treeList.Comparer);
                    }

                    int index = 1;
                    foreach (object _item in subItemControl.Items)
                    {
                        int nextSubItemIndex = treeList.Items.IndexOf(_item);
                        if (nextSubItemIndex - index == indexSubItem)
                        {
                            childOffsetIndex++;
                            int? nextIndex = GetNextIndex(treeList, _item, nextSubItemIndex);
                            if (nextIndex != -1 && nextIndex.HasValue)
                            {
                                childOffsetIndex += nextIndex;
                            }
                            else { return nextIndex; }
                        }
                        else { return -1; }
                        index++;
                    }
                }
                else
                {
                    return null;
                }
            }
            return childOffsetIndex;
        }

        /// <summary>
        /// When the row gets content, Level is read from the entry stored under its parent in
        /// ParentLevel, or set to 0 without a known parent; the base call runs in finally, so it
        /// still happens if that lookup throws.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            try
            {
                if (newContent != null)
                {
                    Level = (int)(ParentItem != null && Owner.ParentLevel.ContainsKey(ParentItem) ? Owner.ParentLevel[ParentItem] : 0);
                }
            }
            finally { base.OnContentChanged(oldContent, newContent); }
        }

        private void Items_ItemsChanged(System.Collections.IEnumerable arg1, System.Collections.Specialized.NotifyCollectionChangedAction arg2)
        {
            ItemsChanged();
        }

        /// <summary>
        /// When an expanded row's only child has no row in the owner yet, collapsing and then
        /// re-expanding reruns IsExpandedChanged so the child is inserted; each assignment changes
        /// the value and so fires the callback.
        /// </summary>
        private void ItemsChanged()
        {
            if (Owner != null)
            {
                if (IsExpanded && Items != null && Items.Count == 1 && !Owner.Items.Contains(Items.GetItem(0)))
                {
                    IsExpanded = false; IsExpanded = true;
                }
            }
            // HasItems is refreshed on every call, whether or not the owner is known yet.
            HasItems = Items != null && Items.Count > 0;
            if (Owner != null && ItemsSelectionMode == SelectionMode.Single)
            {
                Owner.ChangeListGroupSingleItemsSelection(DataContext, HasItems);
            }
        }

        #endregion

        /// <summary>
        /// Right arrow expands and Left collapses; all keys, these included, still reach the base
        /// ListBoxItem handling.
        /// </summary>
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Right || e.Key == System.Windows.Input.Key.Left)
                {
                    IsExpanded = (e.Key == System.Windows.Input.Key.Right);
                }
            }
            finally
            {
                base.OnKeyDown(e);
            }
        }

        /// <summary>
        /// Hides UIElement.Focus. A selected row first blocks unselection on the owner so it stays
        /// selected, while an unselected row is focused without being selected.
        /// </summary>
        public new void Focus()
        {
            if (Owner != null)
            {
                if (IsSelected)
                {
                    Owner.AllowUnselect = false;
                }
            }
            Focus(IsSelected);
        }

        /// <summary>
        /// Runs a layout pass before the container lookup in the overload below.
        /// </summary>
        internal void RemoveItem(object item, bool removeAll)
        {
            RemoveItem(item, removeAll, true);
        }

        /// <summary>
        /// Removes the rows of the item's children depth first, each through the overload that
        /// updates layout, and then removes the item itself from the source collection; a null item
        /// skips straight to the removeAll step.
        /// </summary>
        internal void RemoveItem(object item, bool removeAll, bool fireUpdateLayout)
        {
            try
            {
                if (item != null)
                {
                    if (fireUpdateLayout)
                    {
                        Owner.UpdateLayout();
                    }
                    TreeListItem subItem = (TreeListItem)Owner.ItemContainerGenerator.ContainerFromItem(item);
                    if (subItem != null)
                    {
                        // Unselection stays blocked for a selected row being removed; if keyboard
                        // focus is inside it, focus moves to this row without selecting it.
                        Owner.AllowUnselect = subItem.IsSelected ? false : true;
                        if (subItem.IsKeyboardFocusWithin)
                        {
                            Focus(false);
                        }
                    }
                    if (subItem != null)
                    {
                        if (subItem.Items != null && subItem.Items.Count > 0)
                        {
                            foreach (object _item in subItem.Items)
                            {
                                RemoveItem(_item, false);
                            }
                        }
                    }
                    // Cleared before removal so that OnUnselected swallows unselect events raised
                    // by the disappearing row.
                    Owner.AllowUnselect = false;
                    ICustomCollection collection = (ICustomCollection)((Owner.ItemsSource is ListCollectionView) ? ((ListCollectionView)Owner.ItemsSource).SourceCollection : Owner.ItemsSource);
                    collection.RemoveItem(item);
                }
                // With removeAll on a Header row, every row except this header's own data item is
                // removed, and i-- keeps the index on the slot the removal shifted up. Example:
                // [H, a, b] removes a at 1, then b, now also at 1, leaving [H].
                if (removeAll && Kind == ItemKind.Header)
                {
                    ICustomCollection collection = (ICustomCollection)((Owner.ItemsSource is ListCollectionView) ? ((ListCollectionView)Owner.ItemsSource).SourceCollection : Owner.ItemsSource);
                    for (int i = 0; i < collection.Count; i++)
                    {
                        if (collection.GetItem(i) != DataContext)
                        {
                            Owner.AllowUnselect = false;
                            collection.RemoveItem(collection.GetItem(i));
                            i--;
                        }
                    }
                }
            }
            catch (Exception ex) { Evernote.Common.Logging.Logger.Instance.Error(ex); }
        }

        /// <summary>
        /// Removes each item without a per-item layout pass and updates layout once at the end;
        /// only the last item, where the pre-incremented counter equals Count, is passed removeAll.
        /// </summary>
        internal void RemoveItems(ICustomCollection items)
        {
            try
            {
                if (items != null)
                {
                    int i = 0;
                    foreach (object item in items)
                    {
                        RemoveItem(item, (++i) == items.Count, false);
                    }
                    Owner.UpdateLayout();
                }
            }
            catch (Exception ex) { Evernote.Common.Logging.Logger.Instance.Error(ex); }
        }

        /// <summary>
        /// From here the Loaded and Unloaded handlers each unhook themselves and hook the other, so
        /// they alternate and every reload reruns the load logic.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            Loaded += new RoutedEventHandler(TreeListItem_Loaded);
        }

        protected override void OnPreviewDrop(DragEventArgs e)
        {
            try
            {
                base.OnPreviewDrop(e);
            }
            finally { IsDragOver = false; }
        }

        /// <summary>
        /// When this row has keyboard focus and the owner has not yet flagged IsRaisedDragEnter,
        /// DisallowDropItems is called for every selected item if this row is among them, or else
        /// just for this row. In every other case the row shows drag-over state.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            try
            {
                if (Owner != null && this.IsKeyboardFocusWithin && !Owner.IsRaisedDragEnter)
                {
                    if (Owner.SelectedItems.Contains(DataContext))
                    {
                        foreach (var item in Owner.SelectedItems)
                        {
                            Owner.DisallowDropItems(item);
                        }
                    }
                    else
                    {
                        Owner.DisallowDropItems(DataContext);
                    }
                }
                else
                {
                    IsDragOver = true;
                }
            }
            finally
            {
                base.OnDragEnter(e);
            }
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            try
            {
                IsDragOver = false;
            }
            finally
            {
                base.OnDragLeave(e);
            }
        }

        protected override void OnDrop(DragEventArgs e)
        {
            try
            {
                IsDragOver = false;
            }
            finally
            {
                base.OnDrop(e);
            }
        }

        /// <summary>
        /// Reverses the subscriptions made on load and closes any open context menu, clearing the
        /// placement target that TreeListItem_Loaded assigned.
        /// </summary>
        private void TreeListItem_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Unloaded -= new RoutedEventHandler(TreeListItem_Unloaded);
                Loaded += new RoutedEventHandler(TreeListItem_Loaded);
                if (Items != null)
                {
                    Items.ItemCollectionChanged -= new Action<System.Collections.IEnumerable, System.Collections.Specialized.NotifyCollectionChangedAction>(Items_ItemsChanged);
                }
                if (ContextMenu != null)
                {
                    ContextMenu.IsOpen = false;
                    ContextMenu.ClearValue(ContextMenu.PlacementTargetProperty);
                }
            }
            catch (Exception ex) { Evernote.Common.Logging.Logger.Instance.Error(ex); }
        }

        /// <summary>
        /// While the owner's AllowUnselect is false, unselect events are marked handled and base
        /// handling is skipped, so the row keeps its selection.
        /// </summary>
        protected override void OnUnselected(RoutedEventArgs e)
        {
            IsDragOver = false;
            if (Owner != null)
            {
                if (!Owner.AllowUnselect)
                {
                    e.Handled = true; return;
                }
            }
            base.OnUnselected(e);
        }

        private void TreeListItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Owner != null)
                {
                    IsHideExpander = Owner.DisabledParentItems.Contains(DataContext);
                    // Drop exclusion spreads downward: a row whose parent or own item is in
                    // DisableDropItems adds itself and refuses drops, so its children find their
                    // parent in the set when they load. Otherwise, if the owner accepts drops, the
                    // row leaves the set and is re-enabled.
                    if (Owner.DisableDropItems.Contains(ParentItem) || Owner.DisableDropItems.Contains(DataContext))
                    {
                        Owner.DisableDropItems.Add(DataContext);
                        AllowDrop = false;
                    }
                    else if (Owner.AllowDrop)
                    {
                        Owner.DisableDropItems.Remove(DataContext);
                        if (!AllowDrop)
                        {
                            AllowDrop = true;
                        }
                    }
                    // Resets the selection guards that removals and focus calls may have left set.
                    Owner.AllowUnselect = true;
                    Owner.DisableItemSelect = null;
                }
                Loaded -= new RoutedEventHandler(TreeListItem_Loaded);
                Unloaded += new RoutedEventHandler(TreeListItem_Unloaded);
                // Recomputes HasItems for the current Items before listening to later changes in
                // that collection.
                if (Items != null)
                {
                    ItemsChanged();
                    Items.ItemCollectionChanged += new Action<System.Collections.IEnumerable, System.Collections.Specialized.NotifyCollectionChangedAction>(Items_ItemsChanged);
                }
                if (DataContext != null && Owner != null)
                {
                    // In tree view a row whose parent is not expanded or no longer has a row is
                    // stale: its data item is removed from the source collection and the rest of
                    // the load, including the context menu setup, is skipped.
                    if (Owner.View == View.Tree && ParentItem != null && (!Owner.ExpandedItems.Contains(ParentItem) || !Owner.Items.Contains(ParentItem)))
                    {
                        ICustomCollection collection = (ICustomCollection)((Owner.ItemsSource is ListCollectionView) ? ((ListCollectionView)Owner.ItemsSource).SourceCollection : Owner.ItemsSource);
                        collection.RemoveItem(DataContext);
                        return;
                    }
                    // In list view every row is expanded; in tree view the state comes from
                    // ExpandedItems. A change here runs IsExpandedChanged and inserts the
                    // children.
                    IsExpanded = (Owner.View == View.List || Owner.ExpandedItems.Contains(DataContext));
                }
                if (ContextMenu != null)
                {
                    ContextMenu.PlacementTarget = this;
                }
            }
            catch (Exception ex) { Evernote.Common.Logging.Logger.Instance.Error(ex); }
        }

        /// <summary>
        /// Suppresses a tooltip whose text is empty or whitespace only.
        /// </summary>
        protected override void OnToolTipOpening(ToolTipEventArgs e)
        {
            if (((FrameworkElement)e.OriginalSource).ToolTip != null && string.IsNullOrEmpty(((FrameworkElement)e.OriginalSource).ToolTip.ToString().Trim()))
            {
                e.Handled = true;
                return;
            }
            base.OnToolTipOpening(e);
        }

        /// <summary>
        /// A Selectable row whose item matches the owner's DisableItemSelect is unselected at once.
        /// A non-Selectable row puts the previous selection back: it records SelectedItem and the
        /// indices of the selected items, unselects itself, and removes its item from SelectedItems
        /// if its index is not among those recorded. It then re-adds the recorded items and
        /// restores SelectedItem.
        /// </summary>
        protected override void OnSelected(RoutedEventArgs e)
        {
            IsDragOver = false;
            if (Owner != null && Owner.DisableItemSelect == DataContext && Selectable)
            {
                IsSelected = false; e.Handled = true; return;
            }
            if (!Selectable && Owner != null)
            {
                object newIndex = Owner.SelectedItem;
                var oldsIndex = new System.Collections.Generic.List<int>();
                if (Owner.SelectedItems.Count > 0)
                {
                    foreach (object item in Owner.SelectedItems)
                    {
                        oldsIndex.Add(Owner.Items.IndexOf(item));
                    }
                }
                IsSelected = Selectable;
                int oldIndex = Owner.Items.IndexOf(DataContext);
                if (!oldsIndex.Contains(oldIndex))
                {
                    Owner.SelectedItems.Remove(DataContext);
                }
                foreach (int _oldIndex in oldsIndex)
                {
                    if (_oldIndex > -1)
                    {
                        object item = Owner.Items[_oldIndex];
                        if (!Owner.SelectedItems.Contains(item))
                        {
                            Owner.SelectedItems.Add(item);
                        }
                    }
                }
                Owner.SelectedItem = newIndex;
                return;
            }
            base.OnSelected(e);
        }

        /// <summary>
        /// Right-clicking an unselected row names its item in DisableItemSelect so that the
        /// selection from base handling is cancelled in OnSelected, while a selected row keeps its
        /// selection. A context menu flagged open but not visible is closed first, and the flag is
        /// cleared in finally.
        /// </summary>
        protected override void OnMouseRightButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (ContextMenu != null && ContextMenu.IsOpen && !ContextMenu.IsVisible)
                {
                    ContextMenu.IsOpen = false;
                }
                Owner.DisableItemSelect = IsSelected ? null : DataContext;
                base.OnMouseRightButtonDown(e);
            }
            finally { Owner.DisableItemSelect = null; }
        }

        /// <summary>
        /// Base handling is not called here; OnMouseLeftButtonUp calls base OnMouseLeftButtonDown
        /// instead, so selection happens on release. The press position is recorded only for a
        /// focused, non-Selectable row.
        /// </summary>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!Selectable)
            {
                if (this.IsFocused)
                {
                    _lButtonClickPosition = e.GetPosition(this);
                }
            }
            _objectToKeepOnMouseUp = this;
        }

        /// <summary>
        /// Shared by all rows: the row that received the last left press, so a release over a
        /// different row is ignored.
        /// </summary>
        private static object _objectToKeepOnMouseUp = null;
        /// <summary>
        /// Reset value for _lButtonClickPosition, meaning no press has been recorded.
        /// </summary>
        private static readonly Point NullPoint = new Point(-32000, -32000);
        private Point _lButtonClickPosition;

        /// <summary>
        /// The deferred selection runs only when the press was on this same row. In
        /// SelectToUnselect mode, clicking the only selected row unselects it. If the release
        /// position equals the recorded press position, the row toggles expansion. The finally
        /// block resets the pressed row and the position, even after the early return.
        /// </summary>
        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                TreeList treeList = Owner;
                if (treeList != null)
                {
                    if (_objectToKeepOnMouseUp != this) return;
                    var selectedItems = treeList.SelectedItems;
                    int selectedItemsCount = selectedItems.Count;
                    var selected = IsSelected;
                    base.OnMouseLeftButtonDown(e);
                    if (treeList.ItemSelectionMode == ItemSelectionMode.SelectToUnselect)
                    {
                        if (selectedItemsCount == 1)
                        {
                            if (selected)
                            {
                                IsSelected = false;
                                treeList.SelectedItems.Remove(DataContext);
                            }
                        }
                    }
                }
                base.OnMouseLeftButtonUp(e);
                if (_lButtonClickPosition == e.GetPosition(this))
                {
                    IsExpanded = !IsExpanded;
                }
            }
            catch (Exception ex) { Evernote.Common.Logging.Logger.Instance.Error(ex); }
            finally
            {
                _objectToKeepOnMouseUp = null;
                _lButtonClickPosition = NullPoint;
            }
        }

        /// <summary>
        /// Focuses the row and sets IsSelected to availableSelect. When a Selectable row should not
        /// be selected, DisableItemSelect names its item so OnSelected cancels any selection the
        /// focus change causes; the flag is cleared afterwards. Returns whether focus landed on the
        /// row itself.
        /// </summary>
        public bool Focus(bool availableSelect)
        {
            try
            {
                Owner.DisableItemSelect = availableSelect && Selectable ? null : DataContext;
                IsSelected = availableSelect;
                base.Focus();
                return IsFocused;
            }
            finally { Owner.DisableItemSelect = null; }
        }

        /// <summary>
        /// Ignores presses whose source is not a UIElement or lies outside any TreeListItem. It
        /// then walks up from the source's parent, calling Focus on each FrameworkElement, which
        /// moves keyboard focus to the first one that accepts it. That element, or one named
        /// PART_RowExpander, ends the walk, and base handling runs only if it is a Selectable
        /// TreeListItem. Reaching the owner while this row is not Focusable ends handling too.
        /// </summary>
        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!(e.OriginalSource is UIElement)) return;
            DependencyObject element = (DependencyObject)e.OriginalSource;
            while (element != null && !(element is TreeListItem))
            {
                element = VisualTreeHelper.GetParent(element);
            }
            TreeListItem item = element as TreeListItem;
            if (item == null) { return; }
            element = (DependencyObject)e.OriginalSource;
            while (element != null)
            {
                element = VisualTreeHelper.GetParent(element);
                if (element == Owner && !Focusable) { return; }
                if (element is FrameworkElement)
                {
                    if (((FrameworkElement)element).Name == "PART_RowExpander" ||
                            ((FrameworkElement)element).Focus())
                    {
                        if (element is TreeListItem && Selectable)
                        {
                            base.OnPreviewMouseDown(e);
                        }
                        break;
                    }
                }
            }
        }
    }
}
