/*
 * Keeps one shared, sorted notebook tree for the UI in step with the notebook store. It also
 * creates, updates, deletes and imports notebooks. The tree has a header entry at index 0 that
 * holds the real notebooks plus an "all notes" entry and a trash entry. Edits made through the
 * list source or a notebook arrive as static events, run inside a transaction, and change the tree
 * only from the transaction's Committed handlers. Those handlers share the pending created,
 * updated and deleted collections, so each batch must finish before the next one starts. The
 * public create, update and delete methods queue their list-changed notice as a task instead of
 * raising it directly.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Evernote.Common;
using Evernote.Common.Exceptions;
using Evernote.Common.Logging;
using Evernote.Core;
using Evernote.Core.Entities;
using Evernote.Core.Helpers;
using Evernote.Core.Managers;
using Evernote.Core.NativeObjects;
using Evernote.UI.Dialogs;
using Evernote.UI.Properties;
using Evernote.UI.UIControllers;
using Evernote.UI.Utils;
using Evernote.Core.TaskProcessorCore;

namespace Evernote.UI.Controllers
{
	/// <summary>
	/// Singleton reached through Instance; the private constructor ensures the static event
	/// subscriptions are made once.
	/// </summary>
	public class NotebookController
	{
		////////////////////////////////////////////////////////////////////
		#region Constructors and initialization
        public const int NotebookHeaderUid = -2;
		/// <summary>
		/// Created lazily by Instance under _instanceSync, using a check before and after taking
		/// the lock.
		/// </summary>
		private static NotebookController _instance;
		private static readonly object _instanceSync = new object();
		/// <summary>
		/// Guards only LastLoaded; the tree and the pending collections are not locked.
		/// </summary>
		readonly object _sync = new object();

		readonly TransactionManager _transactionManager;
		readonly NotebookManager _notebookManager;


		/// <summary>
		/// Root list; index 0 is always the header built in the constructor. Index 1 onward mirrors
		/// the header's items only while root editing is on in UpdateNotebookSource.
		/// </summary>
		private readonly NotebookListSource _notebooks;

		// New callback-based logic
		readonly List<Notebook> _deletedNotebooks;
		/// <summary>
		/// Notebooks changed in the current transaction, mapped to the change flags to report after
		/// commit; every update path clears it before it starts.
		/// </summary>
		readonly IDictionary<Notebook, NotebookChanges> _updatedNotebooks;
		/// <summary>
		/// Notebooks created in the current batch, filled by the create handler and emptied by its
		/// commit handler.
		/// </summary>
		readonly List<Notebook> _createdNotebooks;
		private NoteManager _noteManager;

		/// <summary>
		/// The result of the latest GetNotebooksExceptAll call; DeleteNotebook reads it right after
		/// refreshing it.
		/// </summary>
		List<Notebook> _lastLoaded;

        private Notebook _selectedNotebook;

		/// <summary>
		/// Reads the store managers from the application facade, so ApplicationController.Instance
		/// must be set up before the first Instance call.
		/// </summary>
		private NotebookController()
		{
			_notebookManager = ApplicationController.Instance.Facade.NotebookManager;
			_noteManager = ApplicationController.Instance.Facade.NoteManager;
			_transactionManager = ApplicationController.Instance.Facade.TransactionManager;
			ImportingNotebooks = new List<Notebook>();

			_deletedNotebooks = new List<Notebook>();
			_createdNotebooks = new List<Notebook>();
			_updatedNotebooks = new Dictionary<Notebook, NotebookChanges>();

			// The header starts with only the two dummy entries; real notebooks are added later,
			// for example by UpdateNotebookSource.
			var header = CreateDummyNotebooksHeader();
			header.Items.Add(CreateDummyAllNotebooks());
			header.Items.Add(CreateDummyTrash());
			_notebooks = new NotebookListSource { header };
			// Keeps the header's children sorted whenever items are added to them.
			AddCollectionChangedEvent(0);

			// These are static events, so this singleton handles every notebook edit, create and
			// delete request in the process.
			Notebook.UpdateNotebook += Notebook_UpdateNotebook;
			NotebookListSource.CreateNotebooks += NotebookListSource_CreateNotebooks;
			NotebookListSource.DeleteNotebooks += NotebookListSource_DeleteNotebooks;
		}

		/// <summary>
		/// Subscribes the sort handler to the children of the root entry at indexItem; an
		/// out-of-range index is ignored.
		/// </summary>
		private void AddCollectionChangedEvent(int indexItem)
		{
			try
			{
				// A -1 index, an empty list or a null list skips the subscription without error.
				if (_notebooks != null && indexItem > -1 && _notebooks.Count > indexItem)
				{
					_notebooks[indexItem].Items.ItemCollectionChanged +=
						NotebookController_ItemCollectionChanged;
				}
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}

		// add, remove, modify, move item
		private void NotebookController_ItemCollectionChanged(IEnumerable items, NotifyCollectionChangedAction action)
		{
			// Acts only on Add; any other action is ignored, so a Move, if reported, does not
			// start the sort again.
			try
			{
				if (action == NotifyCollectionChangedAction.Add)
				{
					var newItems = new List<Notebook>();
					foreach (Notebook item in items)
					{
						newItems.Add(item);
					}

                    if (newItems.Count > 0)
                    {
                        foreach (Notebook notebook in newItems)
                        {
                            // Every added item is assumed to share the parent of the first one;
                            // top-level items (no parent) live under the header.
                            var collectionLevel = newItems[0].Parent == null
                                ? _notebooks[0].Items.ToList()
                                : newItems[0].Parent.Items.ToList();

                            collectionLevel.Sort(new NotebooksComparer());

                            // Example: siblings [A, C, B] after B is added; if the sorted copy
                            // puts B at 1, B moves from 2 to 1.
                            var indexItem = newItems[0].Parent == null
                                ? _notebooks[0].Items.IndexOf(notebook)
                                : newItems[0].Parent.Items.IndexOf(notebook);

                            // The position comes from a sorted copy, so the live collection
                            // changes only through Move, one item at a time.
                            var newIndex = collectionLevel.IndexOf(notebook);
                            (newItems[0].Parent == null ?
                                _notebooks[0].Items : newItems[0].Parent.Items).Move(indexItem, newIndex);
                        }
                    }
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}


		#endregion


		////////////////////////////////////////////////////////////////////
		#region Properties
		public IListHelper<Notebook> Notebooks
		{
			// Returns the live root list, not a copy; changes made through it go straight to the
			// UI tree.
			get
			{
				return _notebooks;
			}
		}

		/// <summary>
		/// The currently selected notebook - it can be null
		/// </summary>
		public Notebook SelectedNotebook
		{
			// Null means nothing is selected.
			get { return _selectedNotebook; }
			set
			{
				// SelectedNotebookChanged fires only when the setter gets a different object
				// reference; reassigning the same object does nothing.
				if (!ReferenceEquals(_selectedNotebook, value))
				{
					_selectedNotebook = value;
					if (SelectedNotebookChanged != null)
						SelectedNotebookChanged(_selectedNotebook);
				}
			}
		}

		/// <summary>
		/// Counts non-local notebooks directly under the header; the All and Trash dummies are
		/// local and are never counted.
		/// </summary>
		public int AmountSyncNotebooks
		{
			get { return Notebooks[0].Items.Where(n => !n.IsLocal).Count(); }
		}

		/// <summary>
		/// Same test as AmountSyncNotebooks, but stops at the first non-local notebook found.
		/// </summary>
		public bool ExistSyncNotebook
		{
			get { return Notebooks[0].Items.FirstOrDefault(n => !n.IsLocal) != null; }
		}

		/// <summary>
		/// Reads and writes go through _sync, but the list itself is handed out and is not copied.
		/// </summary>
		public List<Notebook> LastLoaded
		{
			get
			{
				lock (_sync)
				{
					return _lastLoaded;
				}
			}
			protected set
			{
				lock (_sync)
				{
					_lastLoaded = value;
				}
			}
		}

		/// <summary>
		/// Starts empty in the constructor.
		/// </summary>
		public List<Notebook> ImportingNotebooks { get; private set; }


		/// <summary>
		/// With a check before and after the lock, only one controller is built even if several
		/// threads call this at first use.
		/// </summary>
		public static NotebookController Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_instanceSync)
					{
						if (_instance == null)
						{
							_instance = new NotebookController();
						}
					}
				}
				return _instance;
			}
		}
		#endregion

		////////////////////////////////////////////////////////////////////
		#region Public events
		[method: MethodImpl(MethodImplOptions.Synchronized)]
		public event Action<NotebookListChangedEventArgs> NotebookListChanged;

		/// <summary>
		/// Synchronized makes the add and remove accessors of each event lock on the controller
		/// while a subscription changes.
		/// </summary>
		[method: MethodImpl(MethodImplOptions.Synchronized)]
		public event Action NewNotebookSelected;

		[method: MethodImpl(MethodImplOptions.Synchronized)]
        public event Action UpdatedNotebookSource;
        
        [method: MethodImpl(MethodImplOptions.Synchronized)]
		public event Action<IEnumerable<Notebook>> NotebookCreated;

        [method: MethodImpl(MethodImplOptions.Synchronized)]
		public event Action<Notebook, NotebookChanges> NotebookUpdated;

        [method: MethodImpl(MethodImplOptions.Synchronized)]
		public event Action<IEnumerable<Notebook>> NotebookDeleted;

        [method: MethodImpl(MethodImplOptions.Synchronized)] 
        public event Action<Notebook> SelectedNotebookChanged;
		#endregion

		////////////////////////////////////////////////////////////////////
		#region Collection syncronization logic
		private bool NotebookListSource_DeleteNotebooks(IEnumerable<Notebook> baseItems, IEnumerable<Notebook> items)
		{
			// Stays false when the commit fails or anything throws; the exception is logged, not
			// passed on.
			bool result = false;
			try
			{
				// Both shared collections are reset here, so a batch still waiting for its commit
				// handler would lose its entries.
				_deletedNotebooks.Clear();
				_updatedNotebooks.Clear();
				// baseItems are the tree entries removed after commit; items are the notebooks
				// deleted from the store.
				_deletedNotebooks.AddRange(baseItems);
				using (Transaction tran = _transactionManager.CreateTransaction())
				{
					foreach (var notebook in items)
					{
						_notebookManager.DeleteNotebook(notebook.Uid, tran);

						// Deleting the default notebook passes the default flag to the first
						// non-local, other notebook in sorted header order; if none exists, no
						// default remains.
						if (notebook.IsDefaultNotebook)
						{
						    // Sorts a copy, so the tree order is left untouched.
						    var nbooks = Notebooks[0].Items.ToList();
						    nbooks.Sort(new NotebooksComparer());
                            var newDefaultNb =
                                nbooks.FirstOrDefault(
									nb => !nb.IsLocal && nb.Uid != notebook.Uid);
							if (newDefaultNb != null)
							{
							    try
							    {
							        newDefaultNb.BeginEdit();
							        newDefaultNb.IsDefaultNotebook = true;
							    }
							    finally
							    {
							        newDefaultNb.EndEdit();
							    }
							    // The change flags come from the new default, with the default
							    // flag always set. Dictionary.Add throws if the same notebook is
							    // picked twice in one batch, and the whole delete is then logged
							    // as failed.
							    _updatedNotebooks.Add(newDefaultNb, newDefaultNb.NotebookChanges | NotebookChanges.IsDefaultNotebook);
								_notebookManager.UpdateNotebook(tran, newDefaultNb);
							}
						}
						// Tag links of the deleted notebook's notes are updated in the same
						// transaction as the delete.
						TagController.Instance.RemoveAllNotesFromTagsAndAddNewNoteToTags(tran, notebook.Notes, null);
					}

					// The update handler is attached only when a default was reassigned, and it is
					// attached before the delete handler.
					if (_updatedNotebooks.Count > 0)
					{
						tran.Committed += tran_NotebookUpdateCommited;	
					}
					// The tree removal and the delete notices wait until the commit succeeds.
					tran.Committed += tran_DeleteNotebooksCommited;
					result = tran.Commit();
					// A failed commit throws for the first notebook of the batch; the catch below
					// logs it and false is returned.
					if (!result)
					{
						foreach (var notebook in items)
						{
							var notebookException = new EvernoteException("Failed to delete notebook");
							notebookException.Data["notebookUid"] = notebook.Uid;
							throw notebookException;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}

			return result;
		}

		/// <summary>
		/// Runs after commit and takes every entry in _deletedNotebooks out of the tree, wherever
		/// it is nested.
		/// </summary>
		void tran_DeleteNotebooksCommited(Transaction obj)
		{
			try
			{
				// The result of RemoveNotebook is not checked; an entry that is not found is
				// simply skipped.
				foreach (var notebook in _deletedNotebooks)
				{
					RemoveNotebook(Notebooks, notebook);
				}

				// Handlers get the shared list, which is cleared on the next line; a subscriber
				// that keeps it must copy it first.
				FireNotebooksDeleted(_deletedNotebooks);
				_deletedNotebooks.Clear();
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Raises one NotebookDeleted for the whole set, then one NotebookListChanged per notebook;
		/// a null or empty set raises nothing.
		/// </summary>
		private void FireNotebooksDeleted(IEnumerable<Notebook> notebooks)
		{
			// Count() enumerates the sequence; each emptiness check counts it again.
			if (NotebookDeleted != null && notebooks != null && notebooks.Count() > 0) 
                NotebookDeleted(notebooks);

			if (notebooks != null && notebooks.Count() > 0)
			{
				var defaultClippingNotebook = ApplicationController.Instance.Facade.AppSettingsManager.DefaultClippingNotebook;
				foreach (var notebook in notebooks)
				{
					// A deleted notebook that was the default clipping target resets that setting,
					// so it no longer points at a missing notebook.
					if (defaultClippingNotebook != null && defaultClippingNotebook.Uid == notebook.Uid)
					{
						ApplicationController.Instance.Facade.AppSettingsManager.ResetDefaultClippingNotebook();
					}
					FireNotebookListChanged(new NotebookListChangedEventArgs(NotebookListChangedReason.NotebookDeleted, notebook));
				}
			}
		}

		/// <summary>
		/// Searches the tree by depth, matching on Uid rather than reference, and stops at the
		/// first match.
		/// </summary>
		private static bool RemoveNotebook(IEnumerable<Notebook> notebooks, Notebook notebook)
		{
			bool removed = false;

			// Loops over a copy so that removing from the live list cannot upset the loop.
			IList<Notebook> temp = new List<Notebook>(notebooks);
			for (int i = 0; i < temp.Count && !removed; i++)
			{
				if (temp[i].Uid == notebook.Uid)
				{
					// Each level it removes from must be a NotebookListSource; any other list type
					// makes the cast throw, and the caller logs that.
					if (notebooks.FirstOrDefault(t => t.Uid == notebook.Uid) != null)
					{
						return ((NotebookListSource)notebooks).BaseRemove(temp[i]);
					}
				}
				// A child level is searched only when the entry at this level did not match.
				if (temp[i].Items != null && temp[i].Items.Count > 0)
				{
					removed = RemoveNotebook(temp[i].Items, notebook);
				}
			}

			return removed;
		}

		/// <summary>
		/// Creates each requested notebook in the store inside one transaction; the tree is changed
		/// only after the commit.
		/// </summary>
		private bool NotebookListSource_CreateNotebooks(IEnumerable<Notebook> items, Notebook item)
		{
			bool result = false;
			try
			{
				_createdNotebooks.Clear();
				using (Transaction tran = _transactionManager.CreateTransaction())
				{
					foreach (var nb in items)
					{
						// Read before creation so the store records the requested default state.
						var isDefaultNotebook = nb.IsDefaultNotebook;
						var notebook = _notebookManager.CreateNotebook(tran, nb.Name, nb.NotebookFlags, isDefaultNotebook);
						notebook.Copy(nb);
						// The caller's object takes the store Uid, so later Uid lookups and tree
						// searches find it.
						nb.Uid = notebook.Uid;
						_createdNotebooks.Add(nb);
					}
					// Nothing is attached for an empty batch, so an empty commit touches neither
					// the tree nor the events.
					if (_createdNotebooks.Count > 0)
					{
						tran.Committed += tran_NotebookCreateCommited;
					}
					result = tran.Commit();
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}

			return result;
		}

		/// <summary>
		/// Adds each created notebook to the root list at its sorted position, then raises
		/// NotebookCreated once and NotebookListChanged per notebook.
		/// </summary>
		void tran_NotebookCreateCommited(Transaction obj)
		{
			try
			{
				if (_createdNotebooks != null && _createdNotebooks.Count > 0)
				{
					foreach (var nb in _createdNotebooks)
					{
						// A new default first clears the flag on every header-level notebook, so
						// at most one keeps it.
						if (nb.IsDefaultNotebook)
						{
							foreach (var notebook in Notebooks[0].Items)
							{
							    try
							    {
							        notebook.BeginEdit();
							        notebook.IsDefaultNotebook = false;
							    }
							    finally
							    {
							        notebook.EndEdit();
							    }
							}
						}

						// GetIndex returns the sorted position plus one, which skips the header at
						// index 0.
						var index = GetIndex(nb);
						// Insertion happens only while the root list mirrors the header's items
						// (more than one entry).
						if (Notebooks.Count > 1 && Notebooks.Count >= index)
						{
							Notebooks.Insert(index, nb);
						}
					}

					// Handlers get the shared list, which is cleared a few lines below.
					if (NotebookCreated != null)
						NotebookCreated(_createdNotebooks);
					foreach (var nb in _createdNotebooks)
					{
						FireNotebookListChanged(new NotebookListChangedEventArgs(NotebookListChangedReason.NotebookCreated, nb));	
					}

					_createdNotebooks.Clear();
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Finds where a notebook belongs in the root list by sorting its header-level siblings; it
		/// returns 1 if the lookup throws before a position is found.
		/// </summary>
		private int GetIndex(Notebook notebook)
		{
			var resultIndex = 1;
			try
			{
				var newNotebookLevel = Notebooks[0].Items.ToList();

				// A notebook not yet under the header is added to the sorted copy so that it gets
				// a position.
				if (newNotebookLevel.FirstOrDefault(t => t.Uid == notebook.Uid) == null)
				{
					newNotebookLevel.Add(notebook);
				}
				else
				{
					// This value stays only when the sorted copy has a single entry.
					resultIndex = Notebooks.IndexOf(notebook.Parent ?? Notebooks[0]);
				}

				// Example: copy [All, Work, Trash] plus new "Home"; if the comparer puts Home at
				// 1, the result is 2.
				newNotebookLevel.Sort(new NotebooksComparer());

				if (newNotebookLevel.Count > 1)
				{
					resultIndex = newNotebookLevel.IndexOf(notebook);
				}

				// The +1 skips the header, which sits at index 0 of the root list.
				resultIndex++;
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}

			return resultIndex;
		}

		/// <summary>
		/// Handles a notebook's own update request: the store write and the tree reordering happen
		/// in one transaction and its commit handler.
		/// </summary>
		private void Notebook_UpdateNotebook(Notebook notebook)
		{
			try
			{
				// Any pending update batch is dropped; only this notebook is reported.
				_updatedNotebooks.Clear();
				using (Transaction tran = _transactionManager.CreateTransaction())
				{
					_notebookManager.UpdateNotebook(tran, notebook);

					_updatedNotebooks.Add(notebook, notebook.NotebookChanges);

					// The Commit result is not checked; the handler runs only if the transaction
					// raises Committed.
					tran.Committed += tran_NotebookUpdateCommited;
					tran.Commit();
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Applies the committed changes to the tree: it moves the default flag, puts renamed
		/// notebooks back in sorted order, then resets each notebook's change flags and notifies.
		/// </summary>
		private void tran_NotebookUpdateCommited(Transaction obj)
		{
			try
			{
				if (_updatedNotebooks != null && _updatedNotebooks.Count > 0)
				{
					// The notices below go through this copy, taken before any tree change, so
					// they match the batch even if the shared dictionary is cleared meanwhile.
					IDictionary<Notebook, NotebookChanges> updatedNotebooks =
						new Dictionary<Notebook, NotebookChanges>(_updatedNotebooks);

					foreach (KeyValuePair<Notebook, NotebookChanges> item in _updatedNotebooks)
					{
						Notebook notebook = item.Key;

						// The notebook in this entry becomes the only default among the
						// header-level notebooks; all others are set to false.
						if ((item.Value & NotebookChanges.IsDefaultNotebook) == NotebookChanges.IsDefaultNotebook)
						{
							foreach (var nb in Notebooks[0].Items)
							{
							    try
							    {
							        nb.BeginEdit();
							        nb.IsDefaultNotebook = nb.Uid == notebook.Uid;
							    }
							    finally
							    {
							        nb.EndEdit();
							    }
							}
						}

						// A rename may change the sort position, so the notebook is removed from
						// the root list and put back at its new position.
						if ((item.Value & NotebookChanges.Name) == NotebookChanges.Name)
						{
							var oldIndex = Notebooks.IndexOf(notebook);
							if (oldIndex > -1)
								Notebooks.RemoveAt(oldIndex);

							var newIndex = GetIndex(notebook);
							// Reinsertion needs a positive index within bounds; otherwise the
							// renamed notebook stays out of the root list.
							if (newIndex > 0 && Notebooks.Count >= newIndex)
							{
								Notebooks.Insert(newIndex, notebook);
							}
						}
					}

					// Change flags are reset before the event, so handlers see
					// NotebookChanges.None on the notebook and the real flags in the argument.
					foreach (var nb in updatedNotebooks)
					{
						nb.Key.NotebookChanges = NotebookChanges.None;
						FireNotebookUpdated(nb.Key, nb.Value);
					}
					_updatedNotebooks.Clear();
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// NotebookUpdated fires for every change; NotebookListChanged fires only when the name
		/// changed.
		/// </summary>
		private void FireNotebookUpdated(Notebook notebook, NotebookChanges changes)
		{
			if (NotebookUpdated != null) 
                NotebookUpdated(notebook, changes);

			if (notebook != null && (changes & NotebookChanges.Name) == NotebookChanges.Name)
				FireNotebookListChanged(new NotebookListChangedEventArgs(NotebookListChangedReason.NotebookUpdated, notebook));
		}
		#endregion

		////////////////////////////////////////////////////////////////////
		#region Public methods

		public Notebook GetDefaultNotebook()
		{
            // Searches only the header's direct children; returns null when no notebook there is
            // the default.
            return Notebooks[0].Items.FirstOrDefault(n => n.IsDefaultNotebook);
		}

		public Guid GetGuid(int uid)
		{
			return _notebookManager.GetGuid(uid);
		}

        public string GetNotebookName(int uid)
        {
            return _notebookManager.Facade.CurrentENBase.GetDisplayName(uid);
        }

		public Notebook GetNotebook(int uid)
		{
            // Loads from the store on every call, and the list also contains the All dummy (Uid
            // 0).
            return GetNotebooks().FirstOrDefault(n => n.Uid == uid);
		}

        public void OnNewNotebookSelected()
        {
            if (NewNotebookSelected != null)
            {
                NewNotebookSelected();
            }
        }

        /// <summary>
        /// Builds the "all notes" entry with Uid 0; it is local and enabled and is never stored.
        /// </summary>
        private static Notebook CreateDummyAllNotebooks()
        {
            var result = new Notebook(0, Resources.AllNotebooksName, NotebookFlags.IsLocal | NotebookFlags.IsEnabled);

            // Notes are loaded only while the facade is connected and not closing; otherwise the
            // entry has no notes assigned.
            if (!ApplicationController.Instance.Facade.Closing && ApplicationController.Instance.Facade.Connected)
            {
                try
                {
                    result.BeginEdit();

                    result.Notes = ApplicationController.Instance.Facade.NoteManager.GetActiveNotes();

                    // Change flags are cleared before EndEdit, so the dummy carries no pending
                    // changes.
                    result.NotebookChanges = NotebookChanges.None;
                }
                finally
                {
                    result.EndEdit();
                }
            }

            return result;
        }

		/// <summary>
		/// Builds the trash entry with Uid -1; unlike the All entry, it is not flagged enabled.
		/// </summary>
		private static Notebook CreateDummyTrash()
		{
			var result = new Notebook(-1, Resources.Trash, NotebookFlags.IsLocal);

			if (!ApplicationController.Instance.Facade.Closing && ApplicationController.Instance.Facade.Connected) 
			{
				try
				{
					result.BeginEdit();

					result.Notes = ApplicationController.Instance.Facade.NoteManager.GetDeletedNotes();

					result.NotebookChanges = NotebookChanges.None;
				}
				finally
				{
					result.EndEdit();
				}
			}

			return result;
		}

        /// <summary>
        /// The header uses NotebookHeaderUid (-2), which UpdateNotebookSource looks for to tell
        /// whether a header is present.
        /// </summary>
        private static Notebook CreateDummyNotebooksHeader()
        {
            var header = new Notebook(NotebookHeaderUid, Resources.NotebookList_RootElement, NotebookFlags.IsLocal);
            return header;
        }


        /// <summary>
        /// Every call makes a new All dummy and puts it first, in front of the name-sorted store
        /// notebooks.
        /// </summary>
        public List<Notebook> GetNotebooks()
		{
			// This also replaces LastLoaded.
			var result = GetNotebooksExceptAll();
			result.Insert(0, CreateDummyAllNotebooks());
			return result;
		}

		/// <summary>
		/// Matches on exact name, case-sensitive; only the argument is trimmed, so stored names
		/// with spaces around them do not match.
		/// </summary>
		public Notebook FindNotebookByName(string name)
		{
			var notebooks = GetNotebooks();
			return notebooks.Find(delegate(Notebook notebook)
			{
				// A null name throws here as soon as the list has an entry.
				return notebook.Name == name.Trim();
			});
		}

		/// <summary>
		/// Loads all stored notebooks, without the All dummy, sorted by name, and saves the list as
		/// LastLoaded.
		/// </summary>
		public List<Notebook> GetNotebooksExceptAll()
		{
			var notebooks = _notebookManager.LoadNotebooks();
			// Sorts by name with NotebookComparer, not with the NotebooksComparer the tree uses,
			// so the two orders can differ.
			notebooks.Sort(NotebookComparer);

			LastLoaded = notebooks;

			return notebooks;
		}

		/// <summary>
		/// Sorts the caller's list in place and returns that same list.
		/// </summary>
		public List<Notebook> Sort(List<Notebook> notebooks)
		{
			notebooks.Sort(NotebookComparer);
			return notebooks;
		}

		/// <summary>
		/// Culture-sensitive and case-sensitive name compare; a null name sorts before any non-null
		/// one.
		/// </summary>
		private static int NotebookComparer(Notebook n1, Notebook n2)
		{
			return string.Compare(n1.Name, n2.Name);
		}

		public string AdjustNotebookName(string name)
		{
			return _notebookManager.AdjustNotebookName(name);
		}

		/// <summary>
		/// Sets which notes belong to the given notebook.
		/// This emulates the lets having many-to-many relationship
		/// </summary>
		public bool SetNotebookNotes(Transaction transaction, int notebookUid, int[] notes)
		{
			return _notebookManager.SetNotebookNotes(transaction, notebookUid, notes);
		}

		/// <summary>
		/// Creates a notebook of the exact kind given by notebookFlags; flags that match no branch
		/// create nothing and return null, and errors are logged and also return null.
		/// </summary>
		private Notebook CreateNotebook(Window parent, string name, NotebookFlags notebookFlags, string uri, string description, NoteSortOrder sortOrder, bool ascending, bool isDefault)
		{
			Notebook notebook = null;

			try
			{
				// Local notebooks skip the limit check on non-local notebooks.
				if (notebookFlags == NotebookFlags.IsLocal)
				{
					notebook = _notebookManager.CreateLocalNotebook(name);
					var notifyEvent = new NotifyNotebookListChangedTask(this,
											new NotebookListChangedEventArgs(NotebookListChangedReason.NotebookCreated, notebook));
					TaskProcessorController.Instance.PushTask(notifyEvent);
				}
				else if (ValidationAmountSyncNotebooks(parent))
				{
					// With the limit reached, ValidationAmountSyncNotebooks has already shown a
					// message, and null is returned.
					if (notebookFlags == NotebookFlags.Synchronized)
					{
						notebook = _notebookManager.CreateSynchronizedNotebook(name);
						if (isDefault)
						{
							// The default is set right after creation; null is passed as the
							// transaction.
							_notebookManager.SetDefaultNotebook(null, notebook);
						}
						var notifyEvent = new NotifyNotebookListChangedTask(this,
												 new NotebookListChangedEventArgs(NotebookListChangedReason.NotebookCreated, notebook));
						TaskProcessorController.Instance.PushTask(notifyEvent);
					}
					else if (notebookFlags == NotebookFlags.Published)
					{
						notebook = _notebookManager.CreatePublishedNotebook(name, uri, description, sortOrder, ascending);
						if (isDefault)
						{
							_notebookManager.SetDefaultNotebook(null, notebook);
						}
						var notifyEvent = new NotifyNotebookListChangedTask(this,
												 new NotebookListChangedEventArgs(NotebookListChangedReason.NotebookCreated, notebook));
						TaskProcessorController.Instance.PushTask(notifyEvent);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}

			return notebook;
		    
        }

        /// <summary>
        /// Allows a new non-local notebook while fewer than 100 exist under the header; at 100 or
        /// more it shows a limit message over parent and returns false.
        /// </summary>
        public bool ValidationAmountSyncNotebooks(Window parent)
        {
            if (AmountSyncNotebooks < 100)
            {
                return true;
            }
            ApplicationController.Instance.OverdrawCountMessage(parent, Resources.NotebookController_NotebooksMaxTitle);
            return false;
        }

        public Notebook CreateLocalNotebook(Window parent, string name)
        {
            return CreateNotebook(parent, name, NotebookFlags.IsLocal, String.Empty, String.Empty, NoteSortOrder.UpdatedDate, false, false);
        }

        public Notebook CreateSynchronizedNotebook(Window parent, string name, bool isDefault)
        {
            return CreateNotebook(parent, name, NotebookFlags.Synchronized, String.Empty, String.Empty, NoteSortOrder.UpdatedDate, false, isDefault);
        }

        public Notebook CreatePublishedNotebook(Window parent, string name, string uri, string description, NoteSortOrder sortOrder, bool ascending, bool isDefault)
        {
            return CreateNotebook(parent, name, NotebookFlags.Published, uri, description, sortOrder, ascending, isDefault);
        }

        public void UpdateNotebook(Notebook notebook)
		{
			UpdateNotebook(notebook, false);
		}

		/// <summary>
		/// Writes the notebook in its own committed transaction, optionally with its quota-hit
		/// delta, then queues a list-changed notice carrying the old name.
		/// </summary>
		public void UpdateNotebook(Notebook notebook, bool updateQuotaHitDelta)
		{
			try
			{
				// The old name is read before the store update, so the notice can carry both
				// names.
				var oldName = notebook.OldName;

				using (var tran = _notebookManager.Facade.TransactionManager.CreateTransaction())
				{
					_notebookManager.UpdateNotebook(tran, notebook);
					if (updateQuotaHitDelta)
					{
						_notebookManager.SetNotebookQuotaHit(tran, notebook);
					}
					tran.Commit();
				}

				var notifyEvent = new NotifyNotebookListChangedTask(this,
										 new NotebookListChangedEventArgs(NotebookListChangedReason.NotebookUpdated, notebook, oldName));
				TaskProcessorController.Instance.PushTask(notifyEvent);
		        
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

        /// <summary>
        /// Works in the caller's transaction and does not commit it; the notice is queued before
        /// the caller commits.
        /// </summary>
        public void UpdateNotebook(Transaction transaction, Notebook notebook, bool updateQuotaHitDelta)
        {
            try
            {
                var oldName = notebook.OldName;

                _notebookManager.UpdateNotebook(transaction, notebook);
                
                if (updateQuotaHitDelta)
                {
                    _notebookManager.SetNotebookQuotaHit(transaction, notebook);
                }

                var notifyEvent = new NotifyNotebookListChangedTask(this,
                                         new NotebookListChangedEventArgs(NotebookListChangedReason.NotebookUpdated, notebook, oldName));
                TaskProcessorController.Instance.PushTask(notifyEvent);

            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

		/// <summary>
		/// An extension is premium when it is not on the free-account list.
		/// </summary>
		static bool IsPremiumAttachment(string ext)
		{
			return !AccountDetailsManager.IsFreeAccountAttachment(ext);
		}

		/// <summary>
		/// For each note, looks at its resources and sorts the note as premium if any resource
		/// source URL has an extension not on the free-account list.
		/// </summary>
		bool FilterNotesWithPremFileAttachments(ref int[] vuidNotes)
		{
			var resultNotes = new List<int>();
			var premiumNotes = new List<int>();
			int[] resources = null;

			foreach (int uidNote in vuidNotes)
			{
				_notebookManager.Facade.CurrentENBase.GetNoteResourceItems(uidNote, out resources);

				//  Look for a premium resource in the note:
				bool hadAnyPremiumResources = false;
				// The first premium resource decides; the rest of that note's resources are not
				// checked.
				foreach (var uidRes in resources)
				{
					var resName = _notebookManager.Facade.CurrentENBase.GetResourceSourceURL(uidRes);
					var resExtension = Path.GetExtension(resName);
					// Extensions are lowercased before the lookup; resources without an extension
					// never count as premium.
					if (!string.IsNullOrEmpty(resExtension))
					{
						resExtension = resExtension.ToLower();
						if (IsPremiumAttachment(resExtension))
						{
							premiumNotes.Add(uidNote);
							hadAnyPremiumResources = true;
							break;
						}
					}
				}

				if (!hadAnyPremiumResources)
				{
					resultNotes.Add(uidNote);
				}
			}

			return vuidNotes.Length != 0;
		}

		static void ShellToUpgradeAccount()
		{
			try
			{
				AccountDetailsManager.ProcessUpgradeAccount(SyncController.Instance.GetAuthToken());
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}
		/// <summary>
		/// Can be raised from messageBoxController_Closed as well as at the end of
		/// FinalizeImportedNotebook, so one import may report twice.
		/// </summary>
		public event Action<int, NotebookFlags> ResultFinalizeImportedNotebook;
        public NotebookFlags FinalizeImportedNotebook(int uidNotebook)
	    {
	        return FinalizeImportedNotebook(uidNotebook, null);
	    }

		/// <summary>
		/// After an import, decides whether the new notebook stays local or becomes synchronized.
		/// It asks the user through a dialog chosen by quota and account state, and returns the
		/// flags.
		/// </summary>
		public NotebookFlags FinalizeImportedNotebook(int uidNotebook, Window owner)
		{

            // Loads the notebook only for its name, which the dialog text uses.
            var notebook = _notebookManager.Facade.NotebookManager.LoadNotebook(uidNotebook);

            // notes receives the ids of the imported notebook's notes.
            _notebookManager.Facade.CurrentENBase.GetNoteBookNotes(uidNotebook, out var notes);
            //	 Need special processing for users with free accounts, who do not have any access
            //	 to any non-free attachments:
            if (notes.Length > 0 && !FilterNotesWithPremFileAttachments(ref notes))
            {
                var enBase = _noteManager.Facade.CurrentENBase;
                var listToDelete = new List<int>();
                foreach (var note in notes)
                {
                    listToDelete.Add(note);
                }
                if (listToDelete.Count > 0)
                {
                    using (var transaction = _noteManager.Facade.TransactionManager.CreateTransaction())
                    {
                        enBase.DeleteNotes(transaction, listToDelete.ToArray());

                        enBase.DeleteNotebook(transaction, uidNotebook);

                        transaction.Commit();
                    }
                }

                ResultFinalizeImportedNotebook?.Invoke(uidNotebook, NotebookFlags.IsExtendedShared);

                return NotebookFlags.IsExtendedShared;
            }


            // Quota figures used in the over-limit test below.
            long iQuotaHitDeltaIDDbThread = _notebookManager.Facade.QuotaManager.GetQuotaHitDeltaIdDBThread();
            long lSyncUploaded = _notebookManager.Facade.CurrentENBase.GetSyncUploaded();
            long lAcctUploadLimit = _notebookManager.Facade.CurrentENBase.GetAcctUploadLimit();
            long lNotebookQuotaHit = _notebookManager.Facade.CurrentENBase.GetNotebookQuotaHit(uidNotebook);
            // Stays local unless the user answers Yes to the dialog that offers sync.
            var notebookFlags = NotebookFlags.IsLocal;

            // For free users, oversized imported notes are deleted before any dialog is shown.
            CheckForNoteLimit(notes);

            // Example: limit 1000, uploaded 600, pending delta 300, notebook 200 gives 1100 >
            // 1000, so the notebook does not fit. A limit of 0 leaves only IsQuotaExceeded to
            // decide.
            if (_notebookManager.Facade.QuotaManager.IsQuotaExceeded()
                || (lAcctUploadLimit != 0
                    && lSyncUploaded + iQuotaHitDeltaIDDbThread + lNotebookQuotaHit > lAcctUploadLimit))
            {
                // Compares privilege levels as integers; at Free or below, the Yes/No dialog
                // offers an upgrade and the return value stays local.
                if ((int)_notebookManager.Facade.CurrentENBase.GetUserPrivilegeLevel() <= (int)UserPrivilegeLevel.Free)
                {
                    var caption = Resources.ImportNotebook_DataImportSuccessful;
                    var text = Resources.ImportNotebookDontFit_freeAlertFormat(notebook.Name);
                    var messageBoxController = MessageBoxController.DataImportMessagebox(owner ?? ApplicationController.Instance.GetMainWindow(), caption, text, MessageBoxButton.YesNo);
                    messageBoxController.Closed += messageBoxController_Closed;
                    messageBoxController.Control.Tag = new ImportData { Uid = uidNotebook, MessageType = MessageType.Free };
                    messageBoxController.ShowDialog();

                }
                else
                {
                    var caption = Resources.ImportNotebook_DataImportSuccessful;
                    var text = Resources.ImportNotebookDontFit_premiumAlertFormat(notebook.Name);
                    var messageBoxController = MessageBoxController.DataImportMessagebox(owner ?? ApplicationController.Instance.GetMainWindow(), caption, text, MessageBoxButton.OK);
                    messageBoxController.Closed += messageBoxController_Closed;
                    messageBoxController.Control.Tag = new ImportData { Uid = uidNotebook, MessageType = MessageType.None };
                    messageBoxController.ShowDialog();
                }
            }
            else if (_notebookManager.Facade.NotebookManager.CanCreateNonLocalNotebook())
            {
                // There is room and a non-local notebook may be created, so the user is offered
                // sync; Yes makes the result Synchronized.
                var caption = Resources.ImportNotebook_DataImportSuccessful;
                var text = Resources.ImportNotebookFitAlertFormat(notebook.Name);

                var messageBoxController = MessageBoxController.DataImportMessagebox(owner ?? ApplicationController.Instance.GetMainWindow(), caption, text, MessageBoxButton.YesNo);
                messageBoxController.Closed += messageBoxController_Closed;
                messageBoxController.Control.Tag = new ImportData { Uid = uidNotebook, MessageType = MessageType.Premium };
                var result = messageBoxController.ShowDialog();
                if (result == MessageBoxResult.Yes)
                {
                    notebookFlags = NotebookFlags.Synchronized;
                }
            }
            else
            {
                // This dialog always uses the main window as owner, even when owner is given.
                var caption = Resources.ImportNotebook_DataImportSuccessful;
                var text = Resources.ImportNotebookLimitExceedAlertFormat(notebook.Name);
                var messageBoxController = MessageBoxController.DataImportMessagebox(ApplicationController.Instance.GetMainWindow(), caption, text, MessageBoxButton.OK);
                messageBoxController.Closed += messageBoxController_Closed;
                messageBoxController.Control.Tag = new ImportData { Uid = uidNotebook, MessageType = MessageType.None };
                messageBoxController.ShowDialog();
            }

            // Reports the flags of the synchronous path as well; a Yes on the free dialog still
            // reports local here.
            ResultFinalizeImportedNotebook?.Invoke(uidNotebook, notebookFlags);

            return notebookFlags;
        }

        /// <summary>
        /// Handles a closed import dialog: it unsubscribes itself, reads the ImportData tag, and
        /// turns the answer into flags or an upgrade request.
        /// </summary>
        void messageBoxController_Closed(object sender, MessageBoxResult result)
	    {
	        try
	        {
		        // The sender must be a Window; anything else throws, and the catch below logs it.
		        var spinner = (Window) sender;

		        // Unsubscribing stops one dialog from being handled twice.
		        if (spinner is EvernoteMessageBox)
			    {
				    ((EvernoteMessageBox)spinner).Controller.Closed -= messageBoxController_Closed;
			    }

			    if (spinner.Tag is ImportData)
			    {
				    var importControllerInformation = (ImportData)spinner.Tag;
				    var notebookFlag = NotebookFlags.IsLocal;
				    // MessageType.None dialogs only report; their answer always gives IsLocal.
				    if (importControllerInformation.MessageType != MessageType.None && result == MessageBoxResult.Yes)
				    {
					    if (importControllerInformation.MessageType == MessageType.Premium)
					    {
						    notebookFlag = NotebookFlags.Synchronized;
					    }
					    else
					    {
						    // A Yes on the free-account dialog starts the upgrade flow, and the
						    // flags still report local.
						    ShellToUpgradeAccount();
					    }
				    }

				    if (ResultFinalizeImportedNotebook != null)
					    ResultFinalizeImportedNotebook(importControllerInformation.Uid, notebookFlag);
			    }

	        }
	        catch (Exception ex)
	        {
		        Logger.Instance.Error(ex);
	        }
		}

		/// <summary>
		/// For free users, deletes every note larger than the current maximum note size and raises
		/// one limit error per note, all in one transaction.
		/// </summary>
		private void CheckForNoteLimit(int[] createdNotes)
		{
			var accountDetailsManager = _noteManager.Facade.AccountDetailsManager;
			if (accountDetailsManager.IsFreeUser && createdNotes.Length > 0)
			{
				var enBase = _noteManager.Facade.CurrentENBase;
				var notesToBeDeleted = new List<int>();

				foreach (var note in createdNotes)
				{
					var noteSize = enBase.GetNoteSize(note);
					// Example: with a maximum of 25 units, a 30-unit note is deleted and an
					// equal-size note is kept.
					if (noteSize > accountDetailsManager.CurrentMaxNoteSize)
					{
						notesToBeDeleted.Add(note);
						NoteController.Instance.FireNoteLimitError(Resources.NoteLimit_FreeUserImportNoteFormat(enBase.GetNoteTitle(note)));
					}
				}

				// No transaction is opened when every note fits.
				if (notesToBeDeleted.Count > 0)
				{
					using (var transaction = _noteManager.Facade.TransactionManager.CreateTransaction())
					{
						enBase.DeleteNotes(transaction, notesToBeDeleted.ToArray());

						transaction.Commit();
					}
				}
			}
		}

        /// <summary>
        /// Deletes a notebook outside the list-source callbacks. A new default is picked after the
        /// commit, and a deleted notice is queued. Failures are logged, and then nothing is queued.
        /// </summary>
        public void DeleteNotebook(Notebook notebook)
		{
			try
			{
				// Tag links are updated before, and outside of, the delete transaction.
				TagController.Instance.RemoveAllNotesFromTagsAndAddNewNoteToTags(notebook.Notes, null);

				using (Transaction tran = ApplicationController.Instance.Facade.TransactionManager.CreateTransaction())
				{
					// A failed commit throws, so the default is not moved and no notice is queued.
					_notebookManager.DeleteNotebook(notebook.Uid, tran);
					if (!tran.Commit())
					{
						var notebookException = new EvernoteException("Failed to delete notebook");
						notebookException.Data["notebookUid"] = notebook.Uid;
						throw notebookException;
					}
				}

				// The new default is the first non-local other notebook in name order, written in
				// a separate update after the delete.
				if (notebook.IsDefaultNotebook)
				{
					// Called to refresh LastLoaded, which the search below reads.
					GetNotebooksExceptAll();
					var newDefaultNb =
						LastLoaded.Find(
							delegate(Notebook nb)
							{
								return !nb.IsLocal && nb.Uid != notebook.Uid;
							});
					if (newDefaultNb != null)
					{
						newDefaultNb.IsDefaultNotebook = true;
						_notebookManager.UpdateNotebook(newDefaultNb);
					}
				}

		        // The notice runs later on the task processor.
		        var notifyEvent = new NotifyNotebookListChangedTask(this,
				      new NotebookListChangedEventArgs(NotebookListChangedReason.NotebookDeleted, notebook));
				TaskProcessorController.Instance.PushTask(notifyEvent);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		#endregion
		////////////////////////////////////////////////////////////////////
		#region Public methods for DBThread-changed Events cycle
		public class NotifyNotebookListChangedTask : Task
		{
			/// <summary>
			/// The controller whose NotebookListChanged is raised when the task runs.
			/// </summary>
			readonly NotebookController _controller;
			readonly NotebookListChangedEventArgs _args;

			/// <summary>
			/// Holds the arguments until the task processor runs it.
			/// </summary>
			public NotifyNotebookListChangedTask(NotebookController controller, NotebookListChangedEventArgs args)
			{
				// Queued at the SingleInvokeNotifications priority.
				Priority = TaskPrioirty.SingleInvokeNotifications;
				_controller = controller;
				_args = args;
			}

			/// <summary>
			/// Raises NotebookListChanged on the controller; the task returns no result.
			/// </summary>
			protected override object ExecuteInternal()
			{
				_controller.FireNotebookListChanged(_args);
				return null;
			}
		}

		/// <summary>
		/// Public so that queued tasks and callers can raise the event; nothing happens without
		/// subscribers.
		/// </summary>
		public void FireNotebookListChanged(NotebookListChangedEventArgs ea)
		{
			if (NotebookListChanged != null) 
                NotebookListChanged(ea);
		}
		#endregion

		#region Notes of a Notebook

		/// <summary>
		/// Returns null for a null notebook or when the lookup throws.
		/// </summary>
		public int[] GetNotebookNotes(Notebook notebook)
		{
			try
			{
				if (notebook != null)
					return GetNotebookNotes(notebook.Uid);
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
			return null;
		}

		/// <summary>
		/// Uid 0 gives all active notes and Uid -1 gives deleted notes, matching the dummy entries;
		/// any other Uid asks the store. Errors are logged and return null.
		/// </summary>
		public int[] GetNotebookNotes(int notebookUid)
		{
			try
			{
				if (notebookUid == 0)
					return _noteManager.GetActiveNotes();
				if (notebookUid == -1)
					return _noteManager.GetDeletedNotes();
				return _notebookManager.GetNotebooksNotes(notebookUid);
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
			return null;
		}
		#endregion

		#region NotebookManager wrappers
		public int GetNotebooksCount()
		{
			return _notebookManager.GetNotebooksCount();
		}

		public Notebook LoadNotebook(int uid)
		{
			// Uid 0 returns a fresh All dummy; every other Uid, -1 included, goes to the store.
			if (uid == 0)
				return CreateDummyAllNotebooks();
			return _notebookManager.LoadNotebook(uid);
		}
		#endregion

		#region NotebooksList Source wrapper 
        /// <summary>
        /// Rebuilds the tree from notebooks: it clears the header's children and refills them with
        /// the sorted top-level notebooks. It then makes sure the All and Trash dummies exist, and
        /// restores the root mirror if it was on.
        /// </summary>
        public void UpdateNotebookSource(List<Notebook> notebooks)
		{
            try
            {
                // Does nothing when the root list is empty, though UpdatedNotebookSource still
                // fires.
                if (Notebooks != null && Notebooks.Count > 0)
                {
                    var isRootNotebookEditing = false;
                    // More than one root entry means the root list mirrors the header's items;
                    // that is remembered so the mirror is rebuilt at the end.
                    if (Notebooks.Count > 1)
                    {
                        isRootNotebookEditing = true;
                        // Removes from the end down to index 1, so indices stay valid and the
                        // header stays.
                        for (var i = Notebooks.Count - 1; i > 0; i--)
                        {
                            Notebooks.BaseRemove(Notebooks[i]);
                        }
                    }
                    if (Notebooks.Count > 0)
                    {
                        // The dummies go with the children and are added back below.
                        Notebooks[0].Items.Clear();
                    }

                    // A header is added only when index 0 holds no entry with the header Uid; the
                    // new one gets the sort handler.
                    if (Notebooks.FirstOrDefault(n => n.Uid == NotebookHeaderUid) == null)
                    {
                        Notebooks.BaseAdd(CreateDummyNotebooksHeader());
                        AddCollectionChangedEvent(0);
                    }

                    if (notebooks != null)
                    {
                        // Only notebooks without a parent go under the header; nested ones are
                        // expected to come through their parents.
                        var notebookLevel = notebooks.Where(tag => tag.Parent == null).ToList();
                        notebookLevel.Sort(new NotebooksComparer());

                        // Every root entry gets the same list, though after the removals above
                        // this is normally just the header.
                        foreach (var notebook in Notebooks)
                        {
                            notebook.Items.Update(notebookLevel);
                        }
                    }
                    else
                    {
                        foreach (var notebook in Notebooks)
                        {
                            notebook.Items.Update(null);
                        }
                    }

                    // Trash is added when missing; All is then inserted at index 0.
                    if (Notebooks[0].Items.FirstOrDefault(n => n.Uid == -1) == null)
                    {
                        Notebooks[0].Items.BaseAdd(CreateDummyTrash());
                    }

                    if (Notebooks[0].Items.FirstOrDefault(n => n.Uid == 0) == null)
                    {
                        Notebooks[0].Items.Insert(0, CreateDummyAllNotebooks());
                    }

                    // Copies the rebuilt header children back to the root list to restore the
                    // mirror.
                    if (isRootNotebookEditing)
                    {
                        Notebooks.BaseAddRange(Notebooks[0].Items);
                    }
                }
            }
            finally
            {
                // Raised in finally, so listeners hear about the rebuild even when it throws; the
                // exception is still passed on to the caller.
                UpdatedNotebookSource?.Invoke();
            }
        }
		#endregion
	}
}
