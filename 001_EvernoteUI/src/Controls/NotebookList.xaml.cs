using System.ComponentModel;

namespace Evernote.UI.Controls
{
    /// <summary>
    /// The side panel's notebooks tree. Its controller is attached by ControllerMap when the control
    /// is initialized.
    /// </summary>
    public partial class NotebookList : SidePanelList
    {
        /// <summary>
        /// The view of the notebooks the tree shows.
        /// </summary>
        public ICollectionView Notebooks
        {
            get => (ICollectionView)lstNotebooks.ItemsSource;
            set => lstNotebooks.ItemsSource = value;
        }

        public NotebookList()
        {
            this.InitializeComponent();
        }
    }
}
