/*
 * Code-behind for the hot-key options page; its handler stops the Copy, Cut and Paste commands
 * from running on the print-screen text box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Evernote.UI.Controls.Options
{
    /// <summary>
    /// Interaction logic for HotKeys.xaml
    /// </summary>
    public partial class HotKeys : UserControl
    {
        public HotKeys()
        {
            InitializeComponent();
        }

        private void tbPrintScreenOther_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            string command = ((RoutedUICommand) e.Command).Text;
            // Commands are matched by their Text; setting Handled in the preview phase keeps the
            // command from executing.
            if (command == "Copy" || command == "Cut" || command == "Paste")
            {
                e.Handled = true;
            }
        }
    }
}
