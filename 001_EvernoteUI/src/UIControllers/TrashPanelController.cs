/*
 * Keeps the panel's trash entry in step with the number of deleted notes and with whether the
 * trash is the current query. Note deletions, trash clears, notebook deletions, sync updates and a
 * database opening each call LoadDeletedNotesCount. That method pushes a background count task.
 * When the task completes, the count is applied on the control's thread by UpdateTrashNotesCount,
 * which writes it into the list's first item, raises NotesCountChanged and reloads trash notes if
 * the trash is selected. Query changes take the other path, through CheckTrash, which selects or
 * clears the list item and raises TrashSelectedChanged. The selection handler and CheckTrash share
 * the _isInternalChanging flag, so selections made in code are not handled as user choices.
 */
using System;
using System.Collections.Generic;
using Evernote.UI.Controls;
using Evernote.UI.Controllers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Evernote.Common.Logging;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows;
using Evernote.UI.Controls.CustomTreeView;
using Evernote.Core.TaskProcessorCore;
using Evernote.UI.Entities;
using Evernote.Core.Entities;

namespace Evernote.UI.UIControllers
{
	public class TrashPanelController : BaseController<TrashPanel>
	{
		/// <summary>
		/// Set while the controller changes the list selection itself; lstTrash_SelectionChanged
		/// skips its work while it is set, so a selection made by CheckTrash does not run the
		/// user-selection path again.
		/// </summary>
		private bool _isInternalChanging;
		/// <summary>
		/// Becomes true when the first UpdateTrashNotesCount ends (the finally sets it even on
		/// failure), so its scroll-and-focus step runs at most once.
		/// </summary>
		private bool _trashLoaded;

		/// <summary>
		/// True whenever the list has any selected item; the trash entry is the item at index 0.
		/// </summary>
		public bool TrashSelected
		{
			get { return _control.lstTrash.SelectedItem != null; }
		}

		public event Action<Boolean> TrashSelectedChanged;
		public event Action<Int32> NotesCountChanged;

		public TrashPanelController(TrashPanel control)
			: base(control)
		{
			// Every subscription made here is removed in Dispose, so any new subscription needs a
			// matching removal there.
			AddHandler(control.lstTrash, FrameworkElement.ContextMenuOpeningEvent, new ContextMenuEventHandler(lstTrash_ContextMenuOpening));
			AddHandler(control.lstTrash, Selector.SelectionChangedEvent, new SelectionChangedEventHandler(lstTrash_SelectionChanged));
			NoteController.Instance.NoteDeleted += noteController_NoteDeleted;
			NoteController.Instance.TrashNotesCleared += LoadDeletedNotesCount;
			NotebookController.Instance.NotebookListChanged += Instance_NotebookListChanged;
			QueryDefinition.Instance.QueryDefinitionChanged += Instance_QueryDefinitionChanged;
			SyncController.Instance.OnNotesUpdated += Instance_OnNotesUpdated;

			// When not yet connected, the first count is loaded later by
			// Facade_OnAfterDatabaseOpen.
			if (Facade.Connected)
			{
				LoadDeletedNotesCount();
			}

			Facade.OnAfterDatabaseOpen += Facade_OnAfterDatabaseOpen;

			control.MenuItemClick += _control_MenuItemClick;
		}

		public override void Dispose()
		{
			NoteController.Instance.NoteDeleted -= noteController_NoteDeleted;
			NoteController.Instance.TrashNotesCleared -= LoadDeletedNotesCount;
			NotebookController.Instance.NotebookListChanged -= Instance_NotebookListChanged;
			QueryDefinition.Instance.QueryDefinitionChanged -= Instance_QueryDefinitionChanged;
			SyncController.Instance.OnNotesUpdated -= Instance_OnNotesUpdated;
			Facade.OnAfterDatabaseOpen -= Facade_OnAfterDatabaseOpen;
			_control.MenuItemClick -= _control_MenuItemClick;
			base.Dispose();
		}

		/// <summary>
		/// A user deselection while no notebook is selected puts the selection back on index 0
		/// instead of leaving nothing selected; a real selection of the trash makes it the current
		/// query and clears the main menu's editor flag.
		/// </summary>
		private void lstTrash_SelectionChanged(Object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (!_isInternalChanging)
				{
					_isInternalChanging = true;
					// RemovedItems.Count > 0 limits the reselect to a real deselection, not a
					// change that starts from nothing selected.
					if (_control.lstTrash.SelectedItem == null && NotebookController.Instance.SelectedNotebook == null &&
						e.RemovedItems.Count > 0)
					{
						_control.lstTrash.SelectedIndex = 0;
					}
					else
					{
						if (_control.lstTrash.SelectedItem != null)
						{
							QueryDefinitionController.Instance.SetTrashSelected();
							MainMenuController _menuController = ExistingControllers.Instance.GetController<MainMenuController>();
							_menuController.EditorEnabledFlag = false;
						}
					}
				}
			}
			catch (Exception e2)
			{
				Logger.Instance.Error(e2);
			}
			finally
			{
				_isInternalChanging = false;
			}
		}

		/// <summary>
		/// The menu opens only for a focused tree item whose data context is not an IUidProvider;
		/// otherwise marking the event handled suppresses it, and the items are enabled only when
		/// the trash holds at least one note.
		/// </summary>
		private static void lstTrash_ContextMenuOpening(Object sender, ContextMenuEventArgs e)
		{
			try
			{
				if (Keyboard.FocusedElement is TreeListItem && ((TreeListItem)Keyboard.FocusedElement).DataContext is IUidProvider == false)
				{
					TreeListItem item = (TreeListItem)Keyboard.FocusedElement;
					Boolean trashNotesCountState = NoteController.Instance.GetTrashNotesCount() > 0;
					foreach (Object menuElement in item.ContextMenu.Items)
					{
						if (menuElement is MenuItem)
						{
							((MenuItem)menuElement).IsEnabled = trashNotesCountState;
						}
					}
				}
				else
				{
					e.Handled = true;
				}
			}
			catch (Exception e2)
			{
				Logger.Instance.Error(e2);
			}
		}

		private void Instance_OnNotesUpdated(int[] sentNotes, int[] updatedNotes)
		{
			try
			{
				LoadDeletedNotesCount();
			}
			catch (Exception e2)
			{
				Logger.Instance.Error(e2);
			}
		}

		private void _control_MenuItemClick(Object sender, RoutedEventArgs e)
		{
			try
			{
				FrameworkElement element = (FrameworkElement)e.OriginalSource;
				// The Tag must hold a CategoryMenuItem; any other Tag makes the cast throw, which
				// the catch logs. Clear on an empty trash does nothing but still refreshes the Tag
				// below.
				if ((CategoryMenuItem)element.Tag == CategoryMenuItem.Clear && NoteController.Instance.GetTrashNotesCount() > 0)
				{
					MessageBoxController msg = MessageBoxController.CreateDeleteNotesMessageBox(GetMainWindow(),
						NoteController.Instance.GetTrashNotesCount(), false);
					MessageBoxResult res = msg.ShowDialog();
					// Cancel leaves the trash untouched and also skips the Tag refresh at the end.
					if (res == MessageBoxResult.Cancel)
					{
						return;
					}

					NoteController.Instance.ClearTrashNotes(TrashSelected);
				}
				else if ((CategoryMenuItem)element.Tag == CategoryMenuItem.Restore)
				{
					AppCommands.Instance.RestoreNotes(true);
				}

				_control.lstTrash.Tag = NoteController.Instance.GetTrashNotesCount();
			}
			catch (Exception e2)
			{
				Logger.Instance.Error(e2);
			}
		}

		private void noteController_NoteDeleted(IEnumerable<Note> arg1, NoteController.DeleteNotesReason arg2)
		{
			try
			{
				LoadDeletedNotesCount();
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
		}

		private void Instance_NotebookListChanged(NotebookListChangedEventArgs e)
		{
			// Only a deleted notebook, whose notes go to the trash, can move the trash count; other
			// reasons are ignored.
			if (e.ChangeReason != NotebookListChangedReason.NotebookDeleted)
			{
				return;
			}

			try
			{
				LoadDeletedNotesCount();
			}
			catch (Exception e2)
			{
				Logger.Instance.Error(e2);
			}
		}

		/// <summary>
		/// Nothing happens while disconnected; otherwise CheckTrash gets true whenever the Trash
		/// flag is set in the reason, even combined with other flags.
		/// </summary>
		private void Instance_QueryDefinitionChanged(QueryDefinition.ReasonOfChange reason)
		{
			try
			{
				if (!Facade.Connected)
				{
					return;
				}

				Invoke(new Action<Boolean>(CheckTrash), (reason & QueryDefinition.ReasonOfChange.Trash) == QueryDefinition.ReasonOfChange.Trash);
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
		}

		/// <summary>
		/// The event is raised before the selection changes, and the flag guard keeps the
		/// SelectionChanged events fired by setting SelectedIndex from running the user path.
		/// </summary>
		private void CheckTrash(Boolean state)
		{
			try
			{
				if (TrashSelectedChanged != null)
				{
					TrashSelectedChanged(state);
				}
				if (state)
				{
					if (!_isInternalChanging)
					{
						_isInternalChanging = true;
						_control.lstTrash.SelectedIndex = 0;
						_isInternalChanging = false;
					}
					// Runs even when the selection step was skipped because the flag was already
					// set.
					NoteController.Instance.LoadTrashNotes();
				}
				else
				{
					if (!_isInternalChanging)
					{
						_isInternalChanging = true;
						_control.lstTrash.SelectedIndex = -1;
						_control.lstTrash.SelectedItem = null;
						_isInternalChanging = false;
					}
				}
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
		}

		private void Facade_OnAfterDatabaseOpen()
		{
			try
			{
				LoadDeletedNotesCount();
			}
			catch (Exception e2)
			{
				Logger.Instance.Error(e2);
			}
		}

		/// <summary>
		/// Does not wait for the result; each call pushes its own task with its own completion
		/// handler, so a burst of events yields several counts, each applied in turn.
		/// </summary>
		public void LoadDeletedNotesCount()
		{
			try
			{
				NoteController.GetTrashNotesCountTask task = new NoteController.GetTrashNotesCountTask { MarshalCompletedToDefaultThread = true };
				task.ExecuteCompleted += getTrashNotes_ExecuteCompleted;
				TaskProcessorController.Instance.PushTask(task);
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
		}

		private void getTrashNotes_ExecuteCompleted(Task task, TaskFinishEventArgs arg2)
		{
			try
			{
				// A task with no result leaves the displayed count unchanged.
				if (task != null && task.Result != null)
				{
					Invoke(new Action<Int32>(UpdateTrashNotesCount), (Int32)task.Result);
				}
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
		}

		private void UpdateTrashNotesCount(Int32 count)
		{
			try
			{
				if (TrashSelected)
				{
					NoteController.Instance.LoadTrashNotes();
				}
				// The list's first item holds the count itself, and NotesCountChanged reports the
				// value read back from that item.
				_control.lstTrash.Items[0] = NoteController.Instance.GetTrashNotesCount();

				if (NotesCountChanged != null)
				{
					NotesCountChanged((Int32)_control.lstTrash.Items[0]);
				}

				// On the first load only, when the trash is selected and the note list is missing
				// or empty, the main window is scrolled to the bottom and the trash item gets
				// focus.
				if (!_trashLoaded && TrashSelected)
				{
					NoteContainerController _listController = ExistingControllers.Instance.GetController<NoteContainerController>();
					if (_listController == null || _listController.CurrentNoteList == null || _listController.CurrentNoteList.Count == 0)
					{
						MainFormController mainController = ExistingControllers.Instance.GetController<MainFormController>();
						if (mainController != null && mainController.Control != null && mainController.Control.scrollViewer != null)
						{
							mainController.Control.scrollViewer.ScrollToBottom();
						}
						// ContainerFromIndex returns null while the item container is not
						// generated yet; focus is then skipped.
						TreeListItem item = (TreeListItem)_control.lstTrash.ItemContainerGenerator.ContainerFromIndex(0);
						if (item != null)
						{
							item.Focus(true);
						}
					}
				}
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
			finally
			{
				_trashLoaded = true;
			}
		}
	}
}
