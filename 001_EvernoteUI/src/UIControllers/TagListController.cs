/*
 * Drives a tree list of tags. It loads tags through a queued task and shows them in the control,
 * and it lets the user create, rename, delete, re-parent by drag and drop, sort, and hide unused
 * tags. Loading runs UpdateTags, then LoadTagsTask, then LoadTags_ExecuteCompleted, then
 * RefreshDataView, which swaps the tag source and restores expanded nodes and any pending
 * selection. Item containers may not exist yet, so many actions store a TagProperties request in
 * lstTags.Tag and hook ItemContainerGenerator_StatusChanged, which applies the focus, select or
 * expand once containers are generated. Selection changes are debounced by a 300 ms timer before
 * SelectedItemsChanged fires, and _isInternalChanging holds back that notice and query feedback
 * while this code rewrites the selection itself.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Evernote.Core.Entities;
using Evernote.UI.Controls;
using Evernote.Core.Managers;
using Evernote.UI.Dialogs;
using Evernote.UI.Properties;
using System.Windows;
using Evernote.UI.Tasks.UI;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Linq;
using Evernote.UI.Utils;
using System.Windows.Threading;
using Evernote.UI.Controls.CustomTreeView;
using Evernote.Core.Helpers;
using Evernote.Core.NativeObjects;
using Evernote.UI.Controllers;
using Evernote.UI.Entities;
using Evernote.Core.TaskProcessorCore;

namespace Evernote.UI.UIControllers
{
	/// <summary>
	/// Displays tag categories and allows to add/remove/edit tags in database
	/// </summary>
	public class TaglistController : BaseController<TagList>, IExpandable
	{
		#region Constructor
		/// <summary>
		/// Creates TagCategory controller.
		/// </summary>
		/// <param name="control">Associated <see cref="T:Evernote.UI.Controls.TagList"/> control</param>
		public TaglistController(TagList control) : base(control) 
		{
			// ExpandedTags is static, so building a controller replaces the set held by any
			// earlier instance with a new empty one.
			ExpandedTags = new HashSet<int>();
			// Every selection change restarts this timer. A burst of changes, such as ten items
			// added one after another, raises a single notice 300 ms after the last change.
			_tmrSelectionChanged = new DispatcherTimer {Interval = TimeSpan.FromMilliseconds(300)};
			_tmrSelectionChanged.Tick += _tmrSelectionChanged_Tick;
			// The comparer captures the current sort mode, so it is rebuilt whenever TagViewSort
			// changes, as the sort menu branch of _control_MenuItemClick does.
			_control.lstTags.Comparer = new Comparer { TagViewSort = TagController.Instance.TagViewSort };
			// Assign TagController data view to control's data source
			_control.Tags = TagController.Instance.TagsView;
			// SyncCommitted goes through UpdateOnSync, which refreshes only when the hints are
			// exactly DidSync. SyncFinished refreshes whenever the DidSync bit is set and the
			// controller is still live.
			SyncController.Instance.SyncCommitted += Instance_SyncCommitted;
			SyncController.Instance.SyncFinished += Instance_SyncFinished;

			// Mouse down, move and up arm and start a drag. Drag leave, over and drop handle
			// re-parenting. Key, lost focus and context menu events drive inline editing and
			// commands.
			AddHandler(control.lstTags, UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(lstTags_PreviewMouseLeftButtonDown));
			AddHandler(control.lstTags, UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(lstTags_PreviewMouseLeftButtonUp));
			AddHandler(control.lstTags, UIElement.MouseMoveEvent, new MouseEventHandler(lstTags_MouseMove));
			AddHandler(control.lstTags, UIElement.PreviewDragLeaveEvent, new DragEventHandler(lstTags_PreviewDragLeave));
			AddHandler(control.lstTags, UIElement.DragOverEvent, new DragEventHandler(lstTags_DragOver));
			AddHandler(control.lstTags, UIElement.DropEvent, new DragEventHandler(lstTags_Drop));
			AddHandler(control.lstTags, UIElement.PreviewKeyDownEvent, new KeyEventHandler(lstTags_PreviewKeyDown));
			AddHandler(control.lstTags, UIElement.LostFocusEvent, new RoutedEventHandler(lstTags_LostFocus));
			AddHandler(control.lstTags, FrameworkElement.ContextMenuOpeningEvent, new ContextMenuEventHandler(lstTags_ContextMenuOpening));
			AddHandler(control.lstTags, System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, new SelectionChangedEventHandler(lstTags_SelectionChanged));
			_control.MenuItemClick += _control_MenuItemClick;
			// When a database is already connected, tags load now with synchronous priority;
			// otherwise Facade_OnAfterDatabaseOpen loads them later.
			if(Facade.Connected)
				RefreshView(true);

			// BeforeRefreshTagsView stores the focused item before the view is rebuilt.
			// AcceptingItem runs for each item the view filters and may switch that stored request
			// to index lookup.
			TagController.Instance.BeforeRefreshTagsView += new Action(Instance_BeforeRefreshTagsView);
			TagController.Instance.AcceptingItem += new Action<object, bool, HashSet<int>>(Instance_AcceptingItem);
			Facade.OnAfterDatabaseOpen += new Action(Facade_OnAfterDatabaseOpen);
			Facade.OnAfterDatabaseClose += new Action(Facade_OnAfterDatabaseClose);
			// Query changes push the query's included tag names back into this list's selection.
			QueryDefinition.Instance.QueryDefinitionChanged += OnQueryDefinitionChanged;
		}
		#endregion Constructor

		/// <summary>
		/// Called per filtered item. A parent tag that passes the filter while unused tags are
		/// hidden is disabled unless one of its direct subtags is in visibleTags. Example: tag 5
		/// with subtags 7 and 9 and visibleTags {9} stays enabled; with visibleTags empty it goes
		/// into DisabledParentItems. Uids 0 and -1 are never disabled.
		/// </summary>
		void Instance_AcceptingItem(object dataContext, bool accepted, HashSet<int> visibleTags)
		{
			try
			{
				if(_control.lstTags != null)
				{
					_control.lstTags.AllowUnselect = false;
					bool isAccepted = true;
					Tag tag = (Tag) dataContext;
					if(accepted && TagController.Instance.HideUnusedTags && tag.Uid != 0 && tag.Uid != -1 &&
						visibleTags != null && tag.SubTags != null && tag.SubTags.Count > 0)
					{
						isAccepted = false;
						// Only direct subtags are checked; a match deeper in the tree does not
						// count.
						foreach(Tag st in tag.SubTags)
						{
							if(visibleTags.Contains(st.Uid))
							{
								isAccepted = true;
								break;
							}
						}
					}
					if(isAccepted)
						_control.lstTags.DisabledParentItems.Remove(dataContext);
					else
						_control.lstTags.DisabledParentItems.Add(dataContext);
					// When the pending focus request targets this item, SetByIndex is set if the
					// item was rejected. The generator handler then picks the container at the
					// stored index, because none exists for a filtered-out item.
					if(_control.lstTags.Tag is TagProperties && ((TagProperties)_control.lstTags.Tag).DataContext == dataContext)
					{
						TagProperties tagProperties = (TagProperties)_control.lstTags.Tag;
						tagProperties.SetByIndex = !accepted;
						_control.lstTags.Tag = tagProperties;
						// Removing before adding keeps the handler attached once even when several
						// requests hook it before containers are generated.
						_control.lstTags.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
						_control.lstTags.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
					}
				}
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		/// <summary>
		/// Before the view is rebuilt, this stores the keyboard-focused tag and its flat index so
		/// focus can return to it, or to the same index if it disappears. It only stores the
		/// request; Instance_AcceptingItem hooks the generator handler.
		/// </summary>
		void Instance_BeforeRefreshTagsView()
		{
			try
			{
				if(_control.lstTags != null && _control.lstTags.IsKeyboardFocusWithin &&
					Keyboard.FocusedElement is TreeListItem)
				{
					_control.lstTags.AllowUnselect = false;
					TreeListItem item = (TreeListItem)Keyboard.FocusedElement;
					// An existing request is reused, so flags already set on it, such as
					// IsExpanded or SetByIndex, carry over.
					TagProperties tag = !(_control.lstTags.Tag is TagProperties) ? new TagProperties() : (TagProperties)_control.lstTags.Tag;
					tag.DataContext = item.DataContext;
					tag.Property = PropertyType.SetFocus;
					tag.Index = Tags.IndexOf((Tag)item.DataContext);
					_control.lstTags.Tag = tag;
				}
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		/// <summary>
		/// Removes all selected tags from selection
		/// </summary>
		public void ClearSelection()
		{
			try
			{
				// Clearing the selection goes through the same SelectionChanged path as a user
				// clearing it, so subscribers still get the debounced notice.
				_control.lstTags.SelectedItems.Clear();
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		/// <summary>
		/// Sentinel for _lButtonClickPosition meaning no left press is armed for a drag.
		/// lstTags_MouseMove starts a drag only when the stored position is not this value.
		/// </summary>
		private static readonly Point NullPoint = new Point(-32000, -32000);

		#region Properties

		/// <summary>
		/// Provides access for TagController (to get number of notes)
		/// </summary>
		public IListHelper<Tag> Tags
		{
			// Every index and lookup in this class goes through TagController's shared list, and
			// Tags[0] is treated as the root item throughout.
			get { return TagController.Instance.Tags; }
		}

		/// <summary>
		/// Position of the last left press relative to the control. It is reset to NullPoint on
		/// release, when a drag starts, or when the press turns off hiding of unused tags.
		/// </summary>
		private Point _lButtonClickPosition;
		/// <summary>
		/// Tag under the pointer in the latest DragOver. Auto-expand timers compare their own tag
		/// against it, and drag leave clears it.
		/// </summary>
		private Tag _lastTagOfDrag_n_Drop;
		/// <summary>
		/// Starts from the saved state. It is updated by the IsExpanded setter and on database
		/// close, and RefreshDataView reads it to re-expand the root.
		/// </summary>
		private bool _isRootExpanded = ApplicationContext.GetExpandableState(ExpandableControlType.TagList); // as saved at exit
		/// <summary>
		/// Set while code changes the selection or notifies subscribers, so the timer tick and
		/// OnQueryDefinitionChanged do not feed changes back into each other.
		/// </summary>
		private bool _isInternalChanging;
		/// <summary>
		/// False until the first RefreshDataView and again after database close; while false, query
		/// changes only park names in _tagsToSelect.
		/// </summary>
		private bool _isTagsLoaded;
		/// <summary>
		/// Tag names to select once tags are loaded. RefreshDataView and OnQueryDefinitionChanged
		/// consume them, and SelectTagsByNameWithoutNotification empties the list.
		/// </summary>
		private List<string> _tagsToSelect;
		private readonly DispatcherTimer _tmrSelectionChanged;
		private static HashSet<int> _expandedTags;
		#endregion Properties

		#region Query changed / Selection changed / confirmation / correct structure of selected tags

		/// <summary>
		/// Reacts only when the IncludedTags bit is set and the change did not come from this
		/// controller. Once loaded, it selects the parked names if any, otherwise the query's
		/// names. Before loading, it parks a copy only if nothing is parked yet, so a second change
		/// before loading leaves the first copy as it is.
		/// </summary>
		private void OnQueryDefinitionChanged(QueryDefinition.ReasonOfChange reason)
		{
			try
			{
				if((reason & QueryDefinition.ReasonOfChange.IncludedTags) == QueryDefinition.ReasonOfChange.IncludedTags &&
					!_isInternalChanging)
				{
					if(_isTagsLoaded)
						SelectTagsByNamesAsync(_tagsToSelect != null && _tagsToSelect.Count > 0 ?
							_tagsToSelect : QueryDefinition.Instance.IncludedTags);
					else if(_tagsToSelect == null)
						_tagsToSelect = new List<string>(QueryDefinition.Instance.IncludedTags);
				}
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		public void SelectTagsByNamesAsync(IEnumerable<string> tagNames)
		{
			// BeginInvoke on the base controller defers the work, so the selection is rebuilt
			// after the current event finishes.
			BeginInvoke(new Action<IEnumerable<string>>(SelectTagsByNameWithoutNotification), tagNames);
		}

		/// <summary>
		/// Replaces the selection with the tags found by name. Unknown names and repeats are
		/// skipped. If the old selection was non-empty and no name matches, the flag stays set
		/// until the next timer tick, which then skips SelectedItemsChanged and clears the flag in
		/// its finally block.
		/// </summary>
		private void SelectTagsByNameWithoutNotification(IEnumerable<string> tagNames)
		{
			try
			{
				if(_control.lstTags.SelectedItems.Count > 0)
					_isInternalChanging = true;
				_control.lstTags.SelectedItems.Clear();
				foreach(string tagName in tagNames)
				{
					Tag tag = Tag.FindTagByName(Tags, tagName);

					if(tag != null &&
						!_control.lstTags.SelectedItems.Contains(tag))
					{
						_isInternalChanging = true;
						bool isAdded = false;
						_control.lstTags.AllowUnselect = false;
						// A matching tag that is not in the visible list, for example one filtered
						// out, is added with BaseAdd so the control can select it. It is then
						// removed by index so the list shows what it did before.
						if(!Tags.Contains(tag))
						{
							Tags.BaseAdd(tag);
							isAdded = true;
						}
						_control.lstTags.SelectedItems.Add(tag);
						if(isAdded)
						{
							_control.lstTags.AllowUnselect = false;
							int index = Tags.IndexOf(tag);
							Tags.RemoveAt(index);
						}
						_control.lstTags.AllowUnselect = true;
						_isInternalChanging = false;
					}
				}
				// Parked names are used up once applied, so the next load falls back to the
				// query's IncludedTags.
				if(_tagsToSelect != null)
					_tagsToSelect.Clear();
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		private void lstTags_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				// Stop then Start restarts the 300 ms countdown instead of letting an earlier one
				// fire.
				_tmrSelectionChanged.Stop();
				_tmrSelectionChanged.Start();
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		/// <summary>
		/// Runs once per burst of changes and stops its own timer. The flag stays set while
		/// subscribers run, so a subscriber that updates the query does not make
		/// OnQueryDefinitionChanged reselect tags from it.
		/// </summary>
		private void _tmrSelectionChanged_Tick(object sender, EventArgs e)
		{
			try
			{
				_tmrSelectionChanged.Stop();
				if(!_isInternalChanging && Facade.Connected)
				{
					_isInternalChanging = true;
					if(si != null)
						si();
				}
				// With hiding on, the tag view is refreshed after each settled selection, even
				// when the notice was skipped.
				if(TagController.Instance.HideUnusedTags)
					AppCommands.Instance.RefreshTagsView();
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
			finally
			{
				_isInternalChanging = false;
			}
		}
		#endregion Query changed / Selection changed / tag structure of selected tags

		#region Context menu / edit name / create delete tags
		/// <summary>
		/// The menu opens only when the focused element is a TreeListItem bound to a Tag; otherwise
		/// setting Handled suppresses it. Example: with three tags selected and the menu opened on
		/// one of them, Create and Rename are disabled and Delete shows the plural label.
		/// </summary>
		private void lstTags_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			try
			{
				if(Keyboard.FocusedElement is TreeListItem && ((TreeListItem)Keyboard.FocusedElement).DataContext is Tag)
				{
					TreeListItem item = (TreeListItem)Keyboard.FocusedElement;
					bool isHeader = item.Kind == ItemKind.Header;
					// True when the item is part of a multiple selection, so commands would apply
					// to the whole selection.
					bool selectionCaseIsDetected = (item.IsSelected && _control.lstTags.SelectedItems.Count > 1);
					// The menu's Tag carries the data item, and RefreshDataView uses it to close a
					// menu left open during a reload.
					item.ContextMenu.Tag = item.DataContext;
					foreach(object it in item.ContextMenu.Items)
					{
						if(it is MenuItem)
						{
							MenuItem mi = (MenuItem)it;
							if(mi.Tag is CategoryMenuItem)
							{
								switch((CategoryMenuItem)mi.Tag)
								{
								case CategoryMenuItem.Create:
									mi.IsEnabled = isHeader || !selectionCaseIsDetected;
									mi.Header = isHeader ? Resources.TagsMenu_CreateTag : Resources.TagsMenu_CreateSubTag;
									break;
								case CategoryMenuItem.Rename:
									mi.IsEnabled = !isHeader && !selectionCaseIsDetected;
									break;
								case CategoryMenuItem.Delete:
									// On the header, Delete needs a selection to act on; on an
									// item it always applies, to the item or to the selection
									// holding it.
									mi.IsEnabled = isHeader ? _control.lstTags.SelectedItems.Count > 0 : true;
									mi.Header = selectionCaseIsDetected || (isHeader && _control.lstTags.SelectedItems.Count > 1)
										? Resources.TagsMenu_DeleteTags : Resources.TagsMenu_DeleteTag;
									break;
								case CategoryMenuItem.Hide:
									// Hide, the sort choices and separators appear only on the
									// header's menu, and their check marks mirror the current
									// TagController settings.
									mi.Visibility = isHeader ? Visibility.Visible : Visibility.Collapsed;
									mi.IsChecked = TagController.Instance.HideUnusedTags;
									break;
								}
							}
							else if(mi.Tag is TagViewSort)
							{
								if((TagViewSort)mi.Tag == TagViewSort.NoSort ||
									(TagViewSort)mi.Tag == TagViewSort.SortByNoteCount)
								{
									mi.Visibility = isHeader ? Visibility.Visible : Visibility.Collapsed;
									mi.IsChecked = (TagViewSort)mi.Tag == TagController.Instance.TagViewSort;
								}
							}
						}
						else if(it is Separator)
						{
							((Separator)it).Visibility = isHeader ? Visibility.Visible : Visibility.Collapsed;
						}
					}
				}
				else
					e.Handled = true;
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		/// <summary>
		/// Tries to rename selected tag
		/// </summary>
		/// <param name="tag"></param>
		/// <param name="newName"></param>
		/// <param name="box"></param>
		/// <returns></returns>
		private bool? SetNewName(Tag tag, string newName, TextBox box)
		{
			// Becomes true only when the rename is applied. The method returns true when renamed,
			// false when nothing changed or the name was invalid and reverted, and null when
			// CheckTagName reported a duplicate and queued its dialog, leaving the editor open.
			bool nameIsEmptyOrDublicated = false;

			try
			{
				string trimedName = newName.Trim();
				// Esc cancels. The comparison uses the trimmed name, so "  Work " typed over
				// "Work" changes nothing and just reverts the box.
				if(!Keyboard.IsKeyDown(Key.Escape) && !string.IsNullOrEmpty(trimedName) &&
					tag.Name != trimedName)
				{
					// The second argument is true when neither Esc nor Enter is down, meaning the
					// edit ended by losing focus; cannotRenameTask_Closed then skips refocusing.
					bool? rename = CheckTagName(box, !Keyboard.IsKeyDown(Key.Escape) &&
						!Keyboard.IsKeyDown(Key.Enter), trimedName, tag.Name);
					if(rename == true)
					{
						tag.Name = trimedName;
						nameIsEmptyOrDublicated = true;
					}
					else if(rename == null)
						box.Text = tag.Name;
					else
						return null;
				}
				else
					box.Text = tag.Name;
				// The editor collapses on every path except the duplicate case, where the method
				// returned early.
				box.Visibility = Visibility.Collapsed;
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
			return nameIsEmptyOrDublicated;
		}

		private void lstTags_LostFocus(object sender, RoutedEventArgs e)
		{
			try
			{
				// Leaving the inline editor commits the edit the same way Enter does.
				SetNewName(e);
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		/// <summary>
		/// Acts only when the event came from the inline TextBox whose DataContext is a Tag;
		/// otherwise it returns false.
		/// </summary>
		private bool? SetNewName(RoutedEventArgs e)
		{
			try
			{
				if(e.OriginalSource is TextBox)
				{
					TextBox box = (TextBox)e.OriginalSource;
					Tag tag = (Tag)box.DataContext;
					if(tag == null)
						return false;
					return SetNewName(tag, box.Text, box);
				}
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
			return false;
		}

		/// <summary>
		/// Handles key events
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void lstTags_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				if(e.OriginalSource is TextBox)
				{
					// Enter or Esc in the editor commits or cancels the edit. The tag is then
					// looked up again by Uid instead of reusing the old reference, and its earlier
					// selected state is restored.
					if(e.Key == Key.Return || e.Key == Key.Escape)
					{
						TextBox box = (TextBox)e.OriginalSource;
						Tag tag = (Tag)box.DataContext;
						int uid = tag.Uid;
						TreeListItem item = (TreeListItem)_control.lstTags.ItemContainerGenerator.ContainerFromItem(tag);
						bool isSelected = false;
						if(item != null)
							isSelected = item.IsSelected;
						bool? isRenamed = SetNewName(e);
						// No refocus on null: the duplicate dialog's close handler refocuses
						// instead.
						if(isRenamed.HasValue)
						{
							tag = Tags.FirstOrDefault(t => t.Uid == uid);
							SetFocus(tag, isSelected, true);
						}
					}
					else if(e.Key == Key.F2)
						e.Handled = true;
				}
				else
				{
					if(e.Key == Key.Delete)
						ExecuteRemove();
					else if(e.Key == Key.F2)
					{
						ExecutedRename();
						e.Handled = true;
					}
					else if(e.Key == Key.Insert)
						ExecutedInsert();
				}
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		/// <summary>
		/// Seted focus in item (tag) after operations on it has finished.
		/// </summary>
		/// <param name="tag"></param>
		/// <param name="isSelected"></param>
		private void SetFocus(Tag tag, bool isSelected, bool scrollInto)
		{
			try
			{
				if(tag != null)
				{
					TreeListItem item = (TreeListItem)_control.lstTags.ItemContainerGenerator.ContainerFromItem(tag);
					if(item != null)
						item.Focus(isSelected || item.IsSelected);
					else
					{
						_control.lstTags.Tag = new TagProperties {DataContext = tag, Property = isSelected ?
							PropertyType.SetSelect : PropertyType.SetFocus};
						_control.lstTags.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
						_control.lstTags.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
						if(scrollInto)
							_control.lstTags.ScrollIntoView(tag);
					}
				}
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		/// <summary>
		/// Applies the stored TagProperties request once containers are generated. The index is
		/// clamped to the last item, so a stored 12 with 10 items gives 9. SetByIndex chooses index
		/// lookup over item lookup. The handler unhooks itself after this pass, so each hook serves
		/// one generation.
		/// </summary>
		private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
		{
			try
			{
				if(_control.lstTags.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
				{
					if(_control.lstTags.Tag is TagProperties)
					{
						TagProperties tag = (TagProperties)_control.lstTags.Tag;
						int index = tag.Index >= _control.lstTags.Items.Count ? _control.lstTags.Items.Count - 1 : tag.Index;
						TreeListItem item = (TreeListItem)(tag.SetByIndex ? _control.lstTags.ItemContainerGenerator.ContainerFromIndex(index) :
							_control.lstTags.ItemContainerGenerator.ContainerFromItem(tag.DataContext));
						// The request is dropped when the list has lost keyboard focus, so a stale
						// request is not applied later.
						if(!_control.lstTags.IsKeyboardFocusWithin)
							_control.lstTags.Tag = null;
						if(item != null)
						{
							if(tag.Property == PropertyType.SetExpanded)
								item.IsExpanded = true;
							else if(tag.Property == PropertyType.Refresh)
							{
								// Collapsing then expanding makes the item lay out its children
								// again under the current sort or filter.
								item.IsExpanded = false;
								item.IsExpanded = true;
							}
							else if(tag.Property == PropertyType.SetSelect)
								item.Focus(true);
							else
								item.Focus();
							// IsExpanded on the request keeps the item open after the main action,
							// for example the root state saved before toggling Hide.
							if(tag.IsExpanded)
								item.IsExpanded = true;
							// While unused tags are hidden, the request is kept so later filtering
							// passes in Instance_AcceptingItem can still retarget it.
							if(!TagController.Instance.HideUnusedTags)
								_control.lstTags.Tag = null;
						}
					}
					_control.lstTags.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
				}
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		/// <summary>
		/// Initializes editing of selected tag.
		/// </summary>
		private void ExecutedRename()
		{
			try
			{
				if(Keyboard.FocusedElement is TreeListItem)
				{
					TreeListItem item = (TreeListItem)Keyboard.FocusedElement;
					// Rename applies to the focused item only when it is the single selection or
					// is not part of the selection at all.
					if(_control.lstTags.SelectedItems.Count == 1 || !item.IsSelected)
					{
						// The inline editor is the TextBox inside the item's template; showing it
						// and selecting its text starts editing, and Enter, Esc or lost focus ends
						// it.
						TextBox box = VisualTreeUtils.FindVisualChild<TextBox>(item);
						if(box != null)
						{
							box.Visibility = Visibility.Visible;
							box.Focus();
							box.SelectAll();
						}
					}
				}
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}    
		}

		/// <summary>
		/// Initializes creation of new tag.
		/// </summary>
		private void ExecutedInsert()
		{
			try
			{
				if(Keyboard.FocusedElement is TreeListItem)
				{
					TreeListItem item = (TreeListItem)Keyboard.FocusedElement;
					if(_control.lstTags.SelectedItems.Count == 1 || !item.IsSelected)
						this.CreateTag(item.Kind == ItemKind.Item ? item.DataContext : null, false, null, GetMainWindow());
				}
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		/// <summary>
		/// Initializes removing of tag (tags).
		/// </summary>
		private void ExecuteRemove()
		{
			try
			{
				if(Keyboard.FocusedElement is TreeListItem ||
					Keyboard.FocusedElement is TreeList)
				{
					// Focus on the list itself counts as the header case, so the whole selection
					// is removed.
					TreeListItem tli = Keyboard.FocusedElement is TreeList ? null : (TreeListItem)Keyboard.FocusedElement;
					List<Tag> tagsToRemove = new List<Tag>();
					Tag nextTag = tli == null ? null : (Tag)tli.DataContext;
					bool isHeader = tli == null || tli.Kind == ItemKind.Header;
					int nextTagIndex = Tags.IndexOf(nextTag);
					// If focus is on the header or on a selected item, every selected tag is
					// removed; otherwise only the focused tag is removed. nextTagIndex ends at the
					// lowest flat index among them. Example: remove indexes 2 and 4 with focus on
					// 4, and the tag that moves into index 2 gets focus.
					if(isHeader || tli.IsSelected)
					{
						int index;
						foreach(Tag tag in _control.lstTags.SelectedItems)
						{
							index = Tags.IndexOf(tag);
							if(index != -1 && index < nextTagIndex)
								nextTagIndex = index;
							tagsToRemove.Add(tag);
						}
					}
					else
						tagsToRemove.Add(nextTag);
					bool canShow;
					if(tagsToRemove.Count > 0)
					{
						canShow = true;
						// The confirmation uses the plural message with the count when more than
						// one tag is removed.
						if(ApplicationContext.ShowConfirmMessageBoxForTag)
						{
							MessageBoxController mbox = tagsToRemove.Count > 1 ?
								MessageBoxController.DeleteTagsMessageBox(GetMainWindow(), tagsToRemove.Count) :
								MessageBoxController.CreateDeleteTagMessageBox(GetMainWindow(), tagsToRemove[0].Name);
							if(mbox.ShowDialog() != MessageBoxResult.Yes)
								canShow = false;
						}
						if(canShow)
						{
							Tags.RemoveRange(tagsToRemove);
							// When the removed tags were at the end, the index steps back one.
							// Example: removing index 5 of 6 leaves 5 items, so focus goes to
							// index 4.
							if(nextTagIndex >= Tags.Count)
								nextTagIndex--;
							nextTag = Tags[nextTagIndex];
							if(!isHeader)
								SetFocus(nextTag, false, true);
						}
					}
				}
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}
		#endregion Context menu / edit name / create tag / remove tag

		private void Instance_SyncFinished(IntPtr sync, SyncHints flags)
		{
			try
			{
				// This tests the DidSync bit, so it also refreshes when other hint bits are set,
				// unlike UpdateOnSync.
				if((flags & SyncHints.DidSync) == SyncHints.DidSync &&
					!Disposed && !IsShuttingDown && !Facade.Closing && Facade.Connected)
					RefreshView(false);
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		void _control_MenuItemClick(object sender, RoutedEventArgs e)
		{
			try
			{
				// Create, Delete and Rename reuse the keyboard paths, so they act on the focused
				// item and the current selection.
				MenuItem item = (MenuItem)e.OriginalSource;
				if(item.Tag is CategoryMenuItem)
				{
					switch((CategoryMenuItem)item.Tag)
					{
					case CategoryMenuItem.Create:
						ExecutedInsert();
						break;
					case CategoryMenuItem.Delete:
						ExecuteRemove();
						break;
					case CategoryMenuItem.Rename:
						ExecutedRename();
						break;
					case CategoryMenuItem.Hide:
						// Before Hide is toggled, the root's expanded state is stored in a Refresh
						// request, because the refresh regenerates containers and the generator
						// handler puts the state back.
						TreeListItem oldRootItem = (TreeListItem)_control.lstTags.ItemContainerGenerator.ContainerFromIndex(0);
						bool isRootExpanded = false;
						if(oldRootItem != null)
							isRootExpanded = oldRootItem.IsExpanded;
						_control.lstTags.Tag = new TagProperties {DataContext = Tags[0], Property = PropertyType.Refresh,
							IsExpanded = isRootExpanded};
						TagController.Instance.HideUnusedTags = item.IsChecked;
						AppCommands.Instance.RefreshTagsView();
						break;
					}
				}
				else if(item.Tag is TagViewSort)
				{
					// The sort items act like radio buttons: checking one unchecks the first other
					// sort item found. Unchecking the current one does nothing.
					if(item.IsChecked)
					{
						ContextMenu parentMenu = (ContextMenu)sender;
						foreach(object it in parentMenu.Items)
						{
							if(it is MenuItem)
							{
								MenuItem mi = (MenuItem)it;
								if(mi.Tag is TagViewSort && mi != item)
								{
									mi.IsChecked = false;
									break;
								}
							}
						}
						TreeListItem rootItem = (TreeListItem)_control.lstTags.ItemContainerGenerator.ContainerFromIndex(0);
						{
							bool isRootExpanded = false;
							if(rootItem != null)
								isRootExpanded = rootItem.IsExpanded;
							// The new mode is saved and a new comparer is set, then the root is
							// collapsed and expanded to lay it out again. If no root container
							// exists, a Refresh request is deferred instead.
							TagController.Instance.TagViewSort = (TagViewSort)item.Tag;
							_control.lstTags.Comparer = new Comparer {TagViewSort = TagController.Instance.TagViewSort};
							rootItem = (TreeListItem)_control.lstTags.ItemContainerGenerator.ContainerFromIndex(0);
							if(rootItem != null)
							{
								if(isRootExpanded)
								{
									rootItem.IsExpanded = false;
									rootItem.IsExpanded = true;
								}
							}
							else
							{
								_control.lstTags.Tag = new TagProperties {DataContext = Tags[0], Property =
									PropertyType.Refresh, IsExpanded = isRootExpanded};
								_control.lstTags.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
								_control.lstTags.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
							}
						}
					}
				}
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		private void Instance_SyncCommitted(IntPtr sync, IntPtr transaction, SyncHints hints)
		{
			try
			{
				// Commits refresh only for hints that are exactly DidSync; see UpdateOnSync.
				UpdateOnSync(hints);
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		#region Drag & Drop

		private void lstTags_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// Releasing the button disarms the drag, so moving afterwards does not start one.
				_lButtonClickPosition = NullPoint;
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		private void lstTags_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				_lButtonClickPosition = e.GetPosition(this._control);
				// With hiding on, a press on the Uid -1 item turns hiding off and refreshes
				// instead of arming a drag.
				if(TagController.Instance.HideUnusedTags && ((Tag)((FrameworkElement)e.OriginalSource).DataContext).Uid == -1)
				{
					_lButtonClickPosition = NullPoint;
					TagController.Instance.HideUnusedTags = false;
					AppCommands.Instance.RefreshTagsView();
				}
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		private void lstTags_PreviewDragLeave(object sender, DragEventArgs e)
		{
			try
			{
				// Clearing the target makes any pending auto-expand timer do nothing when it
				// ticks.
				_lastTagOfDrag_n_Drop = null;
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		private void lstTags_DragOver(object sender, DragEventArgs e)
		{
			try
			{
				// Tag lists and note lists are both accepted here. Only tag lists get the Move
				// effect, and only the tag-list format is handled in lstTags_Drop.
				if(e.Data.GetDataPresent(DragObjectType.TagList.ToString()) || e.Data.GetDataPresent(typeof(List<Note>)))
				{
					if(e.Data.GetDataPresent(DragObjectType.TagList.ToString()))
						e.Effects = DragDropEffects.Move;
					_lastTagOfDrag_n_Drop = VisualTreeUtils.GetItemDataContextAtLocation<Tag>(e.GetPosition(_control.lstTags), _control.lstTags);
					if(_lastTagOfDrag_n_Drop != null)
					{
						TreeListItem item = (TreeListItem)_control.lstTags.ItemContainerGenerator.ContainerFromItem(_lastTagOfDrag_n_Drop);
						// Hovering over a collapsed tag with children starts a one-second,
						// one-shot timer. tmr_Tick expands the tag only if the pointer is still
						// over the same tag, and every DragOver on such a tag starts another
						// timer.
						if(item != null && item.Items != null && item.Items.Count > 0 && !item.IsExpanded)
						{
							DispatcherTimer tmr = new DispatcherTimer {Interval = TimeSpan.FromSeconds(1), Tag = _lastTagOfDrag_n_Drop};
							tmr.Tick += tmr_Tick;
							tmr.Start();
						}
					}
				}
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		/// <summary>
		/// Re-parents the dragged tags under the tag under the pointer. With no tag there, or the
		/// Uid -1 item, the root Tags[0] is the target. Each dragged tag's old parent, or the root
		/// if it had none, is recorded so a TagCircularReferenceException can be rolled back.
		/// </summary>
		private void lstTags_Drop(object sender, DragEventArgs e)
		{
			List<Tag> tags = null;
			Tag selectedTag = null;
			bool isControlFocused = false;
			IDictionary<int, Tag> oldParents = new Dictionary<int, Tag>();
			try
			{
				if(e.Data.GetDataPresent(DragObjectType.TagList.ToString()))
				{
					tags = (List<Tag>) e.Data.GetData(DragObjectType.TagList.ToString());
					Tag existingItem = VisualTreeUtils.GetItemDataContextAtLocation<Tag>(e.GetPosition(_control.lstTags), _control.lstTags);
					if(existingItem == null || existingItem.Uid == -1)
						existingItem = Tags[0];
					// Dropping onto one of the dragged tags is ignored.
					if(tags == null || tags.FirstOrDefault(t => t.Uid == existingItem.Uid) != null)
						return;
					foreach(Tag tag in tags)
						oldParents.Add(tag.Uid, tag.ParentTag ?? Tags[0]);
					if(existingItem != null)
					{
						List<Tag> oldSelection = null;
						if(Keyboard.FocusedElement is TreeListItem)
						{
							TreeListItem prevItem = (TreeListItem)Keyboard.FocusedElement;
							selectedTag = (Tag) prevItem.DataContext;
							isControlFocused = prevItem.IsSelected;
						}
						// If any dragged tag is selected, the whole selection is copied so it can
						// be put back after the move.
						foreach(Tag tag in _control.lstTags.SelectedItems)
						{
							if(Tag.FindTagByUid(tags, tag.Uid) != null)
							{
								oldSelection = new List<Tag>();
								foreach(Tag t in _control.lstTags.SelectedItems)
									oldSelection.Add(t);
								break;
							}
						}
						// Adding the tags to the target's SubTags is the re-parenting step. A
						// circular move surfaces as TagCircularReferenceException, which is
						// handled below by showing an error and restoring the recorded parents.
						existingItem.SubTags.AddRange(tags);
						TreeListItem newTitem = (TreeListItem)_control.lstTags.ItemContainerGenerator.ContainerFromItem(existingItem);
						if(newTitem != null)
						{
							// The expand, collapse, expand sequence makes the new children show
							// even when the target was already open.
							newTitem.IsExpanded = true;
							newTitem.IsExpanded = false;
							newTitem.IsExpanded = true;
						}
						else
						{
							_control.lstTags.Tag = new TagProperties {DataContext = existingItem, Property = PropertyType.SetExpanded};
							_control.lstTags.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
							_control.lstTags.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
						}
						if(oldSelection != null)
						{
							_control.lstTags.SelectedItems.Clear();
							foreach(Tag tag in oldSelection)
								_control.lstTags.SelectedItems.Add(tag);
						}
					}
				}
			}
			catch(TagCircularReferenceException)
			{
				TagCircularReffenceErrorUI();
				if(tags != null)
				{
					foreach(Tag t in tags)
					{
						if(oldParents.ContainsKey(t.Uid))
							t.ParentTag = oldParents[t.Uid];
					}
				}
			}
			catch(Exception exc)
			{
				e.Handled = false;
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
			finally
			{
				// Focus goes back to the item focused before the drop, without scrolling, on
				// success and on failure.
				if(selectedTag != null)
					SetFocus(selectedTag, isControlFocused, false);
			}
		}

		private void lstTags_MouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				Point p = e.GetPosition(this._control);
				// A drag starts only when the left button is down, the pointer has moved from the
				// armed press, and keyboard focus is on a TreeListItem inside this control.
				if(e.LeftButton == MouseButtonState.Pressed && p != this._lButtonClickPosition &&
					this._lButtonClickPosition != NullPoint && Keyboard.FocusedElement is TreeListItem && _control.IsKeyboardFocusWithin)
				{
					// The press is disarmed first, so one press starts at most one drag.
					this._lButtonClickPosition = NullPoint;
					TreeListItem item = (TreeListItem)Keyboard.FocusedElement;
					// The header cannot be dragged. A selected item drags the whole selection; an
					// unselected item drags only itself.
					if(item.Kind == ItemKind.Item)
					{
						IList<Tag> tags = new List<Tag>();
						if(item.IsSelected)
						{
							foreach(Tag tag in _control.lstTags.SelectedItems)
								tags.Add(tag);
						}
						else
							tags.Add((Tag)item.DataContext);
						DataObject data = new DataObject(DragObjectType.TagList.ToString(), tags);
						DragDrop.DoDragDrop(this._control.lstTags, data, DragDropEffects.Move);
					}
				}
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		private void tmr_Tick(object sender, EventArgs e)
		{
			try
			{
				DispatcherTimer dt = (DispatcherTimer)sender;
				// The timer's Tag holds the tag it was started for. It expands only if the drag
				// still hovers over a tag with the same Uid, and it always stops after one tick.
				if(_lastTagOfDrag_n_Drop != null && ((Tag)dt.Tag).Uid == _lastTagOfDrag_n_Drop.Uid)
				{
					TreeListItem item = (TreeListItem)_control.lstTags.ItemContainerGenerator.ContainerFromItem(_lastTagOfDrag_n_Drop);
					if(item != null)
						item.IsExpanded = true;
				}
				dt.Stop();
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		#endregion Drag & Drop

		#region Load Data / Database Open/Close

		private void Facade_OnAfterDatabaseOpen()
		{
			try
			{
				// The expanded Uids saved in settings are loaded first, so the load that follows
				// can restore them.
				ExpandedTags = Facade.AppSettingsManager.ExpandedTags;
				RefreshView(true);
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		private void Facade_OnAfterDatabaseClose()
		{
			try
			{
				// Before the source is cleared, the Uids of expanded tags (Uid > 0, so the root is
				// excluded) and the root's own state are saved.
				if(_control != null && _control.lstTags != null && _control.lstTags.ItemsSource != null && Tags.Count > 0)
				{
					ExpandedTags.Clear();
					foreach(Tag tag in _control.lstTags.ExpandedItems)
					{
						if (tag.Uid > 0)
							ExpandedTags.Add(tag.Uid);
					}
					TreeListItem item = (TreeListItem)_control.lstTags.ItemContainerGenerator.ContainerFromItem(Tags[0]);
					if(item != null)
						_isRootExpanded = item.IsExpanded;
				}
				TagController.Instance.UpdateTagSource(null);
				// After close, query changes are parked in _tagsToSelect until tags load again.
				_isTagsLoaded = false;
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}
		#endregion Load Data / Database Open/Close

		/// <summary>
		/// Opens the new-tag dialog. assignToNote goes in dialog.Tag and noteUids in grid.Tag;
		/// dialog_tagInserted reads both back to call CreateNewTag. The subtag title is used only
		/// when the context is a Tag whose Uid is not 0; any other context counts as none.
		/// </summary>
		public void CreateTag(object contextTag, bool assignToNote, IList<int> noteUids, Window owner)
		{
			try
			{
				InsertItemDialog dialog = new InsertItemDialog(dialog_tagInserted) {IsTagDialog = true};
				if(owner != null)
					dialog.Owner = owner;
				dialog.lblItemDescription.Content = Resources.TagListController_NewTagLabel;
				dialog.Tag = assignToNote;
				dialog.grid.Tag = noteUids;
				dialog.ContextTag = contextTag != null && contextTag is Tag ? (Tag)contextTag : null;
				dialog.Title = dialog.ContextTag != null && dialog.ContextTag.Uid != 0 ?
					String.Format(Resources.InsertItemDialog_InsertSubtag, dialog.ContextTag.Name) : Resources.InsertItemDialog_Title;
				dialog.ShowCustomDialog();
			} 
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}
		/// <summary>
		/// Returns null for an invalid name, true when the name may be used, and false when it
		/// clashes with an existing tag, in which case a dialog is queued asynchronously.
		/// </summary>
		public bool? CheckTagName(TextBox textBox, bool isLostFocus, string newName, string oldName)
		{
			try
			{
				// The pattern allows 1 to 100 characters with no commas or control characters, no
				// line or paragraph separators, and no separator character first or last. Example:
				// "My tag" passes, while " tag", "a,b" and a 101-character name fail.
				if(newName == string.Empty || !Regex.IsMatch(newName, @"^[^,\p{Cc}\p{Z}]([^,\p{Cc}\p{Zl}\p{Zp}]{0,98}[^,\p{Cc}\p{Z}])?$"))
					return null;
				// A change in letter case only, such as "work" to "Work", is accepted without the
				// duplicate lookup.
				if(newName != oldName && (newName.ToLower() == oldName.ToLower()))
					return true;
				Tag tag = Evernote.Core.Entities.Tag.FindTagByName(Tags, newName);
				if(tag != null)
				{
					CannotRenameTask task = new CannotRenameTask {TextBox = textBox, NewName = newName, OldName = oldName,
						IsAsync = true, IsLostFocus = isLostFocus, Owner = GetTopWindow(), Content = String.Format(Resources.InsertTagDialog_TagExists, newName)};
					task.Closed += cannotRenameTask_Closed;
					TaskProcessorController.Instance.PushTask(task);
					return false;
				}
				return true;
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
			// A failure returns null, so SetNewName reverts the box as it does for an invalid
			// name.
			return null;
		}

		private void cannotRenameTask_Closed(CannotRenameTask task, MessageBoxResult result)
		{
			try
			{
				// The handler unsubscribes itself, so each queued task calls it at most once.
				task.Closed -= cannotRenameTask_Closed;
				// Refocus happens only when the edit ended by Enter or Esc. The tag is found again
				// by Uid, and its earlier selected state is kept.
				if(task.TextBox != null && !task.IsLostFocus)
				{
					Tag tag = (Tag)task.TextBox.DataContext;
					int uid = tag.Uid;
					TreeListItem item = (TreeListItem)_control.lstTags.ItemContainerGenerator.ContainerFromItem(tag);
					bool isSelected = false;
					if(item != null)
						isSelected = item.IsSelected;
					tag = Tags.FirstOrDefault(t => t.Uid == uid);
					SetFocus(tag, isSelected, false);
				}
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		/// <summary>
		/// Creates tag
		/// </summary>
		/// <returns>Returns false if tag exists</returns>
		public bool CreateNewTag(string name, CustomDialog dialog, IList<int> noteUids, bool addUids, Tag tag)
		{
			try
			{
				// Null or empty names become an empty string; others are trimmed before the
				// lookup.
				string value = string.IsNullOrEmpty(name) ? string.Empty : name.Trim();
				IList<Tag> tags = Tags;
				// An existing tag with that name is reused when notes are being tagged. Example:
				// with notes 3 and 8 and the tag already on note 3, only 8 is added and the dialog
				// closes. If every note already has it, the dialog just closes.
				Tag newTag = Tag.FindTagByName(tags, value);
				bool isNew = false;
				if(newTag == null)
				{
					newTag = new Tag { Name = value };
					isNew = true;
				}
				if(addUids && noteUids != null && noteUids.Count > 0)
				{
					IList<int> tagUids = new List<int>();
					foreach(int uid in noteUids)
					{
						if(!newTag.Notes.Contains(uid))
							tagUids.Add(uid);
					}
					if(tagUids.Count > 0)
					{
						if(isNew)
						{
							try
							{
								// For a new tag the note Uids are added between BeginEdit and
								// EndEdit, and the finally block ends the edit even if adding
								// fails.
								newTag.BeginEdit();
								newTag.Notes.AddRange(tagUids);
							}
							finally
							{
								newTag.EndEdit();
							}
						}
						else
						{
							newTag.Notes.AddRange(tagUids);
							dialog.Close();
							return true;
						}
					}
					else if(!isNew)
					{
						dialog.Close();
						return true;
					}
				}
				// Without notes to assign, an existing name is rejected. The method shows a
				// message, reactivates the dialog and returns false so the user can try again.
				if(!isNew)
				{
					MessageBoxController mbox = MessageBoxController.CreateMessageBoxSmall(GetTopWindow(dialog), String.Format(Resources.InsertTagDialog_TagExists, value), MessageBoxButton.OK);
					mbox.ShowDialog();
					dialog.Activate();
					return false;
				}
				// The new tag goes under the given tag or under the root tags[0]. Only an
				// InsertItemDialog is closed here.
				Tag parent = tag ?? tags[0];
				if(dialog is InsertItemDialog)
					dialog.Close();
				if(parent != null)
				{
					parent.SubTags.Add(newTag);
					TreeListItem item = (TreeListItem)_control.lstTags.ItemContainerGenerator.ContainerFromItem(parent);
					if(item != null)
					{
						// Collapse then expand so the parent lays out its children again with the
						// new tag.
						item.IsExpanded = false;
						item.IsExpanded = true;
					}
					return true;
				}
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
			return false;
		}

		#region Auxiliary
		void dialog_tagInserted(string value, InsertItemDialog dialog, IList<int> noteUids)
		{
			try
			{
				// The noteUids parameter is not used. The note list and the assign flag are read
				// from the dialog, where CreateTag stored them.
				this.CreateNewTag(value, dialog, dialog.grid.Tag as IList<int>, (bool)dialog.Tag, dialog.ContextTag);
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}
		#endregion Auxiliary

		#region UpdateOnSync / UpdateTags
		private static void TagCircularReffenceErrorUI()
		{
			try
			{
				try
				{
					// The error is queued as a task on the task processor instead of being shown
					// directly.
					ShowMessageBox smb = new ShowMessageBox { Text = Resources.Tags_CircularReferenceError,
						Caption = Resources.Application_Title, Button = MessageBoxButton.OK, Icon = MessageBoxImage.Error };
					TaskProcessorController.Instance.PushTask(smb);
				}
				catch(Exception exc)
				{
					Evernote.Common.Logging.Logger.Instance.Error(exc);
				}
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		/// <summary>
		/// Inserts/updates items after sinchronization
		/// </summary>
		/// <param name="flags">Sync flags</param>
		private void UpdateOnSync(SyncHints flags)
		{
			try
			{
				// Exact equality: DidSync combined with any other flag does not refresh here,
				// though Instance_SyncFinished still does.
				if(flags == SyncHints.DidSync && !Facade.Closing && Facade.Connected)
					RefreshView(false);
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		/// <summary>
		/// Refreshes view with latest tags' values.
		/// </summary>
		public void RefreshView(bool firstTimeLoadOrDbOpen)
		{
			try
			{
				UpdateTags(firstTimeLoadOrDbOpen);
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		/// <summary>
		/// Updates tags displayed in UI.
		/// </summary>
		private void UpdateTags(bool firstTimeLoadOrDbOpen)
		{
			try
			{
				// The first load or a database open runs at synchronous priority without
				// marshalling completion. Later loads run at normal priority with completion
				// marshalled. Either way, completion calls Invoke before touching the control.
				LoadTagsTask loadTags = new LoadTagsTask {MarshalCompletedToDefaultThread = !firstTimeLoadOrDbOpen,
					Priority = firstTimeLoadOrDbOpen ? TaskPrioirty.SynchTask : TaskPrioirty.Normal};
				loadTags.ExecuteCompleted += LoadTags_ExecuteCompleted;
				TaskProcessorController.Instance.PushTask(loadTags);
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		private void LoadTags_ExecuteCompleted(Task task, TaskFinishEventArgs arg2)
		{
			try
			{
				// Unsubscribing keeps the finished task from holding this controller. A result
				// that is not a List<Tag> arrives as null.
				task.ExecuteCompleted -= LoadTags_ExecuteCompleted;
				List<Tag> tags = task.Result as List<Tag>;
				Invoke(new Action<List<Tag>>(RefreshDataView), tags);
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		private void RefreshDataView(List<Tag> tags)
		{
			try
			{
				// An open tag context menu is closed, because its Tag may point to an item the
				// reload replaces.
				if(Keyboard.FocusedElement is ContextMenu)
				{
					ContextMenu menu = (ContextMenu)Keyboard.FocusedElement;
					if(menu.IsOpen && menu.Tag is Tag)
						menu.IsOpen = false;
				}
				TagController.Instance.UpdateTagSource(tags);
				// On reloads, expanded tags that still exist in the new data are collected by Uid.
				// On the first load, the set from settings or the last close is used as it is.
				if(_isTagsLoaded)
				{
					ExpandedTags.Clear();
					List<object> items = _control.lstTags.ExpandedItems.ToList();
					foreach(object item in items)
					{
						Tag tag = (Tag)item;
						if(Tag.FindTagByUid(Tags, tag.Uid) != null)
							ExpandedTags.Add(tag.Uid);
					}
				}
				_isTagsLoaded = true;
				if(Tags.Count > 0)
				{
					TreeListItem rootItem = (TreeListItem)_control.lstTags.ItemContainerGenerator.ContainerFromItem(Tags[0]);
					if(rootItem != null)
					{
						// The root is collapsed and expanded only when it was open and the list
						// holds fewer than two items. With no root container, a Refresh request is
						// deferred.
						if(_isRootExpanded && Tags.Count < 2)
						{
							rootItem.IsExpanded = false;
							rootItem.IsExpanded = true;
						}
					}
					else
					{
						_control.lstTags.Tag = new TagProperties {DataContext = Tags[0], Property = PropertyType.Refresh};
						_control.lstTags.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
						_control.lstTags.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
					}
					// Expansion is rebuilt from Uids because the reloaded Tag objects replace the
					// old ones. Uid 0 is added when the root was expanded.
					_control.lstTags.ExpandedItems.Clear();
					foreach(int uid in ExpandedTags)
					{
						Tag tag = Tag.FindTagByUid(Tags, uid);
						if(tag != null && !_control.lstTags.ExpandedItems.Contains(tag))
							_control.lstTags.ExpandedItems.Add(tag);
					}
					if(_isRootExpanded)
					{
						Tag tag = Tag.FindTagByUid(Tags, 0);
						if(tag != null && !_control.lstTags.ExpandedItems.Contains(tag))
							_control.lstTags.ExpandedItems.Add(tag);
					}
					// Parked names are selected if present; otherwise the query's included names
					// are reapplied.
					if(_tagsToSelect != null)
						SelectTagsByNamesAsync(_tagsToSelect.Count > 0 ?
							_tagsToSelect : QueryDefinition.Instance.IncludedTags);
					// Emptying the set makes the ExpandedTags getter refill it from the control
					// when it is next read.
					ExpandedTags.Clear();
				}
			}
			catch(Exception exc)
			{
				Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}
		#endregion UpdateOnSync / UpdateTags

		/// <summary>
		/// Raised from the selection timer tick. Both accessors are synchronized on the instance
		/// while they change the backing delegate si.
		/// </summary>
		public event System.Action SelectedItemsChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{si += value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{si -= value;}
		}
		private System.Action si;

		#region IExpandable implementation
		public ExpandableControlType ExpandableType
		{
			get
			{
				return ExpandableControlType.TagList;
			}
		}

		/// <summary>
		/// Reads the root container's state when one exists and falls back to the cached flag. The
		/// setter applies the value to the container if present and always caches it.
		/// </summary>
		public bool IsExpanded
		{
			get
			{
				if(this._control.lstTags != null && this._control.lstTags.ItemsSource != null && Tags.Count > 0)
				{
					TreeListItem item = (TreeListItem)_control.lstTags.ItemContainerGenerator.ContainerFromItem(Tags[0]);
					if(item != null)
						return item.IsExpanded;
					return this._isRootExpanded;
				}
				return this._isRootExpanded;
			}
			set
			{
				if(this._control.lstTags != null && this._control.lstTags.ItemsSource != null && Tags.Count > 0)
				{
					TreeListItem item = (TreeListItem)_control.lstTags.ItemContainerGenerator.ContainerFromItem(Tags[0]);
					if(item != null)
						item.IsExpanded = value;
				}
				this._isRootExpanded = value;
			}
		}

		/// <summary>
		/// Static and shared. When the set is empty, the getter refills it from the existing
		/// TaglistController's expanded items with Uid &gt; 0. It returns null only before any set
		/// has been assigned.
		/// </summary>
		public static HashSet<int> ExpandedTags
		{
			get
			{
				if(_expandedTags != null)
				{
					if(_expandedTags.Count == 0)
					{
						TaglistController controller = ExistingControllers.Instance.GetController<TaglistController>();
						if(controller != null)
						{
							if(controller.Control.lstTags != null && controller.Control.lstTags.ItemsSource != null && TagController.Instance.Tags.Count > 0)
							{
								foreach(Tag tag in controller.Control.lstTags.ExpandedItems)
								{
									if(tag.Uid > 0)
										_expandedTags.Add(tag.Uid);
								}
							}
						}
					}
					return _expandedTags;
				}
				return null;
			}
			private set
			{
				_expandedTags = value;
			}
		}
		#endregion IExpandable implementation
	}
}
