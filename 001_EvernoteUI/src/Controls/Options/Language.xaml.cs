/*
 * Code-behind for the language options page; the constructor only loads its XAML content.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Evernote.UI.Utils;

namespace Evernote.UI.Controls.Options
{
    /// <summary>
    /// Interaction logic for Language.xaml
    /// </summary>
    public partial class Language : UserControl
    {
        public Language()
        {
            InitializeComponent();
        }
    }
}
