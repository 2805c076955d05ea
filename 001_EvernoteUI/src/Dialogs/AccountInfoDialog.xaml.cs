/*
 * Code-behind for the account info window: it decorates the window through BaseWindowDecorator,
 * creates its controller, and raises the argument-less ContexMenuItemClick on every context menu
 * click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Evernote.Common.Logging;
using Evernote.UI.UIControllers;
using Evernote.UI.Utils;

namespace Evernote.UI.Dialogs
{
    public partial class AccountInfoDialog
    {
        #region Events

        public event Action ContexMenuItemClick;

        #endregion

        #region Properties

        public AccountInfoDialogController Controller { get; private set; }

        #endregion


        #region Constructors
 
        public AccountInfoDialog()
        {
            InitializeComponent();
            (new BaseWindowDecorator(this)).DecoreateWindow();
            // Created last, after the XAML is loaded and the window is decorated.
            Controller = new AccountInfoDialogController(this);
        }

        #endregion


        #region Private Methods

        private void ContextMenu_Click(object sender, RoutedEventArgs e)
        {
            // Unlike TrashPanel, a subscriber's exception is not caught here.
            if(ContexMenuItemClick != null)
                ContexMenuItemClick();
        }

        #endregion
    }
}
