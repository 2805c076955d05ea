/*
 * Finds elements of requested types under a point in a WPF visual tree. Callers fill
 * ElementsToFind in priority order and then call HitTest. The filter callback collects matches
 * into Results during the tree walk, and Results is then sorted by the index of each element's
 * exact type in ElementsToFind.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Evernote.UI.Utils
{
    public class HitTestResultHelper
    {
        #region Constructor and instance members

        public HitTestResultHelper()
        {
            ElementsToFind = new List<System.Type>();
            Results = new List<UIElement>();
        }

        public List<System.Type> ElementsToFind { get; protected set; }
        public List<UIElement> Results { get; protected set; }

        /// <summary>
        /// Performs a hit test for the specified elements (in ElementsToFind) at the specified point
        /// </summary>
        /// <param name="element">Visual to perform the test</param>
        /// <param name="point">Point to test</param>
        public void HitTest(UIElement element, Point point)
        {
            // The point is tested as a 1x1 rectangle geometry.
            GeometryHitTestParameters hitTestParameters = new GeometryHitTestParameters(new RectangleGeometry(new Rect(point.X, point.Y, 1, 1)));
            VisualTreeHelper.HitTest(element, FilterCallback, ResultCallback, hitTestParameters);
            // Results is not cleared here, so matches accumulate across HitTest calls on the same
            // instance. Sorting uses the exact runtime type, so an element matched through a
            // subclass gets IndexOf -1 and sorts first.
            Results = Results.OrderBy(r => ElementsToFind.IndexOf(r.GetType())).ToList();
        }

        private HitTestResultBehavior ResultCallback(HitTestResult result)
        {
            // Stops the walk once an element of the first, highest-priority type has been
            // collected.
            if (ElementsToFind.Count == 0)
                return HitTestResultBehavior.Stop;
            if (Results.Find(r => ElementsToFind[0].IsInstanceOfType(r)) != null)
                return HitTestResultBehavior.Stop;
            return HitTestResultBehavior.Continue;
        }

        /// <summary>
        /// Each visited object is tested against every type in ElementsToFind. A match, or the
        /// VirtualizingStackPanel that VisualTreeUtils.GetParent returns for the object, is added
        /// to Results. A match on the first type returns Stop and ends the walk. Other matches go
        /// on scanning the remaining types, so one object can be added more than once.
        /// </summary>
        private HitTestFilterBehavior FilterCallback(DependencyObject potentialHitTestTarget)
        {
            if (ElementsToFind.Count == 0)
                return HitTestFilterBehavior.Stop;

            for (int i = 0; i < ElementsToFind.Count; i++)
            {
                System.Type elementToFind = ElementsToFind[i];
                if (elementToFind.IsInstanceOfType(potentialHitTestTarget))
                {
                    Results.Add(potentialHitTestTarget as UIElement);
                    if (i == 0)
                        return HitTestFilterBehavior.Stop;
                    continue;
                }

                UIElement parentElement = VisualTreeUtils.GetParent<System.Windows.Controls.VirtualizingStackPanel>(potentialHitTestTarget);
                if (parentElement != null)
                {
                    Results.Add(parentElement);
                    if (i == 0)
                        return HitTestFilterBehavior.Stop;
                    continue;
                }
            }
            return HitTestFilterBehavior.Continue;
        }

        #endregion
    }
}
