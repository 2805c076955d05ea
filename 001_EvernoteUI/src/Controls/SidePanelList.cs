using System;
using System.Windows;
using Evernote.UI.Utils;

namespace Evernote.UI.Controls
{
    /// <summary>
    /// A side panel's tree of notebooks or tags: the clicks on its items' context menu reach the
    /// controller as MenuItemClick, with the menu as sender.
    /// </summary>
    public class SidePanelList : BaseControl, IItemList, IFocusablePane
    {
        public event RoutedEventHandler MenuItemClick;

        /// <summary>
        /// Exceptions from subscribers are logged instead of escaping the menu click.
        /// </summary>
        protected void ContextMenu_Click(object sender, RoutedEventArgs e)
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
