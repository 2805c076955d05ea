using System.Windows;
using System.Windows.Controls;
using Evernote.Core.Entities;
using Attribute = Evernote.Core.Entities.Attribute;

namespace Evernote.UI.Controls
{
    public class AttributeStyleSelector : StyleSelector
    {
        public Style RootStyle { get; set; }

        public Style ItemStyle { get; set; }

        public Style HeaderStyle { get; set; }

        public Style ParentStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item != null)
            {
                // The cast throws for any item that is not an Attribute, so the list must hold
                // Attribute items only.
                Attribute treeNode = (Attribute) item;
                
                // Uid 0 marks the root node and wins over every other rule.
                if (treeNode.Uid == 0)
                    return RootStyle;
                
                // A node without a query is a grouping row: a header when it allows only one
                // selection, otherwise a parent.
                if (string.IsNullOrEmpty(treeNode.Query))
                {
                    if (treeNode.AllowOnlyOneItemsSelect)
                        return HeaderStyle;
                    
                    return ParentStyle;
                }

                return ItemStyle;
            }

            return base.SelectStyle(item, container);
        }
    }
}
