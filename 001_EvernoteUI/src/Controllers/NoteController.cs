using System;
using System.Collections.Generic;
using Evernote.Core.Entities;
using Evernote.Core.Managers;
using Evernote.Core.NativeObjects;
using Evernote.Core.TaskProcessorCore.Database;
using Evernote.UI.Entities;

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
			private readonly NoteController _controller;

			public LoadNoteTask(NoteController controller, LoadNoteArgs args)
			{
				_controller = controller;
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
		/// The query changed: loads the notes of the query (of the notebook uid, -1 for the
		/// trash) into CurrentNoteSource and raises NoteListLoadFinished with the reason.
		/// </summary>
		private void QueryDefinition_ShouldLoadNotes(string query, int notebookUid, ReasonOfNoteLoad reason)
		{
			throw new NotImplementedException("ROUND2B");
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
		public event Action<HashSet<int>> AfterEmptyTresh;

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
		/// The selected note changed: it is loaded and shown in the note view.
		/// </summary>
		public void FireAfterNoteChangedAction(Note note)
		{
			throw new NotImplementedException("ROUND2B");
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
			throw new NotImplementedException("ROUND2B");
		}

		public void FireNoteLimitError(string message, string details)
		{
			throw new NotImplementedException("ROUND2B");
		}

		#endregion

		#region Creating notes

		public void CreateNoteAsync(Notebook notebook, ClipItem clip)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void CreateNoteAsync(Notebook notebook, ClipItem clip, NoteCreatedAction action, Action<Note> noteCreated)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void CreateInkNoteAsync(Action<Note> noteCreated)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void CreateNewNoteWithAttacmentAsync(int notebookUid, string filePath)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void ProcessEnScriptQuery(Uri query)
		{
			throw new NotImplementedException("ROUND2B");
		}

		#endregion

		#region Loading and showing notes

		public void ShowNoteAsync(Note note)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void ShowSeparateNote(Note note, NoteLoadedForDisplayEventHandler noteLoaded)
		{
			throw new NotImplementedException("ROUND2B");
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
			throw new NotImplementedException("ROUND2B");
		}

		#endregion

		#region Saving notes

		public UpdateNoteResult UpdateNote(Note note, Transaction transaction, IList<Note> visibleNotes = null, IBrowserWrapper sender = null,
			bool updateDateUpdated = true, bool updateRecentlyUsedNotes = true, NoteChanges changes = NoteChanges.None, bool isNewNote = false)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public UpdateNoteResult UpdateNote(Note note, Transaction transaction, IBrowserWrapper sender)
		{
			return UpdateNote(note, transaction, null, sender);
		}

		public void DeleteOldResources(Note note)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public string NormalizeHtml(NormalizeParams parameters)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public string NormalizeHtml(Note note, HtmlPackageData data)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public string NormalizeHtml(Note note, string html)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public string NormalizeHtml(Note note, HtmlPackageData data, ENConverter.ConvertHtml2EnmlMode convertMode)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public string NormalizeHtml(Note note, HtmlPackageData data, bool preparePackageResources,
			ENConverter.OnNoteCryptedContent cryptedContentHandler, ENConverter.ConvertHtml2EnmlMode convertMode)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public bool ValidationAmountSyncNotes(int notesCount)
		{
			throw new NotImplementedException("ROUND2B");
		}

		#endregion

		#region Deleting and restoring notes

		public void DeleteNotesAsync(List<Note> notes)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void RestoreNotes(List<Note> notes)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void ClearTrashNotes(bool trashSelected)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void LoadTrashNotes()
		{
			throw new NotImplementedException("ROUND2B");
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
