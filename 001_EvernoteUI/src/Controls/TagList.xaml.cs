using System.ComponentModel;

namespace Evernote.UI.Controls
{
    /// <summary>
    /// The side panel's tags tree. Its controller is attached by ControllerMap when the control
    /// is initialized.
    /// </summary>
    public partial class TagList : SidePanelList
    {
        /// <summary>
        /// The view of the tags the tree shows.
        /// </summary>
        public ICollectionView Tags
        {
            get => (ICollectionView)lstTags.ItemsSource;
            set => lstTags.ItemsSource = value;
        }

        public TagList()
        {
            this.InitializeComponent();
        }
    }
}
