using System;
using System.Collections.Generic;
using System.Windows;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.Core.Helpers;
using Evernote.UI.UIControllers;
using Evernote.UI.Utils;

namespace Evernote.UI.Controls
{
    public partial class SavedSearchList : BaseControl, IItemList, IFocusablePane
    {
        public HashSet<int> ExpandedTags { get; set; }

		/// <summary>
		/// Resolved on each access through the base control rather than cached, so it reflects
		/// whatever controller registered itself.
		/// </summary>
		public SavedSearchListController Controller
		{
			get
			{
				return GetController<SavedSearchListController>();
			}
		}

		public IListHelper<SavedSearch> SavedSearches
        {
            get => (IListHelper<SavedSearch>)lstSavedSearches.ItemsSource;
            set => lstSavedSearches.ItemsSource = value;
        }

	    public event RoutedEventHandler MenuItemClick;

        public SavedSearchList()
        {
	        this.InitializeComponent();

			// The controller is created for its side effects and not stored here; the Controller
			// property finds it again.
			new SavedSearchListController(this);
		}

		#region UI

		/// <summary>
		/// Exceptions from subscribers are logged instead of escaping the menu click.
		/// </summary>
		private void ContextMenu_Click(object sender, RoutedEventArgs e)
        {
	        try
	        {
		        if (MenuItemClick != null)
		        {
					MenuItemClick(sender, e);
		        }
	        }
	        catch (Exception exc)
	        {
		        Common.Logging.Logger.Instance.Error(exc);
	        }
        }

		#endregion

		#region IFocusablePane implementation

		/// <summary>
		/// Setting false is ignored; only a true value moves focus to the list.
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
