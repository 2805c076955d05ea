/*
 * Lays out a Grid's visible children itself instead of leaving it to the standard Grid algorithm,
 * whenever the offered size is finite. Measuring first takes away the widths of children in fixed
 * columns. It then hands the leftover width to star-column and ShouldResize children bucket by
 * bucket, in ascending Priority order, each bucket splitting what is left evenly, and finally to
 * children with no priority. Arranging places children left to right by column index at the top
 * edge, giving star children an even share of the width the others leave. UseStandardArrange
 * switches both passes to a mode where a combo box width computed while measuring, kept in _width,
 * sizes non-star children while arranging, so measure must run before arrange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using Evernote.Common.Logging;

namespace Evernote.UI.Controls
{
    public class CustomGrid : Grid
    {
        /// <summary>
        /// Bucket key for star-column children that have neither Priority nor ShouldResize; that
        /// bucket is measured last, with whatever width the numbered buckets leave.
        /// </summary>
        private const int lowestPriority = -1;
        /// <summary>
        /// Width chosen for a CustomComboBox during a standard-mode measure, capped at a third of
        /// the remaining width. ArrangeOverride reuses it as the width of every non-star child in
        /// that mode, so it holds the value from the most recent such measure.
        /// </summary>
        private double _width;

        /// <summary>
        /// When true, star children are measured at two thirds of the remaining width and non-star
        /// ones at their column MinWidth, and arranging moves the offset per child instead of per
        /// column.
        /// </summary>
        public bool UseStandardArrange { get; set; }

        /// <summary>
        /// Dependency property to determine which column is the most important.
        /// </summary>
        public static readonly DependencyProperty PriorityProperty =
            DependencyProperty.RegisterAttached(
                "Priority",
                typeof(uint?),
                typeof(CustomGrid),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null)
            );

        public static uint? GetPriority(DependencyObject obj)
        {
            return (uint?)obj.GetValue(PriorityProperty);
        }

        public static void SetPriority(DependencyObject obj, uint? value)
        {
            obj.SetValue(PriorityProperty, value);
        }

        /// <summary>
        /// Dependency property to determine if a column needs to be resized to its minimum width.
        /// </summary>
        public static readonly DependencyProperty ShouldResizeProperty =
            DependencyProperty.RegisterAttached(
                "ShouldResize",
                typeof(bool),
                typeof(CustomGrid),
                new FrameworkPropertyMetadata(false)
            );

        public static bool GetShouldResize(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShouldResizeProperty);
        }

        public static void SetShouldResize(DependencyObject obj, bool value)
        {
            obj.SetValue(ShouldResizeProperty, value);
        }

        /// <summary>
        /// Returns the width left after taking the element's desired width, floored at zero: 300
        /// left and 120 desired gives 180, while 100 and 150 gives 0. The element must already be
        /// measured.
        /// </summary>
        private static double GetWidth(UIElement uiElement, Size availableSize, double enableWidth)
        {
            var width = uiElement.DesiredSize.Width;
            var result = enableWidth - width;

            return result >= 0 ? result : 0;
        }

        /// <summary>
        /// Maps a child to its bucket key: an explicit Priority is used as is, a child with only
        /// ShouldResize goes to 0, the first bucket measured, and any other child to -1.
        /// </summary>
        private static int GetReallyPriority(DependencyObject uiElement)
        {
            var priority = GetPriority(uiElement);

            if (priority != null)
            {
                return (int)priority.Value;
            }
            else if (GetShouldResize(uiElement))
            {
                return 0;
            }

            return lowestPriority;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if (Double.IsInfinity(availableSize.Height) || Double.IsInfinity(availableSize.Width) ||
                double.IsNaN(availableSize.Height) || double.IsNaN(availableSize.Width))
                return base.MeasureOverride(availableSize);

            try
            {
                var remainingSize = new Size(availableSize.Width, availableSize.Height);
                var priorityList = new Dictionary<int, List<UIElement>>();
                int maxPriority = lowestPriority;
                bool hasChildren = false;

                // Fixed-column children are measured with the full available size and use up width
                // at once; the others are only bucketed here, so they can be measured after all
                // fixed widths are known.
                foreach (UIElement uiElement in this.InternalChildren)
                {
                    if (uiElement.IsVisible)
                    {
                        hasChildren = true;
                        if (ColumnDefinitions[GetColumn(uiElement)].Width.IsStar || GetShouldResize(uiElement))
                        {
                            var priority = GetReallyPriority(uiElement);
                            if (priorityList.Count > 0 && priorityList.ContainsKey(priority))
                            {
                                priorityList[priority].Add(uiElement);
                            }
                            else
                            {
                                priorityList.Add(priority, new List<UIElement> { uiElement });
                            }

                            maxPriority = Math.Max(maxPriority, priority);
                        }
                        else
                        {
                            uiElement.Measure(availableSize);
                            remainingSize.Width = GetWidth(uiElement, availableSize, remainingSize.Width);
                        }
                    }
                }

                // With no visible child the standard Grid measure is used.
                if (!hasChildren)
                {
                    return base.MeasureOverride(availableSize);
                }

                // Buckets are visited from 0 upward, so lower Priority numbers get first claim on
                // the width. Each bucket's share is fixed before its children are measured: with
                // 500 left and two children, both are offered 250, even if the first then desires
                // 200 and leaves 300.
                for (int i = 0; i <= maxPriority; i++)
                {
                    if (priorityList.ContainsKey(i))
                    {
                        var uiElements = priorityList[i];
                        var starSize = new Size(remainingSize.Width / uiElements.Count, remainingSize.Height);

                        foreach (UIElement uiElement in uiElements)
                        {
                            if (uiElement != null)
                            {
                                Size s = starSize;
                                if (UseStandardArrange)
                                {
                                    var col = GetColumn(uiElement);
                                    double width = ColumnDefinitions[col].MinWidth;

                                    if (uiElement is CustomComboBox)
                                    {
                                        CustomComboBox comboBox = (CustomComboBox)uiElement;
                                        width = Math.Max(comboBox.PopupWidth, width);
                                        // A combo box asks for at least its popup width but never
                                        // more than a third of the remaining width: MinWidth 100,
                                        // PopupWidth 250 and 600 remaining gives 200.
                                        width = (width) > (double)remainingSize.Width / 3 ? remainingSize.Width / 3 : width;
                                        _width = width;
                                    }

                                    s = !ColumnDefinitions[GetColumn(uiElement)].Width.IsStar ? new Size(width, remainingSize.Height)
                                                : new Size(remainingSize.Width - remainingSize.Width / 3, remainingSize.Height);
                                }

                                uiElement.Measure(s);

                                // Only the non-standard mode shrinks the remaining width, so later
                                // buckets see what earlier ones left; in standard mode every
                                // bucket is offered the same width.
                                if (!UseStandardArrange)
                                {
                                    remainingSize.Width =
                                        GetWidth(uiElement, s, remainingSize.Width);
                                }
                            }
                        }
                    }
                }

                // Children without a priority share the final remainder evenly; if nothing remains
                // they are measured at zero width.
                if (priorityList.ContainsKey(lowestPriority))
                {
                    var uiElements = priorityList[lowestPriority];
                    var starSize = new Size(remainingSize.Width / uiElements.Count, remainingSize.Height);

                    foreach (UIElement uiElement in uiElements)
                    {
                        if (uiElement != null)
                            uiElement.Measure(starSize);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as one from a column index outside ColumnDefinitions, is
                // logged, and the full available size is still reported.
                Logger.Instance.Error(e);
            }

            return new Size(availableSize.Width, availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (Double.IsInfinity(finalSize.Height) || Double.IsInfinity(finalSize.Width) ||
                double.IsNaN(finalSize.Height) || double.IsNaN(finalSize.Width))
                return base.ArrangeOverride(finalSize);

            // Horizontal offset of the next child; rows are ignored and every child is placed at
            // the top.
            Double accumulatedWidth = 0;
            int numberOfStar = 0;
            Double remainingWidth = finalSize.Width;

            try
            {
                var uiElements = new SortedList<int, IList<UIElement>>();
                int maxColumn = 0;
                bool hasChildren = false;

                foreach (UIElement uiElement in this.InternalChildren)
                {
                    if (uiElement != null && uiElement.IsVisible)
                    {
                        hasChildren = true;
                        // A star child that desired no width is not counted as a star, so it takes
                        // no share of starWidth.
                        if (ColumnDefinitions[GetColumn(uiElement)].Width.IsStar && uiElement.DesiredSize.Width > 0)
                        {
                            numberOfStar++;
                        }
                        else
                        {
                            // In standard mode each non-star child is charged _width instead of
                            // its own desired width.
                            remainingWidth -= UseStandardArrange ? _width : uiElement.DesiredSize.Width;
                        }

                        var column = GetColumn(uiElement);
                        if (uiElements.ContainsKey(column))
                        {
                            uiElements[column].Add(uiElement);
                        }
                        else
                        {
                            uiElements.Add(column, new List<UIElement> { uiElement });
                        }

                        maxColumn = Math.Max(maxColumn, column);
                    }
                }

                if (!hasChildren)
                {
                    base.ArrangeOverride(finalSize);
                }

                // Width for each counted star child, or 0 when nothing remains or there is no star
                // child: 800 wide, with one fixed child desiring 150 and one star child, gives
                // 650.
                Double starWidth = (remainingWidth <= 0 || numberOfStar == 0) ? 0 : remainingWidth / numberOfStar;

                for (int i = 0; i <= maxColumn; i++)
                {
                    if (uiElements.ContainsKey(i))
                    {
                        var maxWidth = 0.0;
                        var isStar = false;

                        foreach (UIElement uiElement in uiElements[i])
                        {
                            if (uiElement != null)
                            {
                                isStar = ColumnDefinitions[GetColumn(uiElement)].Width.IsStar;
                                maxWidth = Math.Max(maxWidth, uiElement.DesiredSize.Width);
                                // Standard mode gives star children starWidth and the others
                                // _width; otherwise each child is arranged at its own desired
                                // width.
                                var uiElementWidth = UseStandardArrange ? isStar ? starWidth : _width : uiElement.DesiredSize.Width;

                                uiElement.Arrange(new Rect(accumulatedWidth, 0, uiElementWidth,
                                                            uiElement.DesiredSize.Height));

                                if (UseStandardArrange)
                                {
                                    accumulatedWidth += uiElementWidth;
                                }
                            }
                        }

                        // Otherwise the offset moves once per column, by the widest child, with
                        // star columns taking at least starWidth. Continuing the example, the
                        // fixed column moves it to 150, and the star column desiring 300 moves it
                        // by 650 to 800.
                        if (!UseStandardArrange)
                        {
                            accumulatedWidth += isStar ? (maxWidth < starWidth ? starWidth : maxWidth)
                                                        : maxWidth;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged, and finalSize is returned as if layout had succeeded.
                Logger.Instance.Error(e);
            }

            return finalSize;
        }
    }
}
