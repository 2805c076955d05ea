/*
 * Extends GridView with two dependency properties, a NotesViewType defaulting to Grid and a
 * horizontal scroll bar visibility defaulting to Auto, so styles and bindings can set them on the
 * view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Evernote.UI.UIControllers;
using Evernote.Common.Logging;
using Evernote.Core;

namespace Evernote.UI.Controls
{
    public class CustomGridView : GridView
    {
        /// <summary>
        /// The registration field is private, so outside code reaches the value through the
        /// ViewType wrapper.
        /// </summary>
        private static readonly DependencyProperty ViewTypeProperty = DependencyProperty.Register("ViewType", typeof(NotesViewType), typeof(CustomGridView), new PropertyMetadata(NotesViewType.Grid));
        public NotesViewType ViewType
        {
            get
            {
                return (NotesViewType)this.GetValue(ViewTypeProperty);
            }
            set
            {
                this.SetValue(ViewTypeProperty, value);
            }
        }
        /// <summary>
        /// This class only stores the value; it does not apply it to any scroll viewer itself.
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty =
            DependencyProperty.Register("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(CustomGridView),
            new FrameworkPropertyMetadata(ScrollBarVisibility.Auto));

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); }
            set { SetValue(HorizontalScrollBarVisibilityProperty, value); }
        }

    }
}
