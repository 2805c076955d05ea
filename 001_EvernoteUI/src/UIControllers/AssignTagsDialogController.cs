using System;
using System.Windows;
using Evernote.UI.Dialogs;

namespace Evernote.UI.UIControllers
{
	/// <summary>
	/// Controller of the dialog that assigns tags to the selected notes: the available tags (as a
	/// list or a tree, the unassigned ones optionally hidden), the tags chosen, and a new tag.
	/// </summary>
	public class AssignTagsDialogController : BaseController<AssignTagsDialog>
	{
		public AssignTagsDialogController(AssignTagsDialog control) : base(control)
		{
			AddClickHandler(control.btnOK, btnOK_Click);
			AddClickHandler(control.btnCancel, btnCancel_Click);
			AddClickHandler(control.btnAdd, btnAdd_Click);
			AddClickHandler(control.btnDeselectAll, btnDeselectAll_Click);
			AddLoadedHandler(control, control_Loaded);
		}

		/// <summary>
		/// Fills the available tags and marks those the selected notes have.
		/// </summary>
		private void control_Loaded(object sender, RoutedEventArgs e)
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// Assigns the chosen tags to the selected notes and closes the dialog.
		/// </summary>
		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			throw new NotImplementedException("ROUND2B");
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			_control.Close();
		}

		/// <summary>
		/// Creates the tag typed in the new-tag box and chooses it.
		/// </summary>
		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			throw new NotImplementedException("ROUND2B");
		}

		private void btnDeselectAll_Click(object sender, RoutedEventArgs e)
		{
			throw new NotImplementedException("ROUND2B");
		}
	}
}
