using System.Windows.Controls;

namespace Evernote.UI.Controls.Options
{
    /// <summary>
    /// Interaction logic for General.xaml
    /// </summary>
    public partial class General : UserControl
    {
        /// <summary>
        /// Options page with no code-behind logic.
        /// </summary>
        public General()
        {
            InitializeComponent();
        }
    }
}
