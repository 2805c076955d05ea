using System.Windows;
using System.Windows.Controls;

namespace Evernote.UI.Controls.Options
{
    /// <summary>
    /// Логика взаимодействия для Spelling.xaml
    /// </summary>
    public partial class Spelling : UserControl
    {
        /// <summary>
        /// Only builds the language and spell-as-you-type controls from the markup.
        /// </summary>
        public Spelling()
        {
            InitializeComponent();
        }
    }
}
