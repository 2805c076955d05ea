using System;
using System.Windows;
using Evernote.UI.Dialogs;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Controllers
{
	/// <summary>
	/// Shows the release notes of the installed version in their dialog's browser.
	/// </summary>
	public class ReleaseNotesDialogController : BaseController<ReleaseNotesDialog>
	{
		public ReleaseNotesDialogController(ReleaseNotesDialog control) : base(control)
		{
			AddLoadedHandler(control, control_Loaded);
		}

		/// <summary>
		/// Loads the release notes into the dialog's browser.
		/// </summary>
		private void control_Loaded(object sender, RoutedEventArgs e)
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// Shows the release notes over the main window.
		/// </summary>
		public static void ShowDialog()
		{
			ShowDialog(GetMainWindow());
		}

		public static void ShowDialog(Window owner)
		{
			ReleaseNotesDialog dialog = new ReleaseNotesDialog();
			if (owner != null)
			{
				dialog.Owner = owner;
			}
			dialog.ShowCustomDialog();
		}
	}
}
