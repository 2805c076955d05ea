/*
 * Exports the given notes to an ENEX file. It opens an export progress dialog, asks the user for a
 * path through a save dialog that also has a tag checkbox, and passes the path, checkbox state and
 * note ids to the progress controller. The singleton keeps the owner window in _parent so that the
 * disk-space message shown from OnInvokeException has a parent. When the export succeeds, the
 * progress dialog closes and a confirmation appears. An ExportImportException with the no-space
 * code shows a disk-space message; other failures are only logged.
 */
using System;
using System.Windows;
using Evernote.Common.Logging;
using Evernote.Core.Exceptions;
using Evernote.Core.NativeObjects;
using Evernote.UI.Dialogs;
using Evernote.UI.Helper;
using Evernote.UI.Properties;
using Evernote.UI.Controllers;
using System.IO;
using System.Windows.Forms;

namespace Evernote.UI.UIControllers
{
	public class ExportController
	{
		private static readonly object _sync = new object();

		public const string EnexExtension = "enex";

		public bool IsExporting { get; protected set; }

		private Window _parent;



		#region instancing

		private static ExportController _instance = null;

		public static ExportController Instance
		{
			get
			{
				if( _instance == null )
				{
					lock( _sync )
					{
						if( _instance == null )
						{
							_instance = new ExportController( );
						}
					}
				}

				return _instance;
			}
		}

		protected ExportController( )
		{

		}

		#endregion

		#region public methods

		public void ExportNotes( int[] uids, bool? containsName, string notebookName )
		{
			// The focused or integrated note view supplies the owner window for both the progress
			// dialog and the save dialog.
			_parent = NoteViewController.GetFocusedOrIntegratedController.GetParentWindow( );

            try
			{
				IsExporting = true;
				var controller = (ExportProgressDialogController)ProgressDialogController.CreateProgressDialog( _parent, ProgressDialogType.Export );
				// Both handlers are attached before the save dialog opens, so completion or
				// failure raised by StartExport reaches this class; they are detached after the
				// dialog branch returns.
				controller.InvokeException += controller_InvokeException;
				controller.ProcessingFinish += controller_ProcessingFinish;
				controller.SetManager( ApplicationController.Instance.Facade.ExportImportManager );

				// An empty notebookName falls back to the selected notebook, if any (none while the
				// trash is shown).
				var notebook = string.IsNullOrEmpty( notebookName ) && NotebookController.Instance.SelectedNotebook != null ? NotebookController.Instance.SelectedNotebook.Name : notebookName;
				SaveFileDialogWithCheckBox saveFileDialog = new SaveFileDialogWithCheckBox
				{
					CustomCheckBoxText =  Resources.ExportController_ExportNoteTags ,
					FileName = containsName == null || notebook.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ? Resources.Application_Title : notebook,
					Filter = Resources.ExportController_Filter,
					DefaultExt =  EnexExtension
				};

			    DialogResult result;
			    // The helper is scoped by the using block, so whatever it applies to the parent
			    // window ends as soon as the save dialog closes.
			    using( OnlyActiveWindowHelper.GetHelper( _parent, true ) )
			    {
			        result = saveFileDialog.ShowDialog( _parent );
			    }
                if( result == DialogResult.OK )
			    {
                    // Checked carries the tag-export checkbox state from the save dialog.
                    controller.StartExport( saveFileDialog.FileName, saveFileDialog.Checked, uids );
			    }
			    else
			    {
			        // When the user does not confirm a path, the progress controller is finished
			        // without any export being started.
			        controller.Finish( );
			    }
				controller.InvokeException -= controller_InvokeException;
				controller.ProcessingFinish -= controller_ProcessingFinish;
			}
			catch( Exception ex )
			{
				Logger.Instance.Error( ex );
				OnInvokeException( ex );
			}
			finally
			{
				IsExporting = false;
			}
		}

		#endregion

		#region private methods

		private static void controller_ProcessingFinish( ProgressDialog obj )
		{
			try
			{
				// A canceled export skips both the close and the success message.
				if( obj != null && obj.Controller != null && !obj.Controller.IsCanceled )
				{
					// Detaching first means a later ProcessingFinish from the same controller
					// cannot show the message a second time.
					obj.Controller.ProcessingFinish -= controller_ProcessingFinish;
					obj.Close( );
                    var messageBox = MessageBoxController.DataImportMessagebox( BaseController.GetMainWindow( ), Resources.ExportController_DataExportSuccessful, string.Empty, MessageBoxButton.OK );
					messageBox.ShowDialog( );
				}
			}
			catch( Exception ex )
			{
				Logger.Instance.Error( ex );
			}
		}

		private void OnInvokeException( Exception exception )
		{
			try
			{
				var exportImportException = exception as ExportImportException;
				// Only running out of disk space gets a message for the user; every other
				// exception is only logged.
				if( exportImportException != null && exportImportException.ErrorCode == ErrorCodes.NO_SPACE_ON_DISK )
				{
                    var messageBox = MessageBoxController.CreateMessageBox( _parent, Resources.Export_NotEnoughSpaceOnDisk, MessageBoxButton.OK );
					messageBox.ShowDialog( );
				}
			}
			catch( Exception ex )
			{
				Logger.Instance.Error( ex );
			}
			finally
			{
				// Runs even if the message box throws, so the export flag is cleared and the
				// parent window reference is released.
				IsExporting = false;
				_parent = null;
			}
		}

		private void controller_InvokeException( ProgressDialog arg1, Exception arg2 )
		{
			// The progress dialog is detached and closed before the error is reported, so the
			// message box does not appear beneath it.
			arg1.Controller.InvokeException -= controller_InvokeException;
			arg1.Close( );
			OnInvokeException( arg2 );
		}

		#endregion
	}
}
