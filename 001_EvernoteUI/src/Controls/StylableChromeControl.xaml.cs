using Evernote.UI.UIControllers;

namespace Evernote.UI.Controls
{
    /// <summary>
    /// Interaction logic for StylableChromeControl.xaml: the text-note editor with its formatting
    /// toolbar and find panel.
    /// </summary>
    public partial class StylableChromeControl
    {
        public StylableChromeController Controller { get; private set; }

        public StylableChromeControl()
        {
            InitializeComponent();

            // InitializeComponent has already assigned the named elements by the time the
            // controller receives this control.
            Controller = new StylableChromeController(this);
        }
    }
}
