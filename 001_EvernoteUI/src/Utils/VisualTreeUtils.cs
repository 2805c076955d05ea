/*
 * Helpers for walking WPF element trees. Two searches go down the visual or logical tree,
 * depth-first, for the first descendant of a type. Two hit tests map a point to the element under
 * it or to that element's data context. GetParent walks upward to the first ancestor of a type.
 * The downward searches log any exception and return null instead of throwing.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Evernote.Common.Logging;

namespace Evernote.UI.Utils
{
    public static class VisualTreeUtils
    {
        /// <summary>
        /// Pre-order search: each child is tested before its own subtree, and obj itself is never
        /// tested, so the first match in child order wins.
        /// </summary>
        public static T FindVisualChild<T>(this DependencyObject obj)
            where T : DependencyObject
        {
            if (obj == null)
            {
                return null;
            }

            try
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                    if ((child != null) && (child is T))
                    {
                        return (T) child;
                    }

                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                    {
                        return childOfChild;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// Same search over the logical tree; children that are not DependencyObjects, such as
        /// plain strings, are skipped.
        /// </summary>
        public static T FindLogicalChild<T>(DependencyObject obj)
            where T : DependencyObject
        {
            if (obj == null)
            {
                return null;
            }

            try
            {
                foreach (object item in LogicalTreeHelper.GetChildren(obj))
                {
                    DependencyObject child = item as DependencyObject;
                    if ((child != null) && (child is T))
                    {
                        return (T) child;
                    }

                    // A child that is not a DependencyObject arrives here as null, and the
                    // recursive call returns null at once.
                    T childOfChild = FindLogicalChild<T>(child);
                    if (childOfChild != null)
                    {
                        return childOfChild;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// Hit-tests at a point in element's coordinates and reads the DataContext of the topmost
        /// visual hit. Because DataContext inherits down the tree, a text block inside an item
        /// template yields that item's data. Returns default(T) when nothing is hit, the hit is not
        /// a FrameworkElement, or the context is not a T.
        /// </summary>
        public static T GetItemDataContextAtLocation<T>(Point location, FrameworkElement element)
        {
            T data = default(T);
            HitTestResult hitTestResult = VisualTreeHelper.HitTest(element, location);
            if (hitTestResult != null && hitTestResult.VisualHit is FrameworkElement)
            {
                object dataContext = (hitTestResult.VisualHit as FrameworkElement).DataContext;
                if (dataContext is T)
                {
                    data = (T) dataContext;
                }
            }
            return data;
        }

        /// <summary>
        /// Same hit test, but returns the innermost hit element itself, not its item container, and
        /// only when its DataContext is a T.
        /// </summary>
        public static FrameworkElement GetItemAtLocation<T>(Point location, FrameworkElement element)
        {
            FrameworkElement item = null;
            HitTestResult hitTestResult = VisualTreeHelper.HitTest(element, location);
            if (hitTestResult != null && hitTestResult.VisualHit is FrameworkElement)
            {
                object dataContext = (hitTestResult.VisualHit as FrameworkElement).DataContext;
                if (dataContext is T)
                {
                    item = (FrameworkElement)hitTestResult.VisualHit;
                }
            }
            return item;
        }

        /// <summary>
        /// Walks upward until a parent is a T, without testing obj itself; the walk ends with null
        /// when a step finds no parent.
        /// </summary>
        public static T GetParent<T>(DependencyObject obj, bool isLogical, bool useFeProperties) where T : DependencyObject
        {
            if (obj == null)
            {
                return null;
            }

            DependencyObject parent = null;
            // With useFeProperties, Parent and then TemplatedParent are tried first at every step,
            // so the walk can leave a template for the control that owns it.
            if (useFeProperties && obj is FrameworkElement)
            {
                var fe = (FrameworkElement)obj;
                parent = fe.Parent ?? fe.TemplatedParent;
            }

            if (parent == null)
            {
                // Hyperlink is a content element rather than a Visual, so its own Parent is used;
                // other non-visual objects go to the logical tree, because
                // VisualTreeHelper.GetParent accepts only Visual and Visual3D.
                parent = (obj is Hyperlink)
                    ? ((Hyperlink) obj).Parent
                    : ((isLogical || !(obj is Visual || obj is System.Windows.Media.Media3D.Visual3D))
                        ? LogicalTreeHelper.GetParent(obj)
                        : VisualTreeHelper.GetParent(obj));
            }

            return (parent != null && parent is T)
                ? (T) parent
                : GetParent<T>(parent, isLogical, useFeProperties);
        }

        public static T GetParent<T>(DependencyObject obj, bool isLogical) where T : DependencyObject
        {
            return GetParent<T>(obj, isLogical, false);
        }

        /// <summary>
        /// Defaults to a visual-tree walk with no FrameworkElement shortcuts; for example,
        /// GetParent&lt;ListBoxItem&gt;(textBlock) climbs the visual parents up to the item
        /// container.
        /// </summary>
        public static T GetParent<T>(DependencyObject obj) where T : DependencyObject
        {
            return GetParent<T>(obj, false);
        }
    }
}
