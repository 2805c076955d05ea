/*
 * Code-behind for the trash panel, which hands itself to a new TrashPanelController and re-raises
 * its menu item clicks as MenuItemClick. An exception thrown by a subscriber is logged rather than
 * passed on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Evernote.Common.Logging;
using Evernote.UI.Controls.CustomTreeView;
using Evernote.UI.UIControllers;
using Evernote.UI.Utils;

namespace Evernote.UI.Controls
{
    public partial class TrashPanel : IItemList, IFocusablePane
    {
        #region Events

        public event RoutedEventHandler MenuItemClick;

        #endregion


        #region IItemList

        public TrashPanelController Controller { get; private set; }

        #endregion


        #region IFocusablePane

        public bool HasFocus
        {
            get
            {
                // Reports IsFocused for the panel element itself, not for elements inside it.
                return IsFocused;
            }
            set
            {
                // Setting false does nothing; only true acts, by requesting focus.
                if (value)
                    Focus();
            }
        }

        #endregion


        #region Constructors

        public TrashPanel()
        {
            InitializeComponent();
            // Created after InitializeComponent, so the controller sees the named XAML elements
            // already built.
            Controller = new TrashPanelController(this); 
        }
        
        #endregion


        #region Private Methods

        private void MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MenuItemClick != null)
                    MenuItemClick(sender, e);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }       

        #endregion        
    }
}
