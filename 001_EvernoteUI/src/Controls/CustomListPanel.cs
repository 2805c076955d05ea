/*
 * Lays its children out as a single column of rows 57 units tall whose width follows the panel's
 * arranged width, by fixing the base panel's per-row count at one and resizing ChildSize before
 * each arrange.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Evernote.UI.Controls
{
    public class CustomListPanel : CustomWrapPanel
    {
        private bool? _firstArrange = true;
        public CustomListPanel()
        {
            ChildSize = new Size(Double.PositiveInfinity, 57);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (_firstArrange != null)
            {
                // Width comes from the arrange pass and height stays 57; the comparison skips the
                // assignment when nothing changed.
                Size newChildSize = new Size(finalSize.Width, ChildSize.Height);
                if (newChildSize != ChildSize)
                {
                    ChildSize = newChildSize;
                }
                _firstArrange = false;
            }
            return base.ArrangeOverride(finalSize);
        }

        protected override int CalculateChildrenPerRow(Size availableSize)
        {
            return 1;
        }
    }
}
