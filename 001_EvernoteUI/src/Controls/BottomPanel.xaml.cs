/*
 * Builds the bottom panel from its markup, then attaches a BottomPanelController, which is handed
 * the control after InitializeComponent has created its elements.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Evernote.Common;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Controls
{
    /// <summary>
    /// Interaction logic for BottomPanel.xaml
    /// </summary>
    public partial class BottomPanel : UserControl
    {
        public BottomPanel()
        {
            InitializeComponent();

            new BottomPanelController(this);
       }
    }
}
