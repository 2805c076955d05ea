/*
 * Connects each item of a WPF main menu to application commands, and recomputes which items are
 * enabled or checked each time a top-level submenu opens. Those states depend on the focused note,
 * how many notes are selected, whether the trash is selected, and whether the menu sits in the
 * main window or in a separate note window. The constructor does all the wiring: it registers
 * click, submenu and key handlers, fills the font submenu, sets the sign-in header and
 * connection-based enablement, and subscribes to the facade's database open and close events.
 * Those two events later re-run the same header and enablement methods through cached delegates
 * passed to the base Invoke. Dispose must be called to remove the facade subscriptions. Many
 * handlers wrap their work in try/catch and log through Logger, so a failure is logged instead of
 * leaving the routed event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Evernote.Core.Entities;
using Evernote.Common.Constants;
using Evernote.UI.Controllers;
using Evernote.UI.Controls;
using Evernote.UI.Dialogs;
using Evernote.UI.Entities;
using Evernote.UI.Utils;
using Logging = Evernote.Common.Logging;

namespace Evernote.UI.UIControllers
{
	/// <summary>
	/// Controller for a MainMenu control, reached through the base class field _control (also
	/// exposed as Control). Items are not bound to commands; every handler is attached in the
	/// constructor and every enablement rule is computed in code when its submenu opens.
	/// </summary>
	public class MainMenuController : BaseController<MainMenu>
	{
		/// <summary>
		/// Backing field for EditorEnabledFlag; it stays true until a caller sets the property.
		/// </summary>
		private bool _editorEnabledFlag = true;
		/// <summary>
		/// Delegates to SetSignInHeader and EnableMenuItems, created once in the constructor so the
		/// database event handlers can hand the same instances to Invoke each time.
		/// </summary>
		private readonly Action _setSignInHeader;
		private readonly Action<bool> _enableMenuItems;
		/// <summary>
		/// Window that hosted the menu at construction. The email and export handlers branch on
		/// whether it is a MainForm or a NoteViewDialog; any other value, including null, matches
		/// neither branch.
		/// </summary>
		private Window _window;

		/// <summary>
		/// True when the hosting window is MainForm. Submenu handlers then apply main-window rules
		/// that look at the note list's selection count; when false, the rules apply to the single
		/// note shown in the surrounding window.
		/// </summary>
		public bool MainFormMenu { get; protected set; }

		public bool EditorEnabledFlag
		{
			get { return _editorEnabledFlag; }
			set { _editorEnabledFlag = value; }
		}

		public MainMenuController(MainMenu control)
			: base(control)
		{
			// Window.GetWindow returns null when the control is not yet inside a window, and
			// MainFormMenu is then false.
			_window = Window.GetWindow(control) as Window;
			MainFormMenu = _window is MainForm;
			// The delegates are bound before any facade event is subscribed, so an event raised
			// after subscription never finds them unset.
			_setSignInHeader = SetSignInHeader;
			_enableMenuItems = EnableMenuItems;
			// SubmenuOpened handlers refresh item states just before a submenu is shown. No state
			// is tracked between openings, so each handler recomputes everything it sets from the
			// current selection and focus.
			AddHandler(_control.miView, MenuItem.SubmenuOpenedEvent, new RoutedEventHandler(miView_SubmenuOpened));
			AddHandler(_control.miFind, MenuItem.SubmenuOpenedEvent, new RoutedEventHandler(miFind_SubmenuOpened));
			AddHandler(_control.miLink, MenuItem.SubmenuOpenedEvent, new RoutedEventHandler(miLink_SubmenuOpened));
			AddHandler(_control.miFormat, MenuItem.SubmenuOpenedEvent, new RoutedEventHandler(miFormat_SubmenuOpened));
			AddHandler(_control.miStyle, MenuItem.SubmenuOpenedEvent, new RoutedEventHandler(miStyle_SubmenuOpened));
			AddHandler(_control.miEdit, MenuItem.SubmenuOpenedEvent, new RoutedEventHandler(miEdit_SubmenuOpened));
			AddHandler(_control.miFile, MenuItem.SubmenuOpenedEvent, new RoutedEventHandler(miFile_SubmenuOpened));
			// Click handlers are registered through AddMenuItemClickHandler. One handler can serve
			// several items; the three note-list view items all share miView_Click.
			AddMenuItemClickHandler(_control.miCheckForUpdates, checkForUpdates_Click);
			AddMenuItemClickHandler(_control.miExit, cmExit_Click);
			AddMenuItemClickHandler(_control.miSavedSearch, miSavedSearch_Click);
			AddMenuItemClickHandler(_control.miCreateNotebook, miCreateNotebook_Click);
			AddMenuItemClickHandler(_control.miCreateTag, miCreateTag_Click);
			AddMenuItemClickHandler(_control.miCreateNote, miCreateNote_Click);
			AddMenuItemClickHandler(_control.miCreateInkNote, miCreateInkNote_Click);
			AddMenuItemClickHandler(_control.miCreateWebCamNote, miCreateWebCamNote_Click);
			AddMenuItemClickHandler(_control.miToolsSignInOut, miSignInOut_Click);
			AddMenuItemClickHandler(_control.miToolsSync, miToolsSync_Click);
			AddMenuItemClickHandler(_control.miToolsAccInfo, miToolsAccProps_Click);
			AddMenuItemClickHandler(_control.miToolsOptions, miToolsOptions_Click);
			AddMenuItemClickHandler(_control.miClippingPreferences, miClippingPreferences_Click);
			AddMenuItemClickHandler(_control.miHelpAbout, miHelpAbout_Click);
			AddMenuItemClickHandler(_control.miMergeNotes, miMergeNotes_Click);
			AddMenuItemClickHandler(_control.miImportOneNote, miImportOneNote_Click);
			AddMenuItemClickHandler(_control.miExport, miExport_Click);
			AddMenuItemClickHandler(_control.miImportExported, miImportExported_Click);
			AddMenuItemClickHandler(_control.miPageSetup, miPageSetup_Click);
			AddMenuItemClickHandler(_control.miViewGrid, miView_Click);
			AddMenuItemClickHandler(_control.miViewList, miView_Click);
			AddMenuItemClickHandler(_control.miViewThumbnail, miView_Click);
			AddMenuItemClickHandler(_control.miHelpOnlineHelp, miHelpOnlineHelp_Click);
			AddMenuItemClickHandler(_control.miAttachFile, miAttachFile_Click);
			AddMenuItemClickHandler(_control.miSaveAttachments, miSaveAttachments_Click);
			AddMenuItemClickHandler(_control.miDelete, miDelete_Click);
			AddMenuItemClickHandler(_control.miMoveToTrash, miMoveToTrash_Click);
			AddMenuItemClickHandler(_control.miNoteSpellCheck, miNoteSpellCheck_Click);
			AddMenuItemClickHandler(_control.miEditUndo, miEditUndo_Click);
			AddMenuItemClickHandler(_control.miEditRedo, miEditRedo_Click);
			AddMenuItemClickHandler(_control.miSelectAll, miSelectAll_Click);
			AddMenuItemClickHandler(_control.miEditCut, miEditCut_Click);
			AddMenuItemClickHandler(_control.miEditCopy, miEditCopy_Click);
			AddMenuItemClickHandler(_control.miEditPaste, miEditPaste_Click);
			AddMenuItemClickHandler(_control.miEditPastePlain, miEditPastePlain_Click);
			AddMenuItemClickHandler(_control.miActivityLog, miActivityLog_Click);
			AddMenuItemClickHandler(_control.miTechSupport, miTechSupport_Click);
			AddMenuItemClickHandler(_control.miToolsAccPage, miToolsAccPage_Click);
			AddMenuItemClickHandler(_control.miEmail, miEmail_Click);
			AddMenuItemClickHandler(_control.miFindWithin, miFindWithin_Click);
			AddMenuItemClickHandler(_control.miJumpToSelection, miJumpToSelection_Click);
			AddMenuItemClickHandler(_control.miShowQueryDefinition, miShowQueryDefinition_Click);
			AddMenuItemClickHandler(_control.miShowUnusedTags, miShowUnusedTags_Click);
			AddMenuItemClickHandler(_control.miShowEditingToolbar, miShowEditingToolbar_Click);
			AddMenuItemClickHandler(_control.miShowNoteInfo, miShowNoteInfo_Click);
			AddMenuItemClickHandler(_control.miShowLeftPanel, miShowLeftPanel_Click);
			AddMenuItemClickHandler(_control.miShowMiddlePanel, miShowMiddlePanel_Click);
			AddMenuItemClickHandler(_control.miShowNotePanel, miShowNotePanel_Click);
			AddMenuItemClickHandler(_control.miGoToSelectedNote, miGoToSelectedNote_Click);
			AddMenuItemClickHandler(_control.miIncreaseIndent, miIncreaseIndent_Click);
			AddMenuItemClickHandler(_control.miDecreaseIndent, miDecreaseIndent_Click);
			AddMenuItemClickHandler(_control.miRemoveLink, miRemoveLink_Click);
			AddMenuItemClickHandler(_control.miSmaller, miSmaller_Click);
			AddMenuItemClickHandler(_control.miLarger, miLarger_Click);
			AddMenuItemClickHandler(_control.miBold, miBold_Click);
			AddMenuItemClickHandler(_control.miItalic, miItalic_Click);
			AddMenuItemClickHandler(_control.miUnderline, miUnderline_Click);
			AddMenuItemClickHandler(_control.miStrikethrough, miStrikethrough_Click);
			AddMenuItemClickHandler(_control.miLeft, miLeft_Click);
			AddMenuItemClickHandler(_control.miCenter, miCenter_Click);
			AddMenuItemClickHandler(_control.miRight, miRight_Click);
			AddMenuItemClickHandler(_control.miJustify, miJustify_Click);
			AddMenuItemClickHandler(_control.miBulletedList, miBulletedList_Click);
			AddMenuItemClickHandler(_control.miNumberedList, miNumberedList_Click);
			AddMenuItemClickHandler(_control.miAddLink, miAddLink_Click);
			AddMenuItemClickHandler(_control.miResetSearch, miResetSearch_Click);
			AddMenuItemClickHandler(_control.miFindNotes, miFindNotes_Click);
			AddMenuItemClickHandler(_control.miEncryptSelectedText, miEncryptSelectedText_Click);
			AddMenuItemClickHandler(_control.miFindNext, miFindNext_Click);
			AddMenuItemClickHandler(_control.miFindPrev, miFindPrev_Click);
			AddMenuItemClickHandler(_control.miToolsAutoUpdate, miToolsAutoUpdate_Click);
			AddMenuItemClickHandler(_control.miReleaseNotes, miReleaseNotes_Click);
			AddMenuItemClickHandler(_control.miToDoInsert, miToDoInsert_Click);
			AddMenuItemClickHandler(_control.miToDoCheck, miToDoCheck_Click);
			AddMenuItemClickHandler(_control.miToDoUncheck, miToDoUncheck_Click);
			AddMenuItemClickHandler(_control.miInsertTable, miInsertTable_Click);
			AddMenuItemClickHandler(_control.miHorizontalRule, miHorizontalRule_Click);
			AddMenuItemClickHandler(_control.miPrint, miPrint_Click);
			AddMenuItemClickHandler(_control.miPrintPreview, miPrintPreview_Click);
			AddMenuItemClickHandler(_control.miOpenTrunk,miOpenTrunk_Click);
			AddMenuItemClickHandler(_control.miSimplifyFormatting, miSimplifyFormatting_Click);

			// The sign-in header and the connection-based enablement are set once here from
			// Facade.Connected. After that, only the database open and close events change them.
			SetSignInHeader();
			EnableMenuItems(Facade.Connected);
			// Dispose removes both subscriptions. A controller that is never disposed stays
			// attached to the facade and keeps receiving these events.
			Facade.OnAfterDatabaseOpen += Facade_OnAfterDatabaseOpen;
			Facade.OnAfterDatabaseClose += Facade_OnAfterDatabaseClose;

			// Initialize fonts
			System.Drawing.Text.InstalledFontCollection fonts = new System.Drawing.Text.InstalledFontCollection();
			List<string> fontNames = new List<string>(from family in fonts.Families select family.Name);

			Evernote.UI.Entities.DefaultFont defaultFont = ApplicationContext.GetDefaultFontFamily();
			// The default font description goes in at index 0, so it is always the first font
			// entry. For installed families "Arial" and "Calibri", the list becomes [default
			// description, "Arial", "Calibri"]. UpdateDefaultFont later finds this entry through
			// DefaultFont.IsMatch on its header.
			fontNames.Insert(0, defaultFont.Descr);

			foreach (var fontName in fontNames)
			{
				var item = new MenuItem();
				// DataContext holds the string that fontItem_Click passes to SetFontFamily; Header
				// is only the visible text, though both start as the same value.
				item.DataContext = fontName;
				item.Header = fontName;
				AddHandler(item, MenuItem.ClickEvent, new RoutedEventHandler(fontItem_Click));
				_control.miFont.Items.Add(item);
			}

			// The debug menu is only considered for the main window; note dialogs never get it.
			if (MainFormMenu)
				AddDebugMenu();

			// This runs after AddDebugMenu, so a debug root item added to mainMenu also receives
			// the Escape handler.
			SubscribeKeyDown();
		}		
		
		/// <summary>
		/// Open trunk window
		/// </summary>
		private void miOpenTrunk_Click(object sender, RoutedEventArgs e)
		{
			// Opening the trunk window goes through AppCommands; a failure is logged and the menu
			// stays usable.
			try
			{
				AppCommands.Instance.ShowTrunkWindow();
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Attaches the Escape handler to each top-level item of mainMenu. The foreach casts every
		/// entry to MenuItem, so any other kind of top-level entry would throw InvalidCastException
		/// here.
		/// </summary>
		private void SubscribeKeyDown()
		{
			foreach (MenuItem item in Control.mainMenu.Items)
			{
				AddHandler(item, UIElement.KeyDownEvent, new KeyEventHandler(OnTopLevelMenuItemKeyDown));
			}
		}

		/// <summary>
		/// For test only
		/// </summary>
		private void AddDebugMenu()
		{
			// Failures while building the debug menu are logged and do not stop the constructor.
			try
			{
				// When DebugMenu.Enabled is false, nothing is created and the menu bar is
				// unchanged.
				if (!DebugMenu.Enabled)
					return;
				
				var root = new MenuItem();
				root.Header = "[DEBUG]";

				var chromeBrowser = new MenuItem();
				// run embedded browser with given url
				if (DebugMenu.GetEmbeddedBrowserUrl != null)
				{
					chromeBrowser.Header = "Embedded browser";
					AddMenuItemClickHandler(chromeBrowser, DebugMenu_RunEmbededBrowser);
					root.Items.Add(chromeBrowser);
				}

				// An empty "[DEBUG]" root is never shown: it is added only if at least one child
				// was created.
				if (root.Items.Count > 0)
					Control.mainMenu.Items.Add(root);
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// start embeded browser with given url
		/// </summary>
		private void DebugMenu_RunEmbededBrowser(object sender, RoutedEventArgs e)
		{
			// Reads the configured URL, substitutes the host, checks connectivity, then opens a
			// note-history browser window at 940 by 600. Every early exit returns silently, except
			// the network failure, which shows a message.
			try
			{
				string url = DebugMenu.GetEmbeddedBrowserUrl;
				// A null or empty URL does nothing, even though the menu item was created when the
				// URL was non-null.
				if (string.IsNullOrEmpty(url))
					return;
				// The literal %EDAM_HOST% placeholder is replaced with
				// ApplicationConstants.Instance.EvernoteWebServer, so the configured URL can name
				// the server without fixing it.
				url = url.Replace("%EDAM_HOST%", ApplicationConstants.Instance.EvernoteWebServer);
				var parentWindow = GetParentWindow();
				// A failed connection check shows the network error over the parent window and
				// stops before any browser is created.
				if (! ChromeBrowserController.CheckConnection(url))
				{
					ChromeBrowserController.ShowNetworkErrorMessage(parentWindow);
					return;
				}
				// Create is asked for a NoteHistoryViewer and the result is cast to
				// ChromeBrowserNoteHistoryController. A result of another type throws
				// InvalidCastException, which the catch below logs.
				var browserController = (ChromeBrowserNoteHistoryController)ChromeBrowserController.Create(null, ChromeBrowserType.NoteHistoryViewer);
				if (browserController == null)
					return;
				browserController.LoadUrl(url);
				browserController.SetInitialSize(new Size(940, 600));
				browserController.Show();
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Handle Esc key down for menu: if no submenu opened and note has preview chrome as current chrome, then focus chrome.
		/// </summary>
		private void OnTopLevelMenuItemKeyDown(object sender, KeyEventArgs e)
		{
			// Only the Escape key acts, and only while this top-level item's submenu is closed.
			// With a submenu open, Escape is left to WPF to close it. With it closed, focus
			// returns to the note's ChromeController, but only if that was the last focused view.
			MenuItem item = sender as MenuItem;
			if (!item.IsSubmenuOpen)
			{
				if (e.Key == Key.Escape)
				{
					var noteViewController = NoteViewController.GetFocusedNoteController();
					if (null != noteViewController && noteViewController.ChromeController.IsPreviousFocusedChrome)
						noteViewController.ChromeController.Focus();
				}
			}
		}

		private void miShowUnusedTags_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The check mark of miShowUnusedTags is copied into TagController.HideUnusedTags,
				// and the tag view is refreshed so the change shows at once. miView_SubmenuOpened
				// copies the value back into the check mark, so the two stay in step.
				TagController.Instance.HideUnusedTags = _control.miShowUnusedTags.IsChecked;
				AppCommands.Instance.RefreshTagsView();
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private void miClippingPreferences_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// ResetFocus runs before the dialog opens, the same order used by the other
				// dialog-opening handlers here.
				AppCommands.Instance.ResetFocus();
				AppCommands.Instance.ShowClippingPreferences();
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private void miActivityLog_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The activity log is given the main window from BaseController.GetMainWindow,
				// even when this menu belongs to a note dialog.
				AppCommands.Instance.ShowActivityLog(BaseController.GetMainWindow());
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private void miSimplifyFormatting_Click(object sender, RoutedEventArgs e)
		{
			// Clears text styling through AppCommands; availability is set by
			// miFormat_SubmenuOpened, which ties it to the font dialog rule.
			AppCommands.Instance.ResetTextStyle();
		}

		private void miPrintPreview_Click(object sender, RoutedEventArgs e)
		{
			// Print preview has no try/catch, so an exception from ShowPrintPreviewDialog
			// propagates out of the click event.
			AppCommands.Instance.ShowPrintPreviewDialog();
		}

		private void miPrint_Click(object sender, RoutedEventArgs e)
		{
			// Focus is reset before printing the selected notes. In the main window,
			// miFile_SubmenuOpened enables Print only when at least one note is selected.
			AppCommands.Instance.ResetFocus();
			AppCommands.Instance.PrintSelectedNotes();
		}

		/// <summary>
		/// The insert commands below are static: they touch no controller state and act on
		/// whichever editor AppCommands targets. Each one logs its own failures.
		/// </summary>
		private static void miHorizontalRule_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				AppCommands.Instance.InsertHorizontalRule();
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private static void miInsertTable_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				AppCommands.Instance.InsertTable();
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private static void miToDoInsert_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				AppCommands.Instance.InsertTodo();
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Check and uncheck share SetToDoCheckState and differ only in the flag, true here. Both
		/// items are enabled only when HasToDoItems finds to-do items in the editor's images.
		/// </summary>
		private static void miToDoCheck_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				AppCommands.Instance.SetToDoCheckState(true);
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private static void miToDoUncheck_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				AppCommands.Instance.SetToDoCheckState(false);
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}
		
		/// <summary>
		/// Works only when a note view has focus. The toolbar is toggled only for notes that are
		/// not deleted, but the preference is stored either way. The preference taken from the
		/// item's check mark is kept in two places: ShowMainEditingToolbar for the integrated note
		/// view, and ShowSeparateEditingToolbar for a note in its own window. miView_SubmenuOpened
		/// reads the matching one back.
		/// </summary>
		private void miShowEditingToolbar_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				NoteViewController noteViewController = NoteViewController.GetFocusedNoteController();
				if (noteViewController != null)
				{
					if (!noteViewController.CurrentNote.IsDeletedNote)
						AppCommands.Instance.ToggleEditingToolbar();

					if (AppCommands.Instance.IntegratedControllerInUse())
						ApplicationContext.ShowMainEditingToolbar = _control.miShowEditingToolbar.IsChecked;
					else
						ApplicationContext.ShowSeparateEditingToolbar = _control.miShowEditingToolbar.IsChecked;
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private static void miToolsAutoUpdate_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Opens the auto-update folder; errors are logged.
				AppCommands.Instance.ShowApplicationAutoUpdateFolder();
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Routes click registration through the base AddHandler with MenuItem.ClickEvent, the same
		/// path used for the submenu and key handlers.
		/// </summary>
		private void AddMenuItemClickHandler(MenuItem menuItem, RoutedEventHandler handler)
		{
			AddHandler(menuItem, MenuItem.ClickEvent, handler);
		}

		/// <summary>
		/// The facade subscriptions are removed before base.Dispose, so no database event reaches a
		/// controller whose base has already been torn down.
		/// </summary>
		public override void Dispose()
		{
			UnsubscribeControlEvents();
			base.Dispose();
		}

		private void UnsubscribeControlEvents()
		{
			Facade.OnAfterDatabaseOpen -= Facade_OnAfterDatabaseOpen;
			Facade.OnAfterDatabaseClose -= Facade_OnAfterDatabaseClose;
		}

		private static void miFindPrev_Click(object sender, RoutedEventArgs e)
		{
			// Find previous and find next are enabled only while the find-within-note bar is
			// showing; see miFind_SubmenuOpened.
			AppCommands.Instance.FindPrevBySearch();
		}

		private static void miFindNext_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.FindNextBySearch();
		}

		private static void miResetSearch_Click(object sender, RoutedEventArgs e)
		{
			// Resetting the search is always available; no submenu handler changes this item.
			AppCommands.Instance.ResetSearch();
		}

		private static void miEncryptSelectedText_Click(object sender, RoutedEventArgs e)
		{
			// Encrypts the selected text. miEdit_SubmenuOpened enables the item from
			// AppCommands.EncryptionEnabled.
			AppCommands.Instance.EncryptSelection();
		}

		private static void miReleaseNotes_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Focus is reset before the modal release notes dialog opens.
				AppCommands.Instance.ResetFocus();
				ReleaseNotesDialogController.ShowDialog();
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private void miFile_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			// The whole update is skipped when there is no focused note controller, no chrome
			// controller, or no saved search list controller. In that case every File item keeps
			// the state it had the last time the menu opened.
			try
			{
				NoteContainerController noteContainerController = (NoteContainerController)ExistingControllers.Instance.GetController(typeof(NoteContainerController));
				TrashPanelController trashController = ExistingControllers.Instance.GetController<TrashPanelController>();

				NoteViewController focusedNoteController = NoteViewController.GetFocusedNoteController();
				ChromeController chromeController = AppCommands.Instance.GetChromeController();
				SavedSearchListController savedSearchListController = ExistingControllers.Instance.GetController<SavedSearchListController>();

				if (focusedNoteController != null && chromeController != null && savedSearchListController != null)
				{
					Note currentNote = focusedNoteController.CurrentNote;

					if (MainFormMenu)
					{
						// In the main window, the webcam note item is hidden rather than disabled
						// when AppCommands.IsWebCamEnabled is false.
						_control.miCreateWebCamNote.Visibility = AppCommands.IsWebCamEnabled ? Visibility.Visible : Visibility.Collapsed;

						// A new saved search is offered only when the trash is not selected and no
						// saved search is selected in the list.
						_control.miSavedSearch.IsEnabled = !trashController.TrashSelected && savedSearchListController.Control.lstSavedSearches.SelectedItems.Count == 0;
						// Export needs at least one selected note and no trash selection. Email,
						// Print and Print Preview need only a selection. With two notes selected
						// outside the trash, Export and Email are enabled, but Attach File is not,
						// because it needs exactly one note.
						_control.miExport.IsEnabled = noteContainerController.GetSelectedNotes().Count > 0 && !trashController.TrashSelected;

						_control.miEmail.IsEnabled = _control.miPrint.IsEnabled = _control.miPrintPreview.IsEnabled = noteContainerController.GetSelectedNotes().Count > 0;

						if (currentNote != null)
						{
							// Attaching a file needs all of the following: the note is not deleted
							// and not ink, the editor view was the last focused, exactly one note
							// is selected, and the current selection is not already encrypted
							// text.
							_control.miAttachFile.IsEnabled = !currentNote.IsDeletedNote && !currentNote.IsInk && chromeController.IsPreviousFocusedChrome && noteContainerController.GetSelectedNotes().Count == 1 && !focusedNoteController.ChromeController.ChromeWrapper.IsSelectedTextAlreadyEncrypted();
							_control.miSaveAttachments.IsEnabled = currentNote.CanSaveAttachments() && !currentNote.IsInk && noteContainerController.GetSelectedNotes().Count == 1;
						}
						else
							_control.miAttachFile.IsEnabled = _control.miSaveAttachments.IsEnabled = false;

					}
					else
					{
						// In a note dialog, each item follows only the one displayed note; the
						// list selection count is not consulted.
						if (currentNote != null)
						{
							_control.miExport.IsEnabled = !currentNote.IsDeletedNote;
							_control.miAttachFile.IsEnabled = !currentNote.IsDeletedNote && !currentNote.IsInk && !focusedNoteController.ChromeController.ChromeWrapper.IsSelectedTextAlreadyEncrypted();
							_control.miSaveAttachments.IsEnabled = currentNote.CanSaveAttachments() && !currentNote.IsInk;
							// For a deleted note, Move to Trash and the separator before Exit are
							// collapsed together, so no stray separator is left behind.
							_control.miMoveToTrash.Visibility = _control.miExitSeparator.Visibility = currentNote.IsDeletedNote ? Visibility.Collapsed : Visibility.Visible;
						}
						else
							_control.miExport.IsEnabled = _control.miAttachFile.IsEnabled = _control.miSaveAttachments.IsEnabled = false;

						// Email, Page Setup, Print and Print Preview are always enabled in a note
						// dialog, because it always shows a note.
						_control.miEmail.IsEnabled = _control.miPageSetup.IsEnabled = _control.miPrint.IsEnabled = _control.miPrintPreview.IsEnabled = true;
					}
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private void miEdit_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			// Recomputes the Edit items for the focused note. With no focused note controller,
			// nothing changes. With a controller but no current note, every direct MenuItem child
			// except miFind is disabled.
			try
			{
				MainFormController mainFormController = ExistingControllers.Instance.GetController<MainFormController>();
				NoteViewController noteViewController = NoteViewController.GetFocusedNoteController();
				NoteContainerController contrl = ExistingControllers.Instance.GetController<NoteContainerController>();

				if (noteViewController != null)
				{
					var currentNote = noteViewController.CurrentNote;

					if (currentNote != null)
					{
						// Select All is decided by AppCommands.CanSelectAll, which is told whether
						// this is the main window menu.
						_control.miSelectAll.IsEnabled = AppCommands.Instance.CanSelectAll(MainFormMenu, noteViewController);

						if (MainFormMenu)
						{
							if (noteViewController.CurrentNoteEditor != null)
							{
								INoteContentEditor editor = noteViewController.CurrentNoteEditor;

								// For editors flagged IsNoteEditor, the editor is cast to
								// ChromeController to read IndentDisabled, and the result is
								// passed to CanPaste. An editor flagged this way that is not a
								// ChromeController throws InvalidCastException, the catch logs it,
								// and the remaining items keep their old states.
								bool isIndentDisabled = editor != null && editor.IsNoteEditor ? ((ChromeController)editor).IndentDisabled() : false;

								// Main window rules require exactly one selected note. Undo and
								// Redo also require a note that is not deleted and an editor
								// reporting CanUndo or CanRedo.
								_control.miEditUndo.IsEnabled = contrl.GetSelectedNotes().Count == 1 && !currentNote.IsDeletedNote && editor.CanUndo();
								_control.miEditRedo.IsEnabled = contrl.GetSelectedNotes().Count == 1 && !currentNote.IsDeletedNote && editor.CanRedo();
								// A rich-text note accepts Paste only if it is not deleted and its
								// editor view was the last focused. An ink note skips both tests
								// and relies on CanPaste alone.
								_control.miEditPaste.IsEnabled = contrl.GetSelectedNotes().Count == 1 && (((!currentNote.IsInk && !currentNote.IsDeletedNote && noteViewController.ChromeController.IsPreviousFocusedChrome) || currentNote.IsInk) && AppCommands.Instance.CanPaste(editor, isIndentDisabled));
								// Plain-text paste also asks the editor whether it supports the
								// current clipboard data object, so the result changes with what
								// is on the clipboard when the menu opens.
								_control.miEditPastePlain.IsEnabled = contrl.GetSelectedNotes().Count == 1 && !currentNote.IsDeletedNote && !currentNote.IsInk && noteViewController.ChromeController.IsPreviousFocusedChrome && editor.SupportPaste(Clipboard.GetDataObject()) && AppCommands.Instance.CanPasteAsPlainText();
							}
							else
								_control.miEditUndo.IsEnabled = _control.miEditRedo.IsEnabled = _control.miEditPaste.IsEnabled = _control.miEditPastePlain.IsEnabled = false;

							// Cut and Delete need one selected note that is not deleted, plus
							// either non-empty selected HTML or an ink note. Copy drops the
							// deleted test, so content can still be copied from a trashed note.
							// For example, one selected rich note with "abc" selected enables all
							// three; two selected notes disable all three.
							_control.miEditCut.IsEnabled = (contrl.GetSelectedNotes().Count == 1 && !currentNote.IsDeletedNote && !string.IsNullOrEmpty(noteViewController.ChromeController.ChromeWrapper.GetSelectedHTML())) || (contrl.GetSelectedNotes().Count == 1 && !currentNote.IsDeletedNote && currentNote.IsInk);
							_control.miEditCopy.IsEnabled = (contrl.GetSelectedNotes().Count == 1 && !string.IsNullOrEmpty(noteViewController.ChromeController.ChromeWrapper.GetSelectedHTML())) || (contrl.GetSelectedNotes().Count == 1 && currentNote.IsInk);
							_control.miDelete.IsEnabled = (contrl.GetSelectedNotes().Count == 1 && !currentNote.IsDeletedNote && !string.IsNullOrEmpty(noteViewController.ChromeController.ChromeWrapper.GetSelectedHTML())) || (contrl.GetSelectedNotes().Count == 1 && !currentNote.IsDeletedNote && currentNote.IsInk);
							// Spell check also needs text in the note and the note view panel
							// expanded.
							_control.miNoteSpellCheck.IsEnabled = contrl.GetSelectedNotes().Count == 1 && !currentNote.IsDeletedNote && !currentNote.IsInk && AppCommands.Instance.NoteContainsText() && !mainFormController.NoteViewIsCollapsed();
							_control.miEncryptSelectedText.IsEnabled = AppCommands.Instance.EncryptionEnabled();
							// Merge Notes is updated only in the main window branch; in a dialog
							// it keeps whatever state it already has.
							_control.miMergeNotes.IsEnabled = AppCommands.Instance.MergeNotesMenuEnabled();
						}
						else
						{
							if (noteViewController.CurrentNoteEditor != null)
							{
								INoteContentEditor editor = noteViewController.CurrentNoteEditor;

								bool isIndentDisabled = editor != null && editor.IsNoteEditor ? ((ChromeController)editor).IndentDisabled() : false;

								// The dialog branch applies the same rules as the main window,
								// without the selection count.
								_control.miEditUndo.IsEnabled = editor.CanUndo() && !currentNote.IsDeletedNote;
								_control.miEditRedo.IsEnabled = editor.CanRedo() && !currentNote.IsDeletedNote;
								_control.miEditPaste.IsEnabled = (((!currentNote.IsInk && !currentNote.IsDeletedNote && noteViewController.ChromeController.IsPreviousFocusedChrome) || currentNote.IsInk) && AppCommands.Instance.CanPaste(editor, isIndentDisabled));
								_control.miEditPastePlain.IsEnabled = !currentNote.IsDeletedNote && !currentNote.IsInk && noteViewController.ChromeController.IsPreviousFocusedChrome && editor.SupportPaste(Clipboard.GetDataObject()) && AppCommands.Instance.CanPasteAsPlainText();
							}
							else
								_control.miEditUndo.IsEnabled = _control.miEditRedo.IsEnabled = _control.miEditPaste.IsEnabled = _control.miEditPastePlain.IsEnabled = false;

							_control.miEditCut.IsEnabled = (!currentNote.IsDeletedNote && !string.IsNullOrEmpty(noteViewController.ChromeController.ChromeWrapper.GetSelectedHTML())) || (!currentNote.IsDeletedNote && currentNote.IsInk);
							// An ink note always allows Copy in a dialog, deleted or not. A rich
							// note needs a non-empty HTML selection.
							_control.miEditCopy.IsEnabled = (!string.IsNullOrEmpty(noteViewController.ChromeController.ChromeWrapper.GetSelectedHTML()) && !currentNote.IsInk) || currentNote.IsInk;
							_control.miDelete.IsEnabled = (!currentNote.IsDeletedNote && !string.IsNullOrEmpty(noteViewController.ChromeController.ChromeWrapper.GetSelectedHTML())) || (!currentNote.IsDeletedNote && currentNote.IsInk);
							// Unlike the main window rule, the spell check here does not look at
							// whether a note view panel is collapsed.
							_control.miNoteSpellCheck.IsEnabled = !currentNote.IsDeletedNote && !currentNote.IsInk && AppCommands.Instance.NoteContainsText();
							_control.miEncryptSelectedText.IsEnabled = AppCommands.Instance.EncryptionEnabled();
						}
					}
					else
						foreach (var item in _control.miEdit.Items)
						{
							// miFind is left enabled, so searching stays available even without a
							// current note.
							if ((item is MenuItem) && (item != _control.miFind))
							{
								MenuItem menuItem = (MenuItem)item;
								menuItem.IsEnabled = false;
							}
						}
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private void miFormat_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			try
			{
				// GetFocusedOrIntegratedController gives the note view to act on. Comparing it
				// with the integrated controller tells whether the menu is acting on the main
				// window's note view or on a separate note.
				NoteViewController mainNoteViewController = NoteViewController.GetFocusedOrIntegratedController;
				NoteViewController integratedNoteViewController = NoteViewController.GetIntegratedNoteViewController;

				NoteContainerController noteContainerController = ExistingControllers.Instance.GetController<NoteContainerController>();
				TrashPanelController trashController = ExistingControllers.Instance.GetController<TrashPanelController>();

				Note currentNote = mainNoteViewController.CurrentNote;
				ChromeController chromeController = mainNoteViewController.ChromeController;
				// The link helper is a nullable struct describing the link state at the editor
				// selection. It is passed unchanged to LinkEnabled.
				HtmlLinkHelper? linkHelper = HtmlActionHelper.GetHtmlLinkHelper(chromeController.ChromeWrapper);

				// For the integrated view, content counts as editable only with exactly one
				// selected note, no trash selection, the editor view last focused, and a non-ink
				// note. For a separate note, the note must not be deleted, the editor must have
				// been last focused, and the note must not be ink.
				bool isContentEditable = mainNoteViewController == integratedNoteViewController
					? noteContainerController.GetSelectedNotes().Count == 1 && !trashController.TrashSelected && mainNoteViewController.ChromeController.IsPreviousFocusedChrome && !currentNote.IsInk
					: !currentNote.IsDeletedNote && mainNoteViewController.ChromeController.IsPreviousFocusedChrome && !currentNote.IsInk;

				// Font and Simplify Formatting also need FontDialogEnabled for this chrome
				// controller.
				bool isFontDialogEnabled = isContentEditable && AppCommands.Instance.FontDialogEnabled(chromeController);
				_control.miFont.IsEnabled = _control.miSimplifyFormatting.IsEnabled = isFontDialogEnabled;
				_control.miStyle.IsEnabled = isContentEditable;

				// Smaller and Larger depend only on EnableChangeFontSize (false asks about
				// decreasing, true about increasing). An item is disabled when the answer is
				// ChangeFontSizeAction.Disabled, whatever isContentEditable says.
				var smallerAction = AppCommands.Instance.EnableChangeFontSize(false);
				_control.miSmaller.IsEnabled = smallerAction != AppCommands.ChangeFontSizeAction.Disabled;

				var largerAction = AppCommands.Instance.EnableChangeFontSize(true);
				_control.miLarger.IsEnabled = largerAction != AppCommands.ChangeFontSizeAction.Disabled;

				_control.miLink.IsEnabled = isContentEditable && chromeController.LinkEnabled(linkHelper);
				_control.miAlignment.IsEnabled = _control.miInsertTable.IsEnabled = _control.miHorizontalRule.IsEnabled = isContentEditable;
				_control.miLists.IsEnabled = isContentEditable && AppCommands.Instance.ListEnabled();
				// Indent, the to-do submenu and both indent commands are switched together, and
				// all need the chrome controller not to report IndentDisabled.
				_control.miIncreaseIndent.IsEnabled = _control.miDecreaseIndent.IsEnabled = _control.miIndent.IsEnabled = _control.miToDo.IsEnabled = isContentEditable && !chromeController.IndentDisabled();

				// For a separate note, a deleted or ink note turns off every formatting item,
				// including Smaller and Larger, which were not gated above. This block must follow
				// the general assignments or they would overwrite it.
				if (mainNoteViewController != integratedNoteViewController)
				{
					if (currentNote.IsDeletedNote || currentNote.IsInk)
						_control.miFont.IsEnabled = _control.miStyle.IsEnabled = _control.miSmaller.IsEnabled = _control.miLarger.IsEnabled =
							_control.miLink.IsEnabled = _control.miAlignment.IsEnabled = _control.miLists.IsEnabled = _control.miToDo.IsEnabled =
							_control.miInsertTable.IsEnabled = _control.miHorizontalRule.IsEnabled = _control.miIncreaseIndent.IsEnabled =
							_control.miDecreaseIndent.IsEnabled = _control.miIndent.IsEnabled = false;
				}

				// The to-do check and uncheck items depend only on whether the editor's image
				// collection contains to-do items, not on isContentEditable.
				if (currentNote != null)
					_control.miToDoCheck.IsEnabled = _control.miToDoUncheck.IsEnabled = AppCommands.Instance.HasToDoItems(chromeController.ChromeWrapper.GetImageCollection());
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private static void miFindNotes_Click(object sender, RoutedEventArgs e)
		{
			// Moves keyboard focus to the search box.
			AppCommands.Instance.SelectSearchBox();
		}

		private static void fontItem_Click(object sender, RoutedEventArgs e)
		{
			// The font to apply comes from DataContext, which the constructor and
			// UpdateDefaultFont keep as a string. An item with any other DataContext would throw
			// on this cast.
			var item = (MenuItem) sender;
			AppCommands.Instance.SetFontFamily((string) item.DataContext);
		}

		private void miAddLink_Click(object sender, RoutedEventArgs e)
		{
			// CommandParameter is filled by miLink_SubmenuOpened only when a link can be added or
			// edited. This handler empties it before opening the dialog, so each prepared helper
			// is used once.
			try
			{
				if (_control.miAddLink.CommandParameter != null)
				{
					// Boxing a HtmlLinkHelper? that has a value stores the plain struct, so this
					// direct cast unboxes what miLink_SubmenuOpened stored.
					var helper = (HtmlLinkHelper)_control.miAddLink.CommandParameter;
					_control.miAddLink.CommandParameter = null;
					var chromeCMController = AppCommands.Instance.GetChromeContextMenuController();
					if (null != chromeCMController)
						chromeCMController.ShowInsertHyperlinkDialog(helper.CanAdd, helper.Href);
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private static void miNumberedList_Click(object sender, RoutedEventArgs e)
		{
			// Numbered and bulleted lists are enabled by miFormat_SubmenuOpened only when content
			// is editable and ListEnabled holds.
			AppCommands.Instance.OrderedList();
		}

		private static void miBulletedList_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.BulletedList();
		}

		private static void miJustify_Click(object sender, RoutedEventArgs e)
		{
			// The alignment commands act on the current editor; miFormat_SubmenuOpened enables the
			// parent item miAlignment only when content is editable.
			AppCommands.Instance.Justify();
		}

		private static void miRight_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.AlignRight();
		}

		private static void miCenter_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.Center();
		}

		private static void miLeft_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.AlignLeft();
		}

		private static void miUnderline_Click(object sender, RoutedEventArgs e)
		{
			// The style commands take their check marks from miStyle_SubmenuOpened, which reads
			// the current selection style.
			AppCommands.Instance.MakeUnderlined();
		}

		private static void miStrikethrough_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.MakeStrikeThrough();
		}

		private static void miItalic_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.MakeItalic();
		}

		private static void miBold_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.MakeBold();
		}

		private static void miLarger_Click(object sender, RoutedEventArgs e)
		{
			// Larger and Smaller are enabled from EnableChangeFontSize in miFormat_SubmenuOpened.
			AppCommands.Instance.IncreaseFontSize();
		}

		private static void miSmaller_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.DecreaseFontSize();
		}

		private void miRemoveLink_Click(object sender, RoutedEventArgs e)
		{
			// The parameter only records that miLink_SubmenuOpened found a removable link. It is
			// emptied, and RemoveHyperlink then acts on the current selection.
			if (_control.miRemoveLink.CommandParameter != null)
			{
				_control.miRemoveLink.CommandParameter = null;
				AppCommands.Instance.RemoveHyperlink();
			}
		}

		private void miLink_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			try
			{
				// When no note view has focus, the integrated note view is used, so the Link
				// submenu still reflects the main window's editor.
				NoteViewController noteViewController = NoteViewController.GetFocusedNoteController() ?? NoteViewController.GetIntegratedNoteViewController;
				HtmlLinkHelper? linkHelper = HtmlActionHelper.GetHtmlLinkHelper(noteViewController.ChromeController.ChromeWrapper);

				// If no link helper is returned, both items keep their previous enablement, header
				// and parameter.
				if (linkHelper != null)
				{
					_control.miRemoveLink.IsEnabled = linkHelper.Value.CanRemove;
					// CommandParameter doubles as the signal that a click is allowed: it is set to
					// the helper only when the action is possible, and the click handlers do
					// nothing when it is null.
					_control.miRemoveLink.CommandParameter = linkHelper.Value.CanRemove ? linkHelper : null;

					_control.miAddLink.IsEnabled = linkHelper.Value.CanAdd || linkHelper.Value.CanEdit;
					// The same item reads Insert or Edit, depending on CanAdd.
					_control.miAddLink.Header = linkHelper.Value.CanAdd ? Properties.Resources.ChromeContextMenu_Insert : Properties.Resources.ChromeContextMenu_Edit;
					_control.miAddLink.CommandParameter = linkHelper.Value.CanAdd || linkHelper.Value.CanEdit ? linkHelper : null;
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private void miStyle_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			try
			{
				// Uses the same fallback to the integrated note view as the Link submenu.
				NoteViewController noteViewController = NoteViewController.GetFocusedNoteController() ?? NoteViewController.GetIntegratedNoteViewController;
				ChromeController chromeController = noteViewController.ChromeController;
				SelectionStyle? selectionStyle = chromeController.GetCurrentSelectionStyle();

				// When the selection style is unknown, the Bold, Italic, Underline and
				// Strikethrough marks keep their previous values.
				if (selectionStyle != null)
				{
					_control.miBold.IsChecked = selectionStyle.Value.HasBold;
					_control.miItalic.IsChecked = selectionStyle.Value.HasItalic;
					_control.miUnderline.IsChecked = selectionStyle.Value.HasUnderline;
					_control.miStrikethrough.IsChecked = selectionStyle.Value.HasStrikeout;
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private static void miDecreaseIndent_Click(object sender, RoutedEventArgs e)
		{
			// Indent commands are enabled by miFormat_SubmenuOpened only when the chrome
			// controller does not report IndentDisabled.
			AppCommands.Instance.DecreaseIndent();
		}

		private static void miIncreaseIndent_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.IncreaseIndent();
		}

		private static void miShowNoteInfo_Click(object sender, RoutedEventArgs e)
		{
			// Shows or hides the note headers. miView_SubmenuOpened sets this item's check mark
			// from ShowNoteInfoPanel.
			AppCommands.Instance.ToggleNoteHeaders();
		}

		private void miShowLeftPanel_Click(object sender, RoutedEventArgs e)
		{
			// The three panel toggles below show or hide the side panel, the note list and the
			// note view. miView_SubmenuOpened mirrors their collapsed state as check marks.
			AppCommands.Instance.ToggleSidePanel();
		}

		private void miShowMiddlePanel_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.ToggleNoteList();
		}

		private void miShowNotePanel_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.ToggleNoteView();
		}

		private static void miGoToSelectedNote_Click(object sender, RoutedEventArgs e)
		{
			// Enabled only with one selected note and the note list expanded; see
			// miView_SubmenuOpened.
			AppCommands.Instance.GotoSelectedNote();
		}

		private void miShowQueryDefinition_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The check mark for this item is read back from
				// MainFormController.QueryDefinitionVisible when the View menu opens.
				AppCommands.Instance.ToggleQueryDefinition();
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private static void miJumpToSelection_Click(object sender, RoutedEventArgs e)
		{
			// Enabled by miFind_SubmenuOpened only when NoteHasSelection is true.
			AppCommands.Instance.JumpToSelection();
		}

		private void miFind_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			try
			{
				MainFormController mainFormController = ExistingControllers.Instance.GetController<MainFormController>();
				NoteViewController noteViewController = NoteViewController.GetFocusedNoteController();
				// A missing focused note controller gives a null current note, which turns off the
				// find-within items below.
				Note currentNote = noteViewController != null ? noteViewController.CurrentNote : null;
				NoteContainerController noteContainerController = ExistingControllers.Instance.GetController<NoteContainerController>();
				TrashPanelController trashController = ExistingControllers.Instance.GetController<TrashPanelController>();

				// Find Notes is enabled whenever the trash is selected, and otherwise only when at
				// least one note is selected.
				_control.miFindNotes.IsEnabled = (noteContainerController.GetSelectedNotes().Count > 0 && !trashController.TrashSelected) || trashController.TrashSelected;
				// Finding within a note needs exactly one selected, non-ink note, no trash
				// selection, and the note view panel expanded.
				bool canFindWithin = (currentNote != null && noteContainerController.GetSelectedNotes().Count == 1 && !currentNote.IsInk && !trashController.TrashSelected && !mainFormController.NoteViewIsCollapsed());
				_control.miFindWithin.IsEnabled = canFindWithin && AppCommands.Instance.NoteContainsText();
				// Find Next and Find Previous also need the controller's showFindWithinNote flag,
				// so they are enabled only while the find-within bar is showing. If
				// noteViewController were null, canFindWithin is already false and the && stops
				// before the field is read.
				_control.miFindNext.IsEnabled = _control.miFindPrev.IsEnabled = canFindWithin && noteViewController.showFindWithinNote && AppCommands.Instance.NoteContainsText();

				// In a note dialog, the selection count is not checked. In the main window,
				// exactly one note must be selected in NoteController.Instance, which is a
				// different source from the note container used above.
				_control.miJumpToSelection.IsEnabled = (!MainFormMenu || NoteController.Instance.SelectedNotes.Count == 1) && NoteHasSelection();
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// True only when a focused note controller exists and GetSelectedHTML returns non-null. An
		/// empty string still counts as a selection here, unlike the IsNullOrEmpty checks in
		/// miEdit_SubmenuOpened. Exceptions are logged and treated as no selection.
		/// </summary>
		private static bool NoteHasSelection()
		{
			try
			{
				NoteViewController noteViewController = NoteViewController.GetFocusedNoteController();
				if (noteViewController != null && noteViewController.ChromeController.ChromeWrapper.GetSelectedHTML() != null)
					return true;
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
			return false;
		}

		private static void miFindWithin_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.FindWithinNote();
		}

		private static void miSaveAttachments_Click(object sender, RoutedEventArgs e)
		{
			// Focus is reset before the save dialog opens. In the main window, the item is enabled
			// only when one selected note can save attachments.
			AppCommands.Instance.ResetFocus();
			AppCommands.Instance.SaveAttachments();
		}

		private static void miDelete_Click(object sender, RoutedEventArgs e)
		{
			// Deletes the selected text, not the note; its enablement matches Cut.
			AppCommands.Instance.DeleteSelectedText();
		}

		private static void miAttachFile_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Attach File can open a file picker, so its failures are logged instead of
				// propagated.
				AppCommands.Instance.AttachFiles();
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private static void miNoteSpellCheck_Click(object sender, RoutedEventArgs e)
		{
			// Enabled only for a non-ink, non-deleted note with text, as set in
			// miEdit_SubmenuOpened.
			AppCommands.Instance.StartSpellCheck();
		}

		private static void miCreateInkNote_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.CreateNewInkNote();
		}

		private static void miCreateWebCamNote_Click(object sender, RoutedEventArgs e)
		{
			// The webcam note item is collapsed in the main window when the webcam is disabled;
			// see miFile_SubmenuOpened.
			AppCommands.Instance.ResetFocus();
			AppCommands.Instance.CreateNewWebCamNote();
		}

		private void miEmail_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				AppCommands.Instance.ResetFocus();

				// The main window emails its selected notes. A note dialog emails only its focused
				// note, and only when both the controller and its note exist. Any other host does
				// nothing.
				if (_window is MainForm)
					AppCommands.Instance.EmailSelectedNote(_window);
				else if (_window is NoteViewDialog) 
				{
					NoteViewController noteController = NoteViewController.GetFocusedNoteController();

					if (null != noteController)
					{
						Note note = noteController.CurrentNote;

						if (null != note)
							AppCommands.Instance.EmailNote(_window, note);
					}
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private static void miHelpOnlineHelp_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.Help();
		}

		private static void miToolsAccPage_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Opens the account page link, built with the current sync auth token, in the
				// shell's default handler through Process.Start.
				ApplicationConstants.EvernoteLink link = ApplicationConstants.EvernoteLink.Account;
				LinkBuilderContext context = new LinkBuilderContext()
				{
					AuthToken = SyncController.Instance.GetAuthToken()
				};
				Process.Start(ApplicationConstants.GetEvernoteLink(link, context));
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private void miTechSupport_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				ApplicationConstants.EvernoteLink link = ApplicationConstants.EvernoteLink.Support;
				LinkBuilderContext context = new LinkBuilderContext();
				// User details are added to the support link only while connected. When offline,
				// the link is built from an empty context.
				if (Facade.Connected)
				{
					context.UserName = ApplicationController.Instance.CurrentContext.UserName;
					context.Email = Facade.AccountDetailsManager.GetUserIncomingEmailAddress;
					// Premium means a privilege level whose integer value is above Free. Free
					// itself gives false, and any higher level gives true.
					context.IsPremium = (int)Facade.AccountDetailsManager.UserPrivilegeLevel > (int)UserPrivilegeLevel.Free;
				}
				Process.Start(ApplicationConstants.GetEvernoteLink(link, context));
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private static void miSelectAll_Click(object sender, RoutedEventArgs e)
		{
			// The clipboard and undo commands below act on the current editor.
			// miEdit_SubmenuOpened sets their availability.
			AppCommands.Instance.SelectAll();
		}

		private static void miEditPaste_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.Paste();
		}

		private static void miEditPastePlain_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.PasteAsPlainText();
		}

		private static void miEditCopy_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.Copy();
		}

		private static void miEditCut_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.Cut();
		}

		private static void miEditRedo_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.Redo();
		}

		private static void miEditUndo_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.Undo();
		}

		private static void miUndeleteNote_Click(object sender, RoutedEventArgs e)
		{
			// Restores notes through RestoreNotes with false as its argument.
			AppCommands.Instance.RestoreNotes(false);
		}

		private static void miMoveToTrash_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.DeleteCurrentNote();
		}

		private static void miNoteTag_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Collects the Uid of every selected note and passes the list to CreateNewTag. A
				// missing controller or a null selection list does nothing.
				NoteContainerController contrl = (NoteContainerController)ExistingControllers.Instance.GetController(typeof(NoteContainerController));

				if (contrl != null)
				{
					List<Note> noteTemp = contrl.GetSelectedNotes();
					if (noteTemp != null)
					{
						List<Int32> notelist = noteTemp.Select(n => n.Uid).ToList();

						AppCommands.Instance.CreateNewTag(notelist);
					}
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private void miView_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			try
			{
				// Refreshes View check marks and enablement. Main window rules are applied first;
				// when a separate note view is active, some of them are overridden afterwards.
				NoteContainerController noteContainerController = (NoteContainerController)ExistingControllers.Instance.GetController(typeof(NoteContainerController));
				NoteViewTypeSwitcherController noteViewTypeSwitcherController = (NoteViewTypeSwitcherController)ExistingControllers.Instance.GetController(typeof(NoteViewTypeSwitcherController));
				TrashPanelController trashController = ExistingControllers.Instance.GetController<TrashPanelController>();
				NoteViewController mainNoteViewController = NoteViewController.GetFocusedOrIntegratedController;
				NoteViewController integratedNoteViewController = NoteViewController.GetIntegratedNoteViewController;
				MainFormController mainFormController = ExistingControllers.Instance.GetController<MainFormController>();

				// The three view items act as radio items: the one whose Tag equals the switcher's
				// Check is checked and the other two are cleared. If Check is List, for example,
				// List is checked and Grid and Thumbnail are unchecked. Each Tag must hold a
				// NotesViewType, or the cast throws.
				if (noteViewTypeSwitcherController != null)
				{
					if (noteViewTypeSwitcherController.Check == (NotesViewType)_control.miViewThumbnail.Tag)
					{
						_control.miViewThumbnail.IsChecked = true;
						_control.miViewGrid.IsChecked = _control.miViewList.IsChecked = false;
					}
					else if (noteViewTypeSwitcherController.Check == (NotesViewType)_control.miViewList.Tag)
					{
						_control.miViewList.IsChecked = true;
						_control.miViewGrid.IsChecked = _control.miViewThumbnail.IsChecked = false;
					}
					else if (noteViewTypeSwitcherController.Check == (NotesViewType)_control.miViewGrid.Tag)
					{
						_control.miViewGrid.IsChecked = true;
						_control.miViewList.IsChecked = _control.miViewThumbnail.IsChecked = false;
					}
				}

				if (mainNoteViewController != null)
				{
					_control.miShowNoteInfo.IsChecked = mainNoteViewController.ShowNoteInfoPanel;
				}

				_control.miShowQueryDefinition.IsChecked = mainFormController.QueryDefinitionVisible;
				_control.miShowUnusedTags.IsChecked = TagController.Instance.HideUnusedTags;
				// Note info needs one selected note and an expanded note view. Go To Selected Note
				// needs one selected note and an expanded note list.
				_control.miShowNoteInfo.IsEnabled = noteContainerController.GetSelectedNotes().Count == 1 && !mainFormController.NoteViewIsCollapsed();
				_control.miGoToSelectedNote.IsEnabled = noteContainerController.GetSelectedNotes().Count == 1 && !mainFormController.NoteListIsCollapsed();

				_control.miShowEditingToolbar.IsEnabled = noteContainerController.GetSelectedNotes().Count == 1 && !trashController.TrashSelected && !mainFormController.NoteViewIsCollapsed();
				// By default, the check mark follows the integrated toolbar preference,
				// ShowMainEditingToolbar.
				_control.miShowEditingToolbar.IsChecked = ApplicationContext.ShowMainEditingToolbar;

				_control.miShowLeftPanel.IsChecked = !mainFormController.ItemListIsCollapsed();
				// The middle and note panel toggles are enabled only with at least one selected
				// note. The side panel toggle is never disabled here.
				_control.miShowMiddlePanel.IsEnabled = noteContainerController.GetSelectedNotes().Count > 0;
				_control.miShowMiddlePanel.IsChecked = !mainFormController.NoteListIsCollapsed();
				_control.miShowNotePanel.IsEnabled = noteContainerController.GetSelectedNotes().Count > 0;
				_control.miShowNotePanel.IsChecked = !mainFormController.NoteViewIsCollapsed();

				// For a separate note view, note info is always enabled. When an editor exists,
				// the toolbar item follows its IsContentEditable and the separate-window
				// preference. Because these overrides run last, they replace the main window
				// values set above.
				if (mainNoteViewController != null && mainNoteViewController != integratedNoteViewController)
				{
					_control.miShowNoteInfo.IsEnabled = true;
					if (mainNoteViewController.CurrentNoteEditor != null)
					{
						_control.miShowEditingToolbar.IsEnabled = mainNoteViewController.CurrentNoteEditor.IsContentEditable;
						_control.miShowEditingToolbar.IsChecked = ApplicationContext.ShowSeparateEditingToolbar;
					}
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private void miView_Click(object sender, RoutedEventArgs e)
		{
			MenuItem item = (MenuItem)sender;

			// Items whose Tag is not a NotesViewType are ignored.
			if (item.Tag is NotesViewType)
			{
				NoteViewTypeSwitcherController noteViewTypeSwitcherController = (NoteViewTypeSwitcherController)ExistingControllers.Instance.GetController(typeof(NoteViewTypeSwitcherController));
				// The clicked item is checked and the other two are cleared, matching the radio
				// rule in miView_SubmenuOpened.
				if (item == _control.miViewGrid)
				{
					_control.miViewGrid.IsChecked = true;
					_control.miViewList.IsChecked = _control.miViewThumbnail.IsChecked = false;
				}
				else if (item == _control.miViewList)
				{
					_control.miViewList.IsChecked = true;
					_control.miViewGrid.IsChecked = _control.miViewThumbnail.IsChecked = false;
				}
				else if (item == _control.miViewThumbnail)
				{
					_control.miViewThumbnail.IsChecked = true;
					_control.miViewGrid.IsChecked = _control.miViewList.IsChecked = false;
				}

				// The switcher receives the clicked item's Tag, which switches the note list view.
				// Without a switcher, only the check marks change.
				if (noteViewTypeSwitcherController != null)
					noteViewTypeSwitcherController.Check = (NotesViewType)item.Tag;
			}
		}

		private static void miPageSetup_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.ResetFocus();
			AppCommands.Instance.ShowPageSetupDialog();
		}

		private static void miImportExported_Click(object sender, RoutedEventArgs e)
		{
			// A new ImportController is created for each import.
			ImportController importController = new ImportController();
			importController.Import();
		}

		private void miExport_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				AppCommands.Instance.ResetFocus();

				// The notes to export depend on the host window. The main window uses the list
				// selection and a note dialog uses its focused note; any other host, or a missing
				// controller, leaves notes null and nothing is exported.
				List<Note> notes = null;

				if (_window is MainForm)
				{
					NoteContainerController noteContainerController = (NoteContainerController)ExistingControllers.Instance.GetController(typeof(NoteContainerController));
					if (null != noteContainerController)
					{
						notes = noteContainerController.GetSelectedNotes();
					}
				}
				else if (_window is NoteViewDialog)
				{
					NoteViewController noteViewController = NoteViewController.GetFocusedNoteController();
					if (noteViewController != null)
						notes = new List<Note> { noteViewController.CurrentNote };
				}
				
				if (null != notes)
				{
					// Notes are passed by Uid. A null CurrentNote in the dialog case would make
					// n.Uid throw, and the catch logs it.
					Int32[] uids = notes.Select(n => n.Uid).ToArray();
					AppCommands.Instance.ExportNotesToFile(uids, null, string.Empty);
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}

		}

		private static void miImportOneNote_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				AppCommands.Instance.ShowImportOneNote();
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private static void miMergeNotes_Click(object sender, RoutedEventArgs e)
		{
			// Enabled from AppCommands.MergeNotesMenuEnabled, but only when the Edit menu opens in
			// the main window.
			AppCommands.Instance.MergeNotes();
		}

		private static void miHelpAbout_Click(object sender, RoutedEventArgs e)
		{
			AppCommands.Instance.ResetFocus();
			// Focus is reset before the About dialog opens.
			AppCommands.Instance.ShowAboutDialog();
		}

		private static void miToolsOptions_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				AppCommands.Instance.ResetFocus();
				// Options stays enabled while disconnected, because EnableMenuItems re-enables it.
				AppCommands.Instance.ShowApplicationOptions();
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private static void miToolsAccProps_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Errors while opening account properties are logged.
				AppCommands.Instance.ShowAccountProperties();
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}			
		}

		private static void miToolsSync_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Sync failures raised here are logged and not shown.
				AppCommands.Instance.Sync();
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}		
		}

		private void SetSignInHeader()
		{
			// The header text is read from Facade.Connected at call time, so it reflects the
			// facade's state when the update runs.
			_control.miToolsSignInOut.Header = Facade.Connected ? Properties.Resources.MainMenu_ToolSignOut : Properties.Resources.MainMenu_ToolSignIn;
		}

		private void Facade_OnAfterDatabaseClose()
		{
			try
			{
				// Both updates go through the base Invoke with the cached delegates. Close passes
				// false to EnableMenuItems, so items are disabled whatever Facade.Connected
				// reports.
				Invoke(_setSignInHeader);
				Invoke(_enableMenuItems, false);
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}			
		}

		private void Facade_OnAfterDatabaseOpen()
		{
			try
			{
				// Open passes true, re-enabling the child items of File, Edit, View and Tools.
				Invoke(_setSignInHeader);
				Invoke(_enableMenuItems, true);
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}			
		}

		private void miSignInOut_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The same item signs out when connected and signs in otherwise, matching the
				// header chosen by SetSignInHeader.
				if (Facade.Connected)
					AppCommands.Instance.SignOut();
				else
					AppCommands.Instance.SignIn();
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private static void miCreateNote_Click(object sender, RoutedEventArgs e)
		{
		  try
		  {
		    // An info log entry naming the main menu as the creator is written before the note is
		    // created.
		    Logging.Logger.Instance.Info(string.Format("CREATE NOTE: Creator - MainMenu;"));
				AppCommands.Instance.CreateNewNote();
		  }
		  catch (Exception ex)
		  {
		    Logging.Logger.Instance.Error(ex);
		  }
		}

		private static void miCreateTag_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The new tag is empty; miNoteTag_Click is the path that tags selected notes.
				AppCommands.Instance.CreateNewEmptyTag();
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private static void miCreateNotebook_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				AppCommands.Instance.CreateNewNotebook();
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private static void miSavedSearch_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// miFile_SubmenuOpened enables this item only when the trash and saved search
				// selections are both empty.
				AppCommands.Instance.CreateSavedSearch();
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private static void cmExit_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Exit stays enabled while disconnected, because EnableMenuItems re-enables it
				// after disabling the File items.
				AppCommands.Instance.Exit();
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		private static void checkForUpdates_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Focus is reset before an update check, which is started with true as its
				// argument.
				AppCommands.Instance.ResetFocus();
				UpdaterBlock.ApplicationUpdater.Instance.BeginCheckForUpdates(true);
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Sets every direct child of File, Edit, View and Tools to the connection flag. Format,
		/// Find and the other top-level menus are left unchanged.
		/// </summary>
		private void EnableMenuItems(bool connected)
		{
			try
			{
				EnableChilds(_control.miFile, connected);
				// Exit must be re-enabled after EnableChilds, or disconnecting would leave no way
				// to quit from the menu.
				_control.miExit.IsEnabled = true;

				EnableChilds(_control.miEdit, connected);

				EnableChilds(_control.miView, connected);

				EnableChilds(_control.miTools, connected);

				// Options and Sign In/Out are re-enabled last for the same reason, so settings and
				// sign-in remain reachable while disconnected.
				_control.miToolsOptions.IsEnabled = true;
				_control.miToolsSignInOut.IsEnabled = true;
			}
			catch (Exception ex)
			{
				Logging.Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Changes only direct MenuItem children. Separators and items inside nested submenus keep
		/// their states, and a null parent is a no-op.
		/// </summary>
		private static void EnableChilds(MenuItem parent, bool enabled)
		{
			if (parent != null)
			{
				foreach (var item in parent.Items)
				{
					if (item is MenuItem)
					{
						MenuItem mi = (MenuItem)item;
						mi.IsEnabled = enabled;
					}
				}
			}
		}

		/// <summary>
		/// Refreshes the default font entry after the default font changes. Only the first item
		/// whose header DefaultFont.IsMatch accepts is updated, and both its DataContext and its
		/// Header get the new description, so fontItem_Click applies the new value. Every item in
		/// miFont must be a MenuItem with a non-null Header, or the cast or ToString throws.
		/// </summary>
		public void UpdateDefaultFont()
		{
			foreach (MenuItem item in _control.miFont.Items)
			{
				if (Evernote.UI.Entities.DefaultFont.IsMatch(item.Header.ToString()))
				{
					Evernote.UI.Entities.DefaultFont defaultFont = ApplicationContext.GetDefaultFontFamily();
					item.DataContext = defaultFont.Descr;
					item.Header = defaultFont.Descr;
					break;
				}
			}
		}
	}
}
