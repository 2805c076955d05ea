/*
 * Gives group headers GroupStyle and alternates DefaultStyle and AlternateStyle across item
 * containers by their index in the owning ItemsControl.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Evernote.UI.Controls
{
    public class NoteViewStyleSelector : StyleSelector
    {
        public Style DefaultStyle { get; set; }
        public Style AlternateStyle { get; set; }
        public Style GroupStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is CollectionViewGroup)
            {
                return GroupStyle;
            }
            var parent = ItemsControl.ItemsControlFromItemContainer(container);
            if (parent != null)
            {
                // IndexFromContainer returns -1 for a container it did not generate, and -1 % 2 is
                // -1 in C#, so such a container gets AlternateStyle.
                int index = parent.ItemContainerGenerator.IndexFromContainer(container);

                var itemStyle = (index%2 == 0) ? DefaultStyle : AlternateStyle;
                return itemStyle;
            }
            return DefaultStyle;
        }
    }
}
