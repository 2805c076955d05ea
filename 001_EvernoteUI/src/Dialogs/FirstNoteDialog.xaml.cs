using Evernote.UI.UIControllers;

namespace Evernote.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for FirstNoteDialog.xaml: the hints shown beside the first note.
	/// </summary>
	public partial class FirstNoteDialog
	{
		public FirstNoteDialogController Controller { get; private set; }

		public FirstNoteDialog()
		{
			InitializeComponent();
			new BaseWindowDecorator(this).DecoreateWindow();
			Controller = new FirstNoteDialogController(this);
		}
	}
}
