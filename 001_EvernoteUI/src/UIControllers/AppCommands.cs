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
	using System.Diagnostics;
	using System.Drawing.Imaging;
	using System.Drawing.Printing;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Windows.Input;
	using Evernote.Common.Logging;
	using Evernote.Core.Managers;
	using Evernote.Core.NativeObjects;
	using Evernote.Core.TaskProcessorCore;
	using Evernote.UI.Dialogs;
	using Evernote.UI.Tasks.UI;
	using Evernote.UI.Utils;
	using TextElement = System.Windows.Documents.TextElement;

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
			// A password the service refused is dropped (and no longer kept when the sync ends), so
			// the next sync asks for it again.
			SyncController.Instance.InvalidAuth += () => ApplicationController.Instance.CurrentContext.Password = null;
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
			// The password dialog says what the password is for, checks it with the service and
			// keeps it in the context.
			Func<bool> ask = () =>
			{
				PasswordDialogController dialog = PasswordDialogController.CreateDialog(BaseController.GetTopWindow(BaseController.GetMainWindow()));
				dialog.Control.tbInfo.Text = type == ObtainPasswordType.Email ? Resources.EmailProvidePassword_Text
					: type == ObtainPasswordType.NoteHistory ? Resources.NoteHistoryProvidePassword_Text : Resources.ProvidePassword_Text;
				return dialog.ShowDialog() == true;
			};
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
			// The notebook list shows the dialog and adds the notebook, which saves it.
			NotebookListController notebooks = ExistingControllers.Instance.GetController<NotebookListController>();
			if (notebooks != null)
			{
				notebooks.CreateNotebook();
			}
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
			PrintNotes(false);
		}

		public void ShowPrintPreviewDialog()
		{
			PrintNotes(true);
		}

		/// <summary>
		/// The notes a command of the main window acts on: the note of a separate note window when
		/// one has the focus, else the notes selected in the note list.
		/// </summary>
		private static int[] GetSelectedNoteUids()
		{
			NoteViewController noteViewController = NoteViewController.GetFocusedNoteController();
			if (noteViewController != null && !noteViewController.IntegratedEditor)
			{
				return noteViewController.CurrentNote != null ? new[] { noteViewController.CurrentNote.Uid } : new int[0];
			}
			NoteContainerController noteContainerController = ExistingControllers.Instance.GetController<NoteContainerController>();
			List<Note> notes = noteContainerController != null ? noteContainerController.GetSelectedNotes() : null;
			return notes != null ? notes.Select(n => n.Uid).ToArray() : new int[0];
		}

		/// <summary>
		/// Lays the notes out for printing in the hidden printer editor and, once the page has loaded,
		/// prints it on the printer the user picks, or shows its preview.
		/// </summary>
		private void PrintNotes(bool preview)
		{
			try
			{
				int[] notes = GetSelectedNoteUids();
				if (notes.Length == 0 || _printerController == null || _printerController.ChromeWrapper == null)
					return;

				// The notes are printed from the database, so the shown note's edits are saved first.
				NoteViewController noteViewController = NoteViewController.GetFocusedOrIntegratedController;
				if (noteViewController != null)
					noteViewController.CommitChanges(true);

				System.Windows.Forms.IWin32Window owner = BaseController.GetIWin32Window(GetFocusedWindow());
				var document = new PrintDocument();
				if (ApplicationContext.PrinterSettings != null)
					document.PrinterSettings = ApplicationContext.PrinterSettings;
				if (ApplicationContext.PageSettings != null)
					document.DefaultPageSettings = ApplicationContext.PageSettings;
				if (!preview)
				{
					using (var printDialog = new System.Windows.Forms.PrintDialog { Document = document, UseEXDialog = true })
					{
						if (printDialog.ShowDialog(owner) != System.Windows.Forms.DialogResult.OK)
							return;
					}
					ApplicationContext.PrinterSettings = document.PrinterSettings;
				}

				// The page is laid out as wide as the space between the margins, in screen pixels (the
				// page settings count in hundredths of an inch).
				PageSettings page = document.DefaultPageSettings;
				int width = (page.Bounds.Width - page.Margins.Left - page.Margins.Right) * 96 / 100;
				string html;
				using (var callback = new UrlGeneratingCallback { GetPdfCurrentPageNumber = GetPdfCurrentPageNumber })
				{
					ApplicationController.Instance.Facade.CurrentENBase.PrepareNotesForPrinting(notes, width, out html, callback);
				}

				ChromeController printer = _printerController;
				ChromeWrapper wrapper = printer.ChromeWrapper;
				Action loaded = null;
				loaded = delegate
				{
					wrapper.HtmlLoaded -= loaded;
					printer.BeginInvoke(new Action(() => PrintLoadedPage(wrapper, document, width, preview, owner)));
				};
				wrapper.HtmlLoaded += loaded;
				printer.ChromiumHwndHost.SetSize(width, 0);
				wrapper.SizeTo(width, (int)printer.ChromiumHwndHost.ActualHeight);
				wrapper.LoadHTML(html);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Records the loaded page into a metafile and prints (or previews) it page by page: each
		/// printed page shows the next slice of it, scaled to the space between the margins.
		/// </summary>
		private static void PrintLoadedPage(ChromeWrapper wrapper, PrintDocument document, int width, bool preview, System.Windows.Forms.IWin32Window owner)
		{
			try
			{
				int height = Math.Max(1, wrapper.GetPageRect().Height);
				wrapper.SizeTo(width, height);
				Metafile metafile;
				using (System.Drawing.Graphics screen = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
				{
					IntPtr hdc = screen.GetHdc();
					try
					{
						metafile = new Metafile(hdc, new System.Drawing.Rectangle(0, 0, width, height), MetafileFrameUnit.Pixel, EmfType.EmfPlusDual);
					}
					finally
					{
						screen.ReleaseHdc(hdc);
					}
				}
				using (metafile)
				using (document)
				{
					wrapper.GetEmf(metafile, width, height);
					int top = 0;
					document.BeginPrint += (sender, e) => top = 0;
					document.PrintPage += (sender, e) =>
					{
						int slice = (int)(e.MarginBounds.Height * (double)width / e.MarginBounds.Width);
						e.Graphics.DrawImage(metafile, e.MarginBounds, new System.Drawing.Rectangle(0, top, width, slice), System.Drawing.GraphicsUnit.Pixel);
						top += slice;
						e.HasMorePages = top < height;
					};
					if (preview)
					{
						using (var previewDialog = new System.Windows.Forms.PrintPreviewDialog { Document = document })
						{
							previewDialog.ShowDialog(owner);
						}
					}
					else
					{
						document.Print();
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// The page of a PDF attachment that the focused editor shows, so that the print shows it too.
		/// </summary>
		private int GetPdfCurrentPageNumber(uint resourceUid)
		{
			ChromeController chromeController = GetChromeController();
			if (chromeController != null && chromeController.ChromeWrapper != null)
			{
				foreach (ChromeImage image in chromeController.ChromeWrapper.GetImageCollection())
				{
					int index, page;
					if (Resource.GetResourceIdFromUrl(image.Src, out index, out page) == resourceUid)
						return Math.Max(page, 0);
				}
			}
			return 0;
		}

		public void ShowPageSetupDialog()
		{
			try
			{
				using (var dialog = new System.Windows.Forms.PageSetupDialog())
				{
					dialog.PrinterSettings = ApplicationContext.PrinterSettings ?? new PrinterSettings();
					dialog.PageSettings = ApplicationContext.PageSettings ?? new PageSettings(dialog.PrinterSettings);
					if (dialog.ShowDialog(BaseController.GetIWin32Window(GetFocusedWindow())) == System.Windows.Forms.DialogResult.OK)
					{
						ApplicationContext.PrinterSettings = dialog.PrinterSettings;
						ApplicationContext.PageSettings = dialog.PageSettings;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private ChromeController _printerController;

		/// <summary>
		/// The hidden editor that prints notes.
		/// </summary>
		public void SetPrinterController(ChromeController printerController)
		{
			_printerController = printerController;
		}

		public void EmailNote(Window owner, Note note)
		{
			EmailNoteDialogController.CreateDialog(owner, new[] { note.Uid }).Show();
		}

		public void EmailSelectedNote(Window owner)
		{
			int[] notes = GetSelectedNoteUids();
			if (notes.Length > 0)
				EmailNoteDialogController.CreateDialog(owner, notes).Show();
		}

		public void EmailNotes()
		{
			EmailSelectedNote(BaseController.GetMainWindow());
		}

		/// <summary>
		/// Asks for the password the mail service needs, on the UI thread; the answer comes through ResultEmailObtainPassword.
		/// </summary>
		public void EmailObtainPassword()
		{
			bool result = ObtainPasswordOnUIThread(ApplicationController.Instance.CurrentContext, ObtainPasswordType.Email);
			Action<bool> handler = ResultEmailObtainPassword;
			if (handler != null)
				handler(result);
		}

		/// <summary>
		/// Attaches files chosen by the user to the shown note.
		/// </summary>
		public void AttachFiles()
		{
			try
			{
				ChromeController chromeController = GetEditableChromeController();
				if (chromeController == null)
					return;
				Note note = NoteViewController.GetFocusedNoteController().CurrentNote;
				var dialog = new Microsoft.Win32.OpenFileDialog { Multiselect = true };
				if (dialog.ShowDialog(chromeController.GetParentWindow()) != true)
					return;

				Facade facade = ApplicationController.Instance.Facade;
				// As for files dropped on the program, a type the account may not store stops them all.
				if (!facade.AccountDetailsManager.AllowStoreResources(dialog.FileNames))
				{
					TaskProcessorController.Instance.PushTask(new NotifyWrongAttachmentsTask { IsAsync = true, Owner = GetFocusedWindow(), NoteId = note.Uid });
					return;
				}

				// The files are added to a copy of the note, so that a file that fails leaves the shown
				// note's resources as they were.
				var copy = new Note(note.Uid);
				Note.Copy(note, copy, true, false);
				var html = new StringBuilder();
				Transaction tran = facade.TransactionManager.CreateTransaction();
				try
				{
					foreach (string file in dialog.FileNames)
					{
						if (!NoteDragDropController.PopulateNoteResourceFromUrl(facade, tran, copy, file, html, false))
						{
							tran.Cancel();
							return;
						}
					}
					tran.Commit();
				}
				finally
				{
					tran.Dispose();
				}
				note.Resources.AddRange(copy.Resources.Except(note.Resources).ToList());
				chromeController.ExecuteCommand(EditorCommands.InsertHTML, html.ToString());
				chromeController.HasChanges = true;
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		public void SaveAttachments()
		{
			try
			{
				NoteViewController noteViewController = NoteViewController.GetFocusedOrIntegratedController;
				Note note = noteViewController != null ? noteViewController.CurrentNote : null;
				if (note == null || !note.CanSaveAttachments())
					return;
				using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
				{
					if (dialog.ShowDialog(BaseController.GetIWin32Window(GetFocusedWindow())) != System.Windows.Forms.DialogResult.OK)
						return;
					Facade facade = ApplicationController.Instance.Facade;
					foreach (Resource resource in note.Resources)
					{
						if (resource.IsDeleted)
							continue;
						byte[] content = resource.Content ?? facade.ResourceManager.GetResourceData(resource.Uid);
						if (content == null)
							continue;
						// A name already taken in the folder gets a number, so that no file is overwritten.
						string name = resource.TryGetFileName();
						string path = Path.Combine(dialog.SelectedPath, name);
						for (int i = 1; File.Exists(path); i++)
							path = Path.Combine(dialog.SelectedPath, string.Format("{0} ({1}){2}", Path.GetFileNameWithoutExtension(name), i, Path.GetExtension(name)));
						File.WriteAllBytes(path, content);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// The note's head and every tag; what is left of the HTML without them is its text.
		/// </summary>
		private static readonly Regex HtmlHeadOrTag = new Regex(@"<head[^>]*>.*?</head>|<[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

		/// <summary>
		/// True when the shown note is a text note with some text in it, not only pictures,
		/// attachments or empty lines.
		/// </summary>
		public bool NoteContainsText()
		{
			NoteViewController noteViewController = NoteViewController.GetFocusedOrIntegratedController;
			if (noteViewController == null || noteViewController.CurrentNote == null || noteViewController.CurrentNote.IsInk)
				return false;
			ChromeWrapper wrapper = noteViewController.ChromeController.ChromeWrapper;
			string html = wrapper != null ? wrapper.GetHtml() : noteViewController.CurrentNote.HtmlContent;
			return !string.IsNullOrEmpty(html) && WebUtility.HtmlDecode(HtmlHeadOrTag.Replace(html, " ")).Trim().Length > 0;
		}
		#endregion

		#region Search and find
		public void ResetSearch()
		{
			QueryDefinitionController.Instance.Reset();
		}

		public void SelectSearchBox()
		{
			SearchPanelController searchPanelController = ExistingControllers.Instance.GetController<SearchPanelController>();
			if (searchPanelController != null)
			{
				searchPanelController.Control.txtSearchQuery.Focus();
				searchPanelController.Control.txtSearchQuery.SelectAll();
			}
		}

		public void FindWithinNote()
		{
			NoteViewController noteViewController = NoteViewController.GetFocusedNoteController();
			if (noteViewController != null && noteViewController.CurrentNote != null && !noteViewController.CurrentNote.IsInk)
				noteViewController.FindWithinNote();
		}

		/// <summary>
		/// With the find-within-note box open, the next or previous hit of its words in the note;
		/// otherwise the next or previous hit of the search box's words (the search panel focuses its
		/// box when that is empty).
		/// </summary>
		private static void FindBySearch(bool forward)
		{
			NoteViewController noteViewController = NoteViewController.GetFocusedNoteController();
			if (noteViewController != null && noteViewController.showFindWithinNote && noteViewController.CurrentNote != null)
			{
				// The box is read with the search grammar, as the note view reads it while it is typed in.
				string text = noteViewController.GetFindWithinNotesText();
				string[] terms = string.IsNullOrEmpty(text) ? null : QueryStringParser.GetNormalizedTokensStrings(QueryStringParser.ParseQuery(text));
				noteViewController.CurrentNoteEditor.HighlightSearch(terms ?? QueryDefinition.Instance.SearchTermsWithoutNegation, false, forward);
				return;
			}
			SearchPanelController searchPanelController = ExistingControllers.Instance.GetController<SearchPanelController>();
			if (searchPanelController == null)
				return;
			if (forward)
				searchPanelController.FindNext();
			else
				searchPanelController.FindPrevious();
		}

		public void FindNextBySearch()
		{
			FindBySearch(true);
		}

		public void FindPrevBySearch()
		{
			FindBySearch(false);
		}

		public void FindNextPrev(bool forward)
		{
			NoteViewController noteViewController = NoteViewController.GetFocusedOrIntegratedController;
			if (noteViewController != null && noteViewController.CurrentNote != null)
				noteViewController.CurrentNoteEditor.HighlightSearch(false, forward);
		}

		public void JumpToSelection()
		{
			ChromeController chromeController = GetChromeController();
			if (chromeController != null && chromeController.ChromeWrapper != null)
				chromeController.ExecuteCommand(EditorCommands.RevealSelection, null);
		}

		/// <summary>
		/// The text the find-within-note box starts with.
		/// </summary>
		public string SetFindWithinText()
		{
			// The box keeps its words; an empty one starts with the search's words.
			NoteViewController noteViewController = NoteViewController.GetFocusedNoteController();
			string text = noteViewController != null ? noteViewController.GetFindWithinNotesText() : null;
			return !string.IsNullOrEmpty(text) ? text : string.Join(" ", QueryDefinition.Instance.SearchTermsWithoutNegation);
		}
		#endregion

		#region Editor commands
		/// <summary>
		/// The focused note view's text editor when it shows a text note that can be edited; else null.
		/// </summary>
		private ChromeController GetEditableChromeController()
		{
			NoteViewController noteViewController = NoteViewController.GetFocusedNoteController();
			if (noteViewController == null || noteViewController.CurrentNote == null || noteViewController.CurrentNote.IsInk)
				return null;
			ChromeController chromeController = noteViewController.ChromeController;
			return chromeController.IsContentEditable ? chromeController : null;
		}

		/// <summary>
		/// Runs the command in the focused note view's text editor, when its note can be edited.
		/// </summary>
		private void ExecuteEditorCommand(EditorCommands command, string value)
		{
			ChromeController chromeController = GetEditableChromeController();
			if (chromeController != null)
				chromeController.ExecuteCommand(command, value);
		}

		public void MakeBold()
		{
			ExecuteEditorCommand(EditorCommands.Bold, null);
		}

		public void MakeItalic()
		{
			ExecuteEditorCommand(EditorCommands.Italic, null);
		}

		public void MakeUnderlined()
		{
			ExecuteEditorCommand(EditorCommands.Underline, null);
		}

		public void MakeStrikeThrough()
		{
			ExecuteEditorCommand(EditorCommands.Strikethrough, null);
		}

		public void AlignLeft()
		{
			ExecuteEditorCommand(EditorCommands.JustifyLeft, null);
		}

		public void AlignRight()
		{
			ExecuteEditorCommand(EditorCommands.JustifyRight, null);
		}

		public void Center()
		{
			ExecuteEditorCommand(EditorCommands.JustifyCenter, null);
		}

		public void Justify()
		{
			ExecuteEditorCommand(EditorCommands.JustifyFull, null);
		}

		public void BulletedList()
		{
			ExecuteEditorCommand(EditorCommands.InsertUnorderedList, null);
		}

		public void OrderedList()
		{
			ExecuteEditorCommand(EditorCommands.InsertOrderedList, null);
		}

		public void IncreaseIndent()
		{
			ExecuteEditorCommand(EditorCommands.Indent, null);
		}

		public void DecreaseIndent()
		{
			ExecuteEditorCommand(EditorCommands.Outdent, null);
		}

		public void IncreaseFontSize()
		{
			ChangeFontSizeAction action = EnableChangeFontSize(true);
			if (action != ChangeFontSizeAction.Disabled)
				NoteViewController.GetFocusedNoteController().StylableChromeController.IncreaseFontSize(action);
		}

		public void DecreaseFontSize()
		{
			ChangeFontSizeAction action = EnableChangeFontSize(false);
			if (action != ChangeFontSizeAction.Disabled)
				NoteViewController.GetFocusedNoteController().StylableChromeController.DecreaseFontSize(action);
		}

		/// <summary>
		/// Disabled without an editable text note. When the toolbar's size box shows a size, the
		/// toolbar steps along its size list (not past either end); when it is empty (the selection
		/// has several sizes), the editor changes each size itself.
		/// </summary>
		public ChangeFontSizeAction EnableChangeFontSize(bool larger)
		{
			if (GetEditableChromeController() == null)
				return ChangeFontSizeAction.Disabled;
			StylableChromeController stylableChromeController = NoteViewController.GetFocusedNoteController().StylableChromeController;
			ChromeFontSizeCommandBox sizes = stylableChromeController != null ? stylableChromeController.Control.txtFontSize : null;
			if (sizes == null || string.IsNullOrEmpty(sizes.Text))
				return ChangeFontSizeAction.EnabledByEditor;
			// Entry 0 is the default size's; the sizes follow it, smallest first.
			int index = sizes.SelectedIndex;
			if (index > 0 && (larger ? index == sizes.Items.Count - 1 : index == 1))
				return ChangeFontSizeAction.Disabled;
			return ChangeFontSizeAction.EnabledByUI;
		}

		public void SetFontFamily(string fontFamily)
		{
			ChromeController chromeController = GetEditableChromeController();
			if (chromeController == null)
				return;
			// The default font's entry is its description; the editor is given its family, as the
			// toolbar's font box does.
			DefaultFont defaultFont = ApplicationContext.GetDefaultFontFamily();
			chromeController.ExecuteCommand(EditorCommands.FontName, defaultFont.IsDefaultFont(fontFamily) ? defaultFont.GetStyle(fontFamily) : fontFamily);
		}

		public void ShowFontDialog()
		{
			ChromeContextMenuController chromeContextMenuController = GetChromeContextMenuController();
			if (chromeContextMenuController != null && FontDialogEnabled(GetEditableChromeController()))
				chromeContextMenuController.ShowFontDialog();
		}

		public bool FontDialogEnabled(ChromeController chromeController)
		{
			return chromeController != null && !chromeController.Disposed && chromeController.IsContentLoaded && chromeController.IsContentEditable;
		}

		public void ResetTextStyle()
		{
			ExecuteEditorCommand(EditorCommands.ResetStyle, null);
		}

		public void InsertHorizontalRule()
		{
			ExecuteEditorCommand(EditorCommands.InsertHorizontalRule, null);
		}

		public void InsertTable()
		{
			ChromeController chromeController = GetEditableChromeController();
			if (chromeController == null)
				return;
			var dialog = new InsertTableDialog { Owner = chromeController.GetParentWindow() };
			if (chromeController.CurrentNote != null)
				dialog.Controller.NoteId = chromeController.CurrentNote.Uid;
			if (dialog.ShowCustomDialog() != true)
				return;

			InsertTableController table = dialog.Controller;
			var html = new StringBuilder();
			html.AppendFormat(@"<table border=""1"" cellspacing=""0"" cellpadding=""2"" width=""{0}{1}"">", table.TableWidth, table.IsWidthInPixels ? string.Empty : "%");
			for (int row = 0; row < table.RowsCount; row++)
			{
				html.Append("<tr>");
				for (int column = 0; column < table.ColumnsCount; column++)
					html.Append("<td><br/></td>");
				html.Append("</tr>");
			}
			html.Append("</table>");
			chromeController.ExecuteCommand(EditorCommands.InsertHTML, html.ToString());
		}

		public void InsertTodo()
		{
			ChromeController chromeController = GetEditableChromeController();
			if (chromeController == null)
				return;
			// A new unchecked box takes the number after the highest of the note's boxes.
			int next = 0;
			foreach (ChromeImage image in chromeController.ChromeWrapper.GetImageCollection())
			{
				int isChecked, index;
				if (Resource.IsTodoItem(image.Src, out isChecked, out index))
					next = Math.Max(next, index + 1);
			}
			chromeController.ExecuteCommand(EditorCommands.InsertHTML, string.Format(@"<img src=""en-resource://database/check0:{0}""/>", next));
		}

		public void ShowTodoDialog()
		{
			InsertTodo();
		}

		public void SetToDoCheckState(bool isChecked)
		{
			ChromeController chromeController = GetEditableChromeController();
			ChromeContextMenuController chromeContextMenuController = GetChromeContextMenuController();
			if (chromeController != null && chromeContextMenuController != null)
			{
				chromeContextMenuController.SetToDoCheckState(isChecked);
				chromeController.HasChanges = true;
			}
		}

		public bool HasToDoItems(List<ChromeImage> images)
		{
			return images != null && images.Exists(image => Resource.IsTodoItem(image.Src));
		}

		public void InsertCurrentDateTime()
		{
			ExecuteEditorCommand(EditorCommands.InsertText, DateTime.Now.ToString("g"));
		}

		/// <summary>
		/// True when the caret is in a list.
		/// </summary>
		private static bool IsSelectionInList(ChromeController chromeController)
		{
			string tag = chromeController.GetSelectedNodeTag();
			return tag != null && new[] { "LI", "UL", "OL" }.Contains(tag.ToUpperInvariant());
		}

		/// <summary>
		/// Tab indents a list's item and inserts a tab elsewhere.
		/// </summary>
		public void InsertTab()
		{
			ChromeController chromeController = GetEditableChromeController();
			if (chromeController != null)
				chromeController.ExecuteCommand(IsSelectionInList(chromeController) ? EditorCommands.Indent : EditorCommands.InsertTab, null);
		}

		/// <summary>
		/// Shift+Tab outdents a list's item, and elsewhere moves the focus back to the note's title.
		/// </summary>
		public void RemoveTabIndentOrFocus()
		{
			ChromeController chromeController = GetEditableChromeController();
			if (chromeController != null && IsSelectionInList(chromeController))
				chromeController.ExecuteCommand(EditorCommands.Outdent, null);
			else
				OnFocusNoteTextBox();
		}

		public void BackwardDelete()
		{
			ExecuteEditorCommand(EditorCommands.DeleteBackward, null);
		}

		public void DeleteWordLeft()
		{
			ExecuteEditorCommand(EditorCommands.DeleteWordBackward, null);
		}

		public void DeleteWordRight()
		{
			ExecuteEditorCommand(EditorCommands.DeleteWordForward, null);
		}

		public void DeleteSelectedText()
		{
			ExecuteEditCommand(InkCommands.Delete);
		}

		public void ShowEditHyperlinkDialog()
		{
			ChromeController chromeController = GetEditableChromeController();
			ChromeContextMenuController chromeContextMenuController = GetChromeContextMenuController();
			if (chromeController == null || chromeContextMenuController == null)
				return;
			// As in the menus: selected text gets a new link, else the link at the caret is edited.
			HtmlLinkHelper? linkHelper = HtmlActionHelper.GetHtmlLinkHelper(chromeController.ChromeWrapper);
			if (linkHelper != null && (linkHelper.Value.CanAdd || linkHelper.Value.CanEdit))
				chromeContextMenuController.ShowInsertHyperlinkDialog(linkHelper.Value.CanAdd, linkHelper.Value.Href);
		}

		public void RemoveHyperlink()
		{
			ExecuteEditorCommand(EditorCommands.Unlink, null);
		}

		/// <summary>
		/// The address of an encrypted block's picture in the editor's HTML.
		/// </summary>
		private static readonly Regex EncryptedBlockSrc = new Regex(@"en-resource://database/pprotect(:\d+)?", RegexOptions.Compiled);

		/// <summary>
		/// Ctrl+Enter: opens the link at the caret, or shows the encrypted block that is selected.
		/// </summary>
		public void OpenLinkOrEncryption()
		{
			ChromeController chromeController = GetChromeController();
			if (chromeController == null || chromeController.ChromeWrapper == null)
				return;
			string href = chromeController.GetLinkContent();
			Uri uri;
			if (!string.IsNullOrEmpty(href))
			{
				if (Uri.TryCreate(href, UriKind.Absolute, out uri) && HtmlUtils.SupportSheme(uri.Scheme))
					Process.Start(uri.AbsoluteUri);
				return;
			}
			Match block = EncryptedBlockSrc.Match(chromeController.ChromeWrapper.GetSelectedHTML() ?? string.Empty);
			if (block.Success && chromeController.CurrentNote != null)
			{
				chromeController.ChromeEncryptionController.SetCurrentEncryptionSrc(chromeController.CurrentNote, block.Value);
				chromeController.ChromeEncryptionController.Decrypt(false);
			}
		}

		public void EncryptSelection()
		{
			if (EncryptionEnabled())
				GetChromeController().ChromeEncryptionController.Encrypt();
		}

		public bool EncryptionEnabled()
		{
			NoteViewController noteViewController = NoteViewController.GetFocusedNoteController();
			return noteViewController != null && EncryptionChromeContextMenuEnabled(noteViewController.ChromeController, noteViewController.CurrentNote);
		}

		/// <summary>
		/// True when the editor's text note can be edited and some of it, not yet encrypted, is selected.
		/// </summary>
		public bool EncryptionChromeContextMenuEnabled(ChromeController chromeController, Note note)
		{
			return chromeController != null && note != null && !note.IsDeletedNote && !note.IsInk && chromeController.IsContentEditable
				&& !string.IsNullOrEmpty(chromeController.ChromeWrapper.GetSelectedHTML()) && !chromeController.ChromeWrapper.IsSelectedTextAlreadyEncrypted();
		}

		public bool ListEnabled()
		{
			ChromeController chromeController = GetEditableChromeController();
			return chromeController != null && !chromeController.IndentDisabled();
		}

		/// <summary>
		/// Runs an edit command in the focused note view's editor, text or ink: both editors know these
		/// commands (Undo, Redo, Cut, Copy, Paste, Delete, SelectAll) by the same names.
		/// </summary>
		private static void ExecuteEditCommand(InkCommands command)
		{
			NoteViewController noteViewController = NoteViewController.GetFocusedNoteController();
			if (noteViewController != null && noteViewController.CurrentNote != null)
				noteViewController.CurrentNoteEditor.ExecuteCommand(command.ToString(), null);
		}

		public void Undo()
		{
			ExecuteEditCommand(InkCommands.Undo);
		}

		public void Redo()
		{
			ExecuteEditCommand(InkCommands.Redo);
		}

		public void Cut()
		{
			ExecuteEditCommand(InkCommands.Cut);
		}

		public void Copy()
		{
			ExecuteEditCommand(InkCommands.Copy);
		}

		/// <summary>
		/// True when the editor has the keys, or had them before a menu took them.
		/// </summary>
		private static bool EditorHasFocus(INoteContentEditor editor)
		{
			return editor.IsFocused || editor.IsPreviousFocusedChrome || Keyboard.FocusedElement is ChromiumHwndHost || Keyboard.FocusedElement is InkHwndHost;
		}

		/// <summary>
		/// Pastes into a text note whose editor has (or last had) the focus, or into an ink note, as the
		/// Edit menu allows.
		/// </summary>
		public void Paste()
		{
			NoteViewController noteViewController = NoteViewController.GetFocusedNoteController();
			if (noteViewController == null || noteViewController.CurrentNote == null || noteViewController.CurrentNote.IsDeletedNote)
				return;
			INoteContentEditor editor = noteViewController.CurrentNoteEditor;
			bool indentDisabled = editor.IsNoteEditor && ((ChromeController)editor).IndentDisabled();
			if ((editor.IsInkEditor || EditorHasFocus(editor)) && CanPaste(editor, indentDisabled))
				editor.ExecuteCommand(InkCommands.Paste.ToString(), null);
		}

		public void PasteAsPlainText()
		{
			ChromeController chromeController = GetEditableChromeController();
			if (chromeController == null || !Clipboard.ContainsText())
				return;
			// The text goes in as HTML that keeps its line breaks and runs of spaces.
			string html = HtmlPackageData.NormalizeSimpleText(Clipboard.GetText());
			if (html != null)
				chromeController.ExecuteCommand(EditorCommands.InsertHTML, html);
		}

		/// <summary>
		/// True when the editor takes what the clipboard holds; where nothing can be indented, no
		/// attachments or to-dos go in (the editor's menu hides them there), so only text is pasted.
		/// </summary>
		public bool CanPaste(INoteContentEditor editor, bool indentDisabled)
		{
			IDataObject dataObject = Clipboard.GetDataObject();
			if (editor == null || !editor.SupportPaste(dataObject))
				return false;
			return !indentDisabled || NoteDragDropController.SupportPasteDrop(dataObject, NoteDragDropController.DataFormatType.KeyAllTextDataFormats);
		}

		public bool CanPasteAsPlainText()
		{
			return Clipboard.ContainsText();
		}

		/// <summary>
		/// Selects the note's content when its editor has (or last had) the focus, else all the notes
		/// of the main window's note list.
		/// </summary>
		public void SelectAll()
		{
			NoteViewController noteViewController = NoteViewController.GetFocusedNoteController();
			if (noteViewController != null && noteViewController.CurrentNote != null && EditorHasFocus(noteViewController.CurrentNoteEditor))
			{
				ExecuteEditCommand(InkCommands.SelectAll);
			}
			else if (noteViewController == null || noteViewController.IntegratedEditor)
			{
				NoteContainerController noteContainerController = ExistingControllers.Instance.GetController<NoteContainerController>();
				if (noteContainerController != null)
					noteContainerController.SelectAll();
			}
		}

		public bool CanSelectAll(bool mainFormMenu, NoteViewController noteViewController)
		{
			INoteContentEditor editor = noteViewController.CurrentNoteEditor;
			if (editor != null && EditorHasFocus(editor))
				return editor.IsInkEditor || ((ChromeController)editor).ChromeWrapper.CanSelectAll();
			return mainFormMenu && NoteController.Instance.CurrentNoteSource.Count > 0;
		}

		public void StartSpellCheck()
		{
			NoteViewController noteViewController = NoteViewController.GetFocusedNoteController();
			if (noteViewController == null || noteViewController.CurrentNote == null || noteViewController.CurrentNote.IsDeletedNote
				|| noteViewController.CurrentNote.IsInk || !NoteContainsText())
				return;
			// The dialog shows itself at the first misspelled word, or the check reports that there is none.
			CheckSpellingDialogController.CreateDialog(noteViewController.GetParentWindow()).StartSpellCheckTask();
		}

		/// <summary>
		/// Checks the note's spelling from the caret on: 1 when it stopped at a misspelled word, which
		/// the spelling dialog then shows, 0 when none is left.
		/// </summary>
		public int CheckDocumentSpelling(NoteViewController noteViewController)
		{
			// The editor's spell-check handler shows the first word that is neither correct nor ignored.
			object found = noteViewController.ChromeController.ExecuteCommand(EditorCommands.CustomCommandSpellCheck, null);
			return found is int ? (int)found : 0;
		}

		/// <summary>
		/// Checking as you type was turned off: the open text editors drop their misspelling marks.
		/// </summary>
		public void ResetSpelling()
		{
			List<ChromeController> editors = ExistingControllers.Instance.GetControllers<ChromeController>();
			if (editors == null)
				return;
			foreach (ChromeController editor in editors)
			{
				if (editor.ChromeWrapper != null && !editor.ChromeWrapper.Disposed)
					editor.ExecuteCommand(EditorCommands.ResetSpelling, null);
			}
		}
		#endregion

		#region Focus, editors and windows
		/// <summary>
		/// Takes the keyboard focus from the editor and the window before a dialog opens, so that
		/// the dialog gets the keys.
		/// </summary>
		public void ResetFocus()
		{
			// The editor's window holds the system's focus apart from the program's: both are taken back.
			ChromeController chromeController = GetChromeController();
			if (chromeController != null && chromeController.IsFocused)
				chromeController.ChromeWrapper.SetFocus(false);
			Keyboard.ClearFocus();
		}

		/// <summary>
		/// Esc in the editor: the focus goes to the main window's note list, or in a note window to the
		/// note view, as Esc in the note view's fields does.
		/// </summary>
		public void ResetEditorFocus()
		{
			NoteViewController noteViewController = NoteViewController.GetFocusedNoteController();
			if (noteViewController == null)
				return;
			if (noteViewController.GetParentWindow() is MainForm)
			{
				NoteContainerController containerController = ExistingControllers.Instance.GetController<NoteContainerController>();
				if (containerController != null && containerController.Control.Visibility == Visibility.Visible)
				{
					containerController.Control.Focus();
					return;
				}
			}
			noteViewController.Control.Focusable = true;
			noteViewController.Control.Focus();
		}

		/// <summary>
		/// Moves the focus to the shown note's title.
		/// </summary>
		public void OnFocusNoteTextBox()
		{
			NoteViewController noteViewController = NoteViewController.GetFocusedNoteController();
			if (noteViewController != null && noteViewController.CurrentNote != null)
				noteViewController.SetTitleFocus();
		}

		/// <summary>
		/// The text editor of the focused note view.
		/// </summary>
		public ChromeController GetChromeController()
		{
			NoteViewController noteViewController = NoteViewController.GetFocusedNoteController();
			return noteViewController != null ? noteViewController.ChromeController : null;
		}

		/// <summary>
		/// The context menu controller of the focused note view's text editor.
		/// </summary>
		public ChromeContextMenuController GetChromeContextMenuController()
		{
			ChromeController chromeController = GetChromeController();
			return chromeController == null ? null : chromeController.ContextMenuController;
		}

		/// <summary>
		/// True when the main window's note view is the one in use.
		/// </summary>
		public bool IntegratedControllerInUse()
		{
			NoteViewController noteViewController = NoteViewController.GetFocusedNoteController();
			return noteViewController == null || noteViewController.IntegratedEditor;
		}

		/// <summary>
		/// The window of the focused note view, else the active one of the main window and its dialogs.
		/// </summary>
		public Window GetFocusedWindow()
		{
			NoteViewController noteViewController = NoteViewController.GetFocusedNoteController();
			Window window = noteViewController != null ? noteViewController.GetParentWindow() : null;
			if (window != null)
				return window;
			Window mainWindow = BaseController.GetMainWindow();
			return mainWindow != null ? BaseController.GetTopWindow(mainWindow) : null;
		}

		/// <summary>
		/// The width of the text in the element's font.
		/// </summary>
		public double GetTextWidth(string text, FrameworkElement element)
		{
			var typeface = new System.Windows.Media.Typeface(TextElement.GetFontFamily(element), TextElement.GetFontStyle(element), TextElement.GetFontWeight(element), TextElement.GetFontStretch(element));
			return TextUtils.GetTextWidth(text, element.FlowDirection, typeface, TextElement.GetFontSize(element));
		}

		/// <summary>
		/// The width a label needs for the text: the text's width with the label's margin and padding.
		/// </summary>
		public double GetLabelWidth(string text, FrameworkElement label)
		{
			Thickness padding = label is System.Windows.Controls.Control ? ((System.Windows.Controls.Control)label).Padding
				: label is System.Windows.Controls.TextBlock ? ((System.Windows.Controls.TextBlock)label).Padding : new Thickness();
			return GetTextWidth(text, label) + label.Margin.Left + label.Margin.Right + padding.Left + padding.Right;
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
				trunk.LoadUrl(ApplicationConstants.TrunkUri);
				trunk.Control.Title = Resources.TrunkBrowser_Title;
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
			// While a sync runs the user chooses to wait for it (left) or cancel it (center); the
			// database closes once the sync has ended, so the window is not blocked meanwhile.
			SyncController sync = SyncController.Instance;
			if (sync.IsProcessing)
			{
				MessageBoxResult answer = MessageBoxController.CreateCancelSyncMessageBox(BaseController.GetMainWindow()).ShowDialog();
				if (answer != MessageBoxResult.Yes && answer != MessageBoxResult.No)
				{
					return;
				}
				sync.SyncWorkerFinshed += SyncEnded_SignOut;
				if (answer == MessageBoxResult.No)
				{
					sync.CancelSync();
				}
				if (sync.IsProcessing)
				{
					return;
				}
				sync.SyncWorkerFinshed -= SyncEnded_SignOut;
			}
			ApplicationController.Instance.Facade.CloseDatabase(CloseDatabaseArguments.Default);
			SignIn(false);
		}

		private void SyncEnded_SignOut()
		{
			SyncController.Instance.SyncWorkerFinshed -= SyncEnded_SignOut;
			Action signOut = SignOut;
			SafelyInvoker.BeginInvoke(Application.Current.Dispatcher, signOut);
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
			// No dialog when OneNote is missing (the dialog factory said so).
			ImportOneNoteDialogController dialog = ImportOneNoteDialogController.CreateDialog(BaseController.GetMainWindow());
			if (dialog != null)
			{
				dialog.ShowDialog();
			}
		}

		public void ShowSyncLog()
		{
			SyncLogController.ShowSyncLogWindow(BaseController.GetMainWindow());
		}
		#endregion
	}
}
