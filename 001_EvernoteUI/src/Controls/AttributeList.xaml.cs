using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Evernote.Core.Entities;
using Evernote.Core.Helpers;
using Evernote.UI.UIControllers;
using Evernote.UI.Utils;

namespace Evernote.UI.Controls
{
    public partial class AttributeList : IFocusablePane
    {
        public HashSet<int> ExpandedAttributes { get; set; }

        public IListHelper<Attribute> Attributes
        {
            get => (IListHelper<Attribute>)lstAttributes.ItemsSource;
            set => lstAttributes.ItemsSource = value;
        }

        public AttributeList()
        {
            ExpandedAttributes = new HashSet<int>();
	        this.InitializeComponent();

			// The controller is skipped in the designer, so design-time rendering never runs
			// controller logic.
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				new AttributeListController(this);
			}
		}

	    #region IFocusablePane implementation

	    /// <summary>
	    /// Setting false does nothing; focus is only ever requested, never released from here.
	    /// </summary>
	    public bool HasFocus
        {
            get => IsFocused;
            set
            {
                if (value)
                    Focus();
            }
        }

        #endregion
    }
}
