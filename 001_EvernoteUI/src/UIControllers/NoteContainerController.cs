/*
 * Drives the note list control: it binds the shared note source to the list, keeps it in step with
 * note, notebook, tag and database events, and turns selection, keyboard, drag and delete actions
 * into calls on the note controllers. Work that changes the control or the source is handed to
 * Invoke or BeginInvoke rather than run inline. Every reorder goes through SortAndSetDataSource,
 * which queues a background SortNotesTask. SortCompleted passes the result to AfterDBSort, where
 * the source order, binding, selection and zoom are reapplied. Selection clicks are debounced by a
 * 300 ms timer before the chosen note is shown, and grid column layout is kept in settings as one
 * "index,width;" entry per column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Evernote.Core.Entities;
using Evernote.UI.Controllers;
using System.Timers;
using System.Windows.Controls.Primitives;
using Evernote.UI.Controls;
using Evernote.UI.Entities;
using Evernote.Core.TaskProcessorCore;
using Evernote.Common.Logging;
using System.Threading;
using Evernote.Common;
using Evernote.UI.Utils;


namespace Evernote.UI.UIControllers
{
	public class NoteContainerController : BaseController<NoteContainer>
	{
		/// <summary>
		/// Containers a list of columns, added when Grid view is selected
		/// </summary>
		public List<GridViewColumn> Columns;

		/// <summary>
		/// Created in the constructor, subscribed to the control's drag source, and set to null on
		/// Dispose.
		/// </summary>
		private NoteContainerContextMenuController _contextMenuController;

		/// <summary>
		/// Captured once from NoteController in the constructor; all local adds, removes and sorts
		/// in this class work on this instance.
		/// </summary>
		private NoteSource _currentSource;

		/// <summary>
		/// If Sort was performed at app startup, it will store value of 'Created'
		/// </summary>
		public static NoteSortField LastSortField { get; set; }

		/// <summary>
		/// If Sort was performed at app startup, it will store value of SortOrder
		/// </summary>
		public static bool LastSortOrder { get; set; }

		/// <summary>
		/// Indicates whether notes are shown in groups - can be set via GUI
		/// </summary>
		public static bool ShowInGroups { get; set; }

		/// <summary>
		/// Currently selected view
		/// </summary>
		public NotesViewType? SelectedViewType { get; private set; }

		/// <summary>
		/// Occurs when we need to select a note after current selected note changed.
		/// We use it to update the size of zoom slider, depends on whether we need to 
		/// show full size panel or floating one.
		/// </summary>
		public static event Action OnAfterNoteSelected;

		/// <summary>
		/// Occurs, when view type can be changed - we handle message and dialog showing, for grid view
		/// </summary>
		public event Action<bool> ShouldChangeViewType;

		/// <summary>
		/// Fires 300ms after user single selects note by click 
		/// </summary>
		private readonly System.Timers.Timer _selectNoteTimer;

		/// <summary>
		/// True until the first AfterDBSort applies grouping, so grouping is set once, after the
		/// first sorted load.
		/// </summary>
		private bool setGroupingOnLoad = true;

		/// <summary>
		/// Marks the next EnsureCorrectZoom as the first after a load. ClearSource sets it back to
		/// true after the database closes, and EnsureCorrectZoom clears it in its finally block.
		/// </summary>
		private bool _firstLoad = true;

		/// <summary>
		/// Interval (in milliseconds) of the select note timer
		/// </summary>
		private const int SelectNoteInterval = 300;

		/// <summary>
		/// Tolerance (in pixels) used in ContainerDrag to initialize dragging of scrolling note container
		/// </summary>
		public const double Tolerance = 25;

		/// <summary>
		/// Shows content of current container. It can be list of notes - if we have 'View all notes',
		/// or displays notes from selected notebook (or notes, which are trashed (if trash notebook is selected))
		/// </summary>
		public NoteSource CurrentSource
		{
			// Returns the source captured in the constructor, not a fresh lookup.
			get
			{
				return _currentSource;
			}
		}

		/// <summary>Notes already loaded in Browser DPF. Only for reading</summary>
		public IList<Note> CurrentNoteList
		{
			get
			{
				// Looks up NoteController's current source on every call, so it can differ from
				// CurrentSource if the controller switches sources.
				return NoteController.Instance.CurrentNoteSource.NoteListReadOnly;
			}
		}

		#region events

		/// <summary>
		/// Occurs, when we should perform dragging action from container.
		/// It is a little bit tricky, because we have a probleme, when we start 
		/// to drag container, but its items and mouse foreheadly went beyond the parent container,
		/// so we've lost some important events and dragging wa cut
		/// </summary>
		public event Action<DragEventArgs> ContainerDrop;

		public event MouseEventHandler ItemMouseEnter;

		public event MouseEventHandler ItemMouseLeave;
		#endregion

		#region override methods

		#region constructor

		/// <summary>
		/// Delegates built once in the constructor, so the public delete and restore entry points
		/// can hand them to Invoke.
		/// </summary>
		readonly RetAction<bool> _deleteNotesHandler;
		readonly Action<Note> _deleteNoteHandler;
		readonly Action _restoreNoteHandler;

		/// <summary>
		/// Set by SafeFinishLoadNotes to whether the source ended empty after a load; AfterDBSort
		/// skips resizing the control while it is true.
		/// </summary>
		private bool _isSourceWasEmpty;

		/// <summary>
		/// Restores the sort field, sort order and grouping flag from settings once per process; an
		/// exception is logged and leaves the values not yet read at their defaults.
		/// </summary>
		static NoteContainerController()
		{
			try
			{
				LastSortOrder = ApplicationContext.ViewSortOrder;
				ShowInGroups = ApplicationContext.ViewShowInGroups;
				// A stored number that is not a member of NoteSortField falls back to Created.
				if (Enum.IsDefined(typeof(NoteSortField), ApplicationContext.ViewLastSortField))
				{
					LastSortField = (NoteSortField)ApplicationContext.ViewLastSortField;
				}
				else
				{
					LastSortField = NoteSortField.Created;
				}

				// Outside Grid view only Title, Modified, Created, ReminderOrder, Location and
				// Tags are kept as the sort field, so Author, Notebook or SharedWith read from
				// settings become Created.
				if (ApplicationContext.ViewType != NotesViewType.Grid && LastSortField != NoteSortField.Title && LastSortField != NoteSortField.Modified &&
					LastSortField != NoteSortField.Created && LastSortField != NoteSortField.ReminderOrder && LastSortField != NoteSortField.Location &&
					LastSortField != NoteSortField.Tags)
				{
					LastSortField = NoteSortField.Created;
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Initialize controller for NoteContainer Control
		/// </summary>
		/// <param name="control">NoteContainer Control</param>
		public NoteContainerController(NoteContainer control)
		  : base(control)
		{
			// The source is captured here and used for the controller's whole lifetime.
			_currentSource = NoteController.Instance.CurrentNoteSource;
			_deleteNotesHandler = SafeDeleteSelectedNotes;
			_deleteNoteHandler = SafeDeleteNote;
			_restoreNoteHandler = SafeRestoreNotes;
			_contextMenuController = new NoteContainerContextMenuController();
			_contextMenuController.SubscribeControl(control.DragSource);
			// The smart zoom checkbox starts from the saved setting.
			_control.cbSmartZoom.IsChecked = ApplicationContext.UseSmartZoom;
			_control.PreviewKeyDown += _control_PreviewKeyDown;
			// The timer is created stopped. Selection changes and database opening start it, and
			// its Elapsed handler stops it again, so it fires once per restart.
			_selectNoteTimer = new System.Timers.Timer(SelectNoteInterval);
			_selectNoteTimer.Elapsed += _selectNoteTimer_Elapsed;
			// Handlers on the shared controllers are attached first, then those on the control;
			// Dispose detaches the controller handlers and the two added with += on the control.
			SubscribeControllerEvents();
			SubscribeControlEvents();
		}

		#endregion

		#region subscribe and describe control & controller events
		private void SubscribeControlEvents()
		{
			_control.ShouldSortNotes += control_ShouldSortNotes;

			// Drops on the inner grid reach ListView_Drop, which raises ContainerDrop and marks
			// the drop handled.
			AddHandler(_control.grid, DropEvent, new DragEventHandler(ListView_Drop));
			AddHandler(_control.ListView, MouseRightButtonUpEvent, new MouseButtonEventHandler(ListView_MouseRightButtonUp));
			// Registered on both the list and the whole control, so right clicks outside any note
			// are caught wherever they land.
			AddHandler(_control, MouseRightButtonUpEvent, new MouseButtonEventHandler(ListView_MouseRightButtonUp));

			_control.IsVisibleChanged += _control_IsVisibleChanged;
			AddHandler(_control, LoadedEvent, new RoutedEventHandler(Control_Loaded));
			AddHandler(_control.ListView, MouseDoubleClickEvent, new MouseButtonEventHandler(ListView_DoubleClick));

			//Clear select note parameters on mouse Up 
			var mainForm = GetMainWindow();
			// Both window-level handlers only clear DragNote; registering on the main window
			// catches a drag that ends outside the list.
			AddHandler(mainForm, MouseUpEvent, new MouseButtonEventHandler(MainForm_MouseUp));
			AddHandler(mainForm, DropEvent, new DragEventHandler(MainForm_Drop));

			//SelectionChanged event.
			AddHandler(_control.ListView, Selector.SelectionChangedEvent, new SelectionChangedEventHandler(ListView_SelectionChanged));

			// Any change in the list's items can change which tags are in use, so the handler may
			// refresh the tag view.
			_control.ListView.ItemContainerGenerator.ItemsChanged += ItemContainerGenerator_ItemsChanged;
			AddHandler(_control.hlViewAllNotes, ButtonBase.ClickEvent, new RoutedEventHandler(hlViewAllNotes_Click));
			// Auto-scrolls the list while something is dragged near its top or bottom edge.
			AddHandler(_control.ListView, DragOverEvent, new DragEventHandler(ListView_DragOver));
		}

		/// <summary>
		/// Scrolls the list by 5 offset units on each DragOver event while the pointer is inside a
		/// band near the top or bottom edge. The top band is Tolerance (25) pixels, plus the
		/// horizontal scrollbar height in Grid view. The bottom band is 25 pixels, plus that height
		/// when the scroll viewer's extent is wider than the control. For example, with a 400 pixel
		/// list and no horizontal scrolling, y = 380 lies past 375 and scrolls down, while y = 200
		/// leaves top null and nothing moves.
		/// </summary>
		private void ListView_DragOver(object sender, DragEventArgs e)
		{
			try
			{
				var sp = _control.ListView.FindVisualChild<ScrollViewer>();
				double dy = e.GetPosition(_control.ListView).Y;
				bool isGridView = (SelectedViewType != null) && (SelectedViewType.Value == NotesViewType.Grid);
				// null means the pointer is between the two bands; true scrolls up, false scrolls
				// down.
				bool? top = dy < Tolerance + (isGridView ? System.Windows.Forms.SystemInformation.HorizontalScrollBarHeight : 0) ? true :
					dy > (_control.ListView.ActualHeight - (Tolerance + (sp.ExtentWidth > _control.ActualWidth ? System.Windows.Forms.SystemInformation.HorizontalScrollBarHeight : 0))) ? false : (bool?)null;
				if (top != null)
				{
					bool scrollToTop = top.Value;
					sp.ScrollToVerticalOffset(sp.VerticalOffset + (scrollToTop ? -5 : 5));
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// On load note container info from settings file
		/// </summary>
		private void Control_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// The saved view type is applied before the columns are restored; SelectView also
				// calls SetColumnHeaders, which writes defaults only when no column settings exist
				// yet.
				SelectView(ApplicationContext.ViewType);

				string gridViewSettings = ApplicationContext.SettingsOfGridView;

				// Saved settings look like "1,200;0,150;-1,0;", one "index,width" entry per column
				// as UnloadColumnWidth writes them. Entries are matched to the grid resource's
				// columns by position, and only the first min(column count, entry count) pairs are
				// read.
				if (!string.IsNullOrEmpty(gridViewSettings))
				{
					gridViewSettings = gridViewSettings.TrimEnd(';');
					string[] columns = gridViewSettings.Split(';');
					SortedList<int, GridViewColumn> existingColumns = new SortedList<int, GridViewColumn>();

					GridView gridView = (GridView)_control.FindResource(NotesViewType.Grid.ToString());

					if (gridView != null)
					{
						// Example: with the string above, column 0 gets width 200 and index 1,
						// column 1 gets width 150 and index 0, and column 2 has index -1 and is
						// left out. The sorted list then holds {0: column 1, 1: column 0}, so the
						// grid shows column 1 and then column 0.
						for (int i = 0; i < Math.Min(gridView.Columns.Count, columns.Length); i++)
						{
							var column = gridView.Columns[i];
							if (column != null)
							{
								string[] widthAndIndex = columns[i].Split(',');
								if ((widthAndIndex.Length == 2) && (!string.IsNullOrEmpty(widthAndIndex[1])))
								{
									double width = widthAndIndex[1].ToDouble(40);
									column.Width = width;
								}
								int index;
								// An index of -1 marks a hidden column. For a duplicate index the
								// first column that claimed it is kept, so two entries never fill
								// the same position.
								if (!string.IsNullOrEmpty(widthAndIndex[0]) && (widthAndIndex[0] != "-1") &&
									Int32.TryParse(widthAndIndex[0], out index) && !existingColumns.ContainsKey(index))
								{
									existingColumns.Add(index, column);
								}
							}
						}

						// Columns keeps every column in resource order, shown or not, before the
						// grid is emptied and refilled with the visible ones in saved-index order.
						Columns = new List<GridViewColumn>(gridView.Columns);
						gridView.Columns.Clear();

						foreach (var col in existingColumns)
						{
							gridView.Columns.Add(col.Value);
						}

						// Checks each header menu item whose Header is the same object as a
						// visible column header's Content (== on object compares references), so
						// the menu mirrors which columns are shown.
						var parentMenu = (ContextMenu)_control.Resources["headerContextMenu"];
						foreach (MenuItem menuItem in parentMenu.Items)
						{
							var item = menuItem;
							menuItem.IsChecked = gridView.Columns.FirstOrDefault(c => ((GridViewColumnHeader)c.Header).Content == item.Header) != null;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private void hlViewAllNotes_Click(object sender, EventArgs e)
		{
			// Clicking the view-all-notes link resets the current search through AppCommands.
			try
			{
				AppCommands.Instance.ResetSearch();
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Static because it uses only singletons. When unused tags are hidden, adding or removing
		/// list items can change which tags are in use, so the tag view is refreshed on every item
		/// change.
		/// </summary>
		private static void ItemContainerGenerator_ItemsChanged(object sender, ItemsChangedEventArgs e)
		{
			try
			{
				if (TagController.Instance.HideUnusedTags)
				{
					AppCommands.Instance.RefreshTagsView();
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		void _control_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				// ProcessKeyEvent's result sets Handled, so only the Enter, Escape and Shift+Tab
				// cases it accepts are kept from the list's own key handling.
				e.Handled = ProcessKeyEvent(e);
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Acts only on keys that are down or toggled. Enter with no modifiers always returns true
		/// and focuses the editor only when the note view is shown and exactly one note is
		/// selected. Escape with no modifiers always returns true and moves focus to the notebook
		/// list when the item list is shown. Shift+Tab is swallowed only while the item list is
		/// collapsed. Every other key returns false and passes through.
		/// </summary>
		private bool ProcessKeyEvent(KeyEventArgs e)
		{
			if (e.IsDown || e.IsToggled)
			{
				MainFormController mainFormController = ExistingControllers.Instance.GetController<MainFormController>();

				if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.None)
				{
					if (!mainFormController.NoteViewIsCollapsed() && _control.SelectedItems.Count == 1)
					{
						SetEditorFocus();
					}
					return true;
				}
				else if (e.Key == Key.Escape && Keyboard.Modifiers == ModifierKeys.None)
				{
					if (!mainFormController.ItemListIsCollapsed())
					{
						SetNotebookListFocus();
					}
					return true;
				}
				else if (e.Key == Key.Tab && Keyboard.Modifiers == ModifierKeys.Shift && mainFormController.ItemListIsCollapsed())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Focuses the notebook list only if its controller exists and the list is expanded.
		/// </summary>
		private void SetNotebookListFocus()
		{
			try
			{
				NotebookListController notebookListController = ExistingControllers.Instance.GetController<NotebookListController>();
				if (notebookListController != null && notebookListController.IsExpanded)
				{
					notebookListController.SetFocusOnEscBtn();
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Moves focus into the integrated editor unless there is no current note or that note is a
		/// deleted note.
		/// </summary>
		private void SetEditorFocus()
		{
			try
			{
				var noteViewController = NoteViewController.GetIntegratedNoteViewController;
				if (noteViewController != null && noteViewController.CurrentNote != null &&
					!noteViewController.CurrentNote.IsDeletedNote)
				{
					noteViewController.CurrentNoteEditor.Focus();
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Double click opens the note under the pointer, found from the click position; a click on
		/// empty space finds no note and does nothing.
		/// </summary>
		private void ListView_DoubleClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				var note = VisualTreeUtils.GetItemDataContextAtLocation<Note>(e.GetPosition(_control.ListView), _control.ListView);
				if (note != null)
				{
					AppCommands.Instance.OpenNote(note);
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// When the control's Visibility is Visible it is resized from its current size. In Grid
		/// view the main window's two panel rows are also set back to their saved star proportions,
		/// unless the window is minimized.
		/// </summary>
		private void _control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			try
			{
				if (_control.Visibility == System.Windows.Visibility.Visible)
				{
					_control.ChangeSize(_control.ActualHeight, _control.ActualWidth);
					if (ApplicationContext.ViewType == NotesViewType.Grid)
					{
						MainFormController main = ExistingControllers.Instance.GetController<MainFormController>();
						if (main.Control.WindowState != WindowState.Minimized)
						{
							main.Control.pnlNotesViewHeight.Height = new GridLength(ApplicationContext.PanelNotesViewHeight, GridUnitType.Star);
							main.Control.pnlNotesContainerHeight.Height = new GridLength(ApplicationContext.PanelNotesContainerHeight, GridUnitType.Star);
						}
					}
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Clearing DragNote on a window-wide drop or mouse up ends the control's drag state even
		/// when the button is released outside the list.
		/// </summary>
		void MainForm_Drop(object sender, DragEventArgs e)
		{
			try
			{
				_control.DragNote = null;
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Same reset as MainForm_Drop, for a plain mouse release with no drop.
		/// </summary>
		void MainForm_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				_control.DragNote = null;
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		void DescribeControlEvents()
		{
			_control.ShouldSortNotes -= control_ShouldSortNotes;

			_control.IsVisibleChanged -= _control_IsVisibleChanged;
		}

		/// <summary>
		/// Every handler attached here is removed by DescribeControllerEvents, which Dispose calls;
		/// the two lists have to stay in step because each subscription keeps this controller
		/// referenced from the singleton.
		/// </summary>
		private void SubscribeControllerEvents()
		{
			NoteController.Instance.NoteCreated += noteController_NoteCreated;
			NoteController.Instance.NotesUpdated += NoteController_NotesUpdated;
			NoteController.Instance.NoteListLoadFinished += Instance_NoteListLoadFinished;
			NoteController.Instance.ShouldReloadThumbnail += noteController_ShouldReloadThumbnail;
			NotebookController.Instance.NotebookListChanged += Instance_NotebookListChanged;
			TagController.Instance.TagUpdated += TagController_TagUpdated;
			Facade.OnAfterDatabaseClose += Facade_OnAfterDatabaseClose;
			Facade.OnAfterDatabaseOpen += Facade_OnAfterDatabaseOpen;
		}

		private void DescribeControllerEvents()
		{
			NoteController.Instance.NoteCreated -= noteController_NoteCreated;
			NoteController.Instance.NotesUpdated -= NoteController_NotesUpdated;
			NoteController.Instance.NoteListLoadFinished -= Instance_NoteListLoadFinished;
			NoteController.Instance.ShouldReloadThumbnail -= noteController_ShouldReloadThumbnail;
			NotebookController.Instance.NotebookListChanged -= Instance_NotebookListChanged;
			TagController.Instance.TagUpdated -= TagController_TagUpdated;
			Facade.OnAfterDatabaseClose -= Facade_OnAfterDatabaseClose;
			Facade.OnAfterDatabaseOpen -= Facade_OnAfterDatabaseOpen;
		}
		#endregion

		#region Dispose events
		/// <summary>
		/// Stops and releases the selection timer, detaches the event handlers and saves the grid
		/// column widths to settings, all before the base class disposes.
		/// </summary>
		public override void Dispose()
		{
			if ((_selectNoteTimer != null))
			{
				_selectNoteTimer.Stop();
				_selectNoteTimer.Dispose();
			}
			DescribeControlEvents();
			DescribeControllerEvents();
			UnloadColumnWidth();
			_contextMenuController = null;
			base.Dispose();
		}
		#endregion

		// Saving grid columns width for saving to settings. Used on exit and
		// on change view to Grid
		public void UnloadColumnWidth()
		{
			try
			{
				// Writes one entry per field in a fixed order: Created, Title, Modified, Author,
				// Notebook, Location, ReminderOrder, SharedWith, Tags. Control_Loaded reads the
				// entries back by position against the grid resource's columns, so this order has
				// to match that column order.
				GridView gv = (GridView)_control.FindResource(NotesViewType.Grid.ToString());
				if (gv != null)
				{
					var result = new StringBuilder();
					result.Append(PrepareColumnString(gv, NoteSortField.Created));
					result.Append(PrepareColumnString(gv, NoteSortField.Title));
					result.Append(PrepareColumnString(gv, NoteSortField.Modified));
					result.Append(PrepareColumnString(gv, NoteSortField.Author));
					result.Append(PrepareColumnString(gv, NoteSortField.Notebook));
					result.Append(PrepareColumnString(gv, NoteSortField.Location));
					result.Append(PrepareColumnString(gv, NoteSortField.ReminderOrder));
					result.Append(PrepareColumnString(gv, NoteSortField.SharedWith));
					result.Append(PrepareColumnString(gv, NoteSortField.Tags));
					// Example: if only Title (position 0, 212.6 pixels wide) and Created (position
					// 1, 150 wide) are shown, the string starts "1,150;0,212;-1,0;", with "-1,0;"
					// for every hidden field.
					ApplicationContext.SettingsOfGridView = result.ToString();
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}
		/// <summary>
		/// dict pairs each updated tag with a name string. RefreshNotesTagsByAffectedTags compares
		/// them by index, which relies on Keys and Values listing the pairs in the same order.
		/// </summary>
		private void TagController_TagUpdated(IDictionary<Tag, string> dict)
		{
			try
			{
				if (dict != null && dict.Count > 0)
				{
					var tags = dict.Keys.ToArray();
					var names = dict.Values.ToArray();

					var r = new Action<Tag[], string[]>(RefreshNotesTagsByAffectedTags);
					// invoke this to prevent IL nesting syncpoints isn't supported
					// and double filling tags for BD coundn't work (problem with BD counter)
					Invoke(r, tags, names);
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}
		/// <summary>
		/// Collects, without duplicates, the note ids of every tag whose current Name differs from
		/// its paired string. Only the notes among them that are in the current source are told to
		/// refresh their tags. Example: two renamed tags that share note 7 add 7 once, and if note
		/// 7 is not in the source nothing is refreshed.
		/// </summary>
		private void RefreshNotesTagsByAffectedTags(Tag[] tags, string[] tagsName)
		{
			try
			{
				HashSet<int> notesForReload = new HashSet<int>();

				int i = 0;
				foreach (Tag tag in tags)
				{
					if ((tag.Notes != null) && (tag.Name != tagsName[i]))
					{
						foreach (var t in tag.Notes)
						{
							notesForReload.Add(t);
						}
					}
					i++;
				}
				var notes = CurrentSource.Intersect(notesForReload.ToArray());
				if ((notes != null) && (notes.Count > 0))
				{
					foreach (var note in notes)
					{
						note.FireRefreshTags();
					}
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Event that is fired when notebook changed for note
		/// </summary>
		private void Instance_NotebookListChanged(NotebookListChangedEventArgs obj)
		{
			try
			{
				// A disposed controller ignores the event.
				if (Disposed) return;
				// For a deleted notebook that has notes, those notes leave the source and the
				// selection is restored at the old index, which SelectNote clamps to the new last
				// note.
				if ((obj.ChangeReason == NotebookListChangedReason.NotebookDeleted) && (obj.Notebook != null) &&
					(obj.Notebook.Notes != null) && (obj.Notebook.Notes.Count() > 0))
				{
					int selectedIndex = _control.SelectedIndex;
					CurrentSource.Remove(obj.Notebook.Notes);
					//we need refresh here (if this notebook is removed)
					//to avoid case, when view is grid and the first item is selected, and this note is scrolled down - 
					//so selection will be lost
					_control.RefreshView();
					SelectNote(selectedIndex);
				}

				// Everything after this point applies only to Grid view; a null view type counts
				// as Thumbnail.
				if ((SelectedViewType ?? NotesViewType.Thumbnail) != NotesViewType.Grid) return;

				// A renamed notebook needs only the notebook field of its notes in the source
				// refreshed.
				if ((obj.ChangeReason == NotebookListChangedReason.NotebookUpdated) &&
					(obj.Notebook != null) && (obj.Notebook.Name != obj.OldName))
				{
					var notes = CurrentSource.Intersect(obj.Notebook.Notes);
					if (notes != null)
					{
						foreach (var note in notes)
						{
							note.FireRefreshNotebook();
						}
					}
				}
				// If current sorting is by Notebook on notebook update all notes need to resort
				if (LastSortField == NoteSortField.Notebook)
				{
					// Reached in Grid view for any change reason, so a sort by Notebook is redone
					// also when a notebook is added or deleted.
					InvokeSortAndSetDataSource(true, Controllers.SortNotesTask.RefreshNotesAction.RegularSort);
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Sort and Set Data Source will be called in the 
		/// main gui thread
		/// </summary>
		private void InvokeSortAndSetDataSource(bool alwaysRefresh, Controllers.SortNotesTask.RefreshNotesAction action)
		{
			try
			{
				var sv = new Action<bool, Controllers.SortNotesTask.RefreshNotesAction>(SortAndSetDataSource);
				Invoke(sv, alwaysRefresh, action);
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Finds the column whose header Tag text equals the field name and returns
		/// "position,width;" with the width truncated to an int, or "-1,0;" when the field has no
		/// visible column. For example, Modified at position 2 with an ActualWidth of 180.7 gives
		/// "2,180;".
		/// </summary>
		private static string PrepareColumnString(GridView gridView, NoteSortField gridViewColumnTag)
		{
			var gridViewColumn = gridView.Columns.FirstOrDefault(c => ((GridViewColumnHeader)c.Header).Tag.ToString() == gridViewColumnTag.ToString());
			return (gridViewColumn != null ? (gridView.Columns.IndexOf(gridViewColumn) + "," + (int)gridViewColumn.ActualWidth) : "-1,0") + ";";
		}

		/// <summary>
		/// Enabling the timer after a database opens makes ChangeNote run 300 ms later, so the
		/// selection is re-evaluated against the new data.
		/// </summary>
		private void Facade_OnAfterDatabaseOpen()
		{
			_selectNoteTimer.Enabled = true;
		}

		private void Facade_OnAfterDatabaseClose()
		{
			try
			{
				// In every view except Grid, including a null view, wrap panel items and the
				// thumbnail image dump are cleared. The source is then emptied through ClearSource
				// under Invoke.
				if (SelectedViewType != NotesViewType.Grid || SelectedViewType == null)
				{
					var cwp = _control.ItemsPanel as CustomWrapPanel;
					if (cwp != null)
					{
						cwp.CleanUpItems(null);
					}

					ThumbnailImage.ClearDump();
				}

				var r = new Action(ClearSource);
				Invoke(r);
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Sets default grid column header on first application launch
		/// </summary>
		public void SetColumnHeaders()
		{
			try
			{
				// Runs only while no grid settings have been saved, so the defaults are laid out
				// once; every later call, including the one from each SelectView, stops at this
				// check.
				string gridViewSettings = ApplicationContext.SettingsOfGridView;

				if (string.IsNullOrEmpty(gridViewSettings))
				{
					GridView gridView = (GridView)_control.FindResource(NotesViewType.Grid.ToString());
					if (gridView != null)
					{
						MainFormController mainFormController = ExistingControllers.Instance.GetController<MainFormController>();
						// Column 1 takes the width the other columns leave. It starts from the
						// notes grid's width minus 100 and never goes below its own header text
						// width plus 100.
						double width = mainFormController.Control.notesGrid.ActualWidth - 100;
						double minWidth = 40;
						var column = gridView.Columns[1];
						if (column.Header != null)
						{
							var tb = new TextBlock();
							tb.Text = ((GridViewColumnHeader)column.Header).Content.ToString();
							minWidth = AppCommands.Instance.GetTextWidth(tb.Text, tb) + 100;
						}

						// Columns 0 and 2 get 150 pixels; the rest get their header text width
						// plus 50, but at least NoteContainer.MinColumnWidth. After each one,
						// column 1 is set to the remaining width, clamped to its minimum. Example:
						// a 1000 pixel grid starts at 900; column 0 leaves 750, column 2 leaves
						// 600, and a 110 pixel column 3 leaves 490, assuming column 1's minimum
						// stays below these.
						for (int i = 0; i < gridView.Columns.Count; i++)
						{
							var column1 = gridView.Columns[i];
							if (column1.Header != null && i != 1)
							{
								if (i == 0 || i == 2)
								{
									column1.Width = 150;
								}
								else
								{
									var header = ((GridViewColumnHeader)column1.Header);
									var tb = new TextBlock();
									tb.Text = header.Content.ToString();

									//Width should be not less than text width
									column1.Width = Math.Max(AppCommands.Instance.GetTextWidth(tb.Text, tb) + 50, NoteContainer.MinColumnWidth);
								}
								gridView.Columns[1].Width = Math.Max(width - column1.Width, minWidth);
								// The clamped width becomes the next budget, so once column 1 is
								// at its minimum, later columns no longer shrink it.
								width = gridView.Columns[1].Width;
							}
						}

						// No column has been removed at this point, so Columns and the checked
						// header menu items match the full set.
						Columns = new List<GridViewColumn>(gridView.Columns);
						var parentMenu = (ContextMenu)_control.Resources["headerContextMenu"];

						foreach (MenuItem menuItem in parentMenu.Items)
						{
							var item = menuItem;
							menuItem.IsChecked = gridView.Columns.FirstOrDefault(c => ((GridViewColumnHeader)c.Header).Content == item.Header) != null;
						}
					}

					//Save default values for Grid columns
					UnloadColumnWidth();
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}
		/// <summary>
		/// Empties the bound list and redraws it, then sets _firstLoad so the next load gets
		/// first-load zoom and focus handling.
		/// </summary>
		private void ClearSource()
		{
			try
			{
				if (_control.DataSource != null)
				{
					_control.DataSource.Clear();
					_control.RefreshView();
				}
				_firstLoad = true;
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Zooms thumbnails by gesture input
		/// </summary>
		/// <param name="zoomFactor"></param>
		public void ZoomByGesture(double zoomFactor)
		{
			// Scales the zoom slider by the gesture factor, e.g. 1.1 turns a value of 100 into
			// 110. It does nothing after disposal, during shutdown, outside Thumbnail view or
			// without an items panel.
			try
			{
				if (Disposed || IsShuttingDown)
				{
					return;
				}

				if (SelectedViewType == NotesViewType.Thumbnail && (Control.ItemsPanel != null))
				{
					Control.slZoom.Value *= zoomFactor;
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}
		#endregion

		#region note navigation

		/// <summary>
		/// Publishes the selection to NoteController at once, but showing the note is left to the
		/// timer, so a quick series of clicks or arrow presses ends in one note change.
		/// </summary>
		private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				var notesSelected = Control.GetSelectedNotes();
				//Passing selected Notes to controller
				NoteController.Instance.SelectedNotes = notesSelected;

				var source = (CustomListView)sender;

				// A selected item that is not a Note stops processing here.
				if ((!(source.SelectedItem is Note)) && (source.SelectedItem != null))
				{
					return;
				}

				var selected = (Note)source.SelectedItem;
				// When a Ctrl-click deselects the last selected note while the list still has
				// items, the removed note is selected again, so Ctrl-click cannot empty the
				// selection.
				if ((selected == null) && (source.Items.Count > 0) &&
					((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) &&
					(e.RemovedItems.Count > 0))
				{
					source.SelectedItem = e.RemovedItems[0];
					e.Handled = true;
					return;
				}

				// AppCommands is told whether a note is selected; the two assignments after it
				// restart the 300 ms countdown.
				AppCommands.Instance.SetNoteListVisibility = (selected != null);
				// Restart the select note timer 
				_selectNoteTimer.Enabled = false;
				_selectNoteTimer.Enabled = true;
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		#region Select note
		/// <summary>
		/// Runs once the timer fires. With several notes selected, FireBeforeNoteChanging is raised
		/// first, and FireAfterNoteChangedAction is raised in every case. The note is displayed
		/// only when exactly one note or none is selected, so a multi-selection does not load one
		/// note into the viewer.
		/// </summary>
		private void ChangeNote()
		{
			try
			{
				if (IsDisposedOrNullControlOrShuttingDown) { return; }
				if ((!(_control.ListView.SelectedItem is Note)) && (_control.ListView.SelectedItem != null))
				{
					return;
				}

				var newSelectedNote = (Note)_control.ListView.SelectedItem;

				var selectedNotes = GetSelectedNotes();

				if (selectedNotes.Count > 1)
				{
					NoteController.Instance.FireBeforeNoteChanging(newSelectedNote);
				}

				NoteController.Instance.FireAfterNoteChangedAction(newSelectedNote);

				if (selectedNotes.Count == 1 || newSelectedNote == null)
				{
					DisplaySelectedNote(newSelectedNote);
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler disables the
		/// timer, making each start fire once, and passes ChangeNote to Invoke instead of touching
		/// the list here.
		/// </summary>
		private void _selectNoteTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				_selectNoteTimer.Enabled = false;

				if (Disposed || IsShuttingDown)
				{
					return;
				}

				Action action = () => ChangeNote();

				Invoke(action);
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		#endregion
		#endregion

		#region NoteUpdate
		/// <summary>
		/// BeginInvoke queues SafeUpdateNote instead of running it inline, so whoever raised
		/// NotesUpdated does not wait for the list update.
		/// </summary>
		private void NoteController_NotesUpdated(List<UpdatedNote> updatedNotes, IBrowserWrapper arg2)
		{
			try
			{
				var safeUpdateNote = new Action<List<UpdatedNote>>(SafeUpdateNote);
				BeginInvoke(safeUpdateNote, updatedNotes);
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Works only when a notebook is selected: notes moved away are removed, notes moved in are
		/// created, the view is resorted when a change touches the sort key, and the note count is
		/// published.
		/// </summary>
		private void SafeUpdateNote(List<UpdatedNote> updatedNotes)
		{
			try
			{
				bool listRefreshNeeded = false;
				Note theNoteYouAreEditing = null;
				int selectedIndex = _control.SelectedIndex;

				if (NotebookController.Instance.SelectedNotebook != null)
				{
					int selectedNotebookId = NotebookController.Instance.SelectedNotebook.Uid;

					// A selected notebook Uid of 0 takes every update into account; any other Uid
					// keeps only updates whose previous notebook was that one. The moved notes are
					// those among them whose notebook flag is set and whose notebook now differs.
					var itemsRelatedToNotebook = (NotebookController.Instance.SelectedNotebook.Uid != 0) ? updatedNotes.Where(n => n.Note.NotebookID.PreviousValue == selectedNotebookId) : updatedNotes;
					var movedNotes = itemsRelatedToNotebook.Where(n => ((n.NoteChanges & NoteChanges.Notebook) == NoteChanges.Notebook) && (n.Note.NotebookID.Value != selectedNotebookId)).ToList();

					//Cleaning selection before deleting. Stored index will be used to reselect item after 
					// notes deletion
					selectedIndex = -1;

					//If some notes were moved to other notebooks - they will be deleted
					if (movedNotes.Count > 0 && selectedNotebookId > 0)
					{
						#region sync block source
						// The ids to remove are read while holding the source's
						// SynchronizationObject, so code that takes the same lock cannot change
						// the list during the scan; the removal itself runs after the lock is
						// released.
						Note[] notesToRemove;
						var locObj = CurrentSource.SynchronizationObject;
						Monitor.Enter(locObj);
						try
						{
							var notesList = CurrentSource.NoteListReadOnly;
							var updatedUids = movedNotes.Select(up => up.Note.Uid);
							notesToRemove = notesList.Where(n => updatedUids.Contains(n.Uid)).ToArray();
						}
						finally
						{
							Monitor.Exit(locObj);
						}
						#endregion sync block source

						if (notesToRemove != null)
						{
							// selectedIndex ends at the lowest old position among the removed
							// notes; removing notes at 7 and 3 gives 3, so the note that shifts
							// into position 3 is selected after the refresh.
							foreach (var note in notesToRemove)
							{
								int indexOfNote = CurrentSource.IndexOfNoteByUid(note.Uid);

								if (selectedIndex == -1)
								{
									selectedIndex = indexOfNote;
								}
								else
								{
									selectedIndex = Math.Min(indexOfNote, selectedIndex);
								}
							}
						}

						if ((notesToRemove != null) && (notesToRemove.Length > 0))
						{

							_currentSource.Remove(notesToRemove.Select(n => n.Uid).ToArray());
						}

						//refresh list view
						listRefreshNeeded = true;
					}



					//Create Locally new notes which were moved from other notebooks
					if (selectedNotebookId > 0)
					{
						// Notes whose notebook changed to the selected one go through
						// SafeCreateNote; InternalCreateNote skips any note already in the source.
						foreach (var updatedNote in updatedNotes)
						{
							if (((updatedNote.NoteChanges & NoteChanges.Notebook) == NoteChanges.Notebook)
								&& (updatedNote.Note.NotebookID == selectedNotebookId))
							{
								SafeCreateNote(updatedNote.Note);
							}
						}
					}

					//Check, if we need to resort notes - for example, recently modified
					var changes = itemsRelatedToNotebook.Select(n => n.NoteChanges).Distinct().ToList();
					// Resorts only when a change hits the current sort key; see
					// NeedRefreshViewAfterNoteUpdate.
					bool shouldRefreshView = NeedRefreshViewAfterNoteUpdate(changes);

					if (shouldRefreshView)
					{
						SortAndSetDataSource(true, Controllers.SortNotesTask.RefreshNotesAction.RegularSort);
					}
				}

				if (theNoteYouAreEditing != null)
				{
					//If note was moved from one notebook to another - we have to scroll to it
					if (updatedNotes.Find(n => (n.NoteChanges & NoteChanges.Notebook) != NoteChanges.Notebook) != null)
					{
						_control.ScrollToNote(theNoteYouAreEditing);
					}
				}

				//Raise event for QueryDefinitionController - for refreshing counter
				QueryDefinition.Instance.NotesCount = _currentSource.Count;

				// After removals the view is redrawn and, if the selection was lost, the note now
				// at the lowest removed position is selected, clamped to the last note.
				if (listRefreshNeeded)
				{
					_control.RefreshView();
					if (_control.SelectedIndex == -1)
					{
						SelectNote(selectedIndex);
					}
				}

			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Checks run in a fixed order and the first match decides. Outside Grid view any change
		/// with the Tags flag returns false before the Created, Modified and Location checks; for
		/// example, changes [DateChanged, Tags] with a Modified sort return false. Sorting by
		/// Location always resorts, and in Grid view so does SharedWith. Author, Notebook and Tags
		/// resort only in Grid view and only when their flag is present.
		/// </summary>
		private bool NeedRefreshViewAfterNoteUpdate(List<NoteChanges> changes)
		{
			if (LastSortField == NoteSortField.ReminderOrder)
			{
				if (changes.Count(c => (c & NoteChanges.ReminderOrder) == NoteChanges.ReminderOrder) > 0)
				{
					return true;
				}
			}

			if (LastSortField == NoteSortField.Title)
			{
				if (changes.Count(c => (c & NoteChanges.Name) == NoteChanges.Name) > 0)
				{
					return true;
				}
			}

			if ((SelectedViewType == null || SelectedViewType != NotesViewType.Grid))
			{
				if (changes.Count(c => (c & NoteChanges.Tags) == NoteChanges.Tags) > 0)
				{
					return false;
				}
			}

			if (LastSortField == NoteSortField.Created)
			{
				if (changes.Count(c => (c & NoteChanges.DateCreated) == NoteChanges.DateCreated) > 0)
				{
					return true;
				}
			}

			if (LastSortField == NoteSortField.Modified)
			{
				if (changes.Count(c => (c & NoteChanges.DateChanged) == NoteChanges.DateChanged) > 0)
				{
					return true;
				}
			}

			if (LastSortField == NoteSortField.Location)
			{
				return true;
			}

			if (SelectedViewType != null && SelectedViewType == NotesViewType.Grid)
			{
				if (LastSortField == NoteSortField.Author)
				{
					if (changes.Count(c => (c & NoteChanges.Author) == NoteChanges.Author) > 0)
					{
						return true;
					}
				}
				if (LastSortField == NoteSortField.Notebook)
				{
					if (changes.Count(c => (c & NoteChanges.Notebook) == NoteChanges.Notebook) > 0)
					{
						return true;
					}
				}
				if (LastSortField == NoteSortField.Tags)
				{
					if (changes.Count(c => (c & NoteChanges.Tags) == NoteChanges.Tags) > 0)
					{
						return true;
					}
				}

				if (LastSortField == NoteSortField.SharedWith)
				{
					return true;
				}
			}

			return false;
		}
		#endregion

		#region NoteCreation

		/// <summary>
		/// Logs the event and runs InternalCreateNote through Invoke, passing on the creation kind.
		/// </summary>
		private void noteController_NoteCreated(Note obj, NoteController.NoteCreatedAction arg2)
		{
			try
			{
				Logger.Instance.Info(String.Format("CREATE NOTE: NOTE CREATED @ NoteContainerController."));
				var internalCreation = new Action<Note, NoteController.NoteCreatedAction>(InternalCreateNote);
				Invoke(internalCreation, obj, arg2);
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Selects by position. -1 and an empty source do nothing, other negatives become 0, and an
		/// index past the end becomes the last note; 9 in a 4-note source selects index 3.
		/// </summary>
		private void SelectNote(int noteIndex)
		{
			try
			{
				if (noteIndex == -1)
				{
					return;
				}
				var notesCount = _currentSource.NoteListReadOnly.Count;
				if (notesCount == 0)
				{
					return;
				}
				if (noteIndex < 0)
				{
					noteIndex = 0;
				}

				if (noteIndex >= notesCount)
				{
					noteIndex = notesCount - 1;
				}
				Note newSelectedNote = _currentSource.NoteListReadOnly[noteIndex];

				SelectNote(newSelectedNote);
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Selects by setting the Uid as SelectedValue. If the selected item has no generated
		/// container yet, as with an item outside a virtualized viewport, focus waits for
		/// ItemContainerGenerator_StatusChanged. The handler is removed before it is added, so it
		/// is never attached twice.
		/// </summary>
		private void SelectNote(Note newSelectedNote)
		{
			if (newSelectedNote != null)
			{
				_control.SelectedValue = newSelectedNote.Uid;
				if (_control.SelectedItem != null)
				{
					var item = (CustomListViewItem)_control.ListView.ItemContainerGenerator.
						ContainerFromItem(_control.SelectedItem);
					if (item != null)
					{
						item.Focus();
					}
					else
					{
						_control.ListView.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
						_control.ListView.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
					}
				}
			}
		}

		/// <summary>
		/// Create new note, that was return from event call, or (from outside this method)
		/// </summary>
		/// <param name="note">created note</param>
		private void InternalCreateNote(Note note, NoteController.NoteCreatedAction type)
		{
			try
			{
				if (note == null)
				{
					return;
				}
				// A note already in the source is not added again, so repeated creation events for
				// the same Uid change nothing.
				if (_currentSource[note.Uid] != null)
				{
					return;
				}
				Logger.Instance.Info(String.Format("CREATE NOTE: NOTE CREATED @ NoteContainerController.InternalCreateNote. Note - {0}", note.Uid));

				// An untitled note has the Name flag cleared from its NoteChanges.
				if (string.IsNullOrEmpty(note.Title))
				{
					note.NoteChanges &= (~NoteChanges.Name);
				}

				if (NotebookController.Instance.SelectedNotebook != null)
				{
					int selectedNotebookId = NotebookController.Instance.SelectedNotebook.Uid;
					// The query is reset to the selected notebook's name, or to an empty name when
					// its Uid is 0, with ReloadNotesPolicy.Reload. The note is then added only
					// when that Uid is 0 or equals the note's notebook.
					QueryDefinitionController.Instance.ResetAndSetNotebookName(selectedNotebookId == 0 ? string.Empty : NotebookController.Instance.SelectedNotebook.Name, ReloadNotesPolicy.Reload);
					if (selectedNotebookId == 0 || selectedNotebookId == note.NotebookID)
					{
						if (!CanAddNoteToCurrentSet(note))
						{
							return;
						}

						// The source gets its own Note built from the incoming one, carrying over
						// its JustCreated flag.
						Note newNote = new Note(note.Uid) { JustCreated = note.JustCreated };

						Note.Copy(note, newNote, false, true);

						bool wasEmpty = _currentSource.Count == 0;
						// JustCreated is cleared on the current last note before the new one is
						// added, so older notes lose the flag.
						if (!wasEmpty)
						{
							_currentSource.NoteList[_currentSource.Count - 1].JustCreated = false;
						}

						_currentSource.Add(newNote);

						DumpThumbnails();

						bool mainWindowIsActive = IsMainWindowEnabled;

						// The note is to be selected when the user made it and it was not made for
						// a standalone dialog while the main window is inactive.
						bool shouldBeSelected = (((type != Controllers.NoteController.NoteCreatedAction.CreatedForStandaloneDialog) || mainWindowIsActive)
							&& (newNote.Creator == Note.CreatedBy.User));
						var needSelect = Controllers.SortNotesTask.RefreshNotesAction.NewNote;
						// By precedence this is !wasEmpty && (!shouldBeSelected ||
						// !mainWindowIsActive), and it clears JustCreated on the note now last in
						// the list. Example: a note not made by the user that arrives in a
						// non-empty list keeps the current selection. The same note arriving in an
						// empty list is selected by AfterDBSort as the first note.
						if (!shouldBeSelected && !wasEmpty || !mainWindowIsActive && !wasEmpty)
						{
							needSelect |= Controllers.SortNotesTask.RefreshNotesAction.ShouldNotSelectNote;
							_currentSource.NoteList[_currentSource.Count - 1].JustCreated = false;
						}
						SortAndSetDataSource(true, needSelect);

						if ((shouldBeSelected) && (mainWindowIsActive))
						{
							// Sets both the list selection and NoteController.SelectedNote to the
							// new Uid. The first-note hint is queued at Background priority, so it
							// runs after higher-priority dispatcher work such as layout.
							_control.ListView.SelectedValue = NoteController.Instance.SelectedNote = newNote.Uid;
							if (newNote.JustCreated && ApplicationContext.HintEnabled && !ApplicationContext.IsCreatedFirstNote)
							{
								BeginInvoke(new Action(ShowFirstNoteHint), System.Windows.Threading.DispatcherPriority.Background);
							}
						}
					}
				}

				// The notebook list refreshes the created note's notebook even when the note was
				// not added because its notebook differs from the selected one.
				NotebookListController notebookListController = ExistingControllers.Instance.GetController<NotebookListController>();
				if (notebookListController != null)
				{
					notebookListController.RefreshNoteNotebook(0, new List<int>() { note.Uid }, false);
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// The hints balloon for the user's first note, below the note's row in the list and as wide
		/// as the list; shown once.
		/// </summary>
		private void ShowFirstNoteHint()
		{
			try
			{
				// If the selected item has no container, the hint is skipped and
				// IsCreatedFirstNote stays false, so a later creation can show it.
				var item = _control.ListView.ItemContainerGenerator.ContainerFromItem(_control.ListView.SelectedItem) as FrameworkElement;
				if (item == null)
				{
					return;
				}
				// The flag is set before the dialog opens, so the hint appears once.
				ApplicationContext.IsCreatedFirstNote = true;
				// The hint is placed at the item's bottom-left corner, converted from screen
				// coordinates by GetWPFPixels. It is as wide as the list and as tall as the gap
				// from below the item to the list's bottom.
				Point below = item.PointToScreen(new Point(0, item.ActualHeight));
				Point listBottom = _control.ListView.PointToScreen(new Point(0, _control.ListView.ActualHeight));
				FirstNoteDialogController hint = FirstNoteDialogController.CreateFirstNoteWindow(GetMainWindow(), GeometryUtils.GetWPFPixels(below.X),
					GeometryUtils.GetWPFPixels(below.Y), _control.ListView.ActualWidth, GeometryUtils.GetWPFPixels(listBottom.Y - below.Y));
				if (hint != null)
				{
					hint.ShowDialog();
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// If it's regular note, we can be sure, that it's current note, but if not - 
		/// we should search note and run through it, because user can change QD. In this 
		/// we shouldn't add to the current note collection new note.
		/// </summary>
		private bool CanAddNoteToCurrentSet(Note note)
		{
			// User-created notes are always accepted. Any other note is accepted when there is no
			// active query, or when SearchNotes returns its Uid for the current query; a null
			// result rejects it.
			if (note.Creator != Note.CreatedBy.User)
			{
				string currentSearch = QueryDefinition.Instance.GenerateQuery();
				if (!String.IsNullOrEmpty(currentSearch))
				{
					int[] notesFromSearch = Facade.NoteManager.SearchNotes(new int[] { note.Uid }, currentSearch);
					if (notesFromSearch == null)
					{
						return false;
					}

					HashSet<int> notesFromSearchHashSet = new HashSet<int>(notesFromSearch);

					if (!notesFromSearchHashSet.Contains(note.Uid))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// The wrap panel's DumpThumbnails is called only outside Grid view and only when an items
		/// panel exists.
		/// </summary>
		private void DumpThumbnails()
		{
			try
			{
				if ((SelectedViewType != NotesViewType.Grid || SelectedViewType == null)
					&& (_control.ItemsPanel != null))
				{
					var wrapPanel = (CustomWrapPanel)_control.ItemsPanel;
					wrapPanel.DumpThumbnails();
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		public void SelectAll()
		{
			try
			{
				_control.ListView.SelectAll();
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Adjusts thumbnails after renaming of notebooks or removing thumbnails
		/// (this is a method to solve problem when note contains thumbnail of other notes)
		/// </summary>
		private void AdjustThumbnailsInternal(int uid, bool renew)
		{
			// Outside Grid view, the thumbnail size is recomputed from the note count, clamped at
			// 0, stored in ThumbnailController, and the panel's thumbnails are refreshed for uid.
			try
			{
				if ((SelectedViewType != NotesViewType.Grid || SelectedViewType == null)
				   && (_control.ItemsPanel != null))
				{
					var wrapPanel = (CustomWrapPanel)_control.ItemsPanel;
					double newMinWidth = wrapPanel.CalculateThumbnailWidth(_currentSource.Count);
					newMinWidth = (newMinWidth < 0) ? 0 : newMinWidth;
					ThumbnailController.Instance.SetCurrentSizeNumber(new Size(newMinWidth, newMinWidth));
					wrapPanel.RefreshThumbnails(uid, renew);
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// A nonzero uid first has its note removed from ThumbnailController and is refreshed with
		/// renew set to true. Uid 0 removes nothing and refreshes with renew set to false, the same
		/// call AdjustThumbnails makes.
		/// </summary>
		public void AdjustThumbnail(int uid)
		{
			try
			{
				if (uid != 0)
				{
					ThumbnailController.Instance.DeleteNote(uid);
				}

				Invoke(new Action<int, bool>(AdjustThumbnailsInternal), uid, uid != 0);
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		public void AdjustThumbnails()
		{
			try
			{
				Invoke(new Action<int, bool>(AdjustThumbnailsInternal), 0, false);
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		public void AdjustSmartZoom()
		{
			try
			{
				CustomWrapPanel cwp = (CustomWrapPanel)_control.ItemsPanel;
				AdjustSmartZoom(cwp);
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// In Thumbnail view, zooms the panel to the width computed for the current note count and
		/// refreshes the thumbnails. The slider follows only when no custom zoom is set, and
		/// ChangedBySmartZoom is set before the slider value changes.
		/// </summary>
		private void AdjustSmartZoom(CustomWrapPanel customWrapPanel)
		{
			try
			{
				if ((SelectedViewType == NotesViewType.Thumbnail) && (_control.ItemsPanel != null) &&
					(customWrapPanel != null))
				{
					double newSize = customWrapPanel.CalculateThumbnailWidth(_currentSource.Count);
					customWrapPanel.ZoomItems((int)newSize);
					AdjustThumbnails();
					if (!_control.ZoomProps.CustomZoomSet)
					{
						_control.ZoomProps.ChangedBySmartZoom = true;
						if (_control.slZoom.Value != newSize)
						{
							_control.slZoom.Value = newSize;
						}
					}
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// saveState decides whether the setting is stored; EnsureCorrectZoom passes false, so an
		/// automatic zoom leaves the saved preference alone. Turning smart zoom off only clears the
		/// panel's flag and keeps the current size.
		/// </summary>
		public void UseSmartZoom(bool state, bool saveState)
		{
			if (Disposed)
				return;
			if (saveState)
			{
				ApplicationContext.UseSmartZoom = state;
			}
			if (SelectedViewType == NotesViewType.Thumbnail && _control.ItemsPanel != null)
			{
				var wrapPanel = (CustomWrapPanel)_control.ItemsPanel;
				if (wrapPanel != null)
				{
					wrapPanel.SmartZoomEnabled = state;
					if (state)
					{
						AdjustSmartZoom(wrapPanel);
						// scroll after zoom back to selected note
						if (_control.SelectedItem != null)
						{
							_control.ScrollToNote(_control.SelectedItem);
						}
						AdjustThumbnails();
					}
				}
			}
		}

		/// <summary>
		/// Zooms the thumbnails to the given percent, in Thumbnail view only.
		/// </summary>
		public void ZoomThumbnails(int percent)
		{
			try
			{
				if (SelectedViewType == NotesViewType.Thumbnail && _control.ItemsPanel != null)
				{
					((CustomWrapPanel)_control.ItemsPanel).ZoomItems(percent);

					// scroll after zoom back to selected note
					if (_control.SelectedItem != null)
					{
						_control.ScrollToNote(_control.SelectedItem);
					}
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}
		#endregion

		/// <summary>
		/// Static, so other code can show a note without an instance; NoteController shows it
		/// asynchronously.
		/// </summary>
		public static void DisplaySelectedNote(Note note)
		{
			NoteController.Instance.ShowNoteAsync(note);
		}

		private void Instance_NoteListLoadFinished(NoteSource source, NoteSource sourceToAdd, int[] itemsToRemove, ReasonOfNoteLoad reason)
		{
			try
			{
				// Loads that finish while the database is not connected are dropped.
				if (!Facade.Connected)
				{
					return;
				}

				Invoke(new Action<NoteSource, NoteSource, int[], ReasonOfNoteLoad>(SafeFinishLoadNotes),
					source, sourceToAdd, itemsToRemove, reason);
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Applies a finished load to noteSource: removed ids go first, then the notes of
		/// sourceToAdd are added, then the result is resorted. A Sync load keeps the current
		/// selection through ShouldNotSelectNote. Any other reason marks a new source, so
		/// AfterDBSort also fixes the zoom.
		/// </summary>
		private void SafeFinishLoadNotes(NoteSource noteSource, NoteSource sourceToAdd, int[] itemsToRemove, ReasonOfNoteLoad reason)
		{
			try
			{
				if (Disposed || IsShuttingDown)
				{
					return;
				}

				if (itemsToRemove != null)
				{
					noteSource.Remove(itemsToRemove);
				}

				if (sourceToAdd != null && sourceToAdd.Count > 0)
				{
					foreach (var note in sourceToAdd.NoteListReadOnly)
					{
						noteSource.Add(note);
					}
				}

				_isSourceWasEmpty = noteSource.Count == 0;

				SortAndSetDataSource(true, reason == ReasonOfNoteLoad.Sync
					? Controllers.SortNotesTask.RefreshNotesAction.ShouldNotSelectNote
					: Controllers.SortNotesTask.RefreshNotesAction.NewSource);
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}
		public void SelectView(NotesViewType type)
		{
			try
			{
				Logger.Instance.Info("NoteContainerController. SelectingView " + type);
				// When the list has no View yet, as in the first call from Control_Loaded, the
				// previous view counts as Grid. A first non-grid view therefore runs the branch
				// that shows the sort header and checks the sort field.
				var lastViewType = _control.ListView.View != null ? SelectedViewType : NotesViewType.Grid;

				// Choosing the view that is already set does nothing.
				if (SelectedViewType != null && SelectedViewType == type)
				{
					return;
				}

				SelectedViewType = type;
				_control.ClearViewSpecificData();
				// The old view is detached before the new one is taken from the control's
				// resources and attached.
				_control.ListView.View = null;
				var newView = (ViewBase)_control.FindResource(type.ToString());
				_control.ListView.View = newView;

				//This way we set style of ThumbnailItem
				if ((SelectedViewType != NotesViewType.Grid) || (SelectedViewType == null))
				{
					// Thumbnail view shows the zoom panel, clears any custom zoom and recomputes
					// thumbnail sizes; other non-grid views hide that panel.
					if (SelectedViewType == NotesViewType.Thumbnail)
					{
						_control.ZoomProps.CustomZoomSet = false;
						AdjustThumbnailsInternal(0, false);
						_control.stack.Visibility = System.Windows.Visibility.Visible;
					}
					else
					{
						_control.stack.Visibility = System.Windows.Visibility.Collapsed;
					}

					if (lastViewType == NotesViewType.Grid)
					{
						_control.SortHeader.Visibility = Visibility.Visible;
						// Leaving Grid limits the sort field to ReminderOrder, Title, Modified,
						// Created or Location. Any other field, such as Author or Tags, falls back
						// to Created, and the notes are resorted without a forced redraw.
						if (LastSortField != NoteSortField.ReminderOrder && LastSortField != NoteSortField.Title && LastSortField != NoteSortField.Modified && LastSortField != NoteSortField.Created && LastSortField != NoteSortField.Location)
						{
							LastSortField = NoteSortField.Created;
							SortAndSetDataSource(false, Controllers.SortNotesTask.RefreshNotesAction.RegularSort);
						}
						if (ShowInGroups)
						{
							_control.SetGrouping();
						}

						_control.SortHeader.SelectSortField(LastSortField);
						_control.SortHeader.SetSortOrder(LastSortOrder);
						_control.SortHeader.SetShowGroup(ShowInGroups);
					}
				}

				else
				{
					// Grid view hides the zoom panel and the sort header, and calls ResetGroups
					// when grouping is on.
					_control.stack.Visibility = System.Windows.Visibility.Collapsed;
					_control.SortHeader.Visibility = Visibility.Collapsed;

					//if settings is set to have no groups, clear groups from listview
					if (ShowInGroups)
					{
						_control.ResetGroups();
					}
				}

				ThumbnailImage.ClearDump();

				// Listeners hear only about switches into or out of Grid, with true when the new
				// view is Grid.
				if (ShouldChangeViewType != null)
				{
					if ((lastViewType == NotesViewType.Grid) || (type == NotesViewType.Grid))
					{
						ShouldChangeViewType(type == NotesViewType.Grid);
					}
				}

				_control.ChangeSize(_control.ActualHeight, _control.ActualWidth);
				_control.ScrollToSelectedNote();

				_control.ListView.Focus();
				SetColumnHeaders();
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Runs InternalCreateNote through Invoke as a Regular creation; SafeUpdateNote uses it for
		/// notes moved into the selected notebook.
		/// </summary>
		public void SafeCreateNote(Note note)
		{
			try
			{
				var internalInsert = new Action<Note, NoteController.NoteCreatedAction>(InternalCreateNote);
				Invoke(internalInsert, note, NoteController.NoteCreatedAction.Regular);
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Selects the note by Uid and scrolls to it, or clears the selection for null, and then
		/// raises OnAfterNoteSelected.
		/// </summary>
		private void SelectNoteInternal(Note note)
		{
			try
			{
				if (note == null)
				{
					_control.SelectedValue = null;
				}
				else
				{
					_control.SelectedValue = note.Uid;
					_control.ScrollToNote(note);
				}
				if (OnAfterNoteSelected != null)
				{
					OnAfterNoteSelected();
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		#region delete notes

		/// <summary>
		/// Runs SafeDeleteNote through Invoke, using the delegate cached in the constructor.
		/// </summary>
		public void DeleteNote(Note note)
		{
			try
			{
				Invoke(_deleteNoteHandler, note);
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Deletes selected note in thread-safe manner
		/// </summary>
		private void SafeDeleteNote(Note note)
		{
			try
			{
				List<Note> notes = new List<Note>();
				notes.Add(note);

				if (notes.Count == 0)
				{
					return;
				}
				int index;

				// The note is removed locally only if it is in the source. If it was the selected
				// note, the note that moves into its old index is selected, clamped to the last.
				// The backend delete is requested in both cases.
				if (_currentSource[note.Uid] != null)
				{
					index = _currentSource.IndexOfNoteByUid(note.Uid);
					_currentSource.Remove(note);
					_control.RefreshView();

					if (_control.ListView.SelectedItem == note)
					{
						SelectNote(index);
					}
				}

				NoteController.Instance.DeleteNotesAsync(notes);
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}


		/// <summary>
		/// deletes selected notes
		/// </summary>
		public bool SafeDeleteSelectedNotes()
		{
			try
			{
				// Returns false only when nothing is selected or an exception occurs. A
				// confirmation dialog is shown when no notebook is selected or confirmation is
				// enabled. Deletion then happens in boxController_Closed unless the result is
				// Cancel, and true is returned whatever the answer.
				List<Note> notes = GetSelectedNotes();
				if (notes == null || notes.Count == 0)
				{
					return false;
				}

				MessageBoxController messageBoxController;
				if ((NotebookController.Instance.SelectedNotebook == null) || (ApplicationContext.ShowConfirmMessageBoxForNote))
				{
					messageBoxController = MessageBoxController.CreateDeleteNotesMessageBox(GetMainWindow(),
						notes.Count(), NotebookController.Instance.SelectedNotebook != null);
					//The callback should be called AFTER the notebook controls are enabled or else
					//the notes controller will give unhandled exception because it won't be able to set deltate focus
					messageBoxController.IsDeleteNoteWindow = true;
					// The notes are stored on the dialog's Tag, but SafeDeleteNotes reads the
					// selection again when it runs.
					messageBoxController.Control.Tag = notes;
					messageBoxController.Closed += boxController_Closed;
					messageBoxController.ShowDialog();

					return true;
				}
				SafeDeleteNotes();
				return true;
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
			return false;
		}

		/// <summary>
		/// Finds the note to select next before removing anything: the first note not being
		/// deleted, starting at the selected item's index. Example: in A B C D E with B and C
		/// selected and B the selected item, D is chosen. With D and E selected and D the selected
		/// item, nothing is found, and SelectNote(3) clamps to C, the last remaining note.
		/// </summary>
		private void SafeDeleteNotes()
		{
			try
			{
				List<Note> notes = GetSelectedNotes();
				if (notes != null && notes.Count > 0)
				{
					// With no selected item, the search starts at index 0.
					int firstDeletedIndex = Control.SelectedItem == null ? 0 : _currentSource.IndexOfNoteByUid(Control.SelectedItem.Uid);

					DumpThumbnails();

					//Select next note if possible
					HashSet<int> selectedUids = new HashSet<int>(notes.Select(n => n.Uid));
					var listOfNote = _currentSource.NoteListReadOnly;
					Note nextNote = null;
					for (int i = firstDeletedIndex; i < listOfNote.Count; i++)
					{
						if (!selectedUids.Contains(listOfNote[i].Uid))
						{
							nextNote = listOfNote[i];
							break;
						}
					}

					//Local structure update
					var notesForRemove = _currentSource.Intersect(selectedUids.ToArray());

					for (int i = 0; i < notesForRemove.Count; i++)
					{
						_currentSource.Remove(notesForRemove[i]);
					}

					//Sync structure update
					//Safe call not needed here (we are in main GUI thread)
					NoteController.Instance.DeleteNotesAsync(notes);

					if (nextNote != null)
					{
						SelectNote(nextNote);
					}
					else
					{
						SelectNote(firstDeletedIndex);
					}

					_control.RefreshView();
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Any result other than Cancel deletes the notes selected at that moment.
		/// </summary>
		void boxController_Closed(object arg1, MessageBoxResult arg2)
		{
			try
			{
				if (arg2 != MessageBoxResult.Cancel)
				{
					SafeDeleteNotes();
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Runs NavigateToNextPrevNote through Invoke.
		/// </summary>
		public void ShowNextPrevNote(bool isNext)
		{
			Invoke(new Action<bool>(NavigateToNextPrevNote), isNext);
		}

		/// <summary>
		/// Moves one note forward or back and stops at the ends: in a 5-note source, next from
		/// index 4 gives 5 and is set back to 4, and previous from 0 stays at 0. With no selected
		/// item it starts from index 0, so next selects index 1. A source with fewer than 2 notes
		/// is left alone.
		/// </summary>
		private void NavigateToNextPrevNote(bool isNext)
		{
			try
			{
				var count = _currentSource.Count;
				if (count > 1)
				{
					int index = 0;
					if (_control.SelectedItem != null)
					{
						index = _currentSource.IndexOfNoteByUid(_control.SelectedItem.Uid);
					}

					index += isNext ? 1 : -1;
					if (index < 0)
					{
						index = 0;
					}
					else if (index >= count)
					{
						index--;
					}
					_control.SetSelectedItem(_currentSource.NoteListReadOnly[index], false);

					if (_control.SelectedItem != null)
					{
						_control.ScrollToNote(_control.SelectedItem);
					}
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}
		#endregion

		#region restore notes

		/// <summary>
		/// Runs SafeRestoreNotes through Invoke, using the cached delegate.
		/// </summary>
		public void RestoreTrashSelectedNotes()
		{
			try
			{
				Invoke(_restoreNoteHandler);
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// restores selected notes located in trash back to normal notebook
		/// </summary>
		private void SafeRestoreNotes()
		{
			try
			{
				// Removes the notes from the source and reselects at the old index before asking
				// NoteController to restore them.
				List<Note> notes = GetSelectedNotes();
				if (notes == null || notes.Count == 0)
				{
					return;
				}

				int selectionIndex = _control.SelectedIndex;
				_currentSource.Remove(notes.Select(n => n.Uid).ToArray());

				_control.RefreshView();
				SelectNote(selectionIndex);
				NoteController.Instance.RestoreNotes(notes);
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}
		#endregion

		/// <summary>
		/// Runs SafeDeleteSelectedNotes through Invoke; its bool result is not passed on to the
		/// caller.
		/// </summary>
		public void DeleteSelectedNotes()
		{
			try
			{
				Invoke(_deleteNotesHandler);
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Returns a list of selected notes safely
		/// </summary>
		public List<Note> GetSelectedNotes()
		{
			try
			{
				// Reads the control's selection through Invoke; null means the read threw and was
				// logged.
				var r = new RetAction<List<Note>>(_control.GetSelectedNotes);
				return (List<Note>)Invoke(r);
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
			return null;
		}

		#region public methods
		/// <summary>
		/// This method is used to update notes's properties used in CustomListViewItem class.
		/// In fact, it updates title and source URL
		/// </summary>
		/// <param name="note"></param>
		public void UpdateNoteProperties(Note note)
		{
			// Finds the bound note with the same Uid and copies the trimmed Title and SourceURL
			// onto it; a note not in the list is ignored.
			try
			{
				Note theNote = _control.DataSource.FirstOrDefault(n => n.Uid == note.Uid);

				if (theNote != null)
				{
					theNote.Title = note.Title.Trim();
					theNote.SourceURL = note.SourceURL.Trim();
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}
		#endregion

		#region private methods

		/// <summary>
		/// Initiate notes sorting and refresh of all items
		/// </summary>
		void control_ShouldSortNotes()
		{
			// A sort requested by the control always redraws after the sort completes.
			SortAndSetDataSource(true, Controllers.SortNotesTask.RefreshNotesAction.RegularSort);
		}

		/// <summary>
		/// This method will post sorting task, thus allowing sorting in background
		/// </summary>
		private void SortAndSetDataSource(bool alwaysRefresh, Controllers.SortNotesTask.RefreshNotesAction action)
		{
			try
			{
				if (IsShuttingDown || Disposed)
				{
					return;
				}

				if (_currentSource != null)
				{
					// The Uid snapshot is what gets sorted. Tag carries alwaysRefresh to
					// AfterDBSort, and ExecuteCompleted is marshalled to the default thread.
					// SetProgress runs after the task is queued, and AfterDBSort calls
					// ResetProgress.
					int[] notes = _currentSource.GetUids();
					Logger.Instance.Info(String.Format("Sorting notes by: {0} ASC = {1}; NotesCount = {2}; SortAction: {3}. ",
						LastSortField, LastSortOrder,
						_currentSource.Count, action));
					SortNotesTask task = new SortNotesTask(notes, LastSortField, LastSortOrder)
					{
						Action = action,
						Tag = alwaysRefresh,
						MarshalCompletedToDefaultThread = true,
						Priority = TaskPrioirty.NoteLoadSort
					};
					task.MarshalCompletedToDefaultThread = true;
					task.ExecuteCompleted += SortCompleted;
					TaskProcessorController.Instance.PushTask(task);
					SetProgress();
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Passes the result of the background sorting to the main gui thread
		/// </summary>
		private void SortCompleted(Task arg1, TaskFinishEventArgs arg2)
		{
			// Casts back to SortNotesTask and forwards its sorted Uids, the refresh flag from Tag
			// and the action to AfterDBSort through Invoke.
			try
			{
				var sortTask = (SortNotesTask)arg1;
				Invoke(new Action<int[], bool, Controllers.SortNotesTask.RefreshNotesAction>(AfterDBSort),
					sortTask.Notes, (bool)sortTask.Tag, sortTask.Action);
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Applies sorted order to the current source and restores selection
		/// </summary>
		private void AfterDBSort(int[] notes, bool refresh, Controllers.SortNotesTask.RefreshNotesAction action)
		{
			try
			{
				Logger.Instance.Info("DBSortCompleted.");
				if (_control == null)
				{
					return;
				}

				// The selected Uid is read before reordering, from the list or else from
				// NoteController.SelectedNote, so the same note can be selected again afterwards.
				int selectedUid = _control.ListView.SelectedItem == null
					? NoteController.Instance.SelectedNote
					: ((Note)_control.ListView.SelectedItem).Uid;

				_currentSource.SortAccordingUidArray(notes);
				if (_control.DataSource != _currentSource.NoteList)
				{
					_control.DataSource = _currentSource.NoteList;
				}

				if (refresh)
				{
					_control.RefreshView();
				}

				// Resized only when the last load was not empty and both Height and Width are set
				// rather than NaN.
				if (!_isSourceWasEmpty && !double.IsNaN(_control.Height) && !double.IsNaN(_control.Width))
				{
					_control.ChangeSize(_control.Height, _control.Width);
				}

				QueryDefinition.Instance.NotesCount = _currentSource.NoteListReadOnly.Count;
				ResetProgress();

				// Picks the remembered note if it is still in the source, else the first note,
				// else null for an empty source. If the load removed the selected note, the first
				// note in the new order is picked.
				Note noteToSelect = _currentSource.NoteListReadOnly.Count > 0
					? (_currentSource[selectedUid] ?? _currentSource.NoteListReadOnly[0])
					: null;

				// A sync load and a new note that should not be selected pass ShouldNotSelectNote
				// and keep the current selection.
				if ((action & Controllers.SortNotesTask.RefreshNotesAction.ShouldNotSelectNote) != Controllers.SortNotesTask.RefreshNotesAction.ShouldNotSelectNote)
				{
					Invoke(new Action<Note>(SelectNoteInternal), noteToSelect);
				}

				// Zoom is fixed for a new source, or for a new note that is now the only note.
				if ((action & Controllers.SortNotesTask.RefreshNotesAction.NewSource) == Controllers.SortNotesTask.RefreshNotesAction.NewSource ||
					((action & Controllers.SortNotesTask.RefreshNotesAction.NewNote) == Controllers.SortNotesTask.RefreshNotesAction.NewNote && _currentSource.Count == 1))
				{
					EnsureCorrectZoom();
				}

				if (setGroupingOnLoad)
				{
					_control.SetGrouping();
					setGroupingOnLoad = false;
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Detaches itself once containers exist. It then focuses the selected item's container, or
		/// the list when there is none, but only while the parent window is active.
		/// </summary>
		private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
		{
			try
			{
				if (_control.ListView.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
				{
					_control.ListView.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
					var item = (CustomListViewItem)_control.ListView.ItemContainerGenerator.ContainerFromIndex(_control.ListView.SelectedIndex);
					if (GetParentWindow().IsActive)
					{
						if (item != null)
						{
							item.Focus();
						}
						else
						{
							_control.ListView.Focus();
						}
					}
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// Applies zoom after a new source was loaded and focuses the selected item on first load
		/// </summary>
		private void EnsureCorrectZoom()
		{
			try
			{
				// The first load applies the slider's current value to the thumbnails. Later loads
				// with auto zoom clear the custom zoom and reapply smart zoom without saving the
				// setting.
				if (_firstLoad)
				{
					ZoomThumbnails((int)_control.slZoom.Value);
				}
				else if (_control.ZoomProps.AutoZoomEnabled)
				{
					_control.ZoomProps.CustomZoomSet = false;
					UseSmartZoom(true, false);
				}

				// On first load, when no element has keyboard focus, the selected container is
				// focused now, or once containers have been generated.
				if (Keyboard.FocusedElement == null && _firstLoad)
				{
					var item = (CustomListViewItem)_control.ListView.ItemContainerGenerator.ContainerFromIndex(_control.ListView.SelectedIndex);
					if (item != null)
					{
						item.Focus();
					}
					else
					{
						_control.ListView.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
					}
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
			finally
			{
				// Cleared in finally, so a first attempt that throws still counts as the first
				// load.
				_firstLoad = false;
			}
		}

		/// <summary>
		/// Thumbnail reloads are queued as a LazyTask on the task processor, which later calls
		/// AdjustThumbnail with the uid.
		/// </summary>
		private void noteController_ShouldReloadThumbnail(int uid)
		{
			try
			{
				var task = new LazyTask(new Action<int>(AdjustThumbnail), new object[] { uid });
				TaskProcessorController.Instance.PushTask(task);
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		/// <summary>
		/// A right click whose original source is not bound to a Note is marked handled, so
		/// handlers further along the route do not act on clicks outside notes.
		/// </summary>
		private void ListView_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				var element = (FrameworkElement)e.OriginalSource;
				if (!(element.DataContext is Note))
				{
					e.Handled = true;
				}
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		private void ListView_Drop(object sender, DragEventArgs e)
		{
			try
			{
				// Subscribers get the raw drag data through ContainerDrop.
				if (ContainerDrop != null)
				{
					ContainerDrop(e);
				}
				// Taken here, so the notes panel around the list makes no second note of it.
				e.Handled = true;
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}
		#endregion
	}
}
