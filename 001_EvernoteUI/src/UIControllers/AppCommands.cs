using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Evernote.Common.Constants;
using Evernote.Core.Entities;
using Evernote.Core.Helpers;
using Evernote.Core.Managers;
using Evernote.Core.NativeObjects;
using Evernote.UI.Controllers;
using Evernote.UI.Controls;
using Evernote.UI.Dialogs;
using Evernote.UI.Entities;
using Evernote.UI.Properties;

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
		/// Gives the toolbar (which keeps it) and the window's menu the new button style.
		/// </summary>
		public void ChangeToolsStyle(ButtonsTypeEnum style)
		{
			Action<ButtonsTypeEnum> changed = ChangedToolsStyle;
			if (changed != null)
			{
				changed(style);
			}
		}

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
			set
			{
				// With no note selected an empty panel stands in the note view's place.
				MainFormController main = ExistingControllers.Instance.GetController<MainFormController>();
				if (main != null)
				{
					main.Control.noteView.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
					main.Control.emptyStack.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// The font sizes the editor offers.
		/// </summary>
		public FontSizes FontSizes
		{
			// The table App built at start from the baseline font.
			get { return ApplicationController.Instance.Facade.NoteManager.FontSizes; }
		}

		/// <summary>
		/// True when a webcam is there to take a note's picture.
		/// </summary>
		public static bool IsWebCamEnabled
		{
			get { return WebCamViewWrapper.IsWebCamPresent; }
		}

		/// <summary>
		/// Asks the user for the password (for the note history or the mail service) on the UI
		/// thread; true when one was given.
		/// </summary>
		public static bool ObtainPasswordOnUIThread(ApplicationContext context, ObtainPasswordType type)
		{
			// The password dialog checks the password with the service and keeps it in the context.
			Func<bool> ask = () => PasswordDialogController.CreateDialog(BaseController.GetTopWindow(BaseController.GetMainWindow())).ShowDialog() == true;
			return true.Equals(SafelyInvoker.Invoke(Application.Current.Dispatcher, ask)) && !string.IsNullOrEmpty(context.Password);
		}

		#endregion

		#region Notes
		/// <summary>
		/// A new text note in the selected notebook.
		/// </summary>
		public void CreateNewNote()
		{
			NoteController.Instance.CreateNoteAsync(NotebookController.Instance.SelectedNotebook, null);
		}

		public void CreateNewInkNote()
		{
			NoteController.Instance.CreateInkNoteAsync(null);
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
			// The clipboard goes into the clip queue (MainFormController.StartClipperPump), which
			// makes the note.
			ApplicationController.Instance.Facade.ClipboardCaptureManager.PasteClipboard();
		}

		/// <summary>
		/// Opens the note in a window of its own.
		/// </summary>
		public void OpenNote(Note note)
		{
			OpenNote(note, WindowState.Normal);
		}

		private static void OpenNote(Note note, WindowState state)
		{
			// A note in the trash opens read-only; a note already open is only brought forward.
			new NoteViewDialog { WindowState = state }.Controller.ShowNote(note, !note.IsDeletedNote);
		}

		private static void OpenSelectedNotes(WindowState state)
		{
			NoteContainerController list = ExistingControllers.Instance.GetController<NoteContainerController>();
			List<Note> notes = list == null ? null : list.GetSelectedNotes();
			if (notes != null)
			{
				foreach (Note note in notes)
				{
					OpenNote(note, state);
				}
			}
		}

		/// <summary>
		/// Opens each selected note in a window of its own.
		/// </summary>
		public void OpenNotes()
		{
			OpenSelectedNotes(WindowState.Normal);
		}

		public void OpenNotesMaximized()
		{
			OpenSelectedNotes(WindowState.Maximized);
		}

		/// <summary>
		/// Moves the selected notes to the trash.
		/// </summary>
		public void DeleteNotes()
		{
			ExistingControllers.Instance.GetController<NoteContainerController>().SafeDeleteSelectedNotes();
		}

		public void DeleteCurrentNote()
		{
			// A note window's menu deletes its own note, the main window's the selected notes.
			NoteViewController view = NoteViewController.GetFocusedNoteController();
			NoteContainerController list = ExistingControllers.Instance.GetController<NoteContainerController>();
			if (view != null && !view.IntegratedEditor && view.CurrentNote != null)
			{
				list.DeleteNote(view.CurrentNote);
			}
			else
			{
				list.DeleteSelectedNotes();
			}
		}

		/// <summary>
		/// Restores the selected notes from the trash.
		/// </summary>
		public void RestoreNotes(bool fromTrashPanel)
		{
			// The trash panel's menu restores the whole trash: the listed notes when the trash is
			// shown, else every deleted note, and the notebook shown is loaded again.
			NoteContainerController list = ExistingControllers.Instance.GetController<NoteContainerController>();
			if (fromTrashPanel && !QueryDefinition.Instance.TrashSelected)
			{
				int[] deleted = ApplicationController.Instance.Facade.NoteManager.GetDeletedNotes() ?? new int[0];
				NoteController.Instance.RestoreNotes(deleted.Select(uid => new Note(uid)).ToList());
				QueryDefinition.Instance.ReloadNotes();
				return;
			}
			if (fromTrashPanel)
			{
				list.SelectAll();
			}
			list.RestoreTrashSelectedNotes();
		}

		/// <summary>
		/// Merges the selected notes into one.
		/// </summary>
		public void MergeNotes()
		{
			// The selected notes become one note; the merged notes go to the trash.
			List<Note> notes = ExistingControllers.Instance.GetController<NoteContainerController>().GetSelectedNotes();
			if (notes == null || notes.Count < 2)
			{
				return;
			}
			if (notes.Any(note => note.IsInk))
			{
				MessageBoxController.CreateOkMessageBox(GetFocusedWindow(), Resources.MessageBox_InkNotesCantBeMerged).ShowDialog();
				return;
			}
			Facade facade = ApplicationController.Instance.Facade;
			using (Transaction transaction = facade.TransactionManager.CreateTransaction())
			{
				facade.MergeNotesManager.MergeNotes(transaction, notes.Select(note => note.Uid).ToArray(), true);
				transaction.Commit();
			}
			QueryDefinition.Instance.ReloadNotes();
		}

		public bool MergeNotesMenuEnabled()
		{
			List<Note> notes = ExistingControllers.Instance.GetController<NoteContainerController>().GetSelectedNotes();
			return notes != null && notes.Count > 1 && !notes.Any(note => note.IsDeletedNote);
		}

		public void GotoSelectedNote()
		{
			NoteContainer list = ExistingControllers.Instance.GetController<NoteContainerController>().Control;
			list.ScrollToSelectedNote();
			list.SetSelectedItem(list.SelectedItem, true);
		}

		/// <summary>
		/// Moves the focus to the shown note's title.
		/// </summary>
		public void EditNoteTitle()
		{
			NoteViewController view = NoteViewController.GetFocusedOrIntegratedController;
			if (view != null)
			{
				view.SetTitleFocus();
			}
		}

		public void SaveNote()
		{
			NoteViewController view = NoteViewController.GetFocusedNoteController();
			if (view != null)
			{
				view.CommitChanges(true);
			}
		}

		/// <summary>
		/// Shows the dialog that assigns tags to the selected notes.
		/// </summary>
		public void AssignTags()
		{
			Window owner = GetFocusedWindow();
			List<Note> notes = NoteController.Instance.SelectedNotes;
			if (notes == null || notes.Count == 0)
			{
				MessageBoxController.CreateNoSelectedNotesMessageBox(owner).ShowDialog();
				return;
			}
			new AssignTagsDialog { Owner = owner }.ShowCustomDialog();
		}

		/// <summary>
		/// Adds a tag box to the shown note's tags.
		/// </summary>
		public void AddNewTag()
		{
			NoteViewController view = NoteViewController.GetFocusedOrIntegratedController;
			if (view != null)
			{
				view.Control.noteTagsView.Controller.AddNewTagBox();
			}
		}

		public void CreateNewTag()
		{
			// The new tag goes on the selected notes.
			List<Note> notes = NoteController.Instance.SelectedNotes;
			CreateNewTag(notes == null || notes.Count == 0 ? null : notes.Select(note => note.Uid).ToList());
		}

		/// <summary>
		/// Creates a tag and assigns it to the notes.
		/// </summary>
		public void CreateNewTag(IList<int> notes)
		{
			TaglistController tags = ExistingControllers.Instance.GetController<TaglistController>();
			if (tags != null)
			{
				tags.CreateTag(null, notes != null, notes, GetFocusedWindow());
			}
		}

		public void CreateNewEmptyTag()
		{
			CreateNewTag(null);
		}

		/// <summary>
		/// Refreshes the tag list for the current notes and selection.
		/// </summary>
		public void RefreshTagsView()
		{
			// The tags of the selected notes and the selected tags stay shown when unused tags are
			// hidden; the tag view is refreshed on the UI thread.
			Action refresh = () =>
			{
				List<Note> notes = NoteController.Instance.SelectedNotes;
				TaglistController tags = ExistingControllers.Instance.GetController<TaglistController>();
				TagController.Instance.RefreshTagsView(notes == null ? null : notes.Select(note => note.Uid).ToArray(),
					tags == null ? null : new HashSet<int>(tags.Control.lstTags.SelectedItems.OfType<Tag>().Select(tag => tag.Uid)));
			};
			SafelyInvoker.BeginInvoke(Application.Current.Dispatcher, refresh);
		}

		public void CreateNewNotebook()
		{
			InsertNotebookDialogController.CreateInsertDialog(BaseController.GetMainWindow()).ShowDialog();
		}

		public void SelectAllNotebooks()
		{
			// The notebook list follows the query to "All notebooks".
			QueryDefinitionController.Instance.ResetAndSetNotebookName(string.Empty, ReloadNotesPolicy.Reload);
		}

		public void CreateSavedSearch()
		{
			SavedSearchListController savedSearches = ExistingControllers.Instance.GetController<SavedSearchListController>();
			if (savedSearches != null)
			{
				savedSearches.CreateSavedSearch();
			}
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
			MainFormController main = ExistingControllers.Instance.GetController<MainFormController>();
			bool show = main.ItemListIsCollapsed();
			if (!show)
			{
				ApplicationContext.PanelSidePanelWidth = main.Control.pnlSidePanelWidth.ActualWidth;
			}
			ApplicationContext.ShowLeftPanel = show;
			main.ArrangePanels();
		}

		public void ToggleNoteList()
		{
			MainFormController main = ExistingControllers.Instance.GetController<MainFormController>();
			ApplicationContext.ShowMiddlePanel = main.NoteListIsCollapsed();
			main.ArrangePanels();
		}

		public void ToggleNoteView()
		{
			MainFormController main = ExistingControllers.Instance.GetController<MainFormController>();
			ApplicationContext.ShowNotePanel = main.NoteViewIsCollapsed();
			main.ArrangePanels();
		}

		public void ToggleNoteHeaders()
		{
			// The expander keeps ApplicationContext.ShowNoteInfo itself.
			NoteViewController view = NoteViewController.GetFocusedOrIntegratedController;
			if (view != null)
			{
				view.ShowNoteInfoPanel = !view.ShowNoteInfoPanel;
			}
		}

		public void ToggleQueryDefinition()
		{
			MainFormController main = ExistingControllers.Instance.GetController<MainFormController>();
			ApplicationContext.ShowQuery = !main.QueryDefinitionVisible;
			main.ArrangePanels();
		}

		public void ToggleEditingToolbar()
		{
			// The menu keeps the setting (ShowMainEditingToolbar, ShowSeparateEditingToolbar) from
			// its check mark.
			NoteViewController view = NoteViewController.GetFocusedNoteController();
			if (view != null)
			{
				view.Control.htmlNoteViewer.pnlFont.Visibility = view.Control.inkNoteViewer.pnlInkTools.Visibility =
					view.Control.htmlNoteViewer.pnlFont.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
			}
		}

		public void ShowTrunkWindow()
		{
			ChromeBrowserController trunk = ChromeBrowserController.FindFirstVisibleBrowser(ChromeBrowserType.Trunk);
			if (trunk != null)
			{
				trunk.ShowWindowAndActivate();
				return;
			}
			trunk = ChromeBrowserController.Create(BaseController.GetMainWindow(), ChromeBrowserType.Trunk);
			if (trunk != null)
			{
				trunk.Show();
			}
		}
		#endregion

		#region Application
		public void Sync()
		{
			// One sync at a time; with neither a kept password nor a token the user is asked first.
			SyncController sync = SyncController.Instance;
			ApplicationContext context = ApplicationController.Instance.CurrentContext;
			if (!ApplicationController.Instance.Facade.Connected || sync.IsProcessing)
			{
				return;
			}
			if (string.IsNullOrEmpty(context.Password) && string.IsNullOrEmpty(sync.GetAuthToken()) &&
				!ObtainPasswordOnUIThread(context, ObtainPasswordType.Sync))
			{
				return;
			}
			sync.StartSync(context.UserName, context.Password);
		}

		public void SignIn()
		{
			SignIn(false);
		}

		public void SignIn(bool firstSignIn)
		{
			SignInWithVideoDialogController signIn = ExistingControllers.Instance.GetController<SignInWithVideoDialogController>();
			if (signIn != null)
			{
				signIn.ShowAndActivate();
				return;
			}
			signIn = SignInWithVideoDialogController.CreateDialog(null);
			signIn.FirstSignIn = firstSignIn;
			signIn.Show();
		}

		public void SignOut()
		{
			// A running sync is waited for before the database closes.
			ApplicationController.Instance.Facade.CloseDatabase(CloseDatabaseArguments.Default);
			SignIn(false);
		}

		/// <summary>
		/// Ends the program, asking first when a sync is running.
		/// </summary>
		public void Exit()
		{
			// A running sync is left only when the user agrees, unless the options turned the
			// question off.
			if (SyncController.Instance.IsProcessing && ApplicationContext.ShowWarnMeIfIQuitSyncing && ApplicationContext.ShowConfirmMessageBox)
			{
				ApplicationController.Instance.IsExitMessageActive = true;
				if (ConfirmMessageBoxController.CreateMessageBox(BaseController.GetMainWindow()).ShowDialog() != MessageBoxResult.OK)
				{
					return;
				}
			}
			MainFormController main = ExistingControllers.Instance.GetController<MainFormController>();
			if (main != null)
			{
				main.ReallyClose();
			}
			else
			{
				Application.Current.Shutdown();
			}
		}

		public void ToTray()
		{
			// The tray icon's Open brings it back.
			Window main = BaseController.GetMainWindow();
			if (main != null)
			{
				main.Hide();
			}
		}

		/// <summary>
		/// Brings the open exit question to the front.
		/// </summary>
		public void ActivateExitMessage()
		{
			ConfirmMessageBoxController confirm = ExistingControllers.Instance.GetController<ConfirmMessageBoxController>();
			if (confirm != null)
			{
				confirm.Activate();
			}
		}

		public void Help()
		{
			Process.Start(ApplicationConstants.GetEvernoteLink(ApplicationConstants.EvernoteLink.Support));
		}

		public void UpgradeAccount()
		{
			AccountDetailsManager.ProcessUpgradeAccount(SyncController.Instance.GetAuthToken());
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
