/*
 * Code-behind for the options dialog. It decorates the window after loading its XAML, then creates
 * a controller that receives the dialog.
 */
using System.Windows;
using Evernote.UI.Controls.Options;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Dialogs
{
    public partial class OptionsDialog
    {
        public OptionsDialog()
        {
            InitializeComponent();
            var decorator = new BaseWindowDecorator(this);
            decorator.DecoreateWindow();
            Controller = new OptionsDialogController(this);
        }

        public OptionsDialogController Controller { get; private set; }
    }
}
