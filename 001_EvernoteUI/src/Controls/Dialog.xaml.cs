using System.Windows;
using System.Windows.Controls;

namespace Evernote.UI.Controls
{
    /// <summary>
    /// Interaction logic for Dialog.xaml
    /// </summary>
    public partial class Dialog : UserControl
    {
        /// <summary>
        /// Back, next and cancel buttons sit in the bottom row.
        /// </summary>
        public Dialog()
        {
            InitializeComponent();
        }
    }
}
