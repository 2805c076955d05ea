/*
 * Builds the due-date window from its XAML, applies the shared window decoration and a title from
 * resources, then attaches its controller.
 */
using Evernote.UI.UIControllers;

namespace Evernote.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for DueDateDialog.xaml
	/// </summary>
	public partial class DueDateDialog
	{
		public DueDateDialogController Controller { get; private set; }

		public DueDateDialog()
		{
			InitializeComponent();
			new BaseWindowDecorator(this).DecoreateWindow();
			Title = Properties.Resources.DueDateDialog_Title;
			Controller = new DueDateDialogController(this);
		}
	}
}
