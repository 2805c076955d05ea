/*
 * Options page for file import that re-raises its notebook combo box's Loaded event as
 * CmbNotebookListLoaded, passing the original sender and arguments.
 */
using System.Windows;
using System.Windows.Controls;
using Evernote.Core.Entities;

namespace Evernote.UI.Controls.Options
{
    /// <summary>
    /// Логика взаимодействия для FileImport.xaml
    /// </summary>
    public partial class FileImport : UserControl
    {
        public event RoutedEventHandler CmbNotebookListLoaded;

        public FileImport()
        {
            InitializeComponent();
        }

        private void CmbNotebookList_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (CmbNotebookListLoaded != null) CmbNotebookListLoaded(sender, e);

            var cmbNotebookList = sender as ComboBox;
            // Unsubscribing after the first call forwards the event once per combo box, even if it
            // loads again later.
            if (cmbNotebookList != null) cmbNotebookList.Loaded -= CmbNotebookList_OnLoaded;
        }
    }
}
