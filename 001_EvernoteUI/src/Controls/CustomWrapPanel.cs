using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Evernote.Common.Logging;
using Evernote.Common.Utils;
using Evernote.Core.Entities;
using Evernote.Core.Helpers;
using Evernote.UI.UIControllers;
using Evernote.UI.Utils;
using WinF = System.Windows.Forms;


namespace Evernote.UI.Controls
{
    public class CustomWrapPanel : VirtualizingStackPanel, IScrollInfo
    {
        /// <summary>
        /// Sums to 270, the default ChildSize height; together with DefaultOverallWidth it is the
        /// unzoomed cell size that _baseItemsSize normally captures and every zoom is scaled from.
        /// </summary>
        private const int DefaultOverallHeight = 35 + 195 + 35 + 5;
        /// <summary>
        /// Sums to 230, the default ChildSize width; ZoomItems divides a requested width by the
        /// base width, so with defaults a request of 230 means zoom 1.
        /// </summary>
        private const int DefaultOverallWidth = 180 + 10 + 40;
        /// <summary>
        /// Default height of a group header; every header adds this much to the extent, to item
        /// offsets and to the skipped height in group mode.
        /// </summary>
        private const int GroupHeaderHeight = 18;
        /// <summary>
        /// Extra height a cell needs beyond its square thumbnail; ZoomItems and FitBaseSize make a
        /// cell thumbnail width + 35 + 10 of margins tall, so a 100-wide thumbnail gives a 145-high
        /// cell.
        /// </summary>
        private const int HeightWithoutThumbnail = 35;
        public const int MinThumbnailWidth = 50;
        /// <summary>
        /// Step in pixels for LineLeft, LineRight and the horizontal mouse wheel.
        /// </summary>
        private const int Offset = 20;

        /// <summary>
        /// Margins around each thumbnail; HorizontalThumbnailMargins and VerticalThumbnailMargins
        /// both sum to 10, which is added to a thumbnail width to get a cell size or taken from a
        /// cell width to get the thumbnail width.
        /// </summary>
        public static readonly Thickness ThumbnailMargins = new Thickness(5, 5, 5, 5);

        /// <summary>
        /// True only when the runtime type is exactly CustomWrapPanel, so a subclass gets no zoom
        /// sharing, no SizeChanged recentring, no left/right navigation, no Ctrl+wheel zoom and no
        /// OnAdjustBorders calls.
        /// </summary>
        readonly bool IsThumbnailView;

        public bool ThumbnailView { get { return IsThumbnailView; } }
        public bool OnceLoaded { get; set; }

        /// <summary>
        /// Raised by WheelZoom instead of scrolling when Ctrl is held over a thumbnail panel; the
        /// argument is the signed system wheel line count, negative for wheel up and positive for
        /// wheel down.
        /// </summary>
        public event Action<int> ShouldChangeThumbnailsZoom;

        /// <summary>
        /// The default size is DefaultOverallWidth x DefaultOverallHeight, 230 x 270.
        /// AffectsMeasure makes a zoom change re-run virtualization.
        /// </summary>
        public static readonly DependencyProperty ChildSizeProperty = DependencyProperty.RegisterAttached("ChildSize",
            typeof(Size), typeof(CustomWrapPanel), new FrameworkPropertyMetadata(new Size(DefaultOverallWidth, DefaultOverallHeight),
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Size used to measure and arrange every child that is not a Note. The infinite default
        /// width is replaced with the available width through CorrectSize, so each header spans the
        /// panel and is 18 high.
        /// </summary>
        public static readonly DependencyProperty GroupHeaderSizeProperty = DependencyProperty.RegisterAttached("GropuHeaderSize",
           typeof(Size), typeof(CustomWrapPanel), new FrameworkPropertyMetadata(new Size(double.PositiveInfinity, GroupHeaderHeight),
               FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        static CustomWrapPanel()
        {
            // Makes implicit style lookup use this type's key instead of the base panel's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomWrapPanel), new FrameworkPropertyMetadata(typeof(CustomWrapPanel)));
        }

        /// <summary>
        /// Read from ChildSize in the constructor before any shared zoom is applied, so it keeps
        /// the unzoomed cell size that ZoomItems, FitBaseSize and DumpThumbnails scale from.
        /// </summary>
        private readonly Size _baseItemsSize; // Default value of thumbnails sizes
        /// <summary>
        /// Total height of the headers and note rows that end at or above the viewport top;
        /// GetVisibleItems computes it and ArrangeOverride starts group-mode children at this y.
        /// </summary>
        private double _notVisibleChildHeight;

        public bool SmartZoomEnabled { get; set; }

        public Size ChildSize
        {
            get { return (Size)GetValue(ChildSizeProperty); }
            set { SetValue(ChildSizeProperty, value); }
        }

        public Size GroupHeaderSize
        {
            get { return (Size)GetValue(GroupHeaderSizeProperty); }
            set { SetValue(GroupHeaderSizeProperty, value); }
        }

        /// <summary>
        /// The first thumbnail panel constructed copies its own ChildSize here; later thumbnail
        /// panels adopt this size, and ZoomItems writes each new zoom back.
        /// </summary>
        public static Size ZoomedChildSize = new Size(0, 0); // Thumbnails zoom level shared by all panels

        public double ThumbnailWidth
        {
            get
            {
                // Zero means not yet computed; the getter then asks CalculateThumbnailWidth using
                // the owner's item count and caches the result, so a result of 0 is computed again
                // on every read.
                if (_thumbnailWidth == 0)
                {
                    _thumbnailWidth = CalculateThumbnailWidth(ItemsControl.Items.Count);
                }
                return _thumbnailWidth;
            }
            protected set { _thumbnailWidth = value; }
        }

        /// <summary>
        /// With realized children, calls Dump on the ThumbnailImage found inside each child; with
        /// none, only resets the cached width to the unzoomed thumbnail width, 230 - 10 = 220 with
        /// the default size.
        /// </summary>
        public void DumpThumbnails()
        {
            if (Children != null && Children.Count > 0)
            {
                foreach (UIElement element in Children)
                {
                    ThumbnailImage thumbnail = VisualTreeUtils.FindVisualChild<ThumbnailImage>(element);
                    if (thumbnail != null)
                    {
                        thumbnail.Dump();
                    }
                }
            }
            else
            {
                ThumbnailWidth = _baseItemsSize.Width - HorizontalThumbnailMargins;
            }
        }

        public double CalculateThumbnailWidth()
        {
            return CalculateThumbnailWidth(ItemsControl.Items.Count);
        }

        /// <summary>
        /// With smart zoom the width comes from the panel size and item count; otherwise it is the
        /// shared zoomed cell width minus its 10 of margins, so a 230-wide cell gives 220.
        /// </summary>
        public double CalculateThumbnailWidth(int itemsCount)
        {
            if (SmartZoomEnabled)
            {
                return GetSmartzoomItemWidth(itemsCount);
            }
            else
            {
                return ZoomedChildSize.Width - HorizontalThumbnailMargins;
            }
        }

        /// <summary>
        /// Same choice as the overload above, but smart zoom uses the size passed in instead of the
        /// panel's actual or viewport size.
        /// </summary>
        public double CalculateThumbnailWidth(int itemsCount, Size availableSize)
        {
            if (SmartZoomEnabled)
            {
                return GetSmartzoomItemWidth(availableSize, itemsCount);
            }
            else
            {
                return ZoomedChildSize.Width - HorizontalThumbnailMargins;
            }
        }

        /// <summary>
        /// Zoom is newWidth over the base width; the int cast binds to the base width alone, so the
        /// thumbnail width works out to newWidth again. For 150 the cell becomes 160 x 195 (150 +
        /// 35 + 10). Setting ChildSize triggers measure and arrange through its metadata, the
        /// shared zoom is updated for panels created later, and the content is recentred
        /// horizontally.
        /// </summary>
        public void ZoomItems(int newWidth)
        {
            double zoom = newWidth / _baseItemsSize.Width;

            ThumbnailWidth = (int) _baseItemsSize.Width * zoom;
            double width = ThumbnailWidth + HorizontalThumbnailMargins;
            double height = ThumbnailWidth + HeightWithoutThumbnail + VerticalThumbnailMargins;

            ChildSize = new Size(width, height);
            ZoomedChildSize = ChildSize;
            SetHorizontalScroll();
        }

        public static double VerticalThumbnailMargins { get { return ThumbnailMargins.Top + ThumbnailMargins.Bottom; } }
        public static double HorizontalThumbnailMargins { get { return ThumbnailMargins.Left + ThumbnailMargins.Right; } }

        /// <summary>
        /// Centres the content horizontally: the offset is half of the extent width beyond the
        /// viewport, and the translation stays 0 when the content is narrower. Failures are logged
        /// rather than thrown, because this runs from SizeChanged and ZoomItems.
        /// </summary>
        public void SetHorizontalScroll()
        {
            try
            {
                _offset.X = (ExtentWidth - ViewportWidth) / 2;

                if (_offset.X < 0)
                {
                    _trans.X = 0;
                }
                else
                {
                    _trans.X = -_offset.X;
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // An empty or zero-sided size is returned unchanged before any scroll state is
            // touched.
            if (availableSize.IsEmpty || availableSize.Width == 0 || availableSize.Height == 0)
            {
                return availableSize;
            }

            // Scroll state must be refreshed first: GetVisibleRange reads _extent, _offset and
            // _viewport, and in group mode it also fills _notVisibleChildHeight for
            // ArrangeOverride.
            UpdateScrollInfo(availableSize);
            VisibleItems range = GetVisibleRange();
            // Removing out-of-range children before generating keeps the remaining children in the
            // generator's realized order, which the insertion index computed in MeasureInternal2
            // depends on.
            CleanUpItems(range);

            if (range.Items.Count == 0)
            {
                return Size.Empty;
            }

            IItemContainerGenerator generator = ItemContainerGenerator;
            // The returned size is the available size with infinite sides set to 0, so the panel
            // asks for its whole slot rather than the content size; the content size is reported
            // to the ScrollViewer through ExtentWidth and ExtentHeight instead.
            Size size = MeasureInternal2(range, generator, availableSize);
            // With nothing realized, a leftover vertical translation is cleared so content
            // realized later is not drawn shifted.
            if (Children.Count == 0 && _trans.Y != 0)
            {
                _trans.Y = 0;
            }

            return size;
        }

        public double GetSmartzoomItemWidth(int itemsCount)
        {
            // Before the first layout ActualWidth and ActualHeight are 0, so each zero side falls
            // back to the matching viewport side.
            return GetSmartzoomItemWidth(new Size(ActualWidth == 0 ?
                ViewportWidth : ActualWidth, ActualHeight == 0 ? ViewportHeight : ActualHeight),
                itemsCount);
        }

        public double GetSmartzoomItemWidth(Size availableSize, int itemsCount)
        {
            // Searches thumbnail widths between 50 and 800 pixels.
            return GetSmartzoomItemWidth(availableSize, new Size(50, 50), new Size(800, 800), itemsCount);
        }

        /// <summary>
        /// Binary search for the widest thumbnail whose grid of itemsCount cells fits the available
        /// size without any scroll extent; the result is truncated to a whole number of pixels.
        /// </summary>
        public double GetSmartzoomItemWidth(Size availableSize, Size minThumbnailSize, Size maxThumbnailSize, int itemsCount)
        {
            // No items: the minimum width is returned without searching.
            if (itemsCount == 0)
            {
                return minThumbnailSize.Width;
            }

            if (availableSize.Width == 0 || availableSize.Height == 0)
            {
                // A zero side falls back to the size from the last measure pass.
                availableSize = DesiredSize;
            }

            // if GroupMode and hasnt scroll yet - scrollBarWidth is not included in availableSize
            if (IsGroupMode() && _extent.Height <= _viewport.Height)
            {
                availableSize = new Size(Math.Max(0, availableSize.Width - WinF.SystemInformation.VerticalScrollBarWidth),
                    availableSize.Height);
            }

            // If even the minimum cell does not fit (50 wide gives a 60 x 95 cell), the search is
            // skipped and the minimum width is returned.
            Size tempSize = FitBaseSize(minThumbnailSize.Width);
            if (CheckHasExtent(availableSize, tempSize, itemsCount))
            {
                // if item is bigger than available size
                ThumbnailWidth = tempSize.Width;

                tempSize.Width = (int)tempSize.Width;
                tempSize.Height = (int)tempSize.Height;

                return minThumbnailSize.Width;
            }

            // Once the minimum is known to fit, left stays on a width that fits and right on one
            // that does not, or on the 800 upper bound.
            double left = minThumbnailSize.Width;
            double right = maxThumbnailSize.Width;
            double limit = 10;
            double result = 0;
            double lastCorrectValue = (int)minThumbnailSize.Width;
            double step;

            // Each probe takes the midpoint; the steps go 375, 187.5, 93.75, 46.875, 23.4375,
            // 11.71875 and a last 5.859375, after which the loop ends, so seven probes settle the
            // width to within about 6 pixels. A fitting probe raises left and is kept in
            // lastCorrectValue.
            do
            {
                step = (right - left)/2;
                result = left + step;
                tempSize = FitBaseSize(result);
                // Example: 1000 x 600 available and 10 items; the first probe, 425, gives 435 x
                // 470 cells, 2 per row, 5 rows and 2350 > 600, so the upper bound drops to 425.
                if (CheckHasExtent(availableSize, tempSize, itemsCount))
                {
                    right = result;
                }
                else
                {
                    left = result;
                    lastCorrectValue = result;
                }
            } while (step >= limit);

            return (int) lastCorrectValue;
        }

        private Size FitBaseSize(double newWidth)
        {
            // The zoom factor cancels out, so the thumbnail width equals newWidth and the cell is
            // newWidth + 10 wide and newWidth + 45 tall; 100 gives 110 x 145.
            double probablyWith = _baseItemsSize.Width - HorizontalThumbnailMargins;
            double zoom = newWidth / probablyWith;
            double t = probablyWith * zoom;
            double width = t + HorizontalThumbnailMargins;
            double height = t + HeightWithoutThumbnail + VerticalThumbnailMargins;

            return new Size(width, height);
        }

        /// <summary>
        /// True when the cells do not fit: more rows than the height holds, or a single forced
        /// column wider than the available width. Zero items never overflow.
        /// </summary>
        private bool CheckHasExtent(Size availableSize, Size itemSize, int itemsCount)
        {
            if (itemsCount == 0)
            {
                return false;
            }

            // At least one item per row even when a cell is wider than the space; that forced
            // column is the only case in which the width test below can be true.
            int itemsPerRow = (int) Math.Max(1, Math.Floor(availableSize.Width/itemSize.Width));
            // Rounds up: 10 items at 4 per row give 3 rows.
            int rows = (int)Math.Ceiling((decimal)itemsCount / (decimal)itemsPerRow);

            if (rows*itemSize.Height > availableSize.Height ||
                itemsPerRow * itemSize.Width > availableSize.Width)
            {
                return true;
            }

            return false;
        }



        #region Measure/Arrange

        /// <summary>
        /// Cache behind ThumbnailWidth; 0 means not yet computed.
        /// </summary>
        private double _thumbnailWidth;
        
        /// <summary>
        /// Realizes and measures each index in range like MeasureInternal2, but opens a separate
        /// StartAt batch for every item and focuses the ListView.Tag item immediately instead of
        /// through the dispatcher.
        /// </summary>
        private Size MeasureInternal(VisibleItems range, IItemContainerGenerator generator, Size availableSize)
        {
            try
            {
                CorrectSize(ref availableSize, new Size(0, 0));
                UIElementCollection children = Children;
                for (int i = 0; i < range.Items.Count; i++)
                {
                    GeneratorPosition childPosition = generator.GeneratorPositionFromIndex(range.Items[i]);
                    // A zero Offset means the item is already realized at Index; any other offset
                    // places it after the realized child at Index, so a new container is inserted
                    // at Index + 1.
                    int childIndex = (childPosition.Offset == 0) ? childPosition.Index : childPosition.Index + 1;

                    using (generator.StartAt(generator.GeneratorPositionFromIndex(range.Items[i]), GeneratorDirection.Forward, true))
                    {
                        bool newlyRealized;
                        UIElement child = generator.GenerateNext(out newlyRealized) as UIElement;

                        // GenerateNext yields null when no item is left; measuring stops there and
                        // Size.Empty is returned.
                        if (child == null)
                            return Size.Empty;

                        if (newlyRealized)
                        {
                            // If the item doesn't exist, insert it at the proper index
                            if (childIndex >= children.Count)
                                AddInternalChild(child);
                            else
                                InsertInternalChild(childIndex, child);
                            generator.PrepareItemContainer(child);
                        }
                        Size childSize = GetChildSize(child);
                        CorrectSize(ref childSize, availableSize);
                        child.Measure(childSize);

                        if (ListView.Tag != null && ListView.Tag == (child as FrameworkElement).DataContext)
                        {
                            FocusItem(child);
                            ListView.Tag = null;
                        }
                    }
                }

                if (IsThumbnailView && OnAdjustBorders != null)
                {
                    OnAdjustBorders(this, ChildSize.Width - HorizontalThumbnailMargins, false);
                }

                ThumbnailImage.ClearDump();
            }
            catch (Exception exc)
            {
                exc.Data["IsTN"] = IsThumbnailView;
                if (range != null)
                {
                    exc.Data["VisibleItems"] = range.Items.Count;
                }
                Logger.Instance.Error(exc);
            }
            return availableSize;
        }

        /// <summary>
        /// Realizes and measures the indices listed in range, in order, inside a single generator
        /// batch that GeneratorWrapper repositions for every later index, and returns the available
        /// size with infinite sides set to 0.
        /// </summary>
        private Size MeasureInternal2(VisibleItems range, IItemContainerGenerator generator, Size availableSize)
        {
            try
            {
                // Infinite sides of the available size become 0 here, and each child's own
                // infinite sides are then replaced with this corrected size.
                CorrectSize(ref availableSize, new Size(0, 0));
                UIElementCollection children = Children;
                if (range.Items.Count > 0)
                {
                    GeneratorPosition childPosition = generator.GeneratorPositionFromIndex(range.Items[0]);
                    // Offset 0 means the item is realized at Index; any other offset means a new
                    // container belongs after it, at Index + 1.
                    int childIndex = (childPosition.Offset == 0) ? childPosition.Index : childPosition.Index + 1;

                    // One StartAt batch covers the whole range; disposing the wrapper ends it when
                    // the loop finishes or returns early.
                    using (GeneratorWrapper generatorWrapper = new GeneratorWrapper(generator, generator.StartAt(childPosition, GeneratorDirection.Forward, true)))
                    {

                        for (int i = 0; i < range.Items.Count; i++)
                        {
                            if (i != 0)
                            {
                                // Range indices are not contiguous in group mode, so the generator
                                // is moved to each index instead of relying on GenerateNext's
                                // sequential order.
                                childPosition = generator.GeneratorPositionFromIndex(range.Items[i]);
                                childIndex = (childPosition.Offset == 0) ? childPosition.Index : childPosition.Index + 1;
                                generatorWrapper.MoveToPosition(childPosition, GeneratorDirection.Forward, true);
                            }

                            bool newlyRealized;
                            // newlyRealized tells whether the container still has to be put into
                            // Children and prepared; a container that was already realized is only
                            // measured again.
                            UIElement child = generator.GenerateNext(out newlyRealized) as UIElement;

                            if (child == null)
                                return Size.Empty;

                            if (newlyRealized)
                            {
                                // If the item doesn't exist, insert it at the proper index
                                if (childIndex >= children.Count)
                                    AddInternalChild(child);
                                else
                                    InsertInternalChild(childIndex, child);
                                // Preparation follows insertion into Children, so the container is
                                // already a child when it is prepared.
                                generator.PrepareItemContainer(child);
                            }
                            // Notes measure at ChildSize and everything else at GroupHeaderSize,
                            // so with the defaults a header measures at the available width x 18.
                            Size childSize = GetChildSize(child);
                            CorrectSize(ref childSize, availableSize);
                            child.Measure(childSize);

                            // ListView.Tag holds the note that ProcessUpDownKey scrolled toward;
                            // when its container is realized, focus is queued at Render priority
                            // and the tag is cleared so this happens once.
                            if (ListView.Tag != null && ListView.Tag == (child as FrameworkElement).DataContext)
                            {
                                SafelyInvoker.BeginInvoke(Dispatcher, new RetAction<bool, UIElement>(FocusItem), DispatcherPriority.Render, child);
                                ListView.Tag = null;
                            }
                        }
                    }
                }
                // Every thumbnail panel measure tells OnAdjustBorders subscribers the current
                // thumbnail width, the cell width minus 10.
                if (IsThumbnailView && OnAdjustBorders != null)
                {
                    OnAdjustBorders(this, ChildSize.Width - HorizontalThumbnailMargins, false);
                }

                ThumbnailImage.ClearDump();
            }
            catch (Exception exc)
            {
                exc.Data["IsTN"] = IsThumbnailView;
                if (range != null)
                {
                    exc.Data["VisibleItems"] = range.Items.Count;
                }
                Logger.Instance.Error(exc);
            }
            return availableSize;
        }

        /// <summary>
        /// Static, so one subscriber hears from every thumbnail panel; the arguments are the panel,
        /// the thumbnail width and false.
        /// </summary>
        public static event Action<CustomWrapPanel, double, bool> OnAdjustBorders;

        /// <summary>
        /// Positions the realized children in content coordinates; the scroll offset is applied
        /// afterwards by the render translation, not by the rectangles computed here.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // A non-positive final size is returned untouched.
            if (finalSize.Width <= 0 || finalSize.Height <= 0)
            {
                return finalSize;
            }

            IItemContainerGenerator generator = ItemContainerGenerator;
            // Scroll state is recomputed with the final size, which can differ from the size given
            // to measure.
            UpdateScrollInfo(finalSize);

            int row = 0;
            int column = 0;
            bool isGroupMode = IsGroupMode();
            // In group mode Children holds only visible headers and notes, so their y starts below
            // everything skipped above the viewport.
            double notVisibleAnotherRowsChildHeight = 0;
            if (isGroupMode)
            {
                notVisibleAnotherRowsChildHeight = _notVisibleChildHeight;
            }

            for (int i = 0; i < Children.Count; i++)
            {
                // Maps the child slot back to its item index; non-group placement derives row and
                // column from that index.
                int index = generator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));
                UIElement child = Children[i];

                // Depends only on the final width, so every iteration gets the same value, e.g.
                // 1000 / 230 gives 4.
                ItemsPerRow = CalculateChildrenPerRow(finalSize);
                bool isChildNewLine = true;
                bool childIsNote = IsNoteItem(child);
                Size childSize = GetChildSize(child);
                CorrectSize(ref childSize, finalSize);

                double availableChildWith = finalSize.Width;
                Rect rectangle;
                double cellWidth = availableChildWith / ItemsPerRow;
                // Half of a cell's spare width, never negative, so each cell is centred in its
                // share of the width. With 1000 wide, 4 per row and 230-wide cells: cell 250, gap
                // 10.
                double horizontalGap = (cellWidth - childSize.Width) / 2 < 0 ? 0 : (cellWidth - childSize.Width) / 2;

                if (!isGroupMode)
                {
                    row = index / ItemsPerRow;
                    column = index % ItemsPerRow;
                    // A column starts at column x (width + 2 gaps) + gap; column 2 in the example
                    // lands at 460 + 50 = 510, which is 2 x 250 + 10. The y is simply row x cell
                    // height.
                    rectangle = new Rect(column * childSize.Width + horizontalGap * (column * 2 + 1), row * childSize.Height,
                        childSize.Width, childSize.Height);
                }
                else
                {
                    // Only notes flow into columns; a header always starts a new line.
                    isChildNewLine = childIsNote;

                    if (!isChildNewLine)
                    {
                        // A partly filled row of notes above the header is closed by adding one
                        // cell height before the header is placed.
                        if (column != 0)
                        {
                            row++;
                            notVisibleAnotherRowsChildHeight += ChildSize.Height;
                        }

                        column = 0;
                    }

                    // Headers sit at x 0 with no gap; notes use the same centring as in the
                    // non-group case.
                    rectangle = new Rect(column * childSize.Width + (childIsNote ? horizontalGap * (column * 2 + 1) : 0),
                        notVisibleAnotherRowsChildHeight, childSize.Width, childSize.Height);
                }

                // Any infinite side left in the rectangle takes the matching side of the final
                // size.
                CorrectSize(ref rectangle, finalSize);
                child.Arrange(rectangle);

                if (isGroupMode)
                {
                    // After a note the column advances and wraps at ItemsPerRow, adding one row
                    // height when a row fills; after a header the next line begins below the
                    // header's height.
                    if (isChildNewLine)
                    {
                        column = (++column)%ItemsPerRow;
                        if (column == 0)
                        {
                            row++;
                            notVisibleAnotherRowsChildHeight += childSize.Height;
                        }

                    }
                    else
                    {
                        row++;
                        notVisibleAnotherRowsChildHeight += childSize.Height;
                    }
                }
            }
            return finalSize;
        }

        /// <summary>
        /// Replaces each infinite side with the matching side of the preferred value; finite sides,
        /// including 0, are kept as they are.
        /// </summary>
        protected static void CorrectSize(ref Size size, Size preferedSize)
        {
            if (double.IsInfinity(size.Width))
            {
                size.Width = preferedSize.Width;
            }
            if (double.IsInfinity(size.Height))
            {
                size.Height = preferedSize.Height;
            }
        }

        /// <summary>
        /// Same rule for a rectangle's width and height; its position is left alone.
        /// </summary>
        protected static void CorrectSize(ref Rect rect, Rect preferedValue)
        {
            if (double.IsInfinity(rect.Width))
            {
                rect.Width = preferedValue.Width;
            }
            if (double.IsInfinity(rect.Height))
            {
                rect.Height = preferedValue.Height;
            }
        }

        protected static void CorrectSize(ref Rect rect, Size preferedValue)
        {
            if (double.IsInfinity(rect.Width))
            {
                rect.Width = preferedValue.Width;
            }
            if (double.IsInfinity(rect.Height))
            {
                rect.Height = preferedValue.Height;
            }
        }

        #endregion

        #region Recyclation

        /// <summary>
        /// Clean up items that have moved out of range
        /// </summary>
        public void CleanUpItems(VisibleItems range)
        {
            UIElementCollection children = InternalChildren;
            IItemContainerGenerator generator = ItemContainerGenerator;

            // A null range removes every child. Each removal shifts later children down one slot,
            // so i is stepped back to examine the child that moved into slot i.
            for (int i = 0; i < children.Count; i++)
            {
                GeneratorPosition childGeneratorPos = new GeneratorPosition(i, 0);
                int itemIndex = generator.IndexFromGeneratorPosition(childGeneratorPos);
                if (range == null || !range.Items.Contains(itemIndex))
                {
                    // The container is removed from the generator as well as from Children, so
                    // both keep the same realized order.
                    generator.Remove(childGeneratorPos, 1);
                    RemoveInternalChildRange(i, 1);
                    --i;
                }
            }
        }

        /// <summary>
        /// Removals and replacements drop child slots and a move shifts its child, so Children
        /// stays aligned with the generator. Adds and resets are left to the next measure.
        /// </summary>
        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            switch (args.Action)
            {
                // Other actions do nothing here, and the base panel's handler is not called for
                // any action.
                default: return;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    // Position.Index is the child slot of the first affected container and
                    // ItemUICount the count of realized containers affected, so only realized
                    // children are removed.
                    RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    // The generator keeps a moved container realized, so its child moves from the
                    // old slot to the new one.
                    if (args.ItemUICount > 0)
                    {
                        UIElement moved = InternalChildren[args.OldPosition.Index];
                        RemoveInternalChildRange(args.OldPosition.Index, 1);
                        InsertInternalChild(args.Position.Index, moved);
                    }
                    break;
            }
        }

        /// <summary>
        /// Set on every arrange pass and read by GetItemOffset, which returns 0 while this is still
        /// 0 before the first arrange.
        /// </summary>
        public int ItemsPerRow { get; protected set; }

        #endregion

        #region Calculations

        /// <summary>
        /// Extent width is the number of whole cells that fit times the cell width, so it stays
        /// within the available width whenever at least one cell fits.
        /// </summary>
        private Size CalculateExtent(Size availableSize, int itemCount)
        {
            // No items give Size.Empty, whose infinite sides ExtentWidth and ExtentHeight report
            // as 0.
            if (itemCount == 0)
            {
                return Size.Empty;
            }

            int childrenPerRow = CalculateChildrenPerRow(availableSize);

            // The cast requires DataContext to be null or a FlatGroupListCollectionView.
            FlatGroupListCollectionView source = (FlatGroupListCollectionView)DataContext;
            if (IsGroupMode())
            {
                // Example: groups of 5 and 3 notes, 4 per row, 270-high cells and 18-high headers
                // give 18 + 2 x 270 + 18 + 1 x 270 = 846. A collapsed group adds only its header.
                double summaryHeight = 0;

                foreach (CollectionViewGroup @group in source.BaseGroups)
                {
                    summaryHeight += GroupHeaderSize.Height;

                    if (!IsGroupCollapsed(@group, source))
                    {
                        double rows = (double)@group.ItemCount / childrenPerRow;
                        summaryHeight += ChildSize.Height * (Math.Ceiling(rows));
                    }
                }

                return new Size(childrenPerRow * ChildSize.Width, summaryHeight);
            }
            else
            {
                // Example: 10 items at 4 per row and 270 high give 3 rows, an extent height of
                // 810.
                return new Size(childrenPerRow * ChildSize.Width,
                    ChildSize.Height * Math.Ceiling((double) itemCount / childrenPerRow ));
            }
        }

        #endregion

        #region Visual ranges

        /// <summary>
        /// Returns the indices to realize: in group mode the flat indices of visible headers and
        /// notes, otherwise a contiguous run of whole rows covering the viewport.
        /// </summary>
        public VisibleItems GetVisibleRange()
        {
            // Uses the extent, whose width is a whole number of cells, so the count matches
            // CalculateExtent; an empty extent with no children gives 0 and thus an empty range.
            int childrenPerRow = CalculateChildrenPerRow(_extent);
            if (childrenPerRow == 0)
            {
                return new VisibleItems();
            }

            FlatGroupListCollectionView source = (FlatGroupListCollectionView)DataContext;
            if (IsGroupMode())
            {
                return GetVisibleItems(source, childrenPerRow);
            }
            else
            {
                // Example: offset 300, viewport 600, 270-high rows and 4 per row: start row 1
                // gives index 4, end row ceil(3.33) = 4 gives index 15, which 10 items clip to 9.
                int itemToGenerateStart = (int)Math.Floor(_offset.Y / ChildSize.Height) * childrenPerRow;
                int itemToGenerateEnd = (int) Math.Ceiling((_offset.Y + _viewport.Height)/ChildSize.Height)*childrenPerRow -
                                        1;

                ItemsControl parent = ItemsControl.GetItemsOwner(this);
                int totalItemsCount = (parent.HasItems) ? parent.Items.Count : 0;

                // Clipping can leave the end below the start, which AddContinuousItems turns into
                // an empty range.
                if (itemToGenerateEnd >= totalItemsCount)
                {
                    itemToGenerateEnd = totalItemsCount - 1;
                }

                VisibleItems result = new VisibleItems();
                result.AddContinuousItems(itemToGenerateStart, itemToGenerateEnd);
                return result;
            }
        }

        /// <summary>
        /// Returns the y of the row holding note, or of a group's header when note is a group, in
        /// the content coordinates SetVerticalOffset takes; 0 when nothing is laid out yet or on
        /// error.
        /// </summary>
        public double GetItemOffset(object note)
        {
            try
            {
                int itemsPerRow = ItemsPerRow;
                if (itemsPerRow == 0 || note == null)
                {
                    return 0;
                }

                FlatGroupListCollectionView source = (FlatGroupListCollectionView)DataContext;
                if (IsGroupMode())
                {
                    double pos = 0;
                    bool hasNote = false;
                    // Each group's header height is counted before its rows, and rows count only
                    // for expanded groups.
                    foreach (CollectionViewGroup @group in source.BaseGroups)
                    {
                        if (@group == note)
                        {
                            return pos;
                        }
                        pos += GroupHeaderSize.Height;
                        int index = @group.Items.IndexOf(note);
                        bool isGroupCollapsed = IsGroupCollapsed(@group, source);
                        int height;
                        if (index == -1)
                        {
                            // The note is not in this group, so all of the group's rows lie above
                            // it.
                            height = (int) Math.Ceiling((double) @group.ItemCount/itemsPerRow);
                        }
                        else
                        {
                            hasNote = true;
                            // The note is in this group, so only the full rows before it count,
                            // e.g. index 6 at 4 per row gives 1.
                            height = (int) Math.Floor((double) index/itemsPerRow);
                        }

                        if (!isGroupCollapsed)
                        {
                            for (int j = 0; j < height; j++)
                            {
                                pos += ChildSize.Height;
                            }
                        }

                        if (hasNote)
                        {
                            if (isGroupCollapsed)
                            {
                                // A note inside a collapsed group resolves to the top of that
                                // group's header.
                                pos -= GroupHeaderSize.Height;
                            }
                            break;
                        }
                    }

                    // Example: a first group of 5 notes, then the note at index 6 of the second, 4
                    // per row: 18 + 540 + 18 + 270 = 846.
                    return pos;
                }
                else
                {
                    // IndexOf returning -1 gives row 0 by integer division.
                    int index = source.IndexOf(note);
                    int height = index / itemsPerRow;
                    double pos = ChildSize.Height * height;
                    return pos;
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }

            return 0;
        }

        /// <summary>
        /// Walks the groups from the top, keeping summaryHeight as the content y, and adds the flat
        /// index of every header or note row that overlaps the viewport; a slot of height h at y
        /// counts when y + h &gt; offset and y &lt; offset + viewport.
        /// </summary>
        private VisibleItems GetVisibleItems(FlatGroupListCollectionView source, int childrenPerRow)
        {
            // Reset on each call; the walk then adds every header and row that ends at or above
            // the viewport top.
            _notVisibleChildHeight = 0;

            VisibleItems result = new VisibleItems();

            double summaryHeight = 0;
            double minimumHeight = _offset.Y;
            double maximumHeight = _offset.Y + _viewport.Height;
            int visibleItemIndex = 0;
            foreach (CollectionViewGroup @group in source.BaseGroups)
            {
                bool isGroupCollapsed = IsGroupCollapsed(@group, source);

                if (summaryHeight + GroupHeaderSize.Height > minimumHeight && summaryHeight < maximumHeight)
                {
                    result.AddVisibleGroup(visibleItemIndex);
                }

                if (summaryHeight + GroupHeaderSize.Height <= minimumHeight)
                {
                    _notVisibleChildHeight += GroupHeaderSize.Height;
                }

                // The header takes one flat index before its notes, matching GetGroupItemIndex and
                // FillGroupMatrix.
                visibleItemIndex++;

                summaryHeight += GroupHeaderSize.Height;

                if (isGroupCollapsed)
                {
                    // A collapsed group still uses up its flat indices but adds no height.
                    visibleItemIndex += @group.ItemCount;
                    continue;
                }

                int rows = (int)Math.Ceiling((double) @group.ItemCount/childrenPerRow);
                int itemsInGroup = @group.ItemCount;
                for (int i = 0; i < rows; i++)
                {
                    int countInRow;
                    // Rows hold childrenPerRow notes until the last, which takes the remainder,
                    // e.g. 10 notes at 4 per row give 4, 4 and 2.
                    if (itemsInGroup >= childrenPerRow)
                    {
                        countInRow = childrenPerRow;
                        itemsInGroup -= childrenPerRow;
                    }
                    else
                    {
                        countInRow = itemsInGroup;
                    }

                    bool isCurrentRowVisible = false;


                    if (summaryHeight + ChildSize.Height > minimumHeight && summaryHeight < maximumHeight)
                    {
                        isCurrentRowVisible = true;
                    }

                    for (int j = 0; j < countInRow; j++)
                    {
                        if (isCurrentRowVisible)
                        {
                            result.AddVisibleItem(visibleItemIndex);
                        }

                        visibleItemIndex++;
                    }

                    if (summaryHeight + ChildSize.Height <= minimumHeight)
                    {
                        _notVisibleChildHeight += ChildSize.Height;
                    }

                    summaryHeight += ChildSize.Height;

                    // Once a row ends below the viewport nothing later can be visible, so the walk
                    // stops.
                    if (summaryHeight > maximumHeight)
                    {
                        return result;
                    }
                }
            }

            return result;
        }
        #endregion

        #region Matrix

        public ItemsControl ItemsControl
        {
            // Looked up on each access rather than cached.
            get { return ItemsControl.GetItemsOwner(this); }
        }

        /// <summary>
        /// Builds the navigation model around the item at itemIndex: rows of WrapItems with their
        /// visibility, the current row and the visible rows. The caller owns the result and
        /// disposes it.
        /// </summary>
        public WrapItemsMatrix GetMatrix(int itemIndex)
        {
            WrapItemsMatrix matrix = new WrapItemsMatrix();
            matrix.CurrentItemIndex = itemIndex;
            matrix.ChildrenPerRow = CalculateChildrenPerRow(_extent);

            FlatGroupListCollectionView source = (FlatGroupListCollectionView)DataContext;
            if (IsGroupMode())
            {
                FillGroupMatrix(source, matrix);
            }
            else
            {
                // Same visible-row arithmetic as GetVisibleRange, used here only to mark rows
                // visible.
                int firstVisibleItem = (int)Math.Floor(_offset.Y / ChildSize.Height) * matrix.ChildrenPerRow;
                int lastVisibleItem = (int)Math.Ceiling((_offset.Y + _viewport.Height) / ChildSize.Height) * matrix.ChildrenPerRow - 1;

                ItemsControl owner = ItemsControl.GetItemsOwner(this);
                int totalItemsCount = (owner.HasItems) ? owner.Items.Count : 0;

                if (lastVisibleItem >= totalItemsCount)
                {
                    lastVisibleItem = totalItemsCount - 1;
                }

                // The current row is the item index over the items per row, e.g. item 9 at 4 per
                // row is row 2.
                matrix.CurrentRowIndex = (int)Math.Floor((decimal)itemIndex / (decimal)matrix.ChildrenPerRow);
                int firstVisibleRow = (int)Math.Floor((decimal)firstVisibleItem / (decimal)matrix.ChildrenPerRow);
                int lastVisibleRow = (int)Math.Floor((decimal)lastVisibleItem / (decimal)matrix.ChildrenPerRow);
                int rowsCount = (int)Math.Ceiling((decimal)totalItemsCount / (decimal)matrix.ChildrenPerRow);

                int index = 0;
                for (int rowIndex = 0; rowIndex < rowsCount; rowIndex++)
                {
                    WrapItemsRow row = new WrapItemsRow(matrix);
                    row.IsVisible = rowIndex >= firstVisibleRow && rowIndex <= lastVisibleRow;
                    row.IsGroupRow = false;

                    for (int column = 0; column < matrix.ChildrenPerRow && index < totalItemsCount - 1; column++)
                    {
                        WrapItem item = new WrapItem(row);
                        // Without groups item indices are collection indices: column + row x
                        // ChildrenPerRow.
                        index = column + rowIndex * matrix.ChildrenPerRow;
                        item.Index = index;
                        item.Note = owner.Items[index] as Note;
                        item.IsVisible = row.IsVisible;
                        row.Add(item);
                    }

                    if (row.IsVisible)
                    {
                        matrix.VisibleRows.Add(row);
                    }

                    matrix.AddItemsRow(row);
                }
            }

            return matrix;
        }

        /// <summary>
        /// Lays out one header row per group followed by its note rows, numbering items in the flat
        /// order that puts each header before its notes. Rows of collapsed groups are still added,
        /// marked IsCollapsedGroup and never visible, and they add no height.
        /// </summary>
        private void FillGroupMatrix(FlatGroupListCollectionView source, WrapItemsMatrix matrix)
        {
            double summaryHeight = 0;
            double minimumHeight = _offset.Y;
            double maximumHeight = _offset.Y + _viewport.Height;
            int rowIndex = 0;
            int itemIndex = 0;

            foreach (CollectionViewGroup @group in source.BaseGroups)
            {
                bool isGroupCollapsed = IsGroupCollapsed(@group, source);

                WrapItemsRow groupRow = new WrapItemsRow(matrix);
                groupRow.IsGroupRow = true;
                groupRow.IsCollapsedGroup = isGroupCollapsed;
                // Header rows hold no items, so header indices never enter the matrix's index hash
                // and FindNextItem passes over them.
                matrix.AddItemsRow(groupRow);

                if (summaryHeight + GroupHeaderSize.Height > minimumHeight && summaryHeight < maximumHeight)
                {
                    groupRow.IsVisible = true;
                    matrix.VisibleRows.Add(groupRow);
                }

                rowIndex++;
                // The header's flat index is used up here so note indices line up with
                // GetNoteItemIndex.
                itemIndex++;
                summaryHeight += GroupHeaderSize.Height;

                int rows = (int)Math.Ceiling((double)@group.ItemCount / matrix.ChildrenPerRow);
                int itemsInGroup = @group.ItemCount;
                for (int i = 0; i < rows; i++)
                {
                    WrapItemsRow row = new WrapItemsRow(matrix);
                    row.IsCollapsedGroup = isGroupCollapsed;
                    row.IsGroupRow = false;

                    int countInRow;
                    if (itemsInGroup >= matrix.ChildrenPerRow)
                    {
                        countInRow = matrix.ChildrenPerRow;
                        itemsInGroup -= matrix.ChildrenPerRow;
                    }
                    else
                    {
                        countInRow = itemsInGroup;
                    }

                    bool isCurrentRowVisible = false;
                    if (summaryHeight + ChildSize.Height > minimumHeight && summaryHeight < maximumHeight)
                    {
                        isCurrentRowVisible = true;
                    }

                    if (isCurrentRowVisible && !isGroupCollapsed)
                    {
                        row.IsVisible = true;
                        matrix.VisibleRows.Add(row);
                    }

                    for (int j = 0; j < countInRow; j++)
                    {
                        // CurrentRowIndex changes only when itemIndex is a note's index; for a
                        // header index it keeps its default of 0.
                        if (itemIndex == matrix.CurrentItemIndex)
                        {
                            matrix.CurrentRowIndex = rowIndex;
                        }

                        WrapItem item = new WrapItem(row);
                        // j + i x ChildrenPerRow is the note's position inside its group.
                        Note note = @group.Items[j + i * matrix.ChildrenPerRow] as Note;
                        item.Index = itemIndex;
                        item.Note = note;
                        item.IsVisible = row.IsVisible;
                        item.IsCollapsed = isGroupCollapsed;
                        row.Add(item);
                        itemIndex++;
                    }

                    matrix.AddItemsRow(row);

                    if (!isGroupCollapsed)
                    {
                        summaryHeight += ChildSize.Height;
                    }

                    rowIndex++;
                }
            }
        }

        /// <summary>
        /// Wraps a StartAt batch so the generator can be moved to a new position within the same
        /// batch, by calling the generator's non-public MoveToPosition and passing the batch's
        /// non-public _cachedState through it.
        /// </summary>
        public class GeneratorWrapper : IDisposable
        {
            #region Reflection
            /// <summary>
            /// Looked up through reflection on the first wrapper and shared by every later one;
            /// null when the member is not found.
            /// </summary>
            private static MethodInfo _moveToPositionMethod;
            private static FieldInfo _cachedStateField;

            private IItemContainerGenerator _generator;
            private IDisposable _generatorInternal;

            public GeneratorWrapper(IItemContainerGenerator generator, IDisposable generatorInternal)
            {
                _generator = generator;
                _generatorInternal = generatorInternal;

                if (_moveToPositionMethod == null)
                {
                    // Instance, non-public lookup on the generator's runtime type.
                    _moveToPositionMethod = generator.GetType().GetMethod("MoveToPosition",
                                                                          BindingFlags.Instance | BindingFlags.NonPublic);
                }
                if (_cachedStateField == null)
                {
                    _cachedStateField = _generatorInternal.GetType().GetField("_cachedState",
                        BindingFlags.NonPublic | BindingFlags.Instance);
                }

            }

            /// <summary>
            /// When the method was not found this does nothing, and GenerateNext then continues
            /// from the batch's current position.
            /// </summary>
            public void MoveToPosition(GeneratorPosition position, GeneratorDirection direction, bool allowStartAtRealizedItem)
            {
                if (_moveToPositionMethod != null)
                {
                    Object cachedState = CachedState;
                    // The batch's current state goes in as the fourth argument, and whatever is in
                    // that array slot after Invoke is written back to the batch's field.
                    Object[] parameters = new Object[] { position, direction, allowStartAtRealizedItem, cachedState };
                    _moveToPositionMethod.Invoke(_generator, parameters);
                    CachedState = parameters[3];
                }
            }

            public Object CachedState
            {
                get
                {
                    if (_cachedStateField != null)
                    {
                        return _cachedStateField.GetValue(_generatorInternal);
                    }
                    return null;
                }
                private set
                {
                    if (_cachedStateField != null)
                    {
                        _cachedStateField.SetValue(_generatorInternal, value);
                    }
                }
            }

            /// <summary>
            /// Disposing ends the StartAt batch; MeasureInternal2's using block relies on this.
            /// </summary>
            public void Dispose()
            {
                if (_generatorInternal != null)
                {
                    _generatorInternal.Dispose();
                }
            }
            #endregion
        }

        /// <summary>
        /// List of item indices to realize; headers and notes are appended the same way and keep
        /// insertion order.
        /// </summary>
        public class VisibleItems : List<int>
        {
            public void AddVisibleGroup(int index)
            {
                Add(index);
            }

            public void AddVisibleItem(int index)
            {
 	            Add(index);
            }

            /// <summary>
            /// Adds start through end inclusive; a reversed or negative bound, e.g. (4, 3) or (-1,
            /// 5), adds nothing.
            /// </summary>
            public void AddContinuousItems(int start, int end)
            {
                if (start > end || start < 0 || end < 0)
                {
                    return;
                }

                for (int i = start; i <= end; i++)
                {
                    Add(i);
                }
            }

            /// <summary>
            /// The list itself, not a copy.
            /// </summary>
            public List<int> Items { get { return this; } }

            public override string ToString()
            {
                return Count.ToString();
            }
        }


        /// <summary>
        /// Row-by-row navigation model built by GetMatrix, with hash lookups from item index and
        /// from note to WrapItem.
        /// </summary>
        public class WrapItemsMatrix : IDisposable
        {
            private List<WrapItemsRow> _matrix;
            /// <summary>
            /// Keys are flat item indices; header indices are absent because header rows hold no
            /// items.
            /// </summary>
            protected Hashtable _itemsIndexHash;
            protected Hashtable _notesItemsHash;

            public int MinItemIndex { get; protected set; }
            public int MaxItemIndex { get; protected set; }

            public ReadOnlyCollection<WrapItemsRow> Matrix
            {
                // A read-only view over the internal list, created on each access.
                get { return _matrix.AsReadOnly(); }
            }

            /// <summary>
            /// Collection index of item in <see cref="ItemsControl.Items"/>
            /// </summary>
            public int CurrentItemIndex { get; set; }

            public int RowsCount
            {
                get { return Matrix.Count; }
            }

            public List<WrapItemsRow> VisibleRows { get; set; }
            public int ChildrenPerRow { get; set; }
            public int CurrentRowIndex { get; set; }
            public WrapItemsRow CurrentRow
            {
                get
                {
                    return GetRow(CurrentRowIndex);
                }
            }

            public WrapItemsMatrix()
            {
                // Starting at Int32.MaxValue and 0 lets the first item added set both bounds.
                MinItemIndex = Int32.MaxValue;
                MaxItemIndex = 0;
                _matrix = new List<WrapItemsRow>();
                VisibleRows = new List<WrapItemsRow>();
                _itemsIndexHash = new Hashtable();
                _notesItemsHash = new Hashtable();
            }

            /// <summary>
            /// Rows must be filled before they are added, since only the items present at this call
            /// are indexed.
            /// </summary>
            public void AddItemsRow(WrapItemsRow row)
            {
                _matrix.Add(row);
                AddItemsHash(row);
            }

            private void AddItemsHash(WrapItemsRow row)
            {
                if (row != null)
                {
                    foreach (var item in row)
                    {
                        if (item != null)
                        {
                            int itemIndex = item.Index;
                            if (itemIndex > MaxItemIndex)
                            {
                                MaxItemIndex = itemIndex;
                            }
                            if (itemIndex < MinItemIndex)
                            {
                                MinItemIndex = itemIndex;
                            }

                            // A later item with the same index or the same note replaces the
                            // earlier entry.
                            _itemsIndexHash[itemIndex] = item;
                            _notesItemsHash[item.Note] = item;
                        }
                    }  
                }
            }

            /// <summary>
            /// First row that is neither a header nor part of a collapsed group; null when there is
            /// none.
            /// </summary>
            public WrapItemsRow GetTopNotesRow()
            {
                foreach (WrapItemsRow row in Matrix)
                {
                    if (!row.IsGroupRow && !row.IsCollapsedGroup)
                    {
                        return row;
                    }
                }

                return null;
            }

            public bool IsLastItemInRow(int itemIndex, WrapItemsRow row)
            {
                return (row.Count > 0 && row[row.Count - 1].Index == itemIndex);
            }

            public bool IsLastItemInRow(WrapItem item, WrapItemsRow row)
            {   
                return (row.Count > 0 && row[row.Count - 1] == item);
            }

            public bool IsFirstItemInRow(int itemIndex, WrapItemsRow row)
            {
                return (row.Count > 0 && row[0].Index == itemIndex);
            }

            public bool IsFirstItemInRow(WrapItem item, WrapItemsRow row)
            {
                return (row.Count > 0 && row[0] == item);
            }

            /// <summary>
            /// Last row that is not a header; unlike GetTopNotesRow it can be a row of a collapsed
            /// group.
            /// </summary>
            public WrapItemsRow GetBottomNotesRow()
            {
                for (int i = Matrix.Count - 1; i >= 0; i--)
                {
                    if (!Matrix[i].IsGroupRow)
                    {
                        return Matrix[i];
                    }
                }

                return null;
            }
            /// <summary>
            /// Clamps the index into range, e.g. -3 gives row 0 and 99 the last row; null only for
            /// an empty matrix.
            /// </summary>
            public WrapItemsRow GetRow(int rowIndex)
            {
                if (Matrix.Count == 0)
                {
                    return null;
                }

                if (rowIndex < 0)
                {
                    rowIndex = 0;
                }

                if (rowIndex > Matrix.Count - 1)
                {
                    rowIndex = Matrix.Count - 1;
                }

                return Matrix[rowIndex];
            }

            public bool IsRowGroup(int rowIndex)
            {
                WrapItemsRow row = GetRow(rowIndex);
                return row != null && row.IsGroupRow;
            }

            public bool IsCollapsedRow(int rowIndex)
            {
                WrapItemsRow row = GetRow(rowIndex);
                return row != null && row.IsCollapsedGroup;
            }

            public bool IsGroupOrCollapsed(int rowIndex)
            {
                WrapItemsRow row = GetRow(rowIndex);
                return row != null && (row.IsCollapsedGroup || row.IsGroupRow);
            }

            public WrapItemsRow FindRow(int itemIndex)
            {
                // Indices not in the hash, such as header indices, give null.
                if (_itemsIndexHash[itemIndex] is WrapItem item)
                {
                    return item.ItemsRow;
                }

                return null;
            }

            public WrapItem FindItem(Note note)
            {
                if (note == null)
                {
                    return null;
                }

                return _notesItemsHash[note] as WrapItem;
            }

            /// <summary>
            /// Steps one index at a time in the given direction and returns the first item whose
            /// row is an expanded note row, passing over header indices and collapsed items; null
            /// once the index leaves MinItemIndex to MaxItemIndex.
            /// </summary>
            public WrapItem FindNextItem(int itemIndex, bool next)
            {
                int i = next ? 1 : -1;

                itemIndex += i;

                if (itemIndex < 0 || itemIndex > MaxItemIndex)
                {
                    return null;
                }

                while ((next && itemIndex <= MaxItemIndex || !next && itemIndex >= MinItemIndex))
                {
                    if (_itemsIndexHash[itemIndex] is WrapItem item)
                    {
                        WrapItemsRow row = item.ItemsRow;
                        if (row != null && !row.IsGroupRow && !row.IsCollapsedGroup)
                        {
                            return item;
                        }
                    }
                    itemIndex += i;
                }

                return null;
            }

            /// <summary>
            /// Clears the rows and both hashes; the WrapItems themselves are left as they are.
            /// </summary>
            public void Dispose()
            {
                _matrix.Clear();
                _itemsIndexHash.Clear();
                _notesItemsHash.Clear();
            }
        }

        /// <summary>
        /// One matrix row: the WrapItems of a line of notes, or none for a group header row.
        /// </summary>
        public class WrapItemsRow : List<WrapItem>
        {
            private WrapItemsMatrix _matrix;

            public WrapItemsRow(WrapItemsMatrix reference)
            {
                _matrix = reference;
            }

            public new void Add(WrapItem item)
            {
                base.Add(item);
            }

            /// <summary>
            /// Set by GetMatrix when the row overlaps the viewport.
            /// </summary>
            public bool IsVisible { get; set; }
            public bool IsGroupRow { get; set; }
            public bool IsCollapsedGroup { get; set; }

            public override string ToString()
            {
                if (IsGroupRow)
                {
                    return "GroupRow";
                }
                return base.ToString();
            }
        }

        /// <summary>
        /// One navigation entry: a flat item index, its Note and the row that holds it.
        /// </summary>
        public class WrapItem
        {
            private readonly WrapItemsRow _row;

            public WrapItemsRow ItemsRow
            {
                get
                {
                    return _row;
                }
            }

            public WrapItem(WrapItemsRow reference)
            {
                _row = reference;
            }

            /// <summary>
            /// Flat index; in group mode each header takes one index before its notes.
            /// </summary>
            public int Index { get; set; }

            public bool IsNote
            {
                get
                {
                    return Note != null;
                }
            }
            public Note Note { get; set; }

            public CollectionViewGroup Group { get; set; }
            public bool IsVisible { get; set; }

            public bool IsGroup
            {
                get
                {
                    return Group != null;
                }
            }

            public bool IsCollapsed { get; set; }
        }
        #endregion

        /// <summary>
        /// Scrolling moves the rendered content through this translation, installed as
        /// RenderTransform, so arrange positions stay in content coordinates.
        /// </summary>
        private readonly TranslateTransform _trans = new TranslateTransform();
        /// <summary>
        /// Scroll offsets in content pixels, clamped by SetHorizontalOffset and SetVerticalOffset.
        /// </summary>
        private Point _offset;
        /// <summary>
        /// Note and group held by ScrollToNote until the generator has created containers;
        /// ItemContainerGenerator_StatusChanged clears both.
        /// </summary>
        private object _newSelectedItem;
        private object _groupNewSelectedItem;

        public CustomWrapPanel()
        {
            _offset = new Point(0, 0);

            IsThumbnailView = GetType() == typeof(CustomWrapPanel);

            RenderTransform = _trans;

            // Read before the shared zoom is applied, so it keeps the unzoomed size.
            _baseItemsSize = ChildSize;
            if (IsThumbnailView)
            {
                // A zoom already set by another panel is adopted; otherwise this panel's size
                // becomes the shared one.
                if (ZoomedChildSize.Width != 0)
                {
                    ChildSize = ZoomedChildSize;
                }
                else
                {
                    ZoomedChildSize = ChildSize;
                }

                // Only thumbnail panels recentre on resize.
                SizeChanged += CustomWrapPanel_SizeChanged;
            }

            PreviewMouseUp += CustomWrapPanel_PreviewMouseUp;
            PreviewKeyDown += CustomWrapPanel_PreviewKeyDown;

            PreviewMouseDown += CustomWrapPanel_PreviewMouseDown;
        }

        private void CustomWrapPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A left press without Shift records the pressed item's index as the anchor for later
            // Shift selection; with Shift held the existing anchor stays.
            if (e.LeftButton == MouseButtonState.Pressed && (Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift)
            {
                FlatGroupListCollectionView source = (FlatGroupListCollectionView)DataContext;
                if (source == null)
                {
                    return;
                }

                // GetItemIndex prefers a focused container over the pressed element's DataContext.
                int index = GetItemIndex(source, ((FrameworkElement)e.OriginalSource).DataContext);
                _firstShiftNoteIndex = index;
            }
        }

        private void CustomWrapPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetHorizontalScroll();
        }

        public void CustomWrapPanel_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Keys that ProcessKeyEvent acts on are marked handled; an exception is logged and
                // leaves the key unhandled.
                e.Handled = ProcessKeyEvent(e);
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private void CustomWrapPanel_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Releasing any mouse button drops a pending focus target in ListView.Tag, before
                // the button and mode checks.
                ListView.Tag = null;

                if (e.ChangedButton == MouseButton.Right)
                {
                    return;
                }

                if (!IsGroupMode())
                {
                    return;
                }

                FrameworkElement originSource = (FrameworkElement)e.OriginalSource;

                // In group mode a release of any button but the right one on an element bound to a
                // group toggles that group's collapse and re-measures.
                if (originSource.DataContext is CollectionViewGroup)
                {
                    CollectionViewGroup group = (CollectionViewGroup)originSource.DataContext;
                    bool isGroupCollapsed = FlatGroupListCollectionView.GetIsCollapsed(group, (ICollectionView) DataContext);
                    // The current flag is read for the group and view, while the new value is set
                    // on the clicked element.
                    FlatGroupListCollectionView.SetIsCollapsed(originSource, !isGroupCollapsed);
                    InvalidateMeasure();
                    e.Handled = true;
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        public bool ProcessKeyEvent(KeyEventArgs e)
        {
            // Left/Right, the vertical keys and Space are reported handled even when the handler
            // then does nothing, e.g. Left/Right in a non-thumbnail panel or Space without Ctrl.
            if (e.IsDown || e.IsToggled)
            {
                if (e.Key == Key.Right || e.Key == Key.Left)
                {
                    ProcessLeftRightKey(e.Key);
                    return true;
                }
                else if (e.Key == Key.Up || e.Key == Key.Down
                    || e.Key == Key.PageUp || e.Key == Key.PageDown
                    || e.Key == Key.Home || e.Key == Key.End)
                {
                    ProcessUpDownKey(e.Key);
                    return true;
                }
                else if (e.Key == Key.Space)
                {
                    ProcessSpaceKey();
                    return true;
                }
            }
            return false;
        }

        private void ProcessSpaceKey()
        {
            // Ctrl+Space toggles the focused item in the selection, but leaves it selected when it
            // is the only selected item, so the selection cannot become empty this way.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
            {
                return;
            }

            int count = ListView.Items.Count;
            ListViewItem container = null;
            // Scans containers by index for the focused one; unrealized indices give null and are
            // passed over.
            for (int i = 0; i < count; i++)
            {
                container = ListView.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                if (container != null)
                {
                    if (container.IsFocused)
                    {
                        break;
                    }
                }
            }

            if (container != null)
            {
                if (ListView.SelectedItems.Count == 1 && container.DataContext == ListView.SelectedItem)
                {
                    return;
                }

                if (ListView.SelectedItems.Contains(container.DataContext))
                {
                    ListView.SelectedItems.Remove(container.DataContext);
                }
                else
                {
                    ListView.SelectedItems.Add(container.DataContext);
                }
            }
        }

        /// <summary>
        /// Moves focus, and without modifiers the selection, to the neighbouring note in flat
        /// order, skipping headers and collapsed groups, and scrolls by one row when the move
        /// leaves the visible rows.
        /// </summary>
        private void ProcessLeftRightKey(Key key)
        {
            try
            {
                if (!IsThumbnailView)
                {
                    return;
                }

                bool isLeftArrow = (key == Key.Left);

                FlatGroupListCollectionView source = (FlatGroupListCollectionView)DataContext;
                int itemIndex = GetItemIndex(source);

                int count = ListView.Items.Count;
                // No move left from index 0 or right from the last index.
                if (isLeftArrow && itemIndex == 0)
                {
                    return;
                }

                if (!isLeftArrow && itemIndex + 1 >= count)
                {
                    return;
                }

                using (WrapItemsMatrix matrix = GetMatrix(itemIndex))
                {
                    // With one item per row, left and right act as up and down.
                    if (matrix.ChildrenPerRow == 1)
                    {
                        if (isLeftArrow)
                        {
                            ProcessUpDownKey(Key.Up);
                        }
                        else
                        {
                            ProcessUpDownKey(Key.Down);
                        }
                        return;
                    }

                    WrapItemsRow mainRow = matrix.GetRow(matrix.CurrentRowIndex);
                    if (mainRow.Count == 0)
                    {
                        return;
                    }

                    int curRowIdx = matrix.CurrentRowIndex;

                    // FindNextItem already passes over header and collapsed indices.
                    WrapItem item = matrix.FindNextItem(itemIndex, !isLeftArrow);

                    if (item == null)
                    {
                        return;
                    }


                    int nextIndex = item.Index;
                    int changeIndex = nextIndex;
                    WrapItemsRow newCRow = matrix.FindRow(nextIndex);

                    int newRowIndex = matrix.Matrix.IndexOf(newCRow);

                    // Steps past header and collapsed rows in the direction of travel, taking the
                    // last item of a row when moving left and the first when moving right.
                    while (newRowIndex > 0 && newRowIndex < matrix.RowsCount && matrix.IsGroupOrCollapsed(newRowIndex))
                    {
                        newRowIndex += isLeftArrow ? -1 : 1;
                        newCRow = matrix.GetRow(newRowIndex);
                        if (newCRow.Count > 0)
                        {
                            item = isLeftArrow ? newCRow[newCRow.Count - 1] : (WrapItem)newCRow[0];
                            changeIndex = item.Index;
                        }
                    }

                    bool isGroupOrCollapsed = matrix.IsGroupOrCollapsed(newRowIndex);
                    if ((newRowIndex == 0 && isGroupOrCollapsed) || (newRowIndex == matrix.RowsCount && isGroupOrCollapsed))
                    {
                        return;
                    }

                    bool isControl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
                    bool isShift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;


                    // No modifier: the target becomes the only selection and the Shift anchor is
                    // cleared. Shift: the starting item becomes the anchor if none is set. Ctrl
                    // alone moves focus without touching the selection.
                    if (!isControl && !isShift)
                    {
                        _firstShiftNoteIndex = -1;
                        ListView.SelectedIndex = changeIndex;
                    }
                    else if (isShift && _firstShiftNoteIndex == -1)
                    {
                        _firstShiftNoteIndex = itemIndex;
                    }

                    // If the target has no focusable container, selection and focus go back to the
                    // starting item.
                    FrameworkElement container = ListView.ItemContainerGenerator.ContainerFromIndex(changeIndex) as FrameworkElement;
                    if (container != null && container.Focusable)
                    {
                        FocusItem(container);
                    }
                    else
                    {
                        ListView.SelectedIndex = itemIndex;
                        FrameworkElement f = ListView.ItemContainerGenerator.ContainerFromIndex(itemIndex) as FrameworkElement;
                        if (f != null && f.Focusable)
                        {
                            FocusItem(f);
                        }
                    }

                    // Staying in the same row needs no scrolling.
                    if (newRowIndex == curRowIdx)
                    {
                        FixMultiselection(item);
                        return;
                    }

                    // The scroll amount is one cell height, or a header height when the target row
                    // is a header or collapsed row.
                    double height = ChildSize.Height;

                    if (newCRow.IsGroupRow || newCRow.IsCollapsedGroup)
                    {
                        height = GroupHeaderSize.Height;
                    }

                    // Scrolls only when the row just past the target, in the direction of travel,
                    // is outside the visible rows.
                    if (!matrix.VisibleRows.Contains(matrix.GetRow(newRowIndex + (isLeftArrow ? -1 : 1))))
                    {
                        SetVerticalOffset(VerticalOffset + (isLeftArrow ? -height : height));
                        InvalidateVisual();
                    }

                    FixMultiselection(item);
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private void FixMultiselection(WrapItem nextWrapItem)
        {
            // In group mode with an anchor, selects every note from the anchor to the target
            // inclusive, clamped to the last item; SelectNotes leaves out headers in the span.
            if (IsGroupMode() && _firstShiftNoteIndex != -1)
            {
                int selectionStart = Math.Min(_firstShiftNoteIndex, nextWrapItem.Index);
                int selectionEnd = Math.Max(_firstShiftNoteIndex, nextWrapItem.Index);
                selectionEnd = Math.Min(selectionEnd, ItemsControl.Items.Count - 1);
                SelectNotes(selectionStart, selectionEnd);
            }
        }

        /// <summary>
        /// Flat index of the Shift selection anchor; -1 when none is set.
        /// </summary>
        private int _firstShiftNoteIndex = -1;

        /// <summary>
        /// Handles Up, Down, PageUp, PageDown, Home and End: picks a target row in the matrix,
        /// keeps the current column where it can, updates the selection as the modifiers require,
        /// and focuses the target or scrolls to it.
        /// </summary>
        private void ProcessUpDownKey(Key key)
        {

            // Home and PageUp count as upward moves; End and PageDown as downward.
            bool isUpArrow = (key == Key.Up || key == Key.PageUp || key == Key.Home);
            bool isControl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            bool isShift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

            if (ListView == null)
            {
                return;
            }

            FlatGroupListCollectionView source = (FlatGroupListCollectionView)DataContext;
            if (source == null)
            {
                return;
            }

            int startItemIndex = GetItemIndex(source);

            using (WrapItemsMatrix matrix = GetMatrix(startItemIndex))
            {
                if (matrix.RowsCount == 0)
                {
                    return;
                }

                WrapItemsRow curRow = matrix.CurrentRow;
                // At the top notes row only PageUp and Home act, selecting the row's first item
                // unless Ctrl is held and focusing it; Up does nothing there.
                if (isUpArrow && curRow == matrix.GetTopNotesRow())
                {
                    if (key == Key.PageUp || key == Key.Home)
                    {
                        int firstItemIndex = 0;
                        if (curRow.Count > 0)
                        {
                            firstItemIndex = curRow[0].Index;
                        }
                        if (!isControl)
                        {
                            ListView.SelectedIndex = firstItemIndex;
                        }
                        FocusItem(firstItemIndex);
                    }
                    return;
                }

                // At the bottom notes row only PageDown and End act, on the row's last item; the
                // selection stays when Ctrl or Shift is held.
                if (!isUpArrow && curRow == matrix.GetBottomNotesRow())
                {
                    if (key == Key.PageDown || key == Key.End)
                    {
                        int lastItemIndex = 0;
                        if (curRow.Count > 0)
                        {
                            lastItemIndex = curRow[curRow.Count - 1].Index;
                        }
                        if (!isControl && !isShift)
                        {
                            ListView.SelectedIndex = lastItemIndex;
                        }
                        FocusItem(lastItemIndex);
                    }
                    return;
                }

                int delta = 1;
                if (key == Key.PageUp || key == Key.PageDown)
                {
                    // PageUp and PageDown move by the visible note rows less one, e.g. 3 visible
                    // rows move 2; with none visible the delta is clamped to 0 below.
                    delta = matrix.VisibleRows.Count(r => !r.IsGroupRow && !r.IsCollapsedGroup) - 1;
                }
                if (key == Key.Home || key == Key.End)
                {
                    // Home and End move by the whole row count; the index is clamped at 0 below
                    // and GetRow clamps it at the top.
                    delta = matrix.Matrix.Count - 1;
                }

                if (delta < 0)
                {
                    delta = 0;
                }

                // The scroll distance starts as the cells moved over; each skipped header or
                // collapsed row adds a header height.
                double height = ChildSize.Height*delta;

                int newRowLocation = isUpArrow ? -1 : 1;

                int rowIndex = matrix.CurrentRowIndex + delta*newRowLocation;

                // Skips header and collapsed rows in the direction of travel.
                while (rowIndex >= 0 && rowIndex < matrix.RowsCount && matrix.IsGroupOrCollapsed(rowIndex))
                {
                    rowIndex += newRowLocation;
                    height += GroupHeaderSize.Height;
                }

                if (rowIndex < 0)
                {
                    rowIndex = 0;
                }

                WrapItemsRow row = matrix.GetRow(rowIndex);
                if (row.IsGroupRow || row.IsCollapsedGroup)
                {
                    // Running into a header at an edge, the search turns inward to the nearest
                    // notes row, taking back the header heights it passes.
                    if (rowIndex == 0 && newRowLocation == -1)
                    {
                        while (rowIndex < matrix.RowsCount && matrix.IsGroupOrCollapsed(rowIndex))
                        {
                            rowIndex ++;
                            height -= GroupHeaderSize.Height;

                        }
                    }
                    else if (rowIndex == matrix.RowsCount - 1 && newRowLocation == 1)
                    {
                        while (rowIndex >= 0 && matrix.IsGroupOrCollapsed(rowIndex))
                        {
                            rowIndex--;
                            height += GroupHeaderSize.Height;
                        }
                    }

                    if (rowIndex < 0)
                    {
                        rowIndex = 0;
                    }
                    row = matrix.GetRow(rowIndex);
                }


                // No notes row was found, so nothing moves.
                if (row.IsGroupRow || row.IsCollapsedGroup)
                {
                    return;
                }

                // Column of the current item in its row, or -1 if it is not there.
                int column = -1;

                var oldCurRow = matrix.Matrix[matrix.CurrentRowIndex];
                for (int i = 0; i < oldCurRow.Count; i++)
                {
                    if (oldCurRow[i] != null && oldCurRow[i].Index == matrix.CurrentItemIndex)
                    {
                        column = i;
                        break;
                    }
                }

                WrapItem item = null;
                if (row.Count > 0)
                {
                    if (key == Key.Home)
                    {
                        item = row[0];
                    }
                    else if (key == Key.End || key == Key.PageDown && rowIndex > matrix.Matrix.Count - 1)
                    {
                        item = row[row.Count - 1];
                    }
                    else if (column < 0 || row.Count <= column)
                    {
                        // The column does not exist in the target row, e.g. a short last row:
                        // moving down onto the bottom notes row takes its last item, otherwise the
                        // first.
                        if ((key == Key.Down || key == Key.PageDown) && row == matrix.GetBottomNotesRow())
                        {
                            item = row[row.Count - 1];
                        }
                        else
                        {
                            item = row[0];
                        }
                    }
                    else
                    {
                        item = row[column];
                    }

                    int curIndex = item.Index;
                    // Without modifiers the target becomes the selection and the new anchor; with
                    // Shift the selection spans from the anchor, or from the starting item when
                    // none is set, to the target.
                    if (!isControl && !isShift)
                    {
                        _firstShiftNoteIndex = curIndex;
                        ListView.SelectedItem = item.Note;
                    }
                    else if (isShift)
                    {
                        if (_firstShiftNoteIndex == -1)
                        {
                            _firstShiftNoteIndex = startItemIndex;
                        }
                        int selectionStart = Math.Min(_firstShiftNoteIndex, item.Index);
                        int selectionEnd = Math.Max(_firstShiftNoteIndex, item.Index);
                        selectionEnd = Math.Min(selectionEnd, ItemsControl.Items.Count - 1);
                        SelectNotes(selectionStart, selectionEnd);
                    }
                }

                int nextRowIndex = rowIndex;
                if (nextRowIndex < 0)
                {
                    nextRowIndex = 0;
                }

                if (nextRowIndex >= matrix.RowsCount)
                {
                    nextRowIndex = matrix.RowsCount - 1;
                }

                WrapItemsRow nextRow = matrix.GetRow(nextRowIndex);

                if (item != null)
                {
                    FocusItem(item.Index);
                }

                // When the target row is not visible or is the first or last row, the note is
                // parked in ListView.Tag for MeasureInternal2 to focus once realized, and the view
                // scrolls by the computed height; otherwise the visible container is focused
                // directly.
                if (!matrix.VisibleRows.Contains(nextRow) || nextRowIndex == 0 || nextRowIndex == matrix.RowsCount - 1)
                {
                    if (item != null)
                    {
                        ListView.Tag = item.Note;
                    }
                    SetVerticalOffset(VerticalOffset + (isUpArrow ? -height : height));
                    InvalidateVisual();
                }
                else if (item != null)
                {
                    FrameworkElement element = ListView.ItemContainerGenerator.ContainerFromIndex(item.Index) as ListViewItem;

                    if (element != null && element.Focusable)
                    {
                        element.Focus();
                    }
                }
            }
        }

        private bool FocusItem(int index)
        {
            // Focuses the container at index only if it is realized and focusable; returns false
            // otherwise.
            ListViewItem element = ListView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;

            if (element != null && element.Focusable)
            {
                List<Note> tempSelectedNotes = null;
                bool isGroup = IsGroupMode();

                try
                {
                    // In group mode with an anchor, the selection is copied before Focus and
                    // reapplied in finally, so afterwards the selection equals the copy whatever
                    // Focus did to it; in any other case the copy is null and nothing is
                    // reapplied.
                    if (isGroup && _firstShiftNoteIndex != -1)
                    {
                        tempSelectedNotes = new List<Note>();
                        foreach (Note t in ListView.SelectedItems)
                        {
                            tempSelectedNotes.Add(t);
                        }
                    }
                    element.Focus();
                }
                catch (InvalidOperationException)
                {
                    // Control is child of an inactive document or child of a non-active (top level) window
                }
                finally
                {
                    SelectNotes(tempSelectedNotes);
                }

                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Same as the index overload, for an element already in hand.
        /// </summary>
        private bool FocusItem(UIElement element)
        {
            if (element != null && element.Focusable)
            {
                List<Note> tempSelectedNotes = null;
                bool isGroup = IsGroupMode();

                try
                {
                    if (isGroup && _firstShiftNoteIndex != -1)
                    {
                        tempSelectedNotes = new List<Note>();
                        foreach (Note t in ListView.SelectedItems)
                        {
                            tempSelectedNotes.Add(t);
                        }
                    }
                    element.Focus();
                }
                catch (InvalidOperationException)
                {
                    // Control is child of an inactive document or child of a non-active (top level) window
                }
                finally
                {
                    SelectNotes(tempSelectedNotes);
                }

                return true;
            }

            return false;
        }

        private void SelectNotes(int selectionStart, int selectionEnd)
        {
            // Collects the Note items in the inclusive owner index range, skipping anything else
            // such as group entries, then selects exactly those.
            List<Note> notes = new List<Note>();
            for (int j = selectionStart; j <= selectionEnd; j++)
            {
                object item = ItemsControl.Items.GetItemAt(j);
                if (item is Note)
                {
                    notes.Add((Note)item);
                }
            }
            SelectNotes(notes);
        }

        private void SelectNotes(List<Note> notes)
        {
            try
            {
                // Null does nothing. A CustomListView selects through its own method; any other
                // ListView has its selection cleared and then each note added.
                if (notes != null)
                {
                    if (ListView is CustomListView)
                    {
                        CustomListView listView = (CustomListView) ListView;
                        listView.SelectOnlySpecificNotes(notes);
                    }
                    else
                    {
                        ListView.SelectedItems.Clear();
                        foreach (var note in notes)
                        {
                            ListView.SelectedItems.Add(note);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        /// <summary>
        /// Resolves the current item's index: the first realized container with focus or keyboard
        /// focus inside it wins, then the first whose DataContext is item, then the index of
        /// ListView.SelectedItem; 0 when the selected item is neither a note nor a group.
        /// </summary>
        private int GetItemIndex(FlatGroupListCollectionView source, object item)
        {
            int result = 0;

            int itemsCount = ListView.Items.Count;
            int itemIndex = -1;
            for (int i = 0; i < itemsCount; i++)
            {
                ListViewItem element = ListView.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;

                if (element != null)
                {
                    if (element.IsFocused || element.IsKeyboardFocusWithin)
                    {
                        return i;
                    }

                    if (itemIndex == -1 && element.DataContext == item)
                    {
                        itemIndex = i;
                    }
                }
            }

            if (itemIndex != -1)
            {
                return itemIndex;
            }

            object selectedItem = ListView.SelectedItem;

            if (selectedItem is Note)
            {
                Note note = (Note)selectedItem;

                result = GetNoteItemIndex(source, note);
            }

            if (selectedItem is CollectionViewGroup)
            {
                CollectionViewGroup group = (CollectionViewGroup)selectedItem;

                result = GetGroupItemIndex(source, group);
            }

            return result;
        }

        private int GetItemIndex(FlatGroupListCollectionView source)
        {
            return GetItemIndex(source, ListView.SelectedItem);
        }

        private static int GetGroupItemIndex(FlatGroupListCollectionView view, CollectionViewGroup viewGroup)
        {
            // Flat index of a group's header: each group takes one index and then its ItemCount,
            // so with groups of 3 and 2 items the headers are 0 and 4; -1 when not found or on
            // null.
            if (viewGroup == null || view == null)
            {
                return -1;
            }

            int index = -1;
            foreach (CollectionViewGroup row in view.BaseGroups)
            {
                index++;

                if (row == viewGroup)
                {
                    return index;
                }

                index += row.ItemCount;
            }

            return -1;
        }

        /// <summary>
        /// Flat index of a note; without groups it is the view's own index. In group mode collapsed
        /// groups are passed over without being searched.
        /// </summary>
        private int GetNoteItemIndex(FlatGroupListCollectionView view, Note note)
        {
            if (note == null || view == null)
            {
                return -1;
            }

            if (view.BaseGroups == null)
            {
                return view.IndexOf(note);
            }


            int index = -1;
            foreach (CollectionViewGroup row in view.BaseGroups)
            {
                index++;
                if (IsGroupCollapsed(row, view))
                {
                    index += row.ItemCount;
                    continue;
                }

                int rowIndex = row.Items.IndexOf(note);
                if (rowIndex == -1)
                {
                    index += row.ItemCount;
                }
                else
                {
                    // Example: groups of 3 and 2 notes, second note of the second group: 0, then
                    // 3, then 4, then 4 + 1 + 1 = 6.
                    index += rowIndex + 1;
                    break;
                }
            }

            return index;
        }

        protected virtual int CalculateChildrenPerRow(Size availableSize)
        {
            // Whole cells that fit the width, at least 1, e.g. 1000 / 230 gives 4; an infinite
            // width gives the realized child count.
            int childrenPerRow = double.IsInfinity(availableSize.Width) ? Children.Count : Math.Max(1, (int)Math.Floor(availableSize.Width / ChildSize.Width));
            return childrenPerRow;
        }

        /// <summary>
        /// Scrolls so note's row is at the top. In group mode a note in a collapsed group first has
        /// that group expanded; if the group's header container is not generated yet, the request
        /// is held until generation completes and meanwhile the view scrolls to the header.
        /// </summary>
        public virtual void ScrollToNote(Note note)
        {
            if(IsGroupMode())
            {
                FlatGroupListCollectionView source = (FlatGroupListCollectionView) DataContext;

                foreach (CollectionViewGroup group in source.BaseGroups)
                {
                    if (group.Items.Contains(note))
                    {
                        if (!IsGroupCollapsed(group, source))
                        {
                            break;
                        }
                        FrameworkElement element = (FrameworkElement)ListView.ItemContainerGenerator.ContainerFromItem(group);

                        if (element != null)
                        {
                            FlatGroupListCollectionView.SetIsCollapsed(element, false);
                            InvalidateMeasure();
                            break;
                        }

                        // means item generator generating elements yet...
                        _newSelectedItem = note;
                        _groupNewSelectedItem = group;
                        // Unsubscribing first keeps repeated calls from attaching the handler more
                        // than once.
                        ListView.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                        ListView.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
                        double offset = GetItemOffset(group);
                        SetVerticalOffset(offset);
                        return;
                    }
                }
            }

            SetVerticalOffset(GetItemOffset(note));
        }

        private void ItemContainerGenerator_StatusChanged(Object sender, EventArgs e)
        {
            // Acts once containers are generated: unsubscribes, expands the held group and scrolls
            // to the held note. When that means scrolling down to a non-zero offset, the target is
            // moved up by one cell height.
            if (ListView.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                try
                {
                    ListView.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;

                    if (_newSelectedItem != null && _groupNewSelectedItem != null)
                    {
                        FrameworkElement element = (FrameworkElement)ListView.ItemContainerGenerator.ContainerFromItem(_groupNewSelectedItem);

                        if (element != null)
                        {
                            FlatGroupListCollectionView.SetIsCollapsed(element, false);
                            InvalidateMeasure();
                            
                            double offset = GetItemOffset(_newSelectedItem);
                            if (VerticalOffset < offset && offset != 0)
                            {
                                offset -= ChildSize.Height;
                            }
                            SetVerticalOffset(offset);
                        }
                    }
                }
                finally
                {
                    // Pending items are cleared even if expanding or scrolling throws.
                    _newSelectedItem = _groupNewSelectedItem = null;
                }
            }
        }

        /// <summary>
        /// Only an element whose DataContext is a Note counts as a note; everything else is sized
        /// and laid out as a header.
        /// </summary>
        private static bool IsNoteItem(UIElement element)
        {
            if (element == null)
            {
                return false;
            }

            FrameworkElement frameworkElement = (FrameworkElement)element;

            if (frameworkElement.DataContext != null && frameworkElement.DataContext is Note)
            {
                return true;
            }

            return false;
        }

        private Size GetChildSize(UIElement element)
        {
            if (IsNoteItem(element))
            {
                return ChildSize;
            }

            return GroupHeaderSize;
        }

        public bool IsGroupMode()
        {
            // Grouping is on when DataContext is a FlatGroupListCollectionView whose BaseGroups is
            // set; the cast requires DataContext to be null or of that type.
            FlatGroupListCollectionView source = (FlatGroupListCollectionView)DataContext;

            return source != null && source.BaseGroups != null;
        }

        private static bool IsGroupCollapsed(CollectionViewGroup group, ICollectionView source)
        {
            return FlatGroupListCollectionView.GetIsCollapsed(group, source);
        }

        #region IScrollInfo

        private ScrollViewer _owner;
        /// <summary>
        /// The ScrollViewer hosting this IScrollInfo; it is notified through InvalidateScrollInfo
        /// whenever the extent, viewport or offset changes.
        /// </summary>
        public ScrollViewer ScrollOwner { get { return _owner; } set { _owner = value; } }

        public bool CanHorizontallyScroll { get; set; }
        public bool CanVerticallyScroll { get; set; }

        /// <summary>
        /// Infinite values are reported as 0.
        /// </summary>
        public double HorizontalOffset { get { return GetNonInfinity(_offset.X, 0); } }
        public double VerticalOffset { get { return GetNonInfinity(_offset.Y, 0); } }

        public double ExtentHeight { get { return GetNonInfinity(_extent.Height, 0); } }
        public double ExtentWidth { get { return GetNonInfinity(_extent.Width, 0); } }
        public double ViewportHeight { get { return _viewport.Height; } }
        public double ViewportWidth { get { return _viewport.Width; } }

        private ListView _parent = null;
        /// <summary>
        /// Found by walking up the visual tree on first use and cached; while none is found the
        /// lookup repeats on each access.
        /// </summary>
        public ListView ListView
        {
            get
            {
                if (_parent == null)
                {
                    _parent = VisualTreeUtils.GetParent<ListView>(this);
                }

                return _parent;
            }
        }

        public void LineUp()
        {
            // Line scrolling moves one cell height.
            SetVerticalOffset(VerticalOffset - ChildSize.Height);
        }

        public void LineDown()
        {
            SetVerticalOffset(VerticalOffset + ChildSize.Height);
        }

        public void MouseWheelUp()
        {
            WheelZoom(-WinF.SystemInformation.MouseWheelScrollLines);
        }

        public void MouseWheelDown()
        {
            WheelZoom(WinF.SystemInformation.MouseWheelScrollLines);
        }

        private void WheelZoom(int lines)
        {
            // Ctrl with the wheel over a thumbnail panel asks subscribers to change the zoom
            // instead of scrolling; without a subscriber it scrolls. Scrolling moves lines x cell
            // height, e.g. 3 x 270 = 810.
            if (IsThumbnailView && WinAPI.IsKeyPushedDown(WinF.Keys.ControlKey))
            {
                if(ShouldChangeThumbnailsZoom != null)
                {
                    ShouldChangeThumbnailsZoom(lines);
                    return;
                }
            }

            SetVerticalOffset(VerticalOffset + ChildSize.Height * lines);
        }

        public void LineLeft()
        {
            SetHorizontalOffset(HorizontalOffset - Offset);
        }

        public void LineRight()
        {
            SetHorizontalOffset(HorizontalOffset + Offset);
        }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            // Returns an empty rectangle and leaves the offsets unchanged.
            return new Rect();
        }

        public void MouseWheelLeft()
        {
            SetHorizontalOffset(HorizontalOffset - Offset);
        }

        public void MouseWheelRight()
        {
            SetHorizontalOffset(HorizontalOffset + Offset);
        }

        public void PageLeft()
        {
            SetHorizontalOffset(HorizontalOffset - _viewport.Width);
        }

        public void PageRight()
        {
            SetHorizontalOffset(HorizontalOffset + _viewport.Width);
        }

        public void SetHorizontalOffset(double offset)
        {
            // Clamps to 0 through extent - viewport, and to 0 when the content fits; only an
            // actual change moves the translation, notifies the owner and re-measures.
            if (offset < 0 || _viewport.Width >= _extent.Width)
            {
                offset = 0;
            }
            else
            {
                if (offset + _viewport.Width >= _extent.Width)
                {
                    offset = _extent.Width - _viewport.Width;
                }
            }
            if (_offset.X != offset)
            {
                _offset.X = offset;
                _trans.X = -_offset.X;

                if (_owner != null)
                {
                    _owner.InvalidateScrollInfo();
                }

                InvalidateMeasure();
            }
        }

        public override void PageDown()
        {
            try
            {
                // Pages by one viewport height; failures are logged.
                SetVerticalOffset(VerticalOffset + _viewport.Height);
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        public override void PageUp()
        {
            try
            {
                SetVerticalOffset(VerticalOffset - _viewport.Height);
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        public void SetVerticalOffset(double offset)
        {
            // Clamps to 0 through extent - viewport, e.g. extent 810, viewport 600 and a request
            // of 500 give 210; content that fits gives 0. A change re-measures so newly visible
            // items are realized.
            if (offset < 0 || _viewport.Height >= _extent.Height)
            {
                offset = 0;
            }
            else
            {
                if (offset + _viewport.Height > _extent.Height)
                {
                    offset = _extent.Height - _viewport.Height;
                }
            }

            if (offset < 0)
            {
                offset = 0;
            }

            if (_offset.Y != offset)
            {
                _offset.Y = GetNonInfinity(offset, 0);
                _trans.Y = -_offset.Y;

                if (_owner != null)
                {
                    _owner.InvalidateScrollInfo();
                }

                InvalidateMeasure();
            }
        }

        private double GetNonInfinity(double value, double def)
        {
            // Replaces positive or negative infinity with def; NaN passes through unchanged.
            if (!Double.IsInfinity(value))
            {
                return value;
            }
            return def;
        }

        /// <summary>
        /// Recomputes the extent from the available size and item count and keeps the vertical
        /// offset inside it; the scroll owner is notified when the extent or viewport changes.
        /// </summary>
        private void UpdateScrollInfo(Size availableSize)
        {
            ItemsControl parent = ItemsControl.GetItemsOwner(this);
            int totalItemsCount = (parent.HasItems) ? parent.Items.Count : 0;

            Size extent = CalculateExtent(availableSize, totalItemsCount);
            // An offset past the new extent is pulled back to the extent height first.
            if (_offset.Y > extent.Height)
            {
                _offset.Y = GetNonInfinity(extent.Height, 0);
            }

            if (extent != _extent)
            {
                _extent = extent;

                if (_owner != null)
                {
                    _owner.InvalidateScrollInfo();
                }

                // With no items the extent is empty and the viewport is left as it was.
                if (extent.IsEmpty)
                {
                    return;
                }
            }

            if (availableSize != _viewport)
            {
                _viewport = availableSize;

                if (_owner != null)
                {
                    _owner.InvalidateScrollInfo();
                }
            }

            // The offset may not leave space below the content: extent 810, viewport 600 and
            // offset 400 give 210.
            double newOffsetHeight = extent.Height - _viewport.Height;

            if (!Double.IsInfinity(extent.Height) && !Double.IsInfinity(_viewport.Height) && newOffsetHeight < _offset.Y)
            {
                double val = GetNonInfinity(newOffsetHeight, 0);
                _offset.Y = val < 0 ? 0 : val;
            }

            // Keeps the render translation equal to the clamped offset.
            if (_trans.Y != -_offset.Y)
            {
                _trans.Y = -_offset.Y;
            }
        }
        #endregion
        #region Fields

        /// <summary>
        /// Content size reported through ExtentWidth and ExtentHeight; only UpdateScrollInfo sets
        /// it.
        /// </summary>
        private Size _extent = new Size(0, 0);
        /// <summary>
        /// Size last stored by UpdateScrollInfo and used as the visible window by the range, offset
        /// and clamping code.
        /// </summary>
        private Size _viewport = new Size(0, 0);

        #endregion

        public void RefreshThumbnails(int uid, bool renew)
        {
            // A uid of 0 refreshes the thumbnail of every realized child; any other uid refreshes
            // only the first thumbnail whose note has that uid and then stops.
            if (Children != null)
            {
                foreach (UIElement element in Children)
                {
                    ThumbnailImage thumbnail = VisualTreeUtils.FindVisualChild<ThumbnailImage>(element);
                    if (thumbnail != null)
                    {
                        Note note = thumbnail.Note;
                        if (uid == 0 || (note != null && note.Uid == uid))
                        {
                            thumbnail.AdjustThumbnail(renew);
                            if (uid != 0)
                                break;
                        }
                    }
                }

            }
        }
    }
}
