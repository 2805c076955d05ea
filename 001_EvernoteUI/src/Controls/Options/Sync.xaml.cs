using System.Windows;
using System.Windows.Controls;

namespace Evernote.UI.Controls.Options
{
    /// <summary>
    /// Логика взаимодействия для Sync.xaml
    /// </summary>
    public partial class Sync : UserControl
    {
        /// <summary>
        /// Only builds the auto-sync and last-sync controls from the markup.
        /// </summary>
        public Sync()
        {
            InitializeComponent();
        }
    }
}
