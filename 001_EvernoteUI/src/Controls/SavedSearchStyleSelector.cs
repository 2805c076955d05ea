using System.Windows;
using System.Windows.Controls;
using Evernote.Core.Entities;

namespace Evernote.UI.Controls
{
    public class SavedSearchStyleSelector : StyleSelector
    {
        public Style RootStyle { get; set; }

        public Style ItemStyle { get; set; }

        public Style EmptyStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item != null)
            {
                // Uid ranges decide the style: 1 and above is an item, exactly 0 is the root, and
                // any negative value is the empty placeholder.
                IUidProvider savedSearch = (IUidProvider) item;

                if (savedSearch.Uid >= 1)
                    return ItemStyle;

                if (savedSearch.Uid >= 0)
                    return RootStyle;
                
                return EmptyStyle;
            }

            return base.SelectStyle(item, container);
        }
    }
}
