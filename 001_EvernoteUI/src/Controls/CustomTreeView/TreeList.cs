/*
 * A ListBox that shows items either as a tree or as a flat list, and controls their selection,
 * sorting and drag-and-drop. OnSelectionChanged checks the TreeListItem container of each newly
 * selected item. When an item is unselectable, DisableItemSelect is set or AllowUnselect is off,
 * it rebuilds the selection through SelectItem and reports a corrected change by calling itself
 * again. Changes to the items drop per-item lookup entries and, in list view, restart a timer
 * whose tick queues a sort of the backing ICustomCollection. DisallowDropItems and AllowDropItems
 * turn AllowDrop off and on again for item containers, and DisableDropItems holds those
 * containers' items in between.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Evernote.Common.Logging;
using Evernote.Core.Helpers;
using Evernote.UI.Utils;
using DragEventArgs = System.Windows.DragEventArgs;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;
using SelectionMode = System.Windows.Controls.SelectionMode;

namespace Evernote.UI.Controls.CustomTreeView
{
  public class TreeList : ListBox
  {
    /// <summary>
    /// When a key press arriving at the list or one of its items matches this key, the whole
    /// selection is cleared; null (the default) turns this off.
    /// </summary>
    public static readonly DependencyProperty ClearSelectedItemsKeyProperty =
      DependencyProperty.Register("ClearSelectedItemsKey", typeof(Key?), typeof(TreeList),
      new PropertyMetadata(null));

    public static readonly DependencyProperty ItemSelectionModeProperty =
      DependencyProperty.Register("ItemSelectionMode", typeof(ItemSelectionMode), typeof(TreeList),
      new PropertyMetadata(ItemSelectionMode.SelectToSelect));

    public static readonly DependencyProperty ItemsSelectionModeProperty =
      DependencyProperty.Register("ItemsSelectionMode", typeof(ItemsSelectionMode), typeof(TreeList),
      new PropertyMetadata(ItemsSelectionMode.None));

    /// <summary>
    /// Changing the view resets the scroll position to the top through ViewChanged.
    /// </summary>
    public static readonly DependencyProperty ViewProperty =
      DependencyProperty.Register("View", typeof(View), typeof(TreeList),
      new PropertyMetadata(View.Tree, ViewChanged));

    /// <summary>
    /// Set while OnSelectionChanged is rebuilding the selection, so that the selection changes it
    /// causes itself skip the container checks and are reported as handled.
    /// </summary>
    bool _handled;

    /// <summary>
    /// Saves SelectionMode while it is switched to Extended for a multi-item edit, so it can be
    /// restored afterwards.
    /// </summary>
    SelectionMode _selectionMode;

    /// <summary>
    /// Holds the corrected arguments that the recursive OnSelectionChanged call passes on to the
    /// base ListBox; it is cleared once they have been raised.
    /// </summary>
    SelectionChangedEventArgs _selectionChangedEvent;

    /// <summary>
    /// True while Sort runs, so that collection changes raised by the sort itself do not schedule
    /// another sort.
    /// </summary>
    public bool _isSorting;

    DispatcherTimer _timer;

    #region IsExpandedChanged

    public event Action<object, bool> IsExpandedChanged;

    #endregion

    public IComparer<object> Comparer { get; set; }

    /// <summary>
    /// Keyed by item; the entries are removed in OnItemsChanged when their items are removed,
    /// replaced or moved.
    /// </summary>
    internal Hashtable GroupSingleItemsSelection { get; private set; }

    internal Hashtable ParentLevel { get; private set; }

    /// <summary>
    /// Items whose containers had AllowDrop switched off by DisallowDropItems and still wait for
    /// AllowDropItems to restore it.
    /// </summary>
    internal HashSet<object> DisableDropItems { get; private set; }

    public HashSet<object> ExpandedItems { get; private set; }

    public HashSet<object> DisabledParentItems { get; private set; }

    public Key? ClearSelectedItemsKey
    {
      get { return (Key?)GetValue(ClearSelectedItemsKeyProperty); }
      set { SetValue(ClearSelectedItemsKeyProperty, value); }
    }

    public ItemSelectionMode ItemSelectionMode
    {
      get { return (ItemSelectionMode)GetValue(ItemSelectionModeProperty); }
      set { SetValue(ItemSelectionModeProperty, value); }
    }

    public ItemsSelectionMode ItemsSelectionMode
    {
      get { return (ItemsSelectionMode)GetValue(ItemsSelectionModeProperty); }
      set { SetValue(ItemsSelectionModeProperty, value); }
    }

    private static void ViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      TreeList control = d as TreeList;

      if (control is not null)
      {
        ScrollViewer viewer = VisualTreeUtils.FindVisualChild<ScrollViewer>(control);

        if (viewer is not null)
        {
          viewer.ScrollToVerticalOffset(0);
        }
      }  
    }

    public View View
    {
      get { return (View)GetValue(ViewProperty); }
      set { SetValue(ViewProperty, value); }
    }

    #region AllowUnselect

    #region ScrollIntoViewed

    public event Action<object> ScrollIntoViewed;

    #endregion

    /// <summary>
    /// When false, OnSelectionChanged selects removed items again and OnItemsChanged skips base
    /// handling. Each items change resets it to true.
    /// </summary>
    internal bool AllowUnselect { get; set; }

    /// <summary>
    /// Any non-null value forces the corrective path on the next OnSelectionChanged, which resets
    /// it to null, so it only affects one change.
    /// </summary>
    internal object DisableItemSelect { get; set; }

    #endregion

    #region IsRaisedDragEnter

    /// <summary>
    /// True after a drag has entered the list; mouse moves, drops and losing keyboard focus clear
    /// it, and a drag leave keeps it only while keyboard focus is inside the list.
    /// </summary>
    internal bool IsRaisedDragEnter { get; private set; }

    #endregion

    public TreeList()
    {
      // 100 ticks is 10 microseconds, so the timer only delays sorting until a burst of item
      // changes has passed; each change restarts it.
      _timer = new DispatcherTimer()
      {
        Interval = TimeSpan.FromTicks(100)
      };

      _timer.Tick += _timer_Tick;
      Unloaded += TreeList_Unloaded;

      GroupSingleItemsSelection = new Hashtable();
      ParentLevel = new Hashtable();
      DisableDropItems = new HashSet<object>();
      ExpandedItems = new HashSet<object>();
      DisabledParentItems = new HashSet<object>();
      AllowUnselect = true;
    }

    /// <summary>
    /// Stops a pending re-sort; the timer stays, so the list sorts again once it is loaded again.
    /// </summary>
    private void TreeList_Unloaded(object sender, RoutedEventArgs e)
    {
      _timer.Stop();
    }

    #region public void ScrollIntoView(object item)

    /// <summary>
    /// This hides the base method, so callers holding a plain ListBox reference reach
    /// base.ScrollIntoView instead of this one.
    /// </summary>
    public new void ScrollIntoView(object item)
    {
      base.ScrollIntoView(item);

      if (ScrollIntoViewed is not null)
      {
        ScrollIntoViewed(item);
      }
      else
      {
        // Without subscribers the item is roughly centred: with index 40 and a viewport 15 high,
        // the offset is 40 - 7 = 33.
        ScrollViewer viewer = VisualTreeUtils.FindVisualChild<ScrollViewer>(this);

        if (viewer is not null)
        {
          double verticalOffset = Items.IndexOf(item) - Math.Truncate((viewer.ViewportHeight / 2));
          viewer.ScrollToVerticalOffset(verticalOffset);
        }
      }
    }

    #endregion

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
      // A change caused by this method's own selection edits arrives with _handled set and is
      // marked handled.
      e.Handled = _handled;
      List<object> disabledAddedItems = new List<object>();

      if (_handled is false)
      {
        TreeListItem treeListItem;

        foreach (object addedItem in e.AddedItems)
        {
          treeListItem = (TreeListItem)ItemContainerGenerator.ContainerFromItem(addedItem);

          if (treeListItem is not null && treeListItem.Selectable is false)
          {
            disabledAddedItems.Add(treeListItem.DataContext);
            _handled = true;
          }
        }
      }

      // Plain case: no unselectable items, no forced correction and unselecting allowed, so the
      // change (or stored corrected arguments) is handed to the base class.
      if (DisableItemSelect is null && disabledAddedItems.Count == 0 && AllowUnselect)
      {
        if (_selectionChangedEvent is null)
        {
          _selectionChangedEvent = e;
        }

        // A change that adds and removes nothing is marked handled before it is raised.
        if (_selectionChangedEvent.AddedItems.Count == 0 && _selectionChangedEvent.RemovedItems.Count == 0 && e.Handled is false)
        {
          e.Handled = true;
        }

        base.OnSelectionChanged(_selectionChangedEvent);
        _selectionChangedEvent = null;

        return;
      }

      // Extended mode is needed to add several items to SelectedItems; the original mode is
      // restored before the corrected change is raised.
      _selectionMode = SelectionMode;
      SelectionMode = SelectionMode.Extended;

      DisableItemSelect = null;
      _handled = true;

      List<object> removedItems = new List<object>();
      List<object> validItemsIfDisabledParents = new List<object>();

      if (AllowUnselect)
      {
        // Exactly one item added while correcting means the change is undone: the new item is
        // dropped and the previously selected items are selected again.
        if (e.AddedItems.Count == 1)
        {
          foreach (object item in e.AddedItems)
          {
            SelectedItems.Remove(item);
          }

          foreach (object removedItem in e.RemovedItems)
          {
            SelectItem(removedItem);
          }
        }
        else
        {
          foreach (object addedItem in e.AddedItems)
          {
            if (disabledAddedItems.Contains(addedItem) is false)
            {
              validItemsIfDisabledParents.Add(addedItem);
              
              if (SelectedItems.Contains(addedItem) is false)
              {
                SelectItem(addedItem);
              }
            }
          }
        }
      }
      else
      {
        // With unselecting off, every removed item is selected again, and AllowUnselect stays
        // false during each SelectItem so the temporary collection edits skip base item handling.
        foreach (object removedItem in e.RemovedItems)
        {
          AllowUnselect = false;
          SelectItem(removedItem);
        }

        AllowUnselect = true;
      }

      foreach (object item in disabledAddedItems)
      {
        SelectedItems.Remove(item);
      }

      // The corrected arguments list only the valid added items and no removed items. With
      // _handled cleared, the recursive call takes the plain path and raises them.
      _selectionChangedEvent = new SelectionChangedEventArgs(e.RoutedEvent, removedItems, validItemsIfDisabledParents);
      _handled = false;
      SelectionMode = _selectionMode;
      OnSelectionChanged(_selectionChangedEvent);
    }

    /// <summary>
    /// Items that are not currently in the list are inserted into the backing collection just long
    /// enough to be added to SelectedItems.
    /// </summary>
    private void SelectItem(object item)
    {
      bool addItemToCollectionView = false;

      if (Items.Contains(item) is false)
      {
        addItemToCollectionView = true;
        // ItemsSource, or the SourceCollection of a ListCollectionView, must implement
        // ICustomCollection, or the cast throws InvalidCastException.
        ICustomCollection collectionView = (ICustomCollection)(ItemsSource is ListCollectionView ? ((CollectionView)ItemsSource).SourceCollection : ItemsSource);
        collectionView.InsertItem(Items.Count - 1, item);
      }

      SelectedItems.Add(item);

      if (addItemToCollectionView)
      {
        bool allowUnselect = AllowUnselect;
        // With AllowUnselect false, OnItemsChanged does not pass this removal on to the base
        // ListBox.
        AllowUnselect = false;
        ICustomCollection collectionView = (ICustomCollection)(ItemsSource is ListCollectionView ? ((CollectionView)ItemsSource).SourceCollection : ItemsSource);
        collectionView.RemoveItem(item);
        AllowUnselect = allowUnselect;
      }
    }

    protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
    {
      // Changes made while AllowUnselect is false, for example by SelectItem, never reach the base
      // ListBox.
      if (AllowUnselect)
      {
        base.OnItemsChanged(e);
      }

      switch (e.Action)
      {
        case NotifyCollectionChangedAction.Remove:
        case NotifyCollectionChangedAction.Replace:
        case NotifyCollectionChangedAction.Move:

          foreach (object oldItem in e.OldItems)
          {
            ParentLevel.Remove(oldItem);
            GroupSingleItemsSelection.Remove(oldItem);
          }
          break;

        case NotifyCollectionChangedAction.Add:
        case NotifyCollectionChangedAction.Reset:

          // In list view every add or reset restarts the timer, so a burst of changes ends in one
          // sort. Changes during Sort are ignored.
          if (View == View.List && _isSorting is false && _timer is not null && HasItems)
          {
            _timer.Stop();
            _timer.Start();
          }
          break;
      }

      AllowUnselect = true;
    }

    #region sorting

    private void _timer_Tick(object sender, EventArgs e)
    {
      if (_timer is not null)
      {
        _timer.Stop();
        // The sort is queued on the dispatcher instead of running inside the timer callback.
        Dispatcher.BeginInvoke(new Action(Sort));
      }
    }

    private void Sort()
    {
      if (Items.Count == 0)
      {
        return;
      }

      try
      {
        // The finally block clears the flag even when the sort throws.
        _isSorting = true;
        ICustomCollection collectionView = (ICustomCollection)(ItemsSource is ListCollectionView ? ((CollectionView)ItemsSource).SourceCollection : ItemsSource);
        collectionView.Sort(Comparer);
      }
      finally
      {
        _isSorting = false;
      }
    }
    #endregion

    protected override DependencyObject GetContainerForItemOverride()
    {
      // Each container keeps a reference back to this list.
      return new TreeListItem() { Owner = this };
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      try
      {
        if (e.Key == ClearSelectedItemsKey && ClearSelectedItemsKey is not null)
        {
          // Only key presses that start on the list or one of its items clear the selection, not
          // presses from other elements inside an item's template.
          if (e.OriginalSource is TreeList || e.OriginalSource is TreeListItem)
          {
            _selectionMode = SelectionMode;
            SelectionMode = SelectionMode.Extended;
            SelectedItems.Clear();
            SelectionMode = _selectionMode;
          }
        }
      }
      finally
      {
        // The base handler runs even when clearing throws.
        base.OnPreviewKeyDown(e);
      }
    }

    internal void InvokeIsExpandedChanged(object item, bool value)
    {
      IsExpandedChanged?.Invoke(item, value);
    }

    internal void ChangeListGroupSingleItemsSelection(object item, bool hasItems)
    {
      ItemsSelectionMode mode = ItemsSelectionMode;
    }

    #region drag enter

    protected override void OnDragEnter(DragEventArgs e)
    {
      try
      {
        IsRaisedDragEnter = true;
      }
      finally
      {
        base.OnDragEnter(e);
      }
    }

    protected override void OnPreviewMouseMove(MouseEventArgs e)
    {
      try
      {
        IsRaisedDragEnter = false;
        AllowDropItems();
      }
      finally
      {
        base.OnPreviewMouseMove(e);
      }
    }

    protected override void OnDragLeave(DragEventArgs e)
    {
      try
      {
        IsRaisedDragEnter = IsKeyboardFocusWithin;
      }
      finally
      {
        base.OnDragLeave(e);
      }
    }

    protected override void OnPreviewDrop(DragEventArgs e)
    {
      try
      {
        IsRaisedDragEnter = false;
      }
      finally
      {
        base.OnPreviewDrop(e);
      }
    }

    /// <summary>
    /// Containers that have been generated get back the list's own AllowDrop. Items without a
    /// container stay in the set until a later call. Removals are gathered in temp first because a
    /// HashSet cannot be changed while it is enumerated.
    /// </summary>
    internal void AllowDropItems()
    {
      try
      {
        if (DisableDropItems.Count > 0)
        {
          HashSet<object> temp = new HashSet<object>();
          TreeListItem treeListItem;

          foreach (object item in DisableDropItems)
          {
            treeListItem = (TreeListItem)ItemContainerGenerator.ContainerFromItem(item);

            if (treeListItem is not null)
            {
              treeListItem.AllowDrop = AllowDrop;
              temp.Add(item);
            }
          }

          foreach (object item in temp)
          {
            DisableDropItems.Remove(item);
          }
        }
      }
      catch (Exception ex)
      {
        // Errors are logged and not rethrown, so drag and focus handling goes on.
        Logger.Instance.Error(ex);
      }
    }

    protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
      try
      {
        if (IsKeyboardFocusWithin is false)
        {
          IsRaisedDragEnter = false;
          AllowDropItems();
        }
      }
      finally
      {
        base.OnLostKeyboardFocus(e);
      }
    }

    protected override void OnPreviewDragEnter(DragEventArgs e)
    {
      try
      {
        // Drops are restored unless the focused element's DataContext is an item with drops turned
        // off; with no focused element they are restored.
        if ((Keyboard.FocusedElement is not null) is false || DisableDropItems.Contains(((FrameworkElement)Keyboard.FocusedElement).DataContext) is false)
        {
          AllowDropItems();
        }
      }
      finally
      {
        base.OnPreviewDragEnter(e);
      }
    }

    #endregion

    /// <summary>
    /// Turns off drops for an item and, recursively, for each child in its container's Items that
    /// has a container in this list. A null item or an item without a container stops the
    /// recursion.
    /// </summary>
    internal void DisallowDropItems(object parentItem)
    {
      try
      {
        if (parentItem is null)
        {
          return;
        }

        TreeListItem treeListItem = (TreeListItem)ItemContainerGenerator.ContainerFromItem(parentItem);

        if (treeListItem is not null)
        {
          DisableDropItems.Add(parentItem);
          treeListItem.AllowDrop = false;

          foreach (object item in treeListItem.Items)
          {
            DisallowDropItems(item);
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Instance.Error(ex);
      }
    } 
  }
}
