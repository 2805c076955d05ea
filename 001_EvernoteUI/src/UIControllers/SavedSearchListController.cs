/*
 * Drives the saved-search tree list: it loads searches through a queued background task, mirrors
 * the list selection into the active query, and keeps the selection in step when the query changes
 * elsewhere. Selection changes are debounced by a 300 ms timer whose tick assigns the chosen
 * search's query, while the shared _isInternalChanging flag stops the resulting
 * QueryDefinitionChanged from bouncing back into the list. Database open and close, sync commits
 * and query changes all funnel into RefreshView, whose completion handler rebuilds the view and
 * applies any pending selection. Inline rename, create, delete and properties editing run from
 * keys or context-menu items, and validation failures are reported through queued CannotRenameTask
 * dialogs that restore focus when closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Evernote.Common.Logging;
using Evernote.Core;
using Evernote.Core.Entities;
using Evernote.Core.Helpers;
using Evernote.Core.NativeObjects;
using Evernote.Core.TaskProcessorCore;
using Evernote.UI.Controllers;
using Evernote.UI.Dialogs;
using Evernote.UI.Entities;
using Evernote.UI.Properties;
using Evernote.UI.Tasks.UI;
using Evernote.UI.Utils;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using Evernote.UI.Controls.CustomTreeView;
using Evernote.UI.Controls;

namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// The first entry of SavedSearches acts as the root header whose Items hold the searches; when
    /// that child list is empty a placeholder search with Uid -1 is inserted, and code elsewhere in
    /// this class recognises it by its negative Uid.
    /// </summary>
    public class SavedSearchListController : BaseController<SavedSearchList>, IExpandable
    {
        #region Fields
        /// <summary>
        /// Set while this controller is itself pushing a selection into the query or the query into
        /// the list, so the matching handler on the other side returns early instead of reacting to
        /// a change it caused.
        /// </summary>
        bool _isInternalChanging = false;
        /// <summary>
        /// Fallback expansion state for the root node, used whenever its container has not been
        /// generated; it is refreshed from the live node before the source is cleared on database
        /// close.
        /// </summary>
        bool _isRootExpanded = ApplicationContext.GetExpandableState(ExpandableControlType.SavedSearchList); // as saved at exit
        /// <summary>
        /// False until RefreshDataView has installed a loaded list; while false, query changes
        /// store the wanted search name in _savedSearchDescriptionToSelect instead of selecting it
        /// directly.
        /// </summary>
        bool _isSavedSearchesLoaded = false;
        /// <summary>
        /// Search name to select once the next load completes; RefreshDataView consumes it and
        /// resets it to empty.
        /// </summary>
        string _savedSearchDescriptionToSelect = null;
        /// <summary>
        /// Uid of the search that was selected when a sync triggered a reload; RefreshDataView
        /// reselects it and resets this to null.
        /// </summary>
        int? _savedSearchUidToSelect = null;
        /// <summary>
        /// Debounce timer for list selection changes, so rapid arrow-key moves assign only the last
        /// selected search's query.
        /// </summary>
        readonly DispatcherTimer _tmrSelectionChanged;
        #endregion

        public IListHelper<SavedSearch> SavedSearches
        {
            get { return SavedSearchController.Instance.SavedSearches; }
        }

        /// <summary>
        /// Event wiring happens before the optional first load; if the database is not yet
        /// connected, Facade_OnAfterDatabaseOpen performs the load later.
        /// </summary>
        public SavedSearchListController(SavedSearchList control) : base(control)
        {
            // Example: three selection changes 100 ms apart restart the timer each time, so a
            // single tick fires 300 ms after the last one.
            _tmrSelectionChanged = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(300) };
            _tmrSelectionChanged.Tick += _tmrSelectionChanged_Tick;

            _control.lstSavedSearches.Comparer = new Comparer();
            _control.SavedSearches = SavedSearches;

            SyncController.Instance.SyncCommitted += Instance_SyncCommitted;

            // The handlers are attached to the inner list so that events raised by its item
            // containers and rename text boxes bubble up to this controller.
            AddHandler(_control.lstSavedSearches, UIElement.PreviewKeyDownEvent, new KeyEventHandler(lstSavedSearches_PreviewKeyDown));
            AddHandler(_control.lstSavedSearches, UIElement.LostFocusEvent, new RoutedEventHandler(lstSavedSearches_LostFocus));
            AddHandler(_control.lstSavedSearches, FrameworkElement.ContextMenuOpeningEvent, new ContextMenuEventHandler(lstSavedSearches_ContextMenuOpening));
            AddHandler(_control.lstSavedSearches, Selector.SelectionChangedEvent, new SelectionChangedEventHandler(lstSavedSearches_SelectionChanged));

            _control.MenuItemClick += _control_MenuItemClick;

            if (Facade.Connected)
            {
                RefreshView();
            }

            Facade.OnAfterDatabaseOpen += Facade_OnAfterDatabaseOpen;
            Facade.OnAfterDatabaseClose += Facade_OnAfterDatabaseClose;
            QueryDefinition.Instance.QueryDefinitionChanged += OnQueryDefinitionChanged;
        }

        /// <summary>
        /// Reads the live root node when its container exists and otherwise falls back to the
        /// cached flag, so callers get a value even before the list has been generated or after it
        /// was cleared.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                if (_control.lstSavedSearches != null && _control.lstSavedSearches.ItemsSource != null && SavedSearches.Count > 0)
                {
                    TreeListItem item = (TreeListItem)_control.lstSavedSearches.ItemContainerGenerator.ContainerFromItem(SavedSearches[0]);
                    if (item != null)
                        return item.IsExpanded;
                }

                return _isRootExpanded;
            }

            // The cached flag is written in every case, so a value set while the root container is
            // missing is still applied by RefreshDataView on the next load.
            set
            {
                if (_control.lstSavedSearches != null && _control.lstSavedSearches.ItemsSource != null && SavedSearches.Count > 0)
                {
                    TreeListItem item = (TreeListItem)_control.lstSavedSearches.ItemContainerGenerator.ContainerFromItem(SavedSearches[0]);
                    if (item != null)
                        item.IsExpanded = value;
                }

                _isRootExpanded = value;
            }
        }

        public ExpandableControlType ExpandableType
        {
            get { return ExpandableControlType.SavedSearchList; }
        }

        /// <summary>
        /// Only restarts the debounce timer; the actual query change happens in
        /// _tmrSelectionChanged_Tick.
        /// </summary>
        private void lstSavedSearches_SelectionChanged(object sender, SelectionChangedEventArgs eventArgs)
        {
            try
            {
                _tmrSelectionChanged.Stop();
                _tmrSelectionChanged.Start();
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Applies the debounced selection: a selected search becomes the current query, while an
        /// empty selection resets the query to the selected notebook.
        /// </summary>
        private void _tmrSelectionChanged_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stopping first makes each burst of selection changes produce one tick.
                _tmrSelectionChanged.Stop();

                // The flag is true here when the selection was changed by
                // OnQueryDefinitionChanged; the early return skips the query update, and the
                // finally block then clears the flag.
                if (_isInternalChanging || !Facade.Connected)
                {
                    return;
                }

                // Assigning the query raises QueryDefinitionChanged, and this flag makes that
                // handler leave the list selection alone.
                _isInternalChanging = true;

                if (_control.lstSavedSearches.SelectedItem != null)
                {
                    SavedSearch search = ((SavedSearch)_control.lstSavedSearches.SelectedItem);
                    QueryDefinitionController.Instance.AssignFromQueryString(search.Query, search.Description);
                }
                else
                {
                    if (NotebookController.Instance.SelectedNotebook != null)
                    {
                        // A notebook Uid of 0 is passed on as an empty notebook name rather than
                        // its Name.
                        QueryDefinitionController.Instance.ResetAndSetNotebookName(NotebookController.Instance.SelectedNotebook.Uid == 0 ? string.Empty : NotebookController.Instance.SelectedNotebook.Name, ReloadNotesPolicy.Reload);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            finally
            {
                _isInternalChanging = false;
            }
        }

        #region Events // Nested Controllers

        #region Commands

        /// <summary>
        /// Starts inline rename by revealing the TextBox inside the focused item's template; the
        /// edit is finished later by lstSavedSearches_LostFocus or by Return or Escape in
        /// lstSavedSearches_PreviewKeyDown.
        /// </summary>
        private static void ExecutedRename()
        {
            try
            {
                // Does nothing unless keyboard focus is on a tree item, since the rename target is
                // taken from focus rather than from the selection.
                if (!(Keyboard.FocusedElement is TreeListItem))
                    return;

                TreeListItem item = ((TreeListItem)Keyboard.FocusedElement);

                TextBox textBox = VisualTreeUtils.FindVisualChild<TextBox>(item);

                if (textBox != null)
                {
                    textBox.Visibility = Visibility.Visible;
                    textBox.Focus();
                    textBox.SelectAll();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void ExecutedInsert()
        {
            try
            {
                CreateSavedSearch();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Deletes the focused search after an optional confirmation, then moves focus to the entry
        /// that now occupies the same index, or to the previous one when the last entry was
        /// removed.
        /// </summary>
        private void ExecuteRemove()
        {
            try
            {
                // Header nodes are rejected, so only ItemKind.Item entries can be removed.
                if (!(Keyboard.FocusedElement is TreeListItem) || ((TreeListItem)Keyboard.FocusedElement).Kind != ItemKind.Item)
                    return;

                TreeListItem item = ((TreeListItem)Keyboard.FocusedElement);
                // Captured before removal so the neighbour that receives focus is also selected
                // only if the removed item had been.
                bool isSelected = item.IsSelected;

                SavedSearch selectedSearch = (SavedSearch)item.DataContext;
                int selectedSearchIndex = SavedSearches.IndexOf(selectedSearch);

                // Defaults to Yes so deletion proceeds without a dialog when confirmation is
                // turned off.
                MessageBoxResult result = MessageBoxResult.Yes;

                if (ApplicationContext.ShowConfirmMessageBoxForSavedSearch)
                {
                    MessageBoxController messageBoxController = MessageBoxController.CreateDeleteSavedSearchMessageBox(GetMainWindow(), selectedSearch.Description);
                    result = messageBoxController.ShowDialog();
                }

                if (result == MessageBoxResult.Yes)
                {
                    bool isRemoved = SavedSearches.Remove(selectedSearch);

                    if (isRemoved)
                    {
                        // Example: with four entries, removing index 3 leaves a count of 3, so the
                        // index is reduced to 2, the new last entry.
                        if (selectedSearchIndex >= SavedSearches.Count)
                        {
                            selectedSearchIndex -= 1;
                        }

                        // Keeps the root from becoming childless by adding the Uid -1 placeholder;
                        // collapsing and re-expanding an open root makes it redraw its children.
                        if (SavedSearches[0].Items.Count == 0)
                        {
                            SavedSearches[0].Items.BaseAdd(new SavedSearch(-1, 0, string.Empty, string.Empty));

                            TreeListItem rootItem = (TreeListItem)_control.lstSavedSearches.ItemContainerGenerator.ContainerFromIndex(0);

                            if (rootItem != null && rootItem.IsExpanded)
                            {
                                rootItem.IsExpanded = false;
                                rootItem.IsExpanded = true;
                            }
                        }

                        selectedSearch = SavedSearches[selectedSearchIndex];
                        SetFocus(selectedSearch, isSelected);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        #endregion

        #region Menu items

        /// <summary>
        /// Opens the create dialog unless the trash is selected or the list already has a
        /// selection; the inserted search is added by Controller_SearchInserted while the dialog is
        /// open.
        /// </summary>
        public void CreateSavedSearch()
        {
            CreateSavedSearchController controller = null;

            try
            {
                TrashPanelController trashController = ExistingControllers.Instance.GetController<TrashPanelController>();

                if (trashController != null && (trashController.TrashSelected || _control.lstSavedSearches.SelectedItems.Count > 0))
                    return;

                controller = CreateSavedSearchController.CreateSavedSearchDialog(GetMainWindow(), null);
                if (controller != null)
                {
                    // Subscribed just before showing the dialog and removed in the finally block,
                    // so each dialog reports to this controller only while it is in use.
                    controller.SearchInserted += Controller_SearchInserted;
                    controller.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            finally
            {
                if (controller != null)
                    controller.SearchInserted -= Controller_SearchInserted;
            }
        }

        /// <summary>
        /// Adds the newly created search under the root, replacing the placeholder if that was the
        /// only child, then expands the root and selects the new entry.
        /// </summary>
        private void Controller_SearchInserted(CreateSavedSearch dialog)
        {
            try
            {
                // Nothing is added unless SavedSearchController reports that this check passes.
                if (SavedSearchController.Instance.ValidationAmountSavedSearches)
                {
                    // The root holds only the placeholder when it has exactly one child and that
                    // child's Uid is negative.
                    bool isPrevFakeSearch = SavedSearches[0].Items.Count == 1 && SavedSearches[0].Items[0].Uid < 0;

                    SavedSearch oldSavedSearch = null;

                    if (isPrevFakeSearch)
                    {
                        oldSavedSearch = SavedSearches[0].Items[0];
                    }

                    // The new search is created with Uid 0 and the name and query entered in the
                    // dialog.
                    SavedSearch newSavedSearch = new SavedSearch(0, 0, dialog.txtName.Text, dialog.Query);
                    SavedSearches[0].Items.Add(newSavedSearch);

                    // The placeholder is removed only after the real search is in Items, and
                    // BaseRemove is called on both the child list and the outer SavedSearches
                    // list.
                    if (isPrevFakeSearch && oldSavedSearch != null)
                    {
                        SavedSearches[0].Items.BaseRemove(oldSavedSearch);
                        SavedSearches.BaseRemove(oldSavedSearch);
                    }

                    TreeListItem root = (TreeListItem)_control.lstSavedSearches.ItemContainerGenerator.ContainerFromIndex(0);
                    if (root != null && !root.IsExpanded)
                    {
                        root.IsExpanded = true;
                    }

                    if (SavedSearches.Count > 1)
                    {
                        _control.lstSavedSearches.SelectedItem = newSavedSearch;
                    }
                }   
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Dispatches context-menu clicks by the CategoryMenuItem stored in the clicked item's Tag;
        /// items with any other Tag are ignored.
        /// </summary>
        private void _control_MenuItemClick(object sender, RoutedEventArgs e)
        {
            SavedSearchProperties properties = null;

            try
            {
                MenuItem control = (MenuItem)e.OriginalSource;

                if (!(control.Tag is CategoryMenuItem))
                {
                    return;
                }

                switch ((CategoryMenuItem)control.Tag)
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
                    case CategoryMenuItem.Properties:
                        // The properties dialog edits whatever object is the DataContext of the
                        // focused element, which is expected to be the search under the context
                        // menu.
                        FrameworkElement el = (FrameworkElement)Keyboard.FocusedElement;
                        properties = new SavedSearchProperties(el.DataContext)
                        {
                            Owner = GetParentWindow()
                        };

                        // The SearchInserted handler applies the dialog's edits; it is removed in
                        // the finally block, so it stays attached only for the duration of
                        // ShowCustomDialog.
                        properties.PropertiesController.SearchInserted += PropertiesController_SearchInserted;

                        properties.ShowCustomDialog();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            finally
            {
                if (properties != null)
                {
                    properties.PropertiesController.SearchInserted -= PropertiesController_SearchInserted;
                }
            }
        }

        /// <summary>
        /// Enables menu items for the focused node just before its context menu opens, and
        /// suppresses the menu entirely when focus is not on a saved-search item.
        /// </summary>
        private void lstSavedSearches_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                if (Keyboard.FocusedElement is TreeListItem && ((TreeListItem)Keyboard.FocusedElement).DataContext is SavedSearch)
                {
                    TreeListItem item = (TreeListItem)Keyboard.FocusedElement;
                    bool isTreeListHeader = item.Kind == ItemKind.Header;

                    TrashPanelController trashController = ExistingControllers.Instance.GetController<TrashPanelController>();
                    bool hasItemsSelectedInListView = _control.lstSavedSearches.SelectedItems.Count > 0;

                    foreach (object obj in item.ContextMenu.Items)
                    {
                        if (!(obj is MenuItem))
                            continue;

                        MenuItem menuItem = (MenuItem)obj;

                        if (!(menuItem.Tag is CategoryMenuItem))
                        {
                            continue;
                        }

                        CategoryMenuItem kind = (CategoryMenuItem)menuItem.Tag;

                        if (kind == CategoryMenuItem.Create)
                        {
                            // Create follows the same rule as CreateSavedSearch, blocked while the
                            // trash or any list entry is selected, and it is also disabled when no
                            // trash controller exists.
                            menuItem.IsEnabled = trashController != null && !trashController.TrashSelected && !hasItemsSelectedInListView;
                        }
                        else
                        {
                            // Delete, Rename and Properties are disabled on the header node, so
                            // these commands only apply to real searches.
                            menuItem.IsEnabled = !isTreeListHeader;
                        }
                    }

                }
                else
                {
                    // Marking the event handled stops the context menu from opening.
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        #endregion

        #region Focus

        /// <summary>
        /// Focuses the container of a search, or, if that container has not been generated yet,
        /// records the request in the list's Tag and scrolls the search into view so that
        /// ItemContainerGenerator_StatusChanged can finish the job once containers exist.
        /// </summary>
        private void SetFocus(SavedSearch savedSearch, bool isSelected)
        {
            try
            {
                if (savedSearch == null)
                {
                    return;
                }

                TreeListItem item = (TreeListItem)_control.lstSavedSearches.ItemContainerGenerator.ContainerFromItem(savedSearch);

                if (item != null)
                {
                    // Example: isSelected false and an item that is already selected gives true,
                    // so an existing selection is kept.
                    item.Focus(isSelected | item.IsSelected);
                }
                else
                {
                    // The pending request is stored as an array of the search and the selection
                    // flag, which is the format ItemContainerGenerator_StatusChanged reads back.
                    _control.lstSavedSearches.Tag = new Object[] { savedSearch, isSelected };

                    // Removing before adding keeps a single subscription even if SetFocus runs
                    // several times before generation finishes.
                    _control.lstSavedSearches.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                    _control.lstSavedSearches.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;

                    _control.lstSavedSearches.ScrollIntoView(savedSearch);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Completes a deferred SetFocus once the generator reports ContainersGenerated, then
        /// unsubscribes so later generator changes are ignored.
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            try
            {
                if (_control.lstSavedSearches.Tag != null && _control.lstSavedSearches.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                {
                    Object[] data = (Object[])_control.lstSavedSearches.Tag;

                    _control.lstSavedSearches.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;

                    TreeListItem item = (TreeListItem)_control.lstSavedSearches.ItemContainerGenerator.ContainerFromItem(data[0]);

                    if (item != null)
                    {
                        item.Focus((bool)data[1]);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }


        #endregion

        #region Rename

        /// <summary>
        /// Finishes an inline rename from a routed event whose source is the rename TextBox; any
        /// other source returns false.
        /// </summary>
        private bool? SetNewDescription(RoutedEventArgs e)
        {
            try
            {
                if (e.OriginalSource is TextBox)
                {
                    TextBox box = (TextBox)e.OriginalSource;
                    SavedSearch search = (SavedSearch)box.DataContext;

                    if (search == null)
                    {
                        return false;
                    }

                    return SetNewDescription(search, box.Text, box);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }

            return false;
        }

        /// <summary>
        /// Returns true when the name was changed, false when the edit was reverted or ignored, and
        /// null when validation failed and a CannotRenameTask was queued, in which case the box is
        /// left visible for its Closed handler to deal with.
        /// </summary>
        private bool? SetNewDescription(SavedSearch savedSearch, string newDescription, TextBox box)
        {
            bool result = false;
            try
            {
                // Surrounding whitespace is trimmed, so "  Work  " is stored as "Work" and an
                // all-space entry counts as empty.
                string t_newDescription = newDescription.Trim();

                // Escape, an empty name, or an unchanged name restores the original text without
                // validation.
                if (Keyboard.IsKeyDown(Key.Escape) || string.IsNullOrEmpty(t_newDescription) || savedSearch.Description == t_newDescription)
                {
                    box.Text = savedSearch.Description;
                }
                else
                {
                    // The edit is treated as a focus loss when neither Escape nor Return is down,
                    // which tells the rename dialog's Closed handler not to restore focus.
                    bool? success = CheckSavedSearchDescription(box, !Keyboard.IsKeyDown(Key.Escape) && !Keyboard.IsKeyDown(Key.Return), t_newDescription, savedSearch.Description);

                    if (success == true)
                    {
                        savedSearch.Description = t_newDescription;
                        result = true;
                    }
                    else if (success == null)
                    {
                        // A null result means validation threw, so the original name is restored.
                        box.Text = savedSearch.Description;
                    }
                    else
                    {
                        return null;
                    }
                }

                // Hiding the box ends the edit on every path except the early null return above.
                box.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }

            return result;
        }

        public bool? CheckSavedSearchDescription(string newDescription, string oldDescription)
        {
            return CheckSavedSearchDescription(null, false, newDescription, oldDescription);
        }

        /// <summary>
        /// Returns true when the name may be used, false after queuing an error dialog, and null if
        /// validation itself throws.
        /// </summary>
        public bool? CheckSavedSearchDescription(TextBox textBox, bool isLostFocus, string newDescription, string oldDescription)
        {
            try
            {
                // The pattern allows 1 to 100 characters whose first and last are neither control
                // nor separator characters, with no control, line or paragraph separator
                // characters in between. Example: "My search" passes, while " My search" fails on
                // its leading space.
                if (string.IsNullOrEmpty(newDescription) || newDescription.Length < 1 || !Regex.IsMatch(newDescription, "^[^\\p{Cc}\\p{Z}]([^\\p{Cc}\\p{Zl}\\p{Zp}]{0,98}[^\\p{Cc}\\p{Z}])?$"))
                {
                    CannotRenameTask task = new CannotRenameTask()
                    {
                        TextBox = textBox,
                        NewName = newDescription,
                        OldName = oldDescription,
                        IsAsync = true,
                        IsLostFocus = isLostFocus,
                        Owner = GetTopWindow(),
                        Content = Resources.SavedSearchProperties_NameIsIncorrect
                    };

                    // Each task is given its own Closed subscription, which
                    // cannotRenameTask_Closed removes when it runs.
                    task.Closed += cannotRenameTask_Closed;

                    TaskProcessorController.Instance.PushTask(task);
                    return false;
                }

                // A change that only alters letter case, such as "work" to "Work", is accepted
                // without the duplicate lookup.
                if (newDescription != oldDescription && newDescription.ToLower() == oldDescription.ToLower())
                {
                    return true;
                }

                SavedSearch search = SavedSearch.FindSavedSearchByDescription(SavedSearches, newDescription);

                if (search != null)
                {
                    CannotRenameTask task = new CannotRenameTask()
                    {
                        TextBox = textBox,
                        NewName = newDescription,
                        OldName = oldDescription,
                        IsAsync = true,
                        IsLostFocus  = isLostFocus,
                        Owner = GetTopWindow(),
                        Content = string.Format(Resources.CreateSavedSearch_SearchExist, newDescription)
                    };

                    task.Closed += cannotRenameTask_Closed;
                    TaskProcessorController.Instance.PushTask(task);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// After a rename error dialog closes, returns focus to the edited search, unless the edit
        /// ended by losing focus or no TextBox was attached.
        /// </summary>
        private void cannotRenameTask_Closed(CannotRenameTask task, MessageBoxResult result)
        {
            try
            {
                task.Closed -= cannotRenameTask_Closed;

                if (task.TextBox == null || task.IsLostFocus)
                {
                    return;
                }

                SavedSearch search = (SavedSearch)task.TextBox.DataContext;
                int uid = search.Uid;

                TreeListItem item = (TreeListItem)_control.lstSavedSearches.ItemContainerGenerator.ContainerFromItem(search);
                bool isSelected = false;
                if (item != null)
                {
                    isSelected = item.IsSelected;
                }

                // The search is looked up again by Uid in SavedSearches, so focus goes to
                // whichever object the list now holds with that Uid, and SetFocus does nothing if
                // there is none.
                search = SavedSearches.FirstOrDefault(s => s.Uid == uid);

                SetFocus(search, isSelected);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Leaving the rename box commits the edit through SetNewDescription; the result is not
        /// used for refocusing here.
        /// </summary>
        private void lstSavedSearches_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                SetNewDescription(e);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Inside the rename box, Return or Escape finishes the edit and restores focus; outside
        /// it, Delete, F2 and Insert run remove, rename and create.
        /// </summary>
        private void lstSavedSearches_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.OriginalSource is TextBox)
                {
                    if (e.Key == Key.Return || e.Key == Key.Escape)
                    {
                        TextBox box = (TextBox)e.OriginalSource;
                        SavedSearch search = (SavedSearch)box.DataContext;
                        // The Uid and selection state are taken before the edit is committed,
                        // because focus is restored by looking the search up again afterwards.
                        int uid = search.Uid;

                        TreeListItem item = (TreeListItem)_control.lstSavedSearches.ItemContainerGenerator.ContainerFromItem(search);
                        bool isSelected = false;
                        if (item != null)
                        {
                            isSelected = item.IsSelected;
                        }

                        bool? result = SetNewDescription(e);

                        // A null result means an error dialog was queued, and its Closed handler
                        // restores focus instead.
                        if (result.HasValue)
                        {
                            search = SavedSearches.FirstOrDefault(s => s.Uid == uid);

                            SetFocus(search, isSelected);
                        }
                    }
                    else if (e.Key == Key.F2)
                    {
                        // F2 is swallowed while editing so it does not start a second rename.
                        e.Handled = true;
                    }
                }
                else
                {
                    if (e.Key == Key.Delete)
                    {
                        ExecuteRemove();
                    }
                    else if (e.Key == Key.F2)
                    {
                        ExecutedRename();

                        e.Handled = true;
                    }
                    else if (e.Key == Key.Insert)
                    {
                        ExecutedInsert();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        #endregion

        #region Common
        /// <summary>
        /// On database close, clears the list through the controller's Invoke.
        /// </summary>
        private void Facade_OnAfterDatabaseClose()
        {
            try
            {
                Invoke(new Action(ClearRefreshView));
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Saves the root's live expansion state before dropping the source, so the next load can
        /// restore it, and marks the list as unloaded so query changes are deferred.
        /// </summary>
        private void ClearRefreshView()
        {
            try
            {
                if (_control.lstSavedSearches != null && _control.lstSavedSearches.ItemsSource != null && SavedSearches.Count > 0)
                {
                    TreeListItem item = (TreeListItem)_control.lstSavedSearches.ItemContainerGenerator.ContainerFromItem(SavedSearches[0]);

                    if (item != null)
                    {
                        _isRootExpanded = item.IsExpanded;
                    }
                }

                SavedSearchController.Instance.UpdateSavedSearchSource(null);

                _isSavedSearchesLoaded = false;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
 
        /// <summary>
        /// Reloads only when the committed sync's hints include the saved-search bit and the
        /// database is connected and not closing; a sync touching only other data leaves the list
        /// alone.
        /// </summary>
        private void Instance_SyncCommitted(IntPtr sync, IntPtr transaction, SyncHints hints)
        {
            try
            {
                if ((hints & SyncHints.LSH_HINT_SAVED_SEARCH) == SyncHints.LSH_HINT_SAVED_SEARCH && Facade.Connected &&
                    !Facade.Closing)
                {
                    Invoke(new Action(SyncSavedSearches));
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        private void SyncSavedSearches()
        {
            try
            {
                // If nothing is selected, no Uid is stored and the reload restores no selection.
                SavedSearch search = (SavedSearch)_control.lstSavedSearches.SelectedItem;

                // RefreshView only queues a task, so the Uid is kept and looked up in
                // RefreshDataView once the list has reloaded.
                RefreshView();

                if (search != null)
                {
                    _savedSearchUidToSelect = search.Uid;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Keeps the list selection in step with query changes made elsewhere: a saved-search
        /// change selects the matching entry or defers it until loading ends, and any other change
        /// clears the selection.
        /// </summary>
        private void OnQueryDefinitionChanged(QueryDefinition.ReasonOfChange reason)
        {
            try
            {
                if ((reason & QueryDefinition.ReasonOfChange.SavedSearch) == QueryDefinition.ReasonOfChange.SavedSearch)
                {
                    if (!_isInternalChanging)
                    {
                        // Setting the flag before selecting makes the debounced tick return early,
                        // so the query that was just set is not reassigned; that tick then clears
                        // the flag.
                        if (_isSavedSearchesLoaded)
                        {
                            _isInternalChanging = true;

                            SavedSearch search = SavedSearch.FindSavedSearchByDescription(SavedSearches,
                                                                                          QueryDefinition.Instance.
                                                                                              SavedSearchName);
                            if (search != null)
                            {
                                _control.lstSavedSearches.SelectedItem = search;
                            }
                        }
                        else
                        {
                            // Only the first pending name is kept until RefreshDataView consumes
                            // it.
                            if (string.IsNullOrEmpty(_savedSearchDescriptionToSelect))
                            {
                                _savedSearchDescriptionToSelect = QueryDefinition.Instance.SavedSearchName;
                            }
                        }
                    }
                }
                else
                {
                    // The flag is raised only if a selection is actually being cleared, so the
                    // tick that follows skips resetting the query to the notebook, while an
                    // already empty list leaves the flag false.
                    _isInternalChanging =  _control.lstSavedSearches.SelectedIndex != -1;

                    _control.lstSavedSearches.SelectedIndex = -1;
                    _isInternalChanging = _isInternalChanging || _control.lstSavedSearches.SelectedItems.Count > 0;

                    // The clear is done under Extended mode and the original selection mode is put
                    // back afterwards.
                    var savedSelectionMode = _control.lstSavedSearches.SelectionMode;

                    _control.lstSavedSearches.SelectionMode = SelectionMode.Extended;

                    _control.lstSavedSearches.SelectedItems.Clear();

                    _control.lstSavedSearches.SelectionMode = savedSelectionMode;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// On database open, queues a fresh load through the controller's Invoke.
        /// </summary>
        private void Facade_OnAfterDatabaseOpen()
        {
            try
            {
                Invoke(new Action(RefreshView));
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Applies edits from the properties dialog to the focused search and, if that search is
        /// selected and its query changed, pushes the new query into the query definition.
        /// </summary>
        private void PropertiesController_SearchInserted(SavedSearchProperties obj)
        {
            try
            {
                if (obj.PropertiesController.Search == null || Keyboard.FocusedElement == null)
                    return;

                SavedSearch search = (SavedSearch)((FrameworkElement)Keyboard.FocusedElement).DataContext;

                bool isSelected = _control.lstSavedSearches.SelectedItem == search;

                // The dialog fields are trimmed in place, so the comparisons below and the stored
                // values use the trimmed text.
                obj.txtName.Text = obj.txtName.Text.Trim();
                obj.txtQuery.Text = obj.txtQuery.Text.Trim();
                
                if (search.Description != obj.txtName.Text || search.Query != obj.txtQuery.Text)
                {
                    // Captured before assignment, since the query is overwritten in the branches
                    // below.
                    bool isChangedQueryAndSearchSelected = search.Query != obj.txtQuery.Text;

                    // When the name changes too, the query is set while IsEditing is true and the
                    // name is set afterwards, outside that window; when only the query changes it
                    // is set directly.
                    if (search.Description != obj.txtName.Text)
                    {
                        try
                        {
                            search.IsEditing = true;
                            search.Query = obj.txtQuery.Text;
                        }
                        finally
                        {
                            search.IsEditing = false;
                        }

                        search.Description = obj.txtName.Text;
                    }
                    else
                    {
                        search.Query = obj.txtQuery.Text;
                    }

                    if (isSelected && isChangedQueryAndSearchSelected)
                    {
                        // The flag stops the resulting QueryDefinitionChanged from reselecting by
                        // name. It is reset once the query has been assigned.
                        _isInternalChanging = true;

                        try
                        {
                            QueryDefinitionController.Instance.AssignFromQueryString(search.Query, search.Description);
                        }
                        finally
                        {
                            _isInternalChanging = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Queues a LoadSavedSearchesTask whose completion is marshalled to the default thread and
        /// handled by task_ExecuteCompleted; the view itself is not changed here.
        /// </summary>
        private void RefreshView()
        {
            try
            {
                LoadSavedSearchesTask task = new LoadSavedSearchesTask()
                {
                    MarshalCompletedToDefaultThread = true
                };

                task.ExecuteCompleted += task_ExecuteCompleted;
                TaskProcessorController.Instance.PushTask(task);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Unsubscribes from the finished task and passes its result to RefreshDataView; a result
        /// that is not a List of SavedSearch arrives as null.
        /// </summary>
        private void task_ExecuteCompleted(Task arg1, TaskFinishEventArgs arg2)
        {
            try
            {
                arg1.ExecuteCompleted -= task_ExecuteCompleted;

                List<SavedSearch> searches = arg1.Result as List<SavedSearch>;

                Invoke(new Action<List<SavedSearch>>(RefreshDataView), searches);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Installs a loaded list, then applies the pending name and Uid selections and the saved
        /// root expansion state.
        /// </summary>
        private void RefreshDataView(List<SavedSearch> savedSearches)
        {
            try
            {
                // An open context menu whose Tag is a SavedSearch is closed before the source is
                // replaced.
                if (Keyboard.FocusedElement is ContextMenu)
                {
                    ContextMenu menu = (ContextMenu)Keyboard.FocusedElement;
                    if (menu.IsOpen)
                    {
                        if (menu.Tag is SavedSearch)
                        {
                            menu.IsOpen = false;
                        }
                    }
                }

                SavedSearchController.Instance.UpdateSavedSearchSource(savedSearches);

                _isSavedSearchesLoaded = true;

                if (SavedSearches.Count > 0)
                {
                    // A root without children gets the Uid -1 placeholder.
                    if (SavedSearches[0].Items.Count == 0)
                    {
                        SavedSearches[0].Items.BaseAdd(new SavedSearch(-1, 0, string.Empty, string.Empty));
                    }

                    _control.lstSavedSearches.ExpandedItems.Clear();
                    // The pending name selection is applied before the sync Uid, so when both are
                    // pending the Uid selection wins.
                    if (!string.IsNullOrEmpty(_savedSearchDescriptionToSelect))
                    {
                        SavedSearch search = SavedSearch.FindSavedSearchByDescription(SavedSearches, _savedSearchDescriptionToSelect);

                        if (search != null)
                        {
                            _control.lstSavedSearches.SelectedItem = search;
                        }

                        _savedSearchDescriptionToSelect = string.Empty;
                    }

                    if (_savedSearchUidToSelect.HasValue)
                    {
                        SavedSearch syncedSearch = SavedSearch.FindSavedSearchByUid(SavedSearches, _savedSearchUidToSelect.Value);
                        if (syncedSearch != null)
                        {
                            _control.lstSavedSearches.SelectedItem = syncedSearch;
                        }

                        _savedSearchUidToSelect = null;
                    }

                    TreeListItem rootItem = (TreeListItem)_control.lstSavedSearches.ItemContainerGenerator.ContainerFromIndex(0);

                    // With fewer than two entries, an expanded root is collapsed and re-expanded
                    // so it redraws its children.
                    if (rootItem != null && _isRootExpanded && SavedSearches.Count < 2)
                    {
                        rootItem.IsExpanded = false;
                        rootItem.IsExpanded = true;
                    }

                    if (_isRootExpanded)
                    {
                        _control.lstSavedSearches.ExpandedItems.Add(SavedSearches[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
        #endregion


        #endregion

        /// <summary>
        /// Detaches the MenuItemClick handler before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            _control.MenuItemClick -= _control_MenuItemClick;

            base.Dispose();
        }
    }
}
