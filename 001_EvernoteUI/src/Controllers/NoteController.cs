using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.Core.Managers;
using Evernote.Core.NativeObjects;
using Evernote.Core.TaskProcessorCore;
using Evernote.Core.TaskProcessorCore.Database;
using Evernote.UI.Entities;
using Evernote.UI.Properties;
using Evernote.UI.Tasks.UI;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Controllers
{
	/// <summary>
	/// Singleton controller of notes, beside NotebookController, TagController and
	/// SavedSearchController: it creates, loads, updates, deletes and restores notes through the
	/// core's managers and tells the views about it through its events.
	/// </summary>
	public class NoteController
	{
		#region Nested types

		/// <summary>
		/// Why notes were reported as deleted: moved to the trash, or deleted for good.
		/// </summary>
		public enum DeleteNotesReason
		{
			Deleted,
			Expunged
		}

		/// <summary>
		/// How a new note is to be shown: in the note list, or in a window of its own.
		/// </summary>
		public enum NoteCreatedAction
		{
			Regular,
			CreatedForStandaloneDialog
		}

		/// <summary>
		/// The note to load and the fields and resource data to load into it.
		/// </summary>
		public class LoadNoteArgs
		{
			public Note Note { get; set; }
			public NoteLoad FieldsToLoad { get; set; }
			public ResourceLoad ResourceLoad { get; set; }
		}

		/// <summary>
		/// Loads the fields its arguments name into their note on the database thread; the note
		/// is read back from Args.
		/// </summary>
		public class LoadNoteTask : DatabaseTask
		{
			public LoadNoteTask(NoteController controller, LoadNoteArgs args)
			{
				Args = args;
			}

			public LoadNoteArgs Args { get; private set; }

			protected override object ExecuteInternal()
			{
				Facade.NoteManager.LoadNote(Args.Note, Args.FieldsToLoad, Args.ResourceLoad);
				return Args.Note;
			}
		}

		/// <summary>
		/// Counts the notes in the trash on the database thread; the count is the task's result.
		/// </summary>
		public class GetTrashNotesCountTask : DatabaseTask
		{
			protected override object ExecuteInternal()
			{
				return NoteController.Instance.GetTrashNotesCount();
			}
		}

		/// <summary>
		/// Runs one of the controller's note jobs (create, delete, restore, empty the trash) on the
		/// database thread; errors are logged.
		/// </summary>
		private class NoteJobTask : DatabaseTask
		{
			private readonly Action _job;

			public NoteJobTask(Action job)
			{
				_job = job;
				Priority = TaskPrioirty.High;
			}

			protected override object ExecuteInternal()
			{
				try
				{
					_job();
				}
				catch (Exception ex)
				{
					Logger.Instance.Error(ex);
				}
				return null;
			}
		}

		/// <summary>
		/// Loads the notes of a query on the database thread. A newer load drops the loads still
		/// queued, since only the last query's notes are shown.
		/// </summary>
		private class LoadNoteListTask : NoteJobTask
		{
			public LoadNoteListTask(Action load)
				: base(load)
			{
				RemoveTasks = t => t is LoadNoteListTask;
			}
		}

		#endregion

		#region Singleton

		private static NoteController _instance;
		private static readonly object _instanceSync = new object();

		public static NoteController Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_instanceSync)
					{
						if (_instance == null)
						{
							_instance = new NoteController();
						}
					}
				}
				return _instance;
			}
		}

		private NoteController()
		{
			CurrentNoteSource = new NoteSource(new List<Note>());
			QueryDefinition.Instance.ShouldLoadNotes += QueryDefinition_ShouldLoadNotes;
		}

		/// <summary>
		/// The query changed: the notes of the query (of the notebook uid, -1 for the trash) are
		/// loaded on the database thread (LoadNoteList).
		/// </summary>
		private void QueryDefinition_ShouldLoadNotes(string query, int notebookUid, ReasonOfNoteLoad reason)
		{
			TaskProcessorController.Instance.PushTask(new LoadNoteListTask(() => LoadNoteList(query, notebookUid, reason)));
		}

		/// <summary>
		/// The fields a note of the note list is loaded with.
		/// </summary>
		private const NoteLoad NoteListFields = NoteLoad.Basic | NoteLoad.More | NoteLoad.Preview | NoteLoad.Resources;

		/// <summary>
		/// Runs on the database thread: the notebook's notes (all active notes for 0, the trash for
		/// -1), narrowed by the query when it has terms, are compared with CurrentNoteSource; the
		/// notes it lacks are loaded and handed on as the notes to add, with the uids it holds
		/// beyond the result as the ones to remove. The listeners apply both to CurrentNoteSource.
		/// </summary>
		private void LoadNoteList(string query, int notebookUid, ReasonOfNoteLoad reason)
		{
			var noteManager = ApplicationController.Instance.Facade.NoteManager;
			int[] uids = NotebookController.Instance.GetNotebookNotes(notebookUid);
			if (uids != null && !string.IsNullOrEmpty(query) && query.Trim().Length > 0)
			{
				uids = noteManager.SearchNotes(uids, query);
			}
			uids = uids ?? new int[0];
			// The search explanation tells how many notes match.
			QueryDefinition.Instance.NotesCount = uids.Length;

			int[] notInSource, inSource;
			CurrentNoteSource.GetDifference(uids, out notInSource, out inSource);
			var result = new HashSet<int>(uids);
			int[] toRemove = CurrentNoteSource.GetUids().Where(uid => !result.Contains(uid)).ToArray();

			var toAdd = new NoteSource(notInSource.Select(uid => new Note(uid)));
			noteManager.BulkLoadNotes(toAdd, NoteListFields, null);

			Action<NoteSource, NoteSource, int[], ReasonOfNoteLoad> handler = NoteListLoadFinished;
			if (handler != null)
			{
				handler(CurrentNoteSource, toAdd, toRemove, reason);
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Raised before the shown note changes to another one.
		/// </summary>
		public event Action<Note> BeforeNoteChanging;

		/// <summary>
		/// Raised with the note that is to be shown in the note view.
		/// </summary>
		public event Action<Note> DisplayNoteChanging;

		public event Action<Note, NoteCreatedAction> NoteCreated;

		public event Action<IEnumerable<Note>, DeleteNotesReason> NoteDeleted;

		/// <summary>
		/// Raised with the uids of the notes deleted for good when the trash is emptied.
		/// </summary>
		public event Action<HashSet<int>> AfterEmptyTrash;

		/// <summary>
		/// Raised when the trash has been emptied.
		/// </summary>
		public event Action TrashNotesCleared;

		/// <summary>
		/// Raised when a note list has loaded: the whole list, the notes to add to the shown list,
		/// the uids to remove from it, and why it was loaded.
		/// </summary>
		public event Action<NoteSource, NoteSource, int[], ReasonOfNoteLoad> NoteListLoadFinished;

		/// <summary>
		/// Raised with the notes saved and the editor's browser wrapper they were saved from.
		/// </summary>
		public event Action<List<UpdatedNote>, IBrowserWrapper> NotesUpdated;

		public event Action<IEnumerable<Note>> SelectedNotesChanged;

		/// <summary>
		/// Raised with the uid of a note whose thumbnail is out of date.
		/// </summary>
		public event Action<int> ShouldReloadThumbnail;

		#endregion

		#region Properties

		/// <summary>
		/// The notes of the current note list.
		/// </summary>
		public NoteSource CurrentNoteSource { get; private set; }

		/// <summary>
		/// The uid of the selected note.
		/// </summary>
		public int SelectedNote { get; set; }

		private List<Note> _selectedNotes;

		/// <summary>
		/// The notes selected in the note list; setting them raises SelectedNotesChanged.
		/// </summary>
		public List<Note> SelectedNotes
		{
			get { return _selectedNotes; }
			set
			{
				_selectedNotes = value;
				Action<IEnumerable<Note>> handler = SelectedNotesChanged;
				if (handler != null)
				{
					handler(value);
				}
			}
		}

		#endregion

		#region Notifications

		public void FireBeforeNoteChanging(Note note)
		{
			Action<Note> handler = BeforeNoteChanging;
			if (handler != null)
			{
				handler(note);
			}
		}

		/// <summary>
		/// The selection of the note list changed: the new selected note becomes SelectedNote (the
		/// note list shows it through ShowNoteAsync when it is the only one selected).
		/// </summary>
		public void FireAfterNoteChangedAction(Note note)
		{
			if (note != null)
			{
				SelectedNote = note.Uid;
			}
		}

		/// <summary>
		/// Tells the views about a note created elsewhere (a drop, an import).
		/// </summary>
		public void NotifyNoteCreated(Note note)
		{
			Action<Note, NoteCreatedAction> handler = NoteCreated;
			if (handler != null)
			{
				handler(note, NoteCreatedAction.Regular);
			}
		}

		public void FireNoteLimitError(string message)
		{
			FireNoteLimitError(message, message);
		}

		/// <summary>
		/// Shows the note-limit message on the UI thread: a free account gets the message and the
		/// offer to go premium, any other account the details.
		/// </summary>
		public void FireNoteLimitError(string message, string details)
		{
			bool isFreeUser = ApplicationController.Instance.Facade.AccountDetailsManager.IsFreeUser;
			var task = new ShowEvernoteMessageBox(ShowEvernoteMessageBox.GetCreateNoteLimitMessageBoxDelegate(),
				new object[] { null, isFreeUser, isFreeUser ? message : details }, true);
			if (isFreeUser)
			{
				task.ExecuteCompleted += (t, e) =>
				{
					if (e.Result is MessageBoxResult && (MessageBoxResult)e.Result == MessageBoxResult.OK)
					{
						AppCommands.Instance.UpgradeAccount();
					}
				};
			}
			TaskProcessorController.Instance.PushTask(task);
		}

		#endregion

		#region Creating notes

		public void CreateNoteAsync(Notebook notebook, ClipItem clip)
		{
			CreateNoteAsync(notebook, clip, NoteCreatedAction.Regular, null);
		}

		/// <summary>
		/// A clip without a notebook goes to the default clipping notebook, any other note to the
		/// selected notebook.
		/// </summary>
		public void CreateNoteAsync(Notebook notebook, ClipItem clip, NoteCreatedAction action, Action<Note> noteCreated)
		{
			CreateNoteOnDatabaseThread(() =>
				{
					Notebook target = notebook ?? (clip != null ? ApplicationController.Instance.Facade.AppSettingsManager.DefaultClippingNotebook : null)
						?? NotebookController.Instance.SelectedNotebook;
					return target == null ? 0 : target.Uid;
				},
				clip, clip != null && clip.IsClipboardItem ? (IDataObject)clip : null, false, action, noteCreated);
		}

		/// <summary>
		/// Creates a note on the database thread in one transaction: in the notebook notebookUid
		/// gives (the default notebook for "All notebooks", the trash or none), with its content
		/// from the data object (a file or the clipboard), the web clip or the screen clip, or
		/// empty; after the commit NoteCreated and the callback get the note.
		/// </summary>
		private void CreateNoteOnDatabaseThread(Func<int> notebookUid, ClipItem clip, IDataObject dataObject, bool isInk,
			NoteCreatedAction action, Action<Note> noteCreated)
		{
			TaskProcessorController.Instance.PushTask(new NoteJobTask(() =>
			{
				var facade = ApplicationController.Instance.Facade;
				int uid = notebookUid();
				if (uid <= 0)
				{
					Notebook defaultNotebook = NotebookController.Instance.GetDefaultNotebook();
					uid = defaultNotebook == null ? 0 : defaultNotebook.Uid;
				}

				Note note;
				Transaction tran = facade.TransactionManager.CreateTransaction();
				try
				{
					note = facade.NoteManager.CreateNote(string.Empty, NoteType.General, tran, isInk, 3);
					if (note == null)
					{
						tran.Cancel();
						return;
					}
					if (uid > 0)
					{
						note.NotebookID = uid;
					}

					if (dataObject != null)
					{
						// Null after success: the files were imported in the background (ENEX).
						if (!NoteDragDropController.PrepareNoteFromDataObject(ref note, ref tran, dataObject, false) || note == null)
						{
							if (note != null)
							{
								tran.Cancel();
							}
							return;
						}
					}
					else if (clip != null && clip.IsBrowserItem)
					{
						note.Creator = Note.CreatedBy.Clipper;
						note.Tag = tran;
						note.HtmlContent = NormalizeHtml(note, (HtmlPackageData)clip.Contents);
						if (!string.IsNullOrEmpty(note.SourceURL))
						{
							note.Source = "web.clip";
						}
					}
					else if (clip != null && clip.IsScreenItem)
					{
						var resource = new Resource { Content = (byte[])clip.Contents, FileName = Guid.NewGuid() + ".png" };
						facade.ResourceManager.CreateResource(tran, note.Uid, resource);
						note.Resources.Add(resource);
						note.HtmlContent = string.Format("<html>{0}</html>", resource.GetHtmlRepresentation());
					}
					else
					{
						note.JustCreated = true;
					}

					if (clip != null && !string.IsNullOrEmpty(clip.Title))
					{
						note.Title = clip.Title;
					}

					UpdateNote(note, tran, updateRecentlyUsedNotes: false, isNewNote: true);
					if (!tran.Commit())
					{
						return;
					}
				}
				finally
				{
					if (tran != null)
					{
						tran.Dispose();
					}
				}

				// The list and the views show the dates and the notebook the database gave the note.
				facade.NoteManager.LoadNote(note, NoteLoad.Basic | NoteLoad.More);
				Action<Note, NoteCreatedAction> handler = NoteCreated;
				if (handler != null)
				{
					handler(note, action);
				}
				if (noteCreated != null)
				{
					noteCreated(note);
				}
			}));
		}

		public void CreateInkNoteAsync(Action<Note> noteCreated)
		{
			CreateNoteOnDatabaseThread(() => NotebookController.Instance.SelectedNotebook == null ? 0 : NotebookController.Instance.SelectedNotebook.Uid,
				null, null, true, noteCreated == null ? NoteCreatedAction.Regular : NoteCreatedAction.CreatedForStandaloneDialog, noteCreated);
		}

		/// <summary>
		/// One note holding the file, read the way a file dropped on the note list is.
		/// </summary>
		public void CreateNewNoteWithAttacmentAsync(int notebookUid, string filePath)
		{
			var dataObject = new DataObject(DataFormats.FileDrop, new[] { filePath });
			CreateNoteOnDatabaseThread(() => notebookUid, null, dataObject, false, NoteCreatedAction.Regular, null);
		}

		/// <summary>
		/// A file of a watched folder, reported by the folder import engine: one note of the folder's
		/// notebook holding the file as the engine reads it; result tells the engine whether the
		/// note was made.
		/// </summary>
		public void ImportFolderFile(int notebookId, string filePath, long fileSize, ref bool result)
		{
			var facade = ApplicationController.Instance.Facade;
			byte[] content = FolderImportWrapper.LoadFile(filePath);
			Transaction tran = facade.TransactionManager.CreateTransaction();
			try
			{
				Note note = content.Length == 0 ? null : facade.NoteManager.CreateNote(string.Empty, NoteType.General, tran, false, 3);
				if (note == null)
				{
					tran.Cancel();
					result = false;
					return;
				}
				string fileName = System.IO.Path.GetFileName(filePath);
				note.NotebookID = notebookId;
				note.Creator = Note.CreatedBy.FolderImport;
				note.Title = fileName;
				var resource = new Resource { Content = content, SourceUrl = filePath, FileName = fileName, IsAttachment = Resource.IsAttachmentByDefault(fileName, filePath) };
				facade.ResourceManager.CreateResource(tran, note.Uid, resource);
				note.Resources.Add(resource);
				note.HtmlContent = string.Format("<html><body>{0}</body></html>", resource.GetHtmlRepresentation());
				result = UpdateNote(note, tran, updateRecentlyUsedNotes: false, isNewNote: true) == UpdateNoteResult.Success && tran.Commit();
				if (result)
				{
					facade.NoteManager.LoadNote(note, NoteLoad.Basic | NoteLoad.More);
					NotifyNoteCreated(note);
				}
			}
			finally
			{
				tran.Dispose();
			}
		}

		/// <summary>
		/// A link of the program's own scheme from the command line: its "query" parameter becomes
		/// the search, when its "user" parameter (if any) names the signed-in account.
		/// </summary>
		public void ProcessEnScriptQuery(Uri query)
		{
			var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			string text = query.OriginalString.Substring(query.Scheme.Length + 1);
			foreach (string pair in text.Substring(text.IndexOf('?') + 1).TrimStart('/').Split('&'))
			{
				int equals = pair.IndexOf('=');
				if (equals > 0)
				{
					parameters[Uri.UnescapeDataString(pair.Substring(0, equals))] = Uri.UnescapeDataString(pair.Substring(equals + 1).Replace('+', ' '));
				}
			}

			string user;
			if (parameters.TryGetValue("user", out user) && !string.IsNullOrEmpty(user)
				&& !string.Equals(user, ApplicationController.Instance.CurrentContext.UserName, StringComparison.OrdinalIgnoreCase))
			{
				TaskProcessorController.Instance.PushTask(new ShowMessageBox
				{
					Text = string.Format(Resources.ENScript_Error_WrongUser, user),
					Caption = Resources.MessageBox_ErrorCaption,
					Button = MessageBoxButton.OK,
					Icon = MessageBoxImage.Error
				});
				return;
			}

			string search;
			if (parameters.TryGetValue("query", out search))
			{
				QueryDefinitionController.Instance.AssignFromQueryString(search, string.Empty);
			}
		}

		#endregion

		#region Loading and showing notes

		/// <summary>
		/// Loads the note in full on the database thread and raises DisplayNoteChanging with it; no
		/// note (an empty selection) is raised at once.
		/// </summary>
		public void ShowNoteAsync(Note note)
		{
			if (note == null)
			{
				Action<Note> handler = DisplayNoteChanging;
				if (handler != null)
				{
					handler(null);
				}
				return;
			}

			LoadNoteTask task = CreateLoadForDisplayTask(note);
			task.ExecuteCompleted += (t, e) =>
			{
				Action<Note> handler = DisplayNoteChanging;
				if (handler != null)
				{
					handler(((LoadNoteTask)t).Args.Note);
				}
			};
			TaskProcessorController.Instance.PushTask(task);
		}

		/// <summary>
		/// A task loading a new copy of the note with everything the note view shows.
		/// </summary>
		private LoadNoteTask CreateLoadForDisplayTask(Note note)
		{
			var args = new LoadNoteArgs
			{
				Note = new Note(note.Uid) { JustCreated = note.JustCreated },
				FieldsToLoad = NoteLoad.AllWithHtmlContent,
				ResourceLoad = ResourceLoad.AllNoData
			};
			return new LoadNoteTask(this, args) { MarshalCompletedToDefaultThread = true };
		}

		public void ShowSeparateNote(Note note, NoteLoadedForDisplayEventHandler noteLoaded)
		{
			LoadNoteTask task = CreateLoadForDisplayTask(note);
			task.ExecuteCompleted += (t, e) => noteLoaded(((LoadNoteTask)t).Args.Note);
			TaskProcessorController.Instance.PushTask(task);
		}

		/// <summary>
		/// Loads the notes' fields again from the database, so the in-memory copies match it.
		/// </summary>
		public void RefreshNotes(List<Note> notes, NoteLoad fieldsToLoad)
		{
			ApplicationController.Instance.Facade.NoteManager.LoadNotes(notes, fieldsToLoad);
		}

		public void SortNotes(ref int[] notes, NoteSortField field, bool ascending)
		{
			ApplicationController.Instance.Facade.CurrentENBase.SortNotes(ref notes, field, !ascending);
		}

		#endregion

		#region Saving notes

		public UpdateNoteResult UpdateNote(Note note, Transaction transaction, IList<Note> visibleNotes = null, IBrowserWrapper sender = null,
			bool updateDateUpdated = true, bool updateRecentlyUsedNotes = true, NoteChanges changes = NoteChanges.None, bool isNewNote = false)
		{
			if (note == null)
			{
				return UpdateNoteResult.NoNote;
			}

			var facade = ApplicationController.Instance.Facade;
			if (changes == NoteChanges.None)
			{
				changes = note.NoteChanges;
			}
			// An edit of the note itself moves its modified date; a date, place or tag edit does not.
			if (updateDateUpdated && note.ShouldForceDateUpdated())
			{
				note.DateUpdated = DateTime.Now;
				changes |= NoteChanges.DateUpdated;
			}

			// Without a transaction the note is saved in one of its own, committed here.
			UpdateNoteResult result = transaction == null
				? facade.NoteManager.UpdateNote(note, changes)
				: facade.NoteManager.UpdateNote(note, transaction, changes);

			if (result == UpdateNoteResult.NoteLimitError && (transaction == null || !transaction.ForbidLimitNotifications))
			{
				FireNoteLimitError(Resources.NoteLimit_FreeUserAddContents, Resources.MessageBox_NoteSizeExceeded);
			}
			// A new note is announced by NoteCreated instead.
			if (result != UpdateNoteResult.Success || isNewNote)
			{
				return result;
			}

			Action notify = () => FireNoteUpdated(note, changes, visibleNotes, sender);
			if (transaction == null)
			{
				notify();
			}
			else
			{
				Action<Transaction> committed = null;
				committed = t =>
				{
					t.Committed -= committed;
					notify();
				};
				transaction.Committed += committed;
			}
			return result;
		}

		/// <summary>
		/// After the save is committed: the note list's own copy of the note takes the saved
		/// fields, and NotesUpdated and (for a new content) ShouldReloadThumbnail are raised.
		/// </summary>
		private void FireNoteUpdated(Note note, NoteChanges changes, IList<Note> visibleNotes, IBrowserWrapper sender)
		{
			try
			{
				Note visible = visibleNotes == null ? null : visibleNotes.FirstOrDefault(n => n.Uid == note.Uid);
				if (visible != null && !ReferenceEquals(visible, note))
				{
					Note.Copy(note, visible, Note.GetLoadFieldsFromChanges(changes) | NoteLoad.Size | NoteLoad.Sync);
				}

				Action<List<UpdatedNote>, IBrowserWrapper> handler = NotesUpdated;
				if (handler != null)
				{
					handler(new List<UpdatedNote> { new UpdatedNote { Note = note, IsDeletedNote = note.IsDeletedNote, NoteChanges = changes } }, sender);
				}

				Action<int> reloadThumbnail = ShouldReloadThumbnail;
				if (reloadThumbnail != null && (changes & (NoteChanges.Content | NoteChanges.ConvertEnml | NoteChanges.Resources)) != NoteChanges.None)
				{
					reloadThumbnail(note.Uid);
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		public UpdateNoteResult UpdateNote(Note note, Transaction transaction, IBrowserWrapper sender)
		{
			return UpdateNote(note, transaction, null, sender);
		}

		/// <summary>
		/// The note is being left: the resources a save took out of it (already deleted from the
		/// database, kept in memory only for undo) are dropped. This is no change to save.
		/// </summary>
		public void DeleteOldResources(Note note)
		{
			if (note == null)
			{
				return;
			}
			try
			{
				note.BeginEdit();
				note.Resources.RemoveAll(r => r.IsDeleted);
			}
			finally
			{
				note.EndEdit();
			}
		}

		/// <summary>
		/// Runs pasted, dropped or clipped HTML through the converter (HTML to ENML and back), so
		/// it holds only what a note can. With PreparePackageResources the package's resources are
		/// first stored as resources of the note, in the transaction the note carries in its Tag,
		/// as far as the note's size allows (SizeExceeded otherwise, with the note-limit message
		/// unless DisableErrorNotifications). A note without a title or source URL takes the
		/// package's (the title only with ChangeNoteTitle).
		/// </summary>
		public string NormalizeHtml(NormalizeParams parameters)
		{
			Note note = parameters.Note;
			HtmlPackageData data = parameters.Data;
			if (data == null)
			{
				return null;
			}

			var facade = ApplicationController.Instance.Facade;
			string html = data.Html ?? string.Empty;
			var transaction = note == null ? null : note.Tag as Transaction;
			if (parameters.PreparePackageResources && transaction != null && data.Resources != null)
			{
				foreach (KeyValuePair<string, Resource> pair in data.Resources)
				{
					Resource resource = pair.Value;
					if (pair.Key.Length == 0)
					{
						continue;
					}
					if (note.WillExceedMaxSize(resource.DataSize))
					{
						parameters.SizeExceeded = true;
						break;
					}
					resource.SourceUrl = pair.Key;
					facade.ResourceManager.CreateResource(transaction, note.Uid, resource);
					note.Resources.Add(resource);
					html = html.Replace(pair.Key, Resource.GetResourceUrl(resource));
				}
			}

			using (var converter = new ENConverter())
			{
				converter.Note = note;
				converter.StartParams = parameters;
				converter.GetFontSizeAction += facade.NoteManager.OnGetFontSizeAction;
				converter.ResourceRecognized += facade.NoteManager.enConverter_ResourceRecognized;
				converter.ImageMedia += facade.NoteManager.enConverter_ImageMedia;
				converter.AudioMedia += facade.NoteManager.enConverter_AudioMedia;
				converter.PdfMedia += facade.NoteManager.enConverter_PdfMedia;
				converter.CryptedContent += parameters.OnNoteCryptedContentHandler ?? facade.NoteManager.enConverter_CryptedContent;
				html = converter.NormalizeHtml(html, parameters.ConvertMode, ENConverter.ConvertEnml2HtmlMode.All);
			}

			if (note != null)
			{
				if (note.WillContentExceedMaxSize(html, false))
				{
					parameters.SizeExceeded = true;
				}
				if (parameters.ChangeNoteTitle && string.IsNullOrEmpty(note.Title) && !string.IsNullOrEmpty(data.Title))
				{
					note.Title = data.Title;
				}
				if (string.IsNullOrEmpty(note.SourceURL) && !string.IsNullOrEmpty(data.SourceURL))
				{
					note.SourceURL = data.SourceURL;
				}
			}
			if (parameters.SizeExceeded && !parameters.DisableErrorNotifications)
			{
				FireNoteLimitError(Resources.NoteLimit_FreeUserAddContents, Resources.MessageBox_NoteSizeExceeded);
			}
			return html;
		}

		public string NormalizeHtml(Note note, HtmlPackageData data)
		{
			return NormalizeHtml(note, data, ENConverter.ConvertHtml2EnmlMode.All);
		}

		public string NormalizeHtml(Note note, string html)
		{
			return NormalizeHtml(note, new HtmlPackageData(html));
		}

		public string NormalizeHtml(Note note, HtmlPackageData data, ENConverter.ConvertHtml2EnmlMode convertMode)
		{
			return NormalizeHtml(note, data, true, null, convertMode);
		}

		public string NormalizeHtml(Note note, HtmlPackageData data, bool preparePackageResources,
			ENConverter.OnNoteCryptedContent cryptedContentHandler, ENConverter.ConvertHtml2EnmlMode convertMode)
		{
			return NormalizeHtml(new NormalizeParams
			{
				Note = note,
				Data = data,
				PreparePackageResources = preparePackageResources,
				OnNoteCryptedContentHandler = cryptedContentHandler,
				ConvertMode = convertMode,
				ChangeNoteTitle = true
			});
		}

		/// <summary>
		/// The synchronized notebooks hold at most MaxSyncNotes notes together; moving notesCount
		/// more notes into one past that shows the message and is refused.
		/// </summary>
		public bool ValidationAmountSyncNotes(int notesCount)
		{
			int syncNotes = NotebookController.Instance.Notebooks[0].Items.Where(n => !n.IsLocal)
				.Sum(n => (NotebookController.Instance.GetNotebookNotes(n.Uid) ?? new int[0]).Length);
			if (syncNotes + notesCount <= MaxSyncNotes)
			{
				return true;
			}
			ApplicationController.Instance.OverdrawCountMessage(Resources.NoteController_NoteMaxTitle);
			return false;
		}

		/// <summary>
		/// The number of notes an account may keep synchronized.
		/// </summary>
		private const int MaxSyncNotes = 100000;

		#endregion

		#region Deleting and restoring notes

		/// <summary>
		/// Moves the notes to the trash on the database thread (a note already in the trash is
		/// deleted for good), takes them out of the tag list, then raises NoteDeleted and closes the
		/// windows that belong to them.
		/// </summary>
		public void DeleteNotesAsync(List<Note> notes)
		{
			if (notes == null || notes.Count == 0)
			{
				return;
			}
			var deleted = new List<Note>(notes);
			int[] uids = deleted.Select(n => n.Uid).ToArray();
			TaskProcessorController.Instance.PushTask(new NoteJobTask(() =>
			{
				var facade = ApplicationController.Instance.Facade;
				using (Transaction tran = facade.TransactionManager.CreateTransaction())
				{
					TagController.Instance.RemoveAllNotesFromTagsAndAddNewNoteToTags(tran, uids, null);
					facade.NoteManager.DeleteNotes(tran, uids);
					if (!tran.Commit())
					{
						return;
					}
				}
				FireNoteDeleted(deleted, DeleteNotesReason.Deleted);
			}));
		}

		/// <summary>
		/// Raises NoteDeleted, then closes every window shown for one of the notes (the
		/// ICloseWindowOnNoteDeleted controllers whose NoteId is one of theirs).
		/// </summary>
		private void FireNoteDeleted(List<Note> notes, DeleteNotesReason reason)
		{
			Action<IEnumerable<Note>, DeleteNotesReason> handler = NoteDeleted;
			if (handler != null)
			{
				handler(notes, reason);
			}

			var uids = new HashSet<int>(notes.Select(n => n.Uid));
			foreach (var window in ExistingControllers.Instance.GetControllersDervedFromInterface<ICloseWindowOnNoteDeleted>())
			{
				if (uids.Contains(window.NoteId))
				{
					window.Close();
				}
			}
		}

		/// <summary>
		/// Takes the notes out of the trash on the database thread; they go back into their tags
		/// and notebooks (NotesUpdated with their notebook) and the trash count is read again.
		/// </summary>
		public void RestoreNotes(List<Note> notes)
		{
			if (notes == null || notes.Count == 0)
			{
				return;
			}
			var restored = new List<Note>(notes);
			TaskProcessorController.Instance.PushTask(new NoteJobTask(() =>
			{
				var facade = ApplicationController.Instance.Facade;
				using (Transaction tran = facade.TransactionManager.CreateTransaction())
				{
					foreach (var note in restored)
					{
						facade.NoteManager.RestoreNote(tran, note.Uid);
					}
					if (!tran.Commit())
					{
						return;
					}
				}

				TagController.Instance.AddNoteAfterRestore(restored.Select(n => n.Uid).ToArray());
				Action<List<UpdatedNote>, IBrowserWrapper> handler = NotesUpdated;
				if (handler != null)
				{
					handler(restored.Select(n => new UpdatedNote { Note = n, NoteChanges = NoteChanges.Notebook }).ToList(), null);
				}
				var trashPanel = ExistingControllers.Instance.GetController<TrashPanelController>();
				if (trashPanel != null)
				{
					trashPanel.LoadDeletedNotesCount();
				}
			}));
		}

		/// <summary>
		/// Empties the trash on the database thread: its notes are deleted for good, the note list
		/// is reloaded when it shows the trash, and NoteDeleted (Expunged), AfterEmptyTrash and
		/// TrashNotesCleared are raised.
		/// </summary>
		public void ClearTrashNotes(bool trashSelected)
		{
			TaskProcessorController.Instance.PushTask(new NoteJobTask(() =>
			{
				var facade = ApplicationController.Instance.Facade;
				int[] uids = facade.NoteManager.GetDeletedNotes();
				if (uids == null || uids.Length == 0)
				{
					return;
				}
				using (Transaction tran = facade.TransactionManager.CreateTransaction())
				{
					facade.NoteManager.DeleteNotes(tran, uids);
					if (!tran.Commit())
					{
						return;
					}
				}

				if (trashSelected)
				{
					LoadNoteList(string.Empty, -1, ReasonOfNoteLoad.Regular);
				}
				FireNoteDeleted(uids.Select(uid => new Note(uid) { IsDeletedNote = true }).ToList(), DeleteNotesReason.Expunged);
				Action<HashSet<int>> afterEmptyTrash = AfterEmptyTrash;
				if (afterEmptyTrash != null)
				{
					afterEmptyTrash(new HashSet<int>(uids));
				}
				Action cleared = TrashNotesCleared;
				if (cleared != null)
				{
					cleared();
				}
			}));
		}

		/// <summary>
		/// Loads the notes of the trash into the note list.
		/// </summary>
		public void LoadTrashNotes()
		{
			QueryDefinition_ShouldLoadNotes(string.Empty, -1, ReasonOfNoteLoad.Regular);
		}

		/// <summary>
		/// The number of notes in the trash.
		/// </summary>
		public int GetTrashNotesCount()
		{
			return ApplicationController.Instance.Facade.NoteManager.GetDeletedNotesCount();
		}

		#endregion
	}
}
