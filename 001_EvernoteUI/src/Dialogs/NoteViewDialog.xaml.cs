/*
 * Note viewing dialog that reuses a menu control with most of its items and separators hidden. It
 * then creates its controller and drops the reference when the controller reports it was disposed.
 */
#region

using System.Windows;
using System.Windows.Controls;
using Evernote.Common.Utils;
using Evernote.Core.Entities;
using Evernote.Core.Helpers;
using Evernote.UI.Controllers;
using Evernote.UI.UIControllers;

#endregion

namespace Evernote.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for NoteViewDialog.xaml
	/// </summary>
	public partial class NoteViewDialog : ChromeDialog
	{
		#region Properties

		public NoteViewDialogController Controller
		{
			get;
			private set;
		}

		#endregion

		#region Constructors

		public NoteViewDialog()
		{
			InitializeComponent();
            ShowActivated = true;

            // Hidden rather than Collapsed, so the items keep their layout space; one chained
            // assignment gives every listed item the same value.
            menu.miTools.Visibility = 
            menu.miHelp.Visibility = 
			menu.miCreateNote.Visibility = 
			menu.miCreateInkNote.Visibility = 
			menu.miCreateNotebook.Visibility = 
			menu.miCreateWebCamNote.Visibility = 
			menu.miCreateTag.Visibility = 
			menu.miSavedSearch.Visibility = 
			menu.miImport.Visibility = 
			menu.miExit.Visibility = 
			menu.miMergeNotes.Visibility = 
			menu.miFind.Visibility = 
			menu.miViewList.Visibility = 
			menu.miViewGrid.Visibility = 
			menu.miViewThumbnail.Visibility = 
			menu.miShowQueryDefinition.Visibility = 
			menu.miShowUnusedTags.Visibility = 
			menu.miShowLeftPanel.Visibility = 
			menu.miShowMiddlePanel.Visibility = 
			menu.miShowNotePanel.Visibility = 
			menu.miGoToSelectedNote.Visibility = 
			menu.miImportSeparator.Visibility = 
			menu.miAttachSeparator.Visibility =
			menu.miExitSeparator.Visibility = 
			menu.miShowPanelsSeparator.Visibility = 
			menu.miQuerySeparator.Visibility = 
			menu.miMergeSeparator.Visibility = 
			menu.miFindSeparator.Visibility = Visibility.Hidden;
			
			Controller = new NoteViewDialogController( this );
			
			// After disposal, Controller becomes null, so code reading it must allow for null.
			Controller.OnDisposed += Controller_OnDisposed;
		}

		/// <summary>
		/// Контроллер был разрушен
		/// </summary>
		/// <param name="obj">Контроллер</param>
		void Controller_OnDisposed( BaseController<NoteViewDialog> obj )
		{
			Controller = null;
		}

		#endregion
	}
}
