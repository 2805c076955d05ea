/*
 * Virtualizes the rows of a list or tree that sits inside an outer scroll viewer, taking its
 * offset and viewport from that outer viewer rather than from the panel's own scroll owner. Layout
 * assumes fixed row heights: row 0 uses the header height and every later row the shared item
 * height, both refreshed from measured children. When the outer viewer scrolls vertically or its
 * extent or viewport changes, the panel re-measures, but only if some of its rows are in view.
 * MeasureOverride then finds the visible index range, drops containers outside it and generates
 * the rest. Home, End, Up, Down and Ctrl+A are intercepted in preview to move the outer viewer,
 * and a timer steps the scroll and grows the selection for Shift+Home, Shift+End and Ctrl+A. The
 * outer viewer is cached in a field that only the ParentScrollViewer getter fills, and
 * HasVisibleItems reads it first during layout; handlers that check the field for null do nothing
 * until then.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Evernote.Common.Logging;
using Evernote.UI.Controls.CustomTreeView;
using Evernote.UI.Utils;

namespace Evernote.UI.Controls
{
    public class CustomStackPanel : VirtualizingStackPanel, IScrollInfo
    {
        #region Variables

        /// <summary>
        /// Distance in device-independent units that the outer viewer moves per wheel notch, on top
        /// of the base panel's own wheel handling.
        /// </summary>
        internal const double _mouseWheelDelta = 48.0;
        /// <summary>
        /// Fixed-row model: _expanderHeaderHeight is the height of row 0 and _itemHeight the height
        /// of each later row. Both start as defaults and are overwritten with measured heights in
        /// GetActualHeightItem.
        /// </summary>
        private double _itemHeight = 20, _expanderHeaderHeight = 25;
        /// <summary>
        /// Set in OnItemsChanged when items are added while End is held without Shift. The next
        /// SizeChanged reads it once and resets it, then scrolls to the bottom.
        /// </summary>
        private bool _isKeyEnd;

        /// <summary>
        /// Cached outer viewer. Only the ParentScrollViewer getter assigns it, while most handlers
        /// read the field directly.
        /// </summary>
        private ScrollViewer _parentScrollView;

        public double ItemHeight
        {
            get => _itemHeight;
            set => _itemHeight = value;
        }

        public double ExpanderHeaderHeight
        {
            get => _expanderHeaderHeight;
            set => _expanderHeaderHeight = value;
        }

        /// <summary>
        /// Finds the first ancestor scroll viewer that is not the panel's own owner, falling back
        /// to the owner when no outer one exists. Handlers are detached before being attached each
        /// time the field is re-resolved, so a lookup that lands on the owner again keeps one.
        /// </summary>
        public ScrollViewer ParentScrollViewer
        {
            get
            {
                // Re-resolves while nothing is cached or the cache is the panel's own ScrollOwner.
                // An outer viewer that is found on a later read therefore replaces the fallback.
                if (_parentScrollView == null || _parentScrollView == ScrollOwner)
                {
                    _parentScrollView = VisualTreeUtils.GetParent<ScrollViewer>(this);
                    if (_parentScrollView == ScrollOwner)
                        _parentScrollView = VisualTreeUtils.GetParent<ScrollViewer>(_parentScrollView) ?? ScrollOwner;

                    if (_parentScrollView != null)
                    {
                        _parentScrollView.ScrollChanged -= _parentScrollView_ScrollChanged;
                        _parentScrollView.ScrollChanged += _parentScrollView_ScrollChanged;
                        _parentScrollView.SizeChanged -= _parentScrollView_SizeChanged;
                        _parentScrollView.SizeChanged += _parentScrollView_SizeChanged;
                    }
                }

                return _parentScrollView;
            }
        }

        /// <summary>
        /// Vertical offset of the list, or of the single-child wrappers around it, inside the outer
        /// viewer's content. This shows how much content sits above the rows. It is 0 when no outer
        /// viewer is cached, and also on any exception, which is logged.
        /// </summary>
        public double TopHeight
        {
            get
            {
                try
                {
                    if (_parentScrollView != null)
                    {
                        var scrollContentPresenter =
                            _parentScrollView.Template.FindName("PART_ScrollContentPresenter",
                                _parentScrollView) as ScrollContentPresenter;

                        var childVisual = scrollContentPresenter.FindVisualChild<FrameworkElement>();

                        DependencyObject itemsOwner = ItemsControl.GetItemsOwner(this);
                        // Climbs from the items owner while each parent has only this one child
                        // and is not the content root, so the offset is taken from the outermost
                        // wrapper. Example: a ListBox inside a one-child Border inside a
                        // StackPanel with siblings stops at the Border.
                        while (true)
                        {
                            if (itemsOwner == null)
                                break;

                            var nextParent = VisualTreeHelper.GetParent(itemsOwner);
                            if (VisualTreeHelper.GetChildrenCount(nextParent) > 1 || nextParent == childVisual)
                                break;

                            itemsOwner = nextParent;
                        }

                        // The owner is only found here, so the selection handler is attached here.
                        // Remove-then-add keeps a single subscription across repeated reads.
                        if (itemsOwner is Selector)
                        {
                            var selector = (Selector) itemsOwner;
                            selector.SelectionChanged -= CustomStackPanel_SelectionChanged;
                            selector.SelectionChanged += CustomStackPanel_SelectionChanged;
                        }

                        // GetOffset is relative to the visual parent, so this is the position
                        // within the panel that holds the list and its siblings.
                        return itemsOwner == null ? 0 : VisualTreeHelper.GetOffset((Visual) itemsOwner).Y;
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.Error(e);
                }

                return 0;
            }
        }

        /// <summary>
        /// Estimated height of all rows under the fixed-row model. Example: 5 items with item
        /// height 20 and header 25 give 4*20+25 = 105. An empty or single-item list, or a missing
        /// owner, gives just the header height.
        /// </summary>
        public double TotalItemsHeight
        {
            get
            {
                var itemsControl = ItemsControl.GetItemsOwner(this);
                if (itemsControl != null)
                {
                    var count = itemsControl.Items.Count;
                    if (count > 1)
                    {
                        return (count - 1) * _itemHeight + _expanderHeaderHeight;
                    }
                }

                return _expanderHeaderHeight;
            }
        }

        /// <summary>
        /// Reading ParentScrollViewer here resolves and caches the outer viewer and subscribes to
        /// its events.
        /// </summary>
        public double ScrollVPosition
        {
            get
            {
                if (ParentScrollViewer == null)
                    return 0;
                return ParentScrollViewer.VerticalOffset;
            }
        }

        public double ScrollVViewport
        {
            get
            {
                if (ParentScrollViewer == null)
                    return 0;
                // ViewportHeight is 0 before the viewer's first layout, so its ActualHeight is
                // used instead.
                return ParentScrollViewer.ViewportHeight == 0
                    ? ParentScrollViewer.ActualHeight
                    : ParentScrollViewer.ViewportHeight;
            }
        }

        public new bool CanHorizontallyScroll
        {
            get => base.CanHorizontallyScroll;

            set => base.CanHorizontallyScroll = value;
        }

        /// <summary>
        /// Overlap test between the viewport band [scroll, scroll+viewport] and the list's band
        /// [TopHeight, TopHeight+TotalItemsHeight]. Example: top 300, total 105, scroll 0, viewport
        /// 250 gives 250 &lt; 300, so it is false and measure skips generating.
        /// </summary>
        public bool HasVisibleItems
        {
            get
            {
                var startHeight = TopHeight;
                var viewport = ScrollVViewport;
                var scroll = ScrollVPosition;
                var endHeight = TotalItemsHeight + startHeight;

                return scroll + viewport >= startHeight && scroll < endHeight;
            }
        }

        /// <summary>
        /// True while End, Home, Down, Up, PageDown or PageUp is physically held. It reads the live
        /// keyboard state, not the key of the current event.
        /// </summary>
        public bool IsKeyDownNavigation
        {
            get
            {
                if (Keyboard.IsKeyDown(Key.End) || Keyboard.IsKeyDown(Key.Home) || Keyboard.IsKeyDown(Key.Down)
                    || Keyboard.IsKeyDown(Key.Up) || Keyboard.IsKeyDown(Key.PageDown) || Keyboard.IsKeyDown(Key.PageUp))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Reading this may scroll the outer viewer. A true result makes OnPreviewKeyDown return
        /// before its own navigation.
        /// </summary>
        public bool MakeVisibleLastFocusedItem
        {
            get
            {
                // True when a TextBox has focus, or when no navigation key, Ctrl+A or Alt is in
                // play.
                var isTextBox = Keyboard.FocusedElement is TextBox || !IsKeyDownNavigation &&
                                !((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && Keyboard.IsKeyDown(Key.A)) &&
                                (Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt;
                // Shift or Ctrl with a ContentControl focused returns false, so OnPreviewKeyDown
                // goes on to its navigation handling.
                if (Keyboard.FocusedElement is ContentControl
                    && ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift || (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
                {
                    return false;
                }
                if (IsKeyboardFocusWithin)
                {
                    if (isTextBox)
                    {
                        // -1 means no child holding focus was found.
                        var tempOffset = -1.0;
                        var itemHeight = 0d;
                        foreach (UIElement element in Children)
                        {
                            if (element.IsKeyboardFocusWithin)
                            {
                                tempOffset = VisualTreeHelper.GetOffset(element).Y;
                                itemHeight = element.DesiredSize.Height;
                                break;
                            }
                        }

                        if (tempOffset > -1)
                        {
                            // Targets centring the focused row: its offset plus TopHeight minus
                            // half the viewport. It scrolls only when the target is more than half
                            // a viewport above the current offset, or more than half a viewport
                            // minus the row height below it, and then adds the row height.
                            // Example: row 400, top 100, viewport 200, offset 0 gives target 400,
                            // which is above 80, so it scrolls to 420.
                            var scrollTo = tempOffset + TopHeight - _parentScrollView.ViewportHeight / 2.0;
                            if (scrollTo < _parentScrollView.VerticalOffset - _parentScrollView.ViewportHeight / 2.0
                                || scrollTo > _parentScrollView.ViewportHeight / 2.0 + _parentScrollView.VerticalOffset -
                                itemHeight)
                            {
                                scrollTo += itemHeight;
                                _parentScrollView.ScrollToVerticalOffset(scrollTo);
                            }
                        }

                        // Returns true even when no focused child was found, which still ends
                        // OnPreviewKeyDown early.
                        return true;
                    }
                }

                return false;
            }
        }

        #endregion

        #region Defaults

        static CustomStackPanel()
        {
            // Lets a theme style keyed on this type apply to it.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomStackPanel),
                new FrameworkPropertyMetadata(typeof(CustomStackPanel)));
        }

        public CustomStackPanel()
        {
            // Loaded is attached here, and the Loaded and Unloaded handlers then toggle it so the
            // owner hookup runs once per load.
            SizeChanged += CustomStackPanel_SizeChanged;
            RequestBringIntoView += CustomStackPanel_RequestBringIntoView;
            Loaded += CustomStackPanel_Loaded;
        }

        /// <summary>
        /// Runs once per load; the handler removes itself and is attached again on unload.
        /// </summary>
        private void CustomStackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= CustomStackPanel_Loaded;

            var tree = ItemsControl.GetItemsOwner(this);
            // Only a TreeList owner gets the Unloaded and ScrollIntoViewed hookup. For other
            // owners the Loaded handler is not attached again.
            if (tree is TreeList)
            {
                tree.Unloaded += CustomStackPanel_Unloaded;
                ((TreeList) tree).ScrollIntoViewed += CustomStackPanel_ScrollIntoViewed;
            }
        }

        private void CustomStackPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            var selector = (Selector) sender;
            selector.Unloaded -= CustomStackPanel_Unloaded;
            // Re-arms Loaded so the hookup repeats if the panel is loaded again.
            Loaded += CustomStackPanel_Loaded;
            // Also drops the selection subscription that TopHeight made.
            selector.SelectionChanged -= CustomStackPanel_SelectionChanged;
            if (selector is TreeList)
            {
                ((TreeList) selector).ScrollIntoViewed -= CustomStackPanel_ScrollIntoViewed;
            }
        }

        /// <summary>
        /// Scrolls the outer viewer to an item the TreeList reports, matching it by DataContext
        /// among the realized children. An item without a realized child is ignored.
        /// </summary>
        private void CustomStackPanel_ScrollIntoViewed(object item)
        {
            FrameworkElement elem = null;
            foreach (FrameworkElement child in Children)
            {
                if (child.DataContext == item)
                {
                    elem = child;
                    break;
                }
            }

            if (elem != null)
            {
                // Arranges synchronously so that GetOffset reflects the fixed-row positions before
                // it is read.
                ArrangeOverride(new Size(ActualWidth, ActualHeight));
                var offset = VisualTreeHelper.GetOffset(elem).Y + TopHeight;
                // Below the current position, the row's bottom is aligned with the viewport
                // bottom; otherwise its top goes to the viewport top. Example: offset 500, scroll
                // 100, viewport 300 and row 20 give 500-300+20 = 220.
                _parentScrollView.ScrollToVerticalOffset(offset > ScrollVPosition
                    ? offset - ScrollVViewport + elem.DesiredSize.Height
                    : offset);
            }
        }

        private void CustomStackPanel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var count = e.AddedItems.Count;
        }

        public override void MouseWheelUp()
        {
            base.MouseWheelUp();
            // Base wheel handling runs first, then the outer viewer moves up by the wheel delta.
            if (_parentScrollView != null)
                _parentScrollView.ScrollToVerticalOffset(_parentScrollView.VerticalOffset - _mouseWheelDelta);
        }

        public override void MouseWheelDown()
        {
            base.MouseWheelDown();
            // Mirrors MouseWheelUp: the outer viewer moves down by the wheel delta.
            if (_parentScrollView != null)
                _parentScrollView.ScrollToVerticalOffset(_parentScrollView.VerticalOffset + _mouseWheelDelta);
        }

        private void CustomStackPanel_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Once an outer viewer is cached, bring-into-view requests are marked handled, so they
            // stop here and scrolling is left to this panel's handlers.
            if (_parentScrollView != null)
                e.Handled = true;
        }

        private void _parentScrollView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Acts only during key navigation. When the outer viewer's height changes and the
            // bottom of the focused row lies below the viewport, both branches add oldHeight -
            // newHeight + itemHeight to the offset. Example: shrinking 400 to 300 at offset 0 with
            // row 20 scrolls to 120.
            if (e.HeightChanged && IsKeyDownNavigation)
            {
                var newHeight = e.NewSize.Height;
                var oldHeight = e.PreviousSize.Height;
                var itemHeight = 0d;
                var topHeight = TopHeight;
                var tempOffset = -1.0;
                var scrollOffset = _parentScrollView.VerticalOffset;
                foreach (UIElement element in Children)
                {
                    if (element.IsKeyboardFocusWithin)
                    {
                        tempOffset = VisualTreeHelper.GetOffset(element).Y;
                        itemHeight = element.DesiredSize.Height;
                        break;
                    }
                }

                if (tempOffset != -1)
                {
                    if (newHeight < oldHeight)
                    {
                        // The right side is the offset at which the focused row's bottom would
                        // touch the viewport's bottom.
                        if (scrollOffset < topHeight + itemHeight + tempOffset - _parentScrollView.ViewportHeight)
                            _parentScrollView.ScrollToVerticalOffset(scrollOffset + oldHeight - newHeight + itemHeight);
                    }
                    else
                    {
                        if (scrollOffset < topHeight + itemHeight + tempOffset - _parentScrollView.ViewportHeight)
                            _parentScrollView.ScrollToVerticalOffset(scrollOffset - newHeight + oldHeight + itemHeight);
                    }
                }
            }
        }

        private void CustomStackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Completes an End press that added items: after the panel grows, it scrolls so the
            // panel's bottom meets the viewer's bottom, and only forward. Example: top 50, panel
            // 1000, viewer 400 gives 650.
            if (_parentScrollView != null && _isKeyEnd)
            {
                _isKeyEnd = false;
                var scrollOffset = _parentScrollView.VerticalOffset;
                var end = TopHeight + ActualHeight - _parentScrollView.ActualHeight;
                if (end > scrollOffset)
                    _parentScrollView.ScrollToVerticalOffset(end);
            }
        }

        /// <summary>
        /// Builds a target offset for the outer viewer from the key and the focused row, applies it
        /// at the end, and runs the base handling in finally, early returns included.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            try
            {
                if (MakeVisibleLastFocusedItem)
                    return;

                if (IsKeyDownNavigation ||
                    Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.A)
                {
                    // Only keys coming from the list itself or from a row container are handled.
                    if (e.OriginalSource is Selector || e.OriginalSource is ContentControl)
                    {
                        var count = Children.Count;
                        var start = TopHeight;
                        // The target starts as the current offset, so keys that don't change it
                        // leave the view where it is.
                        var tempOffset = _parentScrollView.VerticalOffset;
                        // end1 is the offset that shows the panel's last viewport of rows. end2 is
                        // the top of the last realized child in content coordinates.
                        var end1 = start + ActualHeight - _parentScrollView.ViewportHeight;
                        var end2 = start + ActualHeight - (count > 0 ? Children[count - 1].DesiredSize.Height : 0);
                        if (e.Key == Key.Home)
                        {
                            // Home scrolls to the list top when that top is above the current
                            // offset or lower than one viewport height.
                            if (start < tempOffset || start > _parentScrollView.ViewportHeight)
                            {
                                var itemsControl = ItemsControl.GetItemsOwner(this);
                                var selector = itemsControl is ListBox ? itemsControl as ListBox : null;
                                // Shift+Home in a multi-select list that is more than 12 units
                                // away steps the scroll with a timer and leaves the target
                                // unchanged.
                                if (selector != null && selector.SelectionMode != SelectionMode.Single && start < tempOffset - 12
                                    && Keyboard.Modifiers == ModifierKeys.Shift)
                                {
                                    // The timer's Tag carries the key, which tells tmr_Tick the
                                    // direction and how to extend the selection.
                                    var tmr = new System.Windows.Threading.DispatcherTimer
                                    {
                                        Interval = TimeSpan.FromMilliseconds(0.1),
                                        Tag = e.Key
                                    };
                                    tmr.Tick += tmr_Tick;
                                    tmr.Start();
                                }
                                else
                                {
                                    tempOffset = start;
                                }
                            }
                        }
                        else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.A)
                        {
                            var itemsControl = ItemsControl.GetItemsOwner(this);
                            var selector = itemsControl is ListBox ? itemsControl as ListBox : null;
                            if (selector != null && selector.SelectionMode != SelectionMode.Single)
                            {
                                // Ctrl+A in a multi-select list jumps to the list top, then the
                                // timer scrolls down and selects.
                                _parentScrollView.ScrollToVerticalOffset(start);
                                var tmr = new System.Windows.Threading.DispatcherTimer
                                {
                                    Interval = TimeSpan.FromMilliseconds(0.1),
                                    Tag = e.Key
                                };
                                tmr.Tick += tmr_Tick;
                                tmr.Start();
                            }
                        }
                        else if (e.Key == Key.End)
                        {
                            // The End target is the offset at which the panel's bottom meets the
                            // viewer's bottom.
                            start += ActualHeight - _parentScrollView.ActualHeight;
                            if (start > tempOffset)
                            {
                                var itemsControl = ItemsControl.GetItemsOwner(this);
                                var selector = itemsControl is ListBox ? itemsControl as ListBox : null;
                                if (selector != null && selector.SelectionMode != SelectionMode.Single && start > tempOffset + 12
                                    && Keyboard.Modifiers == ModifierKeys.Shift)
                                {
                                    var tmr = new System.Windows.Threading.DispatcherTimer
                                    {
                                        Interval = TimeSpan.FromMilliseconds(0.1),
                                        Tag = e.Key
                                    };
                                    tmr.Tick += tmr_Tick;
                                    tmr.Start();
                                }
                                else
                                {
                                    tempOffset = start;
                                }
                            }
                            else if (tempOffset > end2)
                            {
                                tempOffset = end1;
                            }
                        }
                        else if (e.Key == Key.Down)
                        {
                            for (var i = 0; i < count; i++)
                            {
                                if (Children[i].IsKeyboardFocusWithin)
                                {
                                    // Target is the bottom of the row after the focused one. On
                                    // the last item of the list the key is marked handled, so
                                    // focus stays put.
                                    start = start + VisualTreeHelper.GetOffset(Children[i]).Y +
                                            Children[i].DesiredSize.Height;
                                    if (i < count - 1)
                                    {
                                        start += Children[i + 1].DesiredSize.Height;
                                    }
                                    else if (ItemContainerGenerator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0)) <
                                             ItemsControl.GetItemsOwner(this).Items.Count - 1)
                                    {
                                        // The following item has no child here, so its height
                                        // comes from the fixed item height.
                                        start += _itemHeight;
                                    }
                                    else
                                    {
                                        e.Handled = true;
                                        return;
                                    }

                                    break;
                                }
                            }

                            // Puts the target at the viewport bottom when it is above the view or
                            // more than a viewport away. Example: target 620, offset 300, viewport
                            // 300 gives 300 < 320, so it scrolls to 320.
                            if (start < tempOffset || tempOffset > start + _parentScrollView.ViewportHeight ||
                                tempOffset < start - _parentScrollView.ViewportHeight)
                                tempOffset = start - _parentScrollView.ViewportHeight;
                        }
                        else if (e.Key == Key.Up)
                        {
                            for (var i = 0; i < count; i++)
                            {
                                if (Children[i].IsKeyboardFocusWithin)
                                {
                                    // The Up target is the top of the previous row. On the first
                                    // child in Children the key is marked handled and nothing
                                    // scrolls.
                                    start = start + VisualTreeHelper.GetOffset(Children[i]).Y;
                                    if (i > 0)
                                    {
                                        start -= Children[i - 1].DesiredSize.Height;
                                    }
                                    else
                                    {
                                        e.Handled = true;
                                        return;
                                    }

                                    break;
                                }
                            }

                            // Scrolls to the target when it lies above the view or more than a
                            // viewport below it.
                            if (start < tempOffset || tempOffset < start - _parentScrollView.ViewportHeight)
                                tempOffset = start;
                        }
                        else if (e.Key == Key.PageUp)
                        {
                            // PageUp and PageDown are consumed here, and the unchanged offset is
                            // applied again below.
                            e.Handled = true;
                        }
                        else if (e.Key == Key.PageDown)
                        {
                            e.Handled = true;
                        }

                        _parentScrollView.ScrollToVerticalOffset(tempOffset);
                    }
                }
            }
            finally
            {
                base.OnPreviewKeyDown(e);
            }
        }

        /// <summary>
        /// Each tick moves 12 units toward the list's bottom for End and Ctrl+A, or its top for
        /// Home, and adds items to the selection on the way. Within 12 units of the target it snaps
        /// there and stops. A missing Tag or outer viewer stops the timer at once.
        /// </summary>
        private void tmr_Tick(object sender, EventArgs e)
        {
            var tmr = (System.Windows.Threading.DispatcherTimer) sender;
            if (tmr.Tag != null && _parentScrollView != null)
            {
                var tempHeight = TopHeight;
                var tempOffset = _parentScrollView.VerticalOffset;
                var itemsControl = ItemsControl.GetItemsOwner(this);
                var selector = itemsControl is ListBox ? itemsControl as ListBox : null;
                if ((Key) tmr.Tag == Key.End || (Key) tmr.Tag == Key.A)
                {
                    tempHeight += ActualHeight - _parentScrollView.ActualHeight;
                    if (tempHeight > tempOffset + 12)
                    {
                        if (selector != null && selector.SelectionMode != SelectionMode.Single)
                        {
                            // Ctrl+A adds items from index 0 onward, End from SelectedIndex
                            // onward. The Contains check adds each item only once.
                            var index = (Key) tmr.Tag == Key.A ? 0 : selector.SelectedIndex;
                            for (var i = 0; i < selector.Items.Count; i++)
                            {
                                if (index <= i && !selector.SelectedItems.Contains(selector.Items[i]))
                                    selector.SelectedItems.Add(selector.Items[i]);
                            }
                        }

                        tempOffset += 12;
                    }
                    else
                    {
                        tempOffset = tempHeight;
                        tmr.Tick -= tmr_Tick;
                        tmr.Stop();
                    }
                }
                else
                {
                    if (tempHeight < tempOffset - 12)
                    {
                        if (selector != null && selector.SelectionMode != SelectionMode.Single)
                        {
                            for (var i = 0; i < selector.Items.Count; i++)
                            {
                                // Home adds items from index 0 up to SelectedIndex, reading
                                // SelectedIndex again on each pass.
                                if (selector.SelectedIndex < i)
                                    break;

                                if (!selector.SelectedItems.Contains(selector.Items[i]))
                                    selector.SelectedItems.Add(selector.Items[i]);
                            }
                        }

                        tempOffset -= 12;
                    }
                    else
                    {
                        tempOffset = tempHeight;
                        tmr.Tick -= tmr_Tick;
                        tmr.Stop();
                    }
                }

                _parentScrollView.ScrollToVerticalOffset(tempOffset);
            }
            else
            {
                tmr.Tick -= tmr_Tick;
                tmr.Stop();
            }
        }

        private void _parentScrollView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Re-measures only while some rows of this list overlap the viewport, so a list that
            // is off screen is not regenerated.
            if (e.VerticalChange != 0.0 || e.ExtentHeightChange != 0.0 || e.ViewportHeightChange != 0.0)
            {
                if (HasVisibleItems)
                    InvalidateMeasure();
            }
        }

        private void InvokePageNavigation()
        {
        }

        /// <summary>
        /// Places realized children at fixed-row positions taken from their item index rather than
        /// stacking them. It reports TotalItemsHeight so the panel covers every row, realized or
        /// not.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // With nothing in view, children keep their previous arrangement.
            if (HasVisibleItems)
            {
                var generator = ItemContainerGenerator;
                for (var i = 0; i < Children.Count; i++)
                {
                    var child = Children[i];
                    if (child != null)
                    {
                        var itemIndex = generator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));
                        ArrangeChild(itemIndex, child, arrangeSize);
                    }
                }
            }

            try
            {
                return new Size(arrangeSize.Width, TotalItemsHeight);
            }
            finally
            {
                InvokePageNavigation();
            }
        }

        private void ArrangeChild(int itemIndex, UIElement child, Size finalSize)
        {
            // index*height(index) plus header-minus-item for index > 0 equals header +
            // (index-1)*item. Example: header 25, item 20, index 3 gives 60+5 = 65 = 25+2*20.
            var startY = itemIndex * GetItemHeight(itemIndex) + (itemIndex > 0 ? _expanderHeaderHeight - _itemHeight : 0);
            child.Arrange(new Rect(0, startY, finalSize.Width, GetItemHeight(itemIndex)));
        }

        /// <summary>
        /// Measures the child and feeds the fixed-row model: index 0 sets the header height, and
        /// any other index sets the shared item height, so the last row measured wins. A zero
        /// height changes nothing, and index -1 is skipped without measuring.
        /// </summary>
        private void GetActualHeightItem(int itemIndex, UIElement child, Size availableSize)
        {
            if (itemIndex == -1)
                return;

            child.Measure(availableSize);
            var desiredHeight = child.DesiredSize.Height;
            if (desiredHeight != 0)
            {
                if (itemIndex == 0)
                    _expanderHeaderHeight = desiredHeight;
                else
                    _itemHeight = desiredHeight;
            }
        }

        /// <summary>
        /// Realizes containers only for rows that overlap the outer viewport. CleanUpItems first
        /// drops the rest, then the generator walks forward from the first visible index and
        /// inserts new containers at the matching child slot.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            if (HasVisibleItems)
            {
                int firstIndex, lastIndex;
                GetVisibleItems(out firstIndex, out lastIndex);

                // -1 arises only for an empty list or when no row reaches the viewport top, and
                // nothing is generated then.
                if (firstIndex == -1)
                {
                    return new Size(constraint.Width, TotalItemsHeight);
                }

                var childrens = InternalChildren;
                var generator = ItemContainerGenerator;

                CleanUpItems(firstIndex, lastIndex);
                var startPos = generator.GeneratorPositionFromIndex(firstIndex);
                // A position with Offset 0 already has a realized child at Index; otherwise the
                // new child belongs right after Index.
                var childUiElemIndex = startPos.Offset == 0 ? startPos.Index : startPos.Index + 1;
                // allowStartAtRealizedItem lets the walk begin on an existing container, which
                // comes back with isNewAdded false and is only re-measured.
                using (generator.StartAt(startPos, GeneratorDirection.Forward, true))
                {
                    for (var itemIndex = firstIndex; itemIndex <= lastIndex; itemIndex++, childUiElemIndex++)
                    {
                        bool isNewAdded;
                        var newUiElement = generator.GenerateNext(out isNewAdded) as UIElement;
                        if (newUiElement != null)
                        {
                            if (isNewAdded)
                            {
                                if (childUiElemIndex >= childrens.Count)
                                    AddInternalChild(newUiElement);
                                else
                                    InsertInternalChild(childUiElemIndex, newUiElement);
                                generator.PrepareItemContainer(newUiElement);
                            }
                            GetActualHeightItem(itemIndex, newUiElement, constraint);
                        }
                    }
                }
            }

            // An infinite width constraint is reported as width 0.
            return new Size(double.IsInfinity(constraint.Width) ? 0 : constraint.Width, TotalItemsHeight);
        }

        private double GetItemHeight(int index)
        {
            if (index == 0)
                return _expanderHeaderHeight;
            return _itemHeight;
        }

        /// <summary>
        /// Protects a child from removal while it, or the child just before or after it, holds
        /// keyboard focus. While Home or End is held, no child is protected.
        /// </summary>
        private bool SaveLastFocusedItem(int i)
        {
            if (!Keyboard.IsKeyDown(Key.Home) && !Keyboard.IsKeyDown(Key.End))
            {
                if ((i > 0 && Children[i - 1].IsKeyboardFocusWithin)
                    || (Children[i].IsKeyboardFocusWithin ||
                        (i < Children.Count - 1 && Children[i + 1].IsKeyboardFocusWithin)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes containers whose item index is outside [min, max], except protected ones and the
        /// last child. index-- rechecks the slot that the next child shifted into, and Count is
        /// read again each pass.
        /// </summary>
        private void CleanUpItems(int minDesiredGenerated, int maxDesiredGenerated)
        {
            var childrens = InternalChildren;
            var generator = ItemContainerGenerator;
            for (var index = 0; index < childrens.Count; index++)
            {
                var pos = new GeneratorPosition(index, 0);
                var itemIndex = generator.IndexFromGeneratorPosition(pos);
                if (itemIndex >= 0)
                {
                    if (itemIndex < minDesiredGenerated || itemIndex > maxDesiredGenerated)
                    {
                        if (!SaveLastFocusedItem(index) && index != childrens.Count - 1)
                        {
                            generator.Remove(pos, 1);
                            RemoveInternalChildRange(index, 1);
                            index--;
                        }
                    }
                }
            }
        }

        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    // Removes the children of the affected containers directly, without calling
                    // the base.
                    RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
                    break;
                case NotifyCollectionChangedAction.Move:
                    // The generator keeps a moved container realized, so its child moves from the
                    // old slot to the new one.
                    if (args.ItemUICount > 0)
                    {
                        UIElement moved = InternalChildren[args.OldPosition.Index];
                        RemoveInternalChildRange(args.OldPosition.Index, 1);
                        InsertInternalChild(args.Position.Index, moved);
                    }
                    break;
                case NotifyCollectionChangedAction.Add:
                    // Records an add made during End without Shift, for
                    // CustomStackPanel_SizeChanged to scroll to the new bottom.
                    _isKeyEnd = Keyboard.IsKeyDown(Key.End) && Keyboard.Modifiers != ModifierKeys.Shift;
                    base.OnItemsChanged(sender, args);
                    break;
                default:
                    base.OnItemsChanged(sender, args);
                    break;
            }
        }

        /// <summary>
        /// Walks all items with fixed-row heights from TopHeight. first is one row before the first
        /// row whose bottom passes the viewport top; last is the last row whose top is at or above
        /// the viewport bottom. Example: top 0, header 25, item 20, scroll 100, viewport 100 gives
        /// first = 3 and last = 9 (top 185 ≤ 200).
        /// </summary>
        private void GetVisibleItems(out int firstItem, out int lastItem)
        {
            var tempHeight = TopHeight;
            var scroll = ScrollVPosition;
            var scrollBottom = scroll + ScrollVViewport;
            var lowerLimit = scroll;
            var upperLimit = scrollBottom;
            var itemsControl = ItemsControl.GetItemsOwner(this);
            firstItem = lastItem = -1;
            var startHeight = tempHeight;
            for (var i = 0; i < itemsControl.Items.Count; i++)
            {
                var itemHeight = 0d;
                if (i == 0)
                {
                    itemHeight += _expanderHeaderHeight;
                }
                else
                {
                    itemHeight += _itemHeight;
                }

                if (startHeight + itemHeight > lowerLimit && firstItem == -1)
                    firstItem = i > 0 ? i - 1 : i;

                // A viewport bottom of 0 means nothing is laid out yet, and then the outer
                // viewer's ActualHeight bounds the range.
                if (startHeight <= upperLimit || (upperLimit == 0 && _parentScrollView != null && startHeight <= _parentScrollView.ActualHeight))
                    lastItem = i;

                startHeight += itemHeight;
            }

            // For an empty list both indices stay -1.
            if (lastItem == -1) lastItem = firstItem;
        }

        #endregion

        /// <summary>
        /// offset is a delta added to the current position, not an absolute one. It is ignored
        /// while navigation keys are held.
        /// </summary>
        public void SetVerticalOffset(double offset)
        {
            if (_parentScrollView != null && !IsKeyDownNavigation)
            {
                _parentScrollView.ScrollToVerticalOffset(_parentScrollView.VerticalOffset + offset);
            }
        }
    }
}
