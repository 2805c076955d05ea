/*
 * Code-behind for the saved search properties window. After loading its XAML, it passes itself and
 * the given search object to a new controller.
 */
using System.Windows;
using Evernote.UI.Controllers;

namespace Evernote.UI.Dialogs
{
    public partial class SavedSearchProperties
    {
        public SavedSearchProperties(object search)
        {  
            InitializeComponent();
            PropertiesController = new SavedSearchPropertiesController(this, search);  
        }

        public SavedSearchPropertiesController PropertiesController { get; private set; }
    }
}
