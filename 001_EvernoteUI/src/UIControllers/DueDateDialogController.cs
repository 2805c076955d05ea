/*
 * Wraps the due-date dialog. CreateDialog builds it with the given owner and returns its
 * controller. Show opens it through ShowCustomDialog unless disposed, logging any exception
 * instead of throwing.
 */
using System;
using Evernote.Common.Logging;
using Evernote.UI.Dialogs;
using System.Windows;

namespace Evernote.UI.UIControllers
{
	public class DueDateDialogController : BaseController<DueDateDialog>
	{
		public DueDateDialogController(DueDateDialog control)
			: base(control)
		{
		}

		public void Show()
		{
			try
			{
				if (!Disposed)
					this._control.ShowCustomDialog();
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}

		#region Static
		public static DueDateDialogController CreateDialog(Window parent)
		{
			DueDateDialog dueDateDialog = new DueDateDialog
			{
				Owner = parent
			};

			return dueDateDialog.Controller;
		}
		#endregion
	}
}
