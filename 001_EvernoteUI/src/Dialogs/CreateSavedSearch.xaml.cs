/*
 * Dialog for creating a saved search: the grid is bound to a new SavedSearchName with an empty
 * name, and a controller is built around the dialog. The public Query field starts empty.
 */
#region

using System.Windows.Controls;
using Evernote.UI.Controllers;
using Evernote.Core.Helpers;

#endregion

namespace Evernote.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for CreateSavedSearch.xaml
	/// </summary>
	public partial class CreateSavedSearch : ChromeDialog
	{
		#region Fields

		public string Query = string.Empty;
		private readonly CreateSavedSearchController _createSavedSearchController;
		

		#endregion

		#region Properties

		public CreateSavedSearchController Controller
		{
			get { return _createSavedSearchController; }
		}

		#endregion

		#region Constructors

		public CreateSavedSearch()
		{
			InitializeComponent();
		    var ns = new SavedSearchName
                         {
                             Name = string.Empty
                         };
            grid.DataContext = ns;
			
			// Created after the DataContext is set, so the controller receives an already bound
			// dialog.
			_createSavedSearchController = new CreateSavedSearchController( this );
		}

		#endregion
	}

    /// <summary>
    /// Holds the entered name; an instance serves as the grid's DataContext.
    /// </summary>
    internal class SavedSearchName
    {
        public string Name { get; set; }
    }
}
