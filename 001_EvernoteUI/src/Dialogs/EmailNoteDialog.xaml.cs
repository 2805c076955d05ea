/*
 * Builds the window for emailing a note from its XAML, decorates it, takes its title from
 * resources, and passes itself to a new controller.
 */
using Evernote.UI.UIControllers;

namespace Evernote.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for EmailNoteDialog.xaml
	/// </summary>
	public partial class EmailNoteDialog
	{
		public EmailNoteDialogController Controller { get; private set; }

		public EmailNoteDialog()
		{
			InitializeComponent();
			new BaseWindowDecorator(this).DecoreateWindow();
			Title = Properties.Resources.EmailNoteDialog_Title;
			Controller = new EmailNoteDialogController(this);
		}
	}
}
