/*
 * Code-behind for the password prompt dialog. It creates its controller, places the window and
 * decorates it with Escape-to-close and manual startup placement, and sets a localized title.
 * Closing can be blocked through CanClose.
 */
using System.ComponentModel;
using System.Windows;
using Evernote.UI.Properties;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Dialogs
{
    public partial class ProvidePasswordDialog
    {
        public ProvidePasswordDialog()
        {
            InitializeComponent();

            // Closing is allowed by default, and the flag can be cleared later to block it.
            CanClose = true;

            Controller = new PasswordDialogController(this);
            var decorator = new BaseWindowDecorator(this) { AllowCloseOnEscape = true };
            BaseWindowDecorator.AdjustPositionAtStart(this);
            var opt = DecorationOptions.DefaultOptions;
            opt.WindowStartupLocation = WindowStartupLocation.Manual;
            decorator.DecoreateWindow(opt);
            Title = Properties.Resources.ProvidePassword_Title;
        }

        public PasswordDialogController Controller { get; private set; }
        public bool CanClose { get; set; }
        protected override void OnClosing(CancelEventArgs e)
        {
            // During controller shutdown the close always goes ahead. Otherwise it is cancelled
            // whenever CanClose is false.
            if (!Controller.IsShuttingDown)
            {
                e.Cancel = !CanClose;
            }
            base.OnClosing(e);
        }
    }
}
