/*
 * Draws a small black triangle near the right edge of the adorned element, pointing up for
 * ascending sort and down for descending.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using System.Windows.Media;

namespace Evernote.UI.Controls
{
    /// <summary>
    /// 	Adorner used to indicate the sorting on a column.
    /// </summary>
    /// <see cref="http://msdn.microsoft.com/en-us/library/aa480886.aspx"/>
    class SortAdorner : Adorner
    {
        /// <summary>
        /// Each shape is a 10-by-5 triangle; the ascending one has its tip at the top.
        /// </summary>
        private static readonly Geometry _AscGeometry = Geometry.Parse("M 0,5 L 10,5 L 5,0 Z");
        private static readonly Geometry _DescGeometry = Geometry.Parse("M 0,0 L 10,0 L 5,5 Z");

        public ListSortDirection Direction { get; private set; }

        public SortAdorner(UIElement element, ListSortDirection dir) :
            base(element)
        {
            Direction = dir;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Elements narrower than 20 units get no arrow.
            if(AdornedElement.RenderSize.Width < 20)
                return;

            // Moves the origin so the arrow ends 5 units from the right and is vertically centred:
            // for 100 by 25 it spans x 85–95, y 10–15.
            drawingContext.PushTransform(
                new TranslateTransform(
                    AdornedElement.RenderSize.Width - 15,
                    (AdornedElement.RenderSize.Height - 5) / 2));
            drawingContext.DrawGeometry(Brushes.Black, null,
                Direction == ListSortDirection.Ascending ?
                    _AscGeometry : _DescGeometry);
            // Pop removes the translation so later drawing on this context isn't shifted.
            drawingContext.Pop();
        }
    }
}
