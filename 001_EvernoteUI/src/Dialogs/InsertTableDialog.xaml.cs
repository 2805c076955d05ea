/*
 * Window that asks for a new table's rows, columns and width; AppCommands.InsertTable reads them
 * from its controller once the dialog returns true.
 */
using Evernote.UI.UIControllers;

namespace Evernote.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for InsertTableDialog.xaml
	/// </summary>
	public partial class InsertTableDialog
	{
		public InsertTableController Controller { get; private set; }

		public InsertTableDialog()
		{
			InitializeComponent();
			new BaseWindowDecorator(this).DecoreateWindow();
			Title = Properties.Resources.InsertTableDialog_Title;
			// AppCommands.InsertTable sets this controller's NoteId before showing the dialog.
			Controller = new InsertTableController(this);
		}
	}
}
