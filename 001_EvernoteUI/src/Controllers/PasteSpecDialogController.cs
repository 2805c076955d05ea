using System;
using System.Windows;
using Evernote.UI.Dialogs;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Controllers
{
	/// <summary>
	/// Controller of the paste-special dialog: the clipboard's formats to choose one from.
	/// </summary>
	public class PasteSpecDialogController : BaseController<PasteSpecDialog>
	{
		public PasteSpecDialogController(PasteSpecDialog control) : base(control)
		{
			AddClickHandler(control.btnOk, btnOk_Click);
			AddClickHandler(control.btnCancel, btnCancel_Click);
			AddLoadedHandler(control, control_Loaded);
		}

		/// <summary>
		/// Lists the clipboard's formats that can be pasted.
		/// </summary>
		private void control_Loaded(object sender, RoutedEventArgs e)
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// Pastes the clipboard in the chosen format and closes the dialog.
		/// </summary>
		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			throw new NotImplementedException("ROUND2B");
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			_control.Close();
		}
	}
}
