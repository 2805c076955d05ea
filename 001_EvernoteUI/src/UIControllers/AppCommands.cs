using System;
using System.Collections.Generic;
using System.Windows;
using Evernote.Core.Entities;
using Evernote.UI.Controllers;
using Evernote.UI.Controls;
using Evernote.UI.Entities;

namespace Evernote.UI.UIControllers
{
	/// <summary>
	/// The commands of the main menu, the shortcuts, the toolbar, the context menus and the tray:
	/// each hands on to the controller that does its work (the note list's, the note view's and
	/// its editor's, the sync, notebook and tag controllers, the dialogs' controllers).
	/// </summary>
	public class AppCommands
	{
		/// <summary>
		/// How a font size change is made: not at all, by moving along the toolbar's size list,
		/// or by the editor itself.
		/// </summary>
		public enum ChangeFontSizeAction
		{
			Disabled,
			EnabledByUI,
			EnabledByEditor
		}

		#region Singleton

		private static AppCommands _instance;
		private static readonly object _instanceSync = new object();

		public static AppCommands Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_instanceSync)
					{
						if (_instance == null)
						{
							_instance = new AppCommands();
						}
					}
				}
				return _instance;
			}
		}

		private AppCommands()
		{
		}

		#endregion

		#region Events and properties

		/// <summary>
		/// Raised with the toolbar's new button style.
		/// </summary>
		public event Action<ButtonsTypeEnum> ChangedToolsStyle;

		/// <summary>
		/// Raised with whether the user gave the password the mail service asked for.
		/// </summary>
		public event Action<bool> ResultEmailObtainPassword;

		/// <summary>
		/// What a drag from a note's editor carries, until it is dropped.
		/// </summary>
		public DragObject DragObject { get; set; }

		/// <summary>
		/// Set by the note list: whether a note is selected, so that the note view is shown.
		/// </summary>
		public bool SetNoteListVisibility
		{
			set { throw new NotImplementedException("ROUND2B"); }
		}

		/// <summary>
		/// The font sizes the editor offers.
		/// </summary>
		public FontSizes FontSizes
		{
			get { throw new NotImplementedException("ROUND2B"); }
		}

		/// <summary>
		/// True when a webcam is there to take a note's picture.
		/// </summary>
		public static bool IsWebCamEnabled
		{
			get { throw new NotImplementedException("ROUND2B"); }
		}

		/// <summary>
		/// Asks the user for the password (for the note history or the mail service) on the UI
		/// thread; true when one was given.
		/// </summary>
		public static bool ObtainPasswordOnUIThread(ApplicationContext context, ObtainPasswordType type)
		{
			throw new NotImplementedException("ROUND2B");
		}

		#endregion

		#region Notes
		/// <summary>
		/// A new text note in the selected notebook.
		/// </summary>
		public void CreateNewNote()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void CreateNewInkNote()
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// A new note from a webcam snapshot.
		/// </summary>
		public void CreateNewWebCamNote()
		{
			WebCamCaptureDialogController.ShowDialog();
		}

		/// <summary>
		/// A new note from the clipboard's contents.
		/// </summary>
		public void PasteClipboardAsNote()
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// Opens the note in a window of its own.
		/// </summary>
		public void OpenNote(Note note)
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// Opens each selected note in a window of its own.
		/// </summary>
		public void OpenNotes()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void OpenNotesMaximized()
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// Moves the selected notes to the trash.
		/// </summary>
		public void DeleteNotes()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void DeleteCurrentNote()
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// Restores the selected notes from the trash.
		/// </summary>
		public void RestoreNotes(bool fromTrashPanel)
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// Merges the selected notes into one.
		/// </summary>
		public void MergeNotes()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public bool MergeNotesMenuEnabled()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void GotoSelectedNote()
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// Moves the focus to the shown note's title.
		/// </summary>
		public void EditNoteTitle()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void SaveNote()
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// Shows the dialog that assigns tags to the selected notes.
		/// </summary>
		public void AssignTags()
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// Adds a tag box to the shown note's tags.
		/// </summary>
		public void AddNewTag()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void CreateNewTag()
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// Creates a tag and assigns it to the notes.
		/// </summary>
		public void CreateNewTag(IList<int> notes)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void CreateNewEmptyTag()
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// Refreshes the tag list for the current notes and selection.
		/// </summary>
		public void RefreshTagsView()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void CreateNewNotebook()
		{
			InsertNotebookDialogController.CreateInsertDialog(BaseController.GetMainWindow()).ShowDialog();
		}

		public void SelectAllNotebooks()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void CreateSavedSearch()
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// Exports the notes to a file; containsName and notebookName say they are a notebook's.
		/// </summary>
		public void ExportNotesToFile(int[] notes, bool? containsName = null, string notebookName = null)
		{
			ExportController.Instance.ExportNotes(notes, containsName, notebookName);
		}

		public void PrintSelectedNotes()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void ShowPrintPreviewDialog()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void ShowPageSetupDialog()
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// The hidden editor that prints notes.
		/// </summary>
		public void SetPrinterController(ChromeController printerController)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void EmailNote(Window owner, Note note)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void EmailSelectedNote(Window owner)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void EmailNotes()
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// Asks for the password the mail service needs, on the UI thread; the answer comes through ResultEmailObtainPassword.
		/// </summary>
		public void EmailObtainPassword()
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// Attaches files chosen by the user to the shown note.
		/// </summary>
		public void AttachFiles()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void SaveAttachments()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public bool NoteContainsText()
		{
			throw new NotImplementedException("ROUND2B");
		}
		#endregion

		#region Search and find
		public void ResetSearch()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void SelectSearchBox()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void FindWithinNote()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void FindNextBySearch()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void FindPrevBySearch()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void FindNextPrev(bool forward)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void JumpToSelection()
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// The text the find-within-note box starts with.
		/// </summary>
		public string SetFindWithinText()
		{
			throw new NotImplementedException("ROUND2B");
		}
		#endregion

		#region Editor commands
		public void MakeBold()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void MakeItalic()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void MakeUnderlined()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void MakeStrikeThrough()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void AlignLeft()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void AlignRight()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void Center()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void Justify()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void BulletedList()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void OrderedList()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void IncreaseIndent()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void DecreaseIndent()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void IncreaseFontSize()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void DecreaseFontSize()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public ChangeFontSizeAction EnableChangeFontSize(bool larger)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void SetFontFamily(string fontFamily)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void ShowFontDialog()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public bool FontDialogEnabled(ChromeController chromeController)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void ResetTextStyle()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void InsertHorizontalRule()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void InsertTable()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void InsertTodo()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void ShowTodoDialog()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void SetToDoCheckState(bool isChecked)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public bool HasToDoItems(List<ChromeImage> images)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void InsertCurrentDateTime()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void InsertTab()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void RemoveTabIndentOrFocus()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void BackwardDelete()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void DeleteWordLeft()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void DeleteWordRight()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void DeleteSelectedText()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void ShowEditHyperlinkDialog()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void RemoveHyperlink()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void OpenLinkOrEncryption()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void EncryptSelection()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public bool EncryptionEnabled()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public bool EncryptionChromeContextMenuEnabled(ChromeController chromeController, Note note)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public bool ListEnabled()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void Undo()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void Redo()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void Cut()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void Copy()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void Paste()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void PasteAsPlainText()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public bool CanPaste(INoteContentEditor editor, bool indentDisabled)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public bool CanPasteAsPlainText()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void SelectAll()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public bool CanSelectAll(bool mainFormMenu, NoteViewController noteViewController)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void StartSpellCheck()
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// Checks the note's spelling from the caret on and returns what the spelling dialog is to show.
		/// </summary>
		public int CheckDocumentSpelling(NoteViewController noteViewController)
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// The spelling options changed: the editors check again.
		/// </summary>
		public void ResetSpelling()
		{
			throw new NotImplementedException("ROUND2B");
		}
		#endregion

		#region Focus, editors and windows
		/// <summary>
		/// Gives the focus back to where it was before a menu or dialog took it.
		/// </summary>
		public void ResetFocus()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void ResetEditorFocus()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void OnFocusNoteTextBox()
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// The text editor of the focused note view.
		/// </summary>
		public ChromeController GetChromeController()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public ChromeContextMenuController GetChromeContextMenuController()
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// True when the main window's note view is the one in use.
		/// </summary>
		public bool IntegratedControllerInUse()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public Window GetFocusedWindow()
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// The width of the text in the element's font.
		/// </summary>
		public double GetTextWidth(string text, FrameworkElement element)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public double GetLabelWidth(string text, FrameworkElement label)
		{
			throw new NotImplementedException("ROUND2B");
		}
		#endregion

		#region View
		public void ToggleSidePanel()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void ToggleNoteList()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void ToggleNoteView()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void ToggleNoteHeaders()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void ToggleQueryDefinition()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void ToggleEditingToolbar()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void ShowTrunkWindow()
		{
			throw new NotImplementedException("ROUND2B");
		}
		#endregion

		#region Application
		public void Sync()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void SignIn()
		{
			SignIn(false);
		}

		public void SignIn(bool firstSignIn)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void SignOut()
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// Ends the program, asking first when a sync is running.
		/// </summary>
		public void Exit()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void ToTray()
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// Brings the open exit question to the front.
		/// </summary>
		public void ActivateExitMessage()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void Help()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void UpgradeAccount()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void ShowAboutDialog()
		{
			ShowAboutDialog(BaseController.GetMainWindow());
		}

		public void ShowAboutDialog(Window owner)
		{
			AboutDialogController.CreateDialog(owner).Show();
		}

		public void ShowActivityLog(Window owner)
		{
			ActivityLogDialogController.CreateActivityDialog().ShowDialog(owner);
		}

		public void ShowApplicationOptions()
		{
			ShowApplicationOptions(BaseController.GetMainWindow());
		}

		public void ShowApplicationOptions(Window owner)
		{
			OptionsDialogController.CreateDialog(owner).ShowDialog();
		}

		public void ShowAccountProperties()
		{
			AccountInfoDialogController.CreateDialog(BaseController.GetMainWindow()).ShowDialog();
		}

		public void ShowClippingPreferences()
		{
			ClippingPreferencesDialogController.CreateDialog(BaseController.GetMainWindow()).ShowDialog();
		}

		public void ShowApplicationAutoUpdateFolder()
		{
			AutoUpdateFolderDialogController.CreateDialog(BaseController.GetMainWindow()).ShowDialog();
		}

		public void ShowImportOneNote()
		{
			ImportOneNoteDialogController.CreateDialog(BaseController.GetMainWindow()).ShowDialog();
		}

		public void ShowSyncLog()
		{
			SyncLogController.ShowSyncLogWindow(BaseController.GetMainWindow());
		}
		#endregion
	}
}
