/*
 * Builds the OneNote import dialog: adds an ImportOneNoteControl to the control grid, applies
 * default decoration, sets the title, then creates the controller last, on the finished window.
 */
#region

using System.Windows;
using System.Windows.Controls;
using Evernote.UI.UIControllers;
using Evernote.UI.Controls;

#endregion

namespace Evernote.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for ImportOneNoteDialog.xaml
	/// </summary>
	public partial class ImportOneNoteDialog : ChromeDialog
	{
		#region Properties

		public ImportOneNoteDialogController Controller
		{
			get;
			private set;
		}

		#endregion

		#region Constructors

		public ImportOneNoteDialog()
		{
			InitializeComponent();
			Dialog.ControlGrid.Children.Add( new ImportOneNoteControl() );
			new BaseWindowDecorator( this ).DecoreateWindow();

			// Set after DecoreateWindow, so any title applied there is replaced; the help text
			// follows through its binding.
			Title = Properties.Resources.ImportOneNoteDialog_Title;
			Controller = new ImportOneNoteDialogController( this );
		}

		#endregion
	}
}
