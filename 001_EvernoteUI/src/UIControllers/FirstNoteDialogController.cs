/*
 * Creates the first-note dialog at a caller-given position and size and shows it only if the whole
 * dialog lies inside the desktop work area. Errors are logged and returned as a null result.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using Evernote.Common.Logging;
using Evernote.UI.Dialogs;
using Evernote.UI.UIControllers;

namespace Evernote.UI.UIControllers
{

	public class FirstNoteDialogController : BaseController<FirstNoteDialog>
	{
		public FirstNoteDialogController( FirstNoteDialog control )
			: base( control )
		{
		}

		public static FirstNoteDialogController CreateFirstNoteWindow( Window owner, double left, double top, double width, double maxHeight )
		{
			try
			{
				var dialog = new FirstNoteDialog
				{
					Owner = owner
				};
				// The dialog's margins are taken inside the given box: width 400 at left 100 with
				// 10 px side margins gives a window 380 wide at left 110.
				dialog.Width = width - dialog.Margin.Left - dialog.Margin.Right;
				dialog.Left = left + dialog.Margin.Left;
				dialog.Top = top + dialog.Margin.Top;
				dialog.MaxHeight = maxHeight;
				return dialog.Controller;
			}
			catch( Exception ex )
			{
				Logger.Instance.Error( ex );
			}
			return null;
		}
		

		public bool? ShowDialog( )
		{
		    bool? result;
			try
			{
				// If any edge falls outside SystemParameters.WorkArea, the dialog is not shown and
				// null is returned, the same value a failure returns.
				if( !  ( _control.Top < SystemParameters.WorkArea.Top || _control.Left < SystemParameters.WorkArea.Left ||_control.Top + _control.Height > SystemParameters.WorkArea.Bottom
					|| _control.Left + _control.Width > SystemParameters.WorkArea.Right ) )
				{
					// Manual placement keeps the Left and Top values set in CreateFirstNoteWindow.
					_control.WindowStartupLocation = WindowStartupLocation.Manual;
					result = _control.ShowCustomDialog( );
				}
				else
				{
					result = null;
				}
			}
			catch( Exception ex )
			{
				Logger.Instance.Error( ex );
				return null;
			}
		    return result;
		}
	}
}
