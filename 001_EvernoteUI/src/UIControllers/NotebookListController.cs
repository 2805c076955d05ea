/*
 * Drives a tree-style notebook list. The list is bound through a filtered CollectionViewSource to
 * the notebook collection held by NotebookController, and this controller keeps selection, root
 * expansion, renames and each notebook's note-id array in step with that controller. Selection
 * changes made in the list are debounced by a 300 ms timer before being pushed to
 * NotebookController. Changes this code makes itself set _isInternalChanging so that ChangeByQuery
 * and the timer tick skip them. Full reloads run as a LoadNotebooksTask whose result is marshalled
 * to RefreshDataView. Reloads are started on construction when connected, on database open, and on
 * sync commits that touch notebooks or stacks. Note events queue dispatcher updates to the owning
 * notebook's note ids and to those of the notebook with Uid 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using Evernote.UI.Controls;
using Evernote.UI.Controls.CustomTreeView;
using Evernote.Common.Logging;
using System.Windows.Controls.Primitives;
using Evernote.UI.Properties;
using Evernote.UI.Controllers;
using Evernote.Core.Entities;
using Evernote.Core.Helpers;
using Evernote.Core.NativeObjects;
using Evernote.UI.Entities;
using Evernote.UI.Tasks;
using Evernote.UI.Utils;
using System.Windows.Threading;
using Evernote.Core.TaskProcessorCore;
using System.Text.RegularExpressions;
using System.Collections;
using Evernote.UI.Tasks.UI;

namespace Evernote.UI.UIControllers
{
    public class NotebookListController : BaseController<NotebookList>, IExpandable
    {
        /// <summary>
        /// Set while this controller changes the selection itself. ChangeByQuery and the selection
        /// timer tick each skip their work while it is true, and the tick always resets it to false
        /// in its finally block.
        /// </summary>
        bool _isInternalChanging;
        /// <summary>
        /// Fallback for IsExpanded whenever the root container is not generated. RefreshDataView
        /// also reads it to decide whether to expand the root.
        /// </summary>
        private bool _isRootExpanded = ApplicationContext.GetExpandableState(ExpandableControlType.NotebookList); // as saved at exit
        /// <summary>
        /// False until the first RefreshDataView finishes, and false again after the database
        /// closes. While false, ChangeByQuery defers its selection into _notebookNameToSelect and
        /// RefreshDataView takes its first-load branches.
        /// </summary>
        private bool _isNotebooksLoaded;
        /// <summary>
        /// Name that the next RefreshDataView tries to select. RefreshDataView resets it to an
        /// empty string once it has been used.
        /// </summary>
        private string _notebookNameToSelect;
        /// <summary>
        /// Debounce timer for list selection. Each selection change restarts it, so only the last
        /// change within 300 ms reaches NotebookController.
        /// </summary>
        private readonly DispatcherTimer _tmrSelectionChanged;        
        /// <summary>
        /// Notebook with a negative Uid that is under the pointer during a drag. tmr_Tick expands
        /// it; DragOver and PreviewDragLeave clear it.
        /// </summary>
        private Notebook _lastDragNotebook;  
        /// <summary>
        /// View source over Notebooks whose Filter hides some entries. The list's Notebooks
        /// property is bound to its View.
        /// </summary>
        private readonly CollectionViewSource _notebooksSource;      
     
        /// <summary>
        /// Accepts 1 to 100 characters. The first and last characters cannot be control or
        /// separator characters, and the middle may hold up to 98 characters that are neither
        /// control nor line/paragraph separators, so inner spaces are allowed. "A" and "My Book"
        /// match; " A", "A " and any 101-character name do not.
        /// </summary>
        private const string NotebookNameRegexPattern =  @"^[^\p{Cc}\p{Z}]([^\p{Cc}\p{Zl}\p{Zp}]{0,98}[^\p{Cc}\p{Z}])?$";

        /// <summary>
        /// Returns the matching object from Notebooks by the controller's selected Uid, so callers
        /// get the instance the list itself holds. When Notebooks or the controller's selection is
        /// null, it returns the controller's object directly.
        /// </summary>
        public Notebook SelectedNotebook
        {
            get
            {
                if (Notebooks != null && NotebookController.Instance.SelectedNotebook != null)
                {
                    return Notebook.FindNotebookByUid(Notebooks, NotebookController.Instance.SelectedNotebook.Uid);                  
                }
                else
                {
                    return NotebookController.Instance.SelectedNotebook;
                }
            }
            set
            {
                // Writes the list and the controller in one chained assignment. If the list then
                // holds a different item than the controller, the debounce timer is restarted so
                // its tick pushes the list's actual selection back to the controller.
                _control.lstNotebooks.SelectedItem = NotebookController.Instance.SelectedNotebook = value;
                if (_control.lstNotebooks.SelectedItem != NotebookController.Instance.SelectedNotebook)
                {
                    _tmrSelectionChanged.Stop();
                    _tmrSelectionChanged.Start();
                }                    
            }
        }

        /// <summary>
        /// Throughout this class, Notebooks[0] is treated as the root entry whose Items hold the
        /// individual notebooks.
        /// </summary>
        public IListHelper<Notebook> Notebooks
        {
            get
            {
                return NotebookController.Instance.Notebooks;
            }
        }

        public ExpandableControlType ExpandableType
        {
            get
            {
                return ExpandableControlType.NotebookList;
            }
        }

        /// <summary>
        /// Reports the live expansion of the root container (the container for Notebooks[0]) when
        /// it exists. Otherwise it returns the cached _isRootExpanded.
        /// </summary>
        public bool IsExpanded
        {
            get
            {                
                if (_control.lstNotebooks != null && _control.lstNotebooks.ItemsSource != null && Notebooks.Count > 0)
                {
                    TreeListItem tli = (TreeListItem)_control.lstNotebooks.ItemContainerGenerator.ContainerFromItem(Notebooks[0]);
                    if (tli != null)
                    {
                        return tli.IsExpanded;
                    }                    
                }

                return _isRootExpanded;
            }
            set
            {             
                // Applies the value to the root container when one is generated. It always stores
                // the value in _isRootExpanded so the state survives regeneration or a later
                // reload.
                if (_control.lstNotebooks != null && _control.lstNotebooks.ItemsSource != null && Notebooks.Count > 0)
                {
                    TreeListItem tli = (TreeListItem)_control.lstNotebooks.ItemContainerGenerator.ContainerFromItem(Notebooks[0]);
                    if (tli != null)
                    {
                        tli.IsExpanded = value;
                    }                    
                }
                _isRootExpanded = value;
            }
        }        

        public NotebookListController(NotebookList control)
            : base(control)
        {
            // The tick handler stops the timer, so each burst of selection changes produces a
            // single tick.
            _tmrSelectionChanged = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
            _tmrSelectionChanged.Tick += _tmrSelectionChanged_Tick;

            _control.lstNotebooks.Comparer = new Utils.Comparer();
            // The view's Filter runs _notebooksSource_Filter for every item, so a later
            // View.Refresh re-evaluates which entries are visible.
            _notebooksSource = new CollectionViewSource { Source = Notebooks };
            _notebooksSource.Filter += _notebooksSource_Filter;

            // The view is assigned while the list is in Extended selection mode, and the mode is
            // set back to Single right after.
            _control.lstNotebooks.SelectionMode = SelectionMode.Extended;
            _control.Notebooks = _notebooksSource.View;
            _control.lstNotebooks.SelectionMode = SelectionMode.Single;

            // Sync commits trigger a reload only when their hints include notebooks or stacks (see
            // UpdateOnSync).
            SyncController.Instance.SyncCommitted += Instance_SyncCommitted;

            // Keyboard, focus, context menu, selection and drag events are attached to the list
            // through AddHandler.
            AddHandler(control.lstNotebooks, UIElement.PreviewKeyDownEvent, new KeyEventHandler(lstNotebooks_PreviewKeyDown));            
            AddHandler(control.lstNotebooks, UIElement.LostFocusEvent, new RoutedEventHandler(lstNotebooks_LostFocus));
            AddHandler(control.lstNotebooks, FrameworkElement.ContextMenuOpeningEvent, new ContextMenuEventHandler(lstNotebooks_ContextMenuOpening));
            AddHandler(control.lstNotebooks, Selector.SelectionChangedEvent, new SelectionChangedEventHandler(lstNotebooks_SelectionChanged));
            AddHandler(control.lstNotebooks, UIElement.PreviewDragLeaveEvent, new DragEventHandler(lstNotebooks_PreviewDragLeave));
            AddHandler(control.lstNotebooks, UIElement.DragOverEvent, new DragEventHandler(lstNotebooks_DragOver));

            _control.MenuItemClick += _control_MenuItemClick;

            NotebookController.Instance.NotebookDeleted += Instance_NotebookDeleted;
            NotebookController.Instance.NotebookCreated += Instance_NotebookCreated;
            NoteController.Instance.NoteDeleted += Instance_NoteDeleted;
            NoteController.Instance.NotesUpdated += Instance_NotesUpdated;
            NoteController.Instance.NoteCreated += Instance_NoteCreated;
            
            // Loads immediately only when already connected. Otherwise the first load comes from
            // Facade_OnAfterDatabaseOpen.
            if (Facade.Connected)
            {
                RefreshView();
            }

            Facade.OnAfterDatabaseOpen += Facade_OnAfterDatabaseOpen;
            Facade.OnAfterDatabaseClose += Facade_OnAfterDatabaseClose;

            QueryDefinition.Instance.QueryDefinitionChanged += OnQueryDefinitionChanged;          
        }

        /// <summary>
        /// Re-runs the filter over the whole view. Any exception is logged and not rethrown.
        /// </summary>
        public void RefershNotebooks()
        {
            try
            {
                if (_notebooksSource != null)
                    _notebooksSource.View.Refresh();
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }
        /// <summary>
        /// The view is refreshed only when Notebooks.Count is 2 to 5, the range where the
        /// count-based rule in the filter for the Uid 0 entry can change. The refresh is queued at
        /// Background priority rather than run inline.
        /// </summary>
        private void Instance_NotebookCreated(IEnumerable<Notebook> obj)
        {
            try
            {
                if (Notebooks.Count > 1 && Notebooks.Count < 6)
                {
                    BeginInvoke(new System.Action(_notebooksSource.View.Refresh), DispatcherPriority.Background);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Uses the count that remains after removing the deleted notebooks. For example, with 7
        /// entries and 3 deleted, 7 - 3 = 4 is below 5, so the view is refreshed; with 10 entries
        /// and 2 deleted, it is not.
        /// </summary>
        private void Instance_NotebookDeleted(IEnumerable<Notebook> obj)
        {
            try
            {
                if (Notebooks.Count > 1 && Notebooks.Count - obj.Count() < 5)
                {
                    BeginInvoke(new System.Action(_notebooksSource.View.Refresh), DispatcherPriority.Background);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Besides deciding visibility, turns off AllowUnselect on the list when the item being
        /// filtered is both the selected notebook and the list's current selection.
        /// </summary>
        private void _notebooksSource_Filter(object sender, FilterEventArgs e)
        {
           try
            {
                if (e.Item == SelectedNotebook)
                {
                    if (_control.lstNotebooks.SelectedItem == e.Item)
                    {
                        _control.lstNotebooks.AllowUnselect = false;
                    }
                }
                // Items that are not notebooks always pass. Uid -1 is always hidden, and any
                // notebook listed in ImportingNotebooks is hidden. Uid 0 is shown only when
                // Notebooks is empty or the root has more than 3 items after subtracting importing
                // ones. For example, 5 root items with 2 importing gives 5 - 2 = 3, so Uid 0 is
                // hidden.
                Notebook nb = e.Item as Notebook;
                e.Accepted = nb == null || ((nb.Uid != -1 )&& 
                                            ((nb.Uid != 0 || Notebooks.Count==0 || Notebooks[0].Items.Count - NotebookController.Instance.ImportingNotebooks.Count > 3) && 
                                                Notebook.FindNotebookByUid(NotebookController.Instance.ImportingNotebooks, nb.Uid) == null));
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }        

        /// <summary>
        /// Tracks only notebooks with a negative Uid; pointing at anything else clears the field.
        /// Each DragOver over a collapsed entry with children starts a new one-second timer. Every
        /// timer that fires expands whatever _lastDragNotebook holds at that moment, or does
        /// nothing if it was cleared.
        /// </summary>
        private void lstNotebooks_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                _lastDragNotebook = VisualTreeUtils.GetItemDataContextAtLocation<Notebook>(e.GetPosition(_control.lstNotebooks), _control.lstNotebooks);

                if (_lastDragNotebook != null && _lastDragNotebook.Uid < 0)
                {
                    TreeListItem tli = (TreeListItem)_control.lstNotebooks.ItemContainerGenerator.ContainerFromItem(_lastDragNotebook);
                    if (tli != null && tli.Items != null && tli.Items.Count > 0 && !tli.IsExpanded)
                    {
                        DispatcherTimer tmr = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                        tmr.Tick += tmr_Tick;
                        tmr.Start();
                    }
                }
                else
                {
                    _lastDragNotebook = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Clearing the field makes any pending expand timers do nothing when they fire.
        /// </summary>
        private void lstNotebooks_PreviewDragLeave(object sender, DragEventArgs e)
        {
            try
            {
                _lastDragNotebook = null;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Detaches and stops the timer first, so each timer fires at most once.
        /// </summary>
        void tmr_Tick(object sender, EventArgs e)
        {
            try
            {
                DispatcherTimer tmr = (DispatcherTimer)sender;
                tmr.Tick -= tmr_Tick;
                tmr.Stop();

                if (_lastDragNotebook != null)
                {
                    TreeListItem tli = (TreeListItem)_control.lstNotebooks.ItemContainerGenerator.ContainerFromItem(_lastDragNotebook);
                    if (tli != null)
                    {
                        tli.IsExpanded = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Only restarts the debounce timer; the selection is applied in _tmrSelectionChanged_Tick.
        /// </summary>
        void lstNotebooks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                _tmrSelectionChanged.Stop();
                _tmrSelectionChanged.Start();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            } 
        }
        
        /// <summary>
        /// Pushes the list's selected item, or null if it is not a Notebook, to NotebookController.
        /// It skips this after disposal or during shutdown, while _isInternalChanging is set, or
        /// when not connected. The finally block clears _isInternalChanging even on the early
        /// return.
        /// </summary>
        void _tmrSelectionChanged_Tick(object sender, EventArgs e)
        {
            try
            {
                _tmrSelectionChanged.Stop();

                if (Disposed || IsShuttingDown)
                    return;

                if (!_isInternalChanging && Facade.Connected)
                {
                    Notebook nb = _control.lstNotebooks.SelectedItem as Notebook;

                    NotebookController.Instance.SelectedNotebook = nb;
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

        /// <summary>
        /// Shows the menu only when keyboard focus is on a TreeListItem bound to a Notebook;
        /// otherwise it marks the event handled so no menu opens. Header rows and Uid 0 count as
        /// special. Delete needs a local notebook or more than one sync notebook. The notebook is
        /// stored in the menu's Tag, which RefreshDataView checks before closing an open menu.
        /// </summary>
        static void lstNotebooks_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                if (Keyboard.FocusedElement is TreeListItem && ((TreeListItem)Keyboard.FocusedElement).DataContext is Notebook)
                {
                    TreeListItem focused = (TreeListItem)Keyboard.FocusedElement;
                    Notebook nb = (Notebook)focused.DataContext;
                    bool isSpecial = focused.Kind == ItemKind.Header || nb.Uid == 0;
                    bool canDelete = nb.IsLocal || NotebookController.Instance.AmountSyncNotebooks > 1;

                    focused.ContextMenu.Tag = nb;
                    foreach (object item in focused.ContextMenu.Items)
                    {
                        if (item is MenuItem)
                        {
                            MenuItem mi = (MenuItem)item;

                            if (mi.Tag is CategoryMenuItem)
                            {
                                switch ((CategoryMenuItem)mi.Tag)
                                {
                                    // Create is left enabled in every case.
                                    case CategoryMenuItem.Create:
                                        continue;

                                    case CategoryMenuItem.Delete:
                                        mi.IsEnabled = !isSpecial && canDelete;
                                        continue;

                                    // Export is allowed for any non-special entry, or for Uid 0,
                                    // but only when it has at least one note.
                                    case CategoryMenuItem.Export:
                                        mi.IsEnabled = (!isSpecial || nb.Uid == 0) && nb.Notes.Count() > 0;
                                        continue;                                        
                                    default:
                                        mi.IsEnabled = !isSpecial;
                                        continue;
                                }
                            }
                        }
                    }
                }
                else
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
        
        /// <summary>
        /// Inside the rename TextBox, Return or Escape ends editing and F2 is swallowed. Elsewhere,
        /// F2 starts a rename, Insert creates a notebook, and Shift+Tab is swallowed.
        /// </summary>
        void lstNotebooks_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.OriginalSource is TextBox)
                {
                    if (e.Key == Key.Return || e.Key == Key.Escape)
                    {
                        TextBox tb = (TextBox)e.OriginalSource;
                        Notebook nb = (Notebook)tb.DataContext;
                        // The Uid and selection state are captured before renaming so focus can be
                        // restored afterward by looking the notebook up again. With no selected
                        // notebook, the entry counts as selected unless Trash is selected.
                        int index = nb.Uid;
                        bool selected = NotebookController.Instance.SelectedNotebook == null ? !QueryDefinition.Instance.TrashSelected : NotebookController.Instance.SelectedNotebook.Uid == index;
                        bool? nameChanged = SetNewName(e);

                        // A null result means CheckNotebookName rejected the name and queued a
                        // dialog, so focus is left alone here. cannotRenameTask_Closed restores it
                        // once the dialog closes.
                        if (nameChanged != null)
                        {
                            nb = Notebooks.FirstOrDefault(n => n.Uid == index);
                            SetFocus(nb, selected);
                        }
                    }
                    else if (e.Key == Key.F2)
                    {
                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.F2)
                {
                    ExecuteRename();
                    e.Handled = true;
                }
                else if (e.Key == Key.Insert)
                {
                    ExecuteInsert();
                }
                else if (Keyboard.Modifiers == ModifierKeys.Shift && Keyboard.IsKeyDown(Key.Tab))
                {
                    e.Handled = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void ExecuteInsert()
        {
            try
            {
                CreateNotebook();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Acts only on a focused TreeListItem whose notebook has Uid 1 or more, so Uid 0 and
        /// negative-Uid entries cannot be renamed. It reveals the item's hidden edit TextBox,
        /// focuses it and selects its text. A DataContext that is not a Notebook throws, and the
        /// exception is logged.
        /// </summary>
        private static void ExecuteRename()
        {
            try
            {
                if (Keyboard.FocusedElement is TreeListItem)
                {
                    TreeListItem focused = (TreeListItem)Keyboard.FocusedElement;
                    var nb = (Notebook)focused.DataContext;
                    if (nb.Uid < 1)
                        return;

                    TextBox editBox = focused.FindVisualChild<TextBox>();
                    if (editBox != null)
                    {
                        editBox.Visibility = Visibility.Visible;
                        editBox.Focus();
                        editBox.SelectAll();
                    }
                }
            }               
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Returns false when the event did not come from a TextBox, when the TextBox has no
        /// notebook, or on an exception. Otherwise it returns the result of the notebook overload.
        /// </summary>
        private bool? SetNewName(RoutedEventArgs e)
        {
            try
            {
                if (e.OriginalSource is TextBox)
                {
                    TextBox tb = (TextBox)e.OriginalSource;
                    Notebook nb = (Notebook)tb.DataContext;

                    if (nb == null)
                    {
                        return false;
                    }

                    return SetNewName(nb, tb.Text, tb);
                }
            }
            catch (Exception e1)
            {
                Logger.Instance.Error(e1);
            }
            return false;
        }

        /// <summary>
        /// Losing focus commits the edit the same way Return does.
        /// </summary>
        void lstNotebooks_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                SetNewName(e);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Returns true when the name was applied and false when the text was reverted or left
        /// unchanged. It returns null when validation failed and queued a dialog; in that case the
        /// box stays visible with the typed text.
        /// </summary>
        private bool? SetNewName(Notebook notebook, string newName, TextBox box)
        {
            bool isNameChanged = false;

            try
            {                
                // The text is trimmed first, so "  Work " against an existing name "Work" counts
                // as unchanged and is reverted without validation.
                string tempName = newName.Trim();

                // Holding Escape, an empty result or an unchanged name all simply restore the
                // original text.
                if (!Keyboard.IsKeyDown(Key.Escape) && !string.IsNullOrEmpty(tempName) && notebook.Name != tempName)
                {
                    // isLostFocus is true only when neither Escape nor Return is held, which marks
                    // a commit caused by focus leaving the box.
                    bool? isCorrect = CheckNotebookName(box, !Keyboard.IsKeyDown(Key.Escape) && !Keyboard.IsKeyDown(Key.Return), tempName, notebook.Name);
                    if (isCorrect ?? false)
                    {
                        notebook.Name = tempName;
                        isNameChanged = true;
                    }
                    else if (isCorrect == null)
                    {
                        // A null check result (an exception inside CheckNotebookName) reverts the
                        // text and hides the box.
                        box.Text = notebook.Name;                        
                    }
                    else
                        return null;
                }
                else
                {
                    box.Text = notebook.Name;
                }

                box.Visibility = Visibility.Collapsed;
            }
            catch (Exception e1)
            {
                Logger.Instance.Error(e1);
            }                
            return isNameChanged;
         }

        /// <summary>
        /// Returns false after queuing an async CannotRenameTask when the name fails the pattern or
        /// duplicates an existing or importing notebook, compared ignoring case. Returns true
        /// otherwise, and null only if an exception was caught.
        /// </summary>
        public bool? CheckNotebookName(TextBox textBox, bool isLostFocus,  string newName, string oldName)
        {
            try
            {
                if (string.IsNullOrEmpty(newName) || newName.Length < 1 || !Regex.IsMatch(newName, NotebookNameRegexPattern))
                {
                    CannotRenameTask task = new CannotRenameTask { TextBox = textBox, NewName = newName, OldName = oldName, IsAsync = true, IsLostFocus = isLostFocus, Owner = GetTopWindow(), Content = Resources.InsertNotebookDialog_NameIsIncorrect };
                    task.Closed += cannotRenameTask_Closed;
                    TaskProcessorController.Instance.PushTask(task);
                    return false;
                }
                else if (newName != oldName && newName.ToLower() == oldName.ToLower())
                {
                        return true;
                }
                else
                {
                    var findItem =  Notebook.FindNotebookByName(Notebooks, newName, NotebookController.Instance.ImportingNotebooks, StringComparison.OrdinalIgnoreCase);
                    if (findItem != null)
                    {
                        CannotRenameTask task = new CannotRenameTask { TextBox = textBox, NewName = newName, OldName = oldName, IsAsync = true, IsLostFocus = isLostFocus, Owner = GetTopWindow(), Content = string.Format(Resources.InsertNotebookDialog_NameIsDuplicated, newName) };
                        task.Closed += cannotRenameTask_Closed;
                        TaskProcessorController.Instance.PushTask(task);
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Detaches itself so each task's handler runs once. Focus is restored only when the rename
        /// was not ended by losing focus and a TextBox was supplied. The notebook is looked up
        /// again by Uid from Notebooks.
        /// </summary>
        void cannotRenameTask_Closed(CannotRenameTask task, MessageBoxResult result)
        {
            try
            {
                task.Closed -= cannotRenameTask_Closed;

                if (task.TextBox != null)
                {
                    if (((!task.IsLostFocus)))
                    {
                        Notebook nb = (Notebook)task.TextBox.DataContext;
                        int index = nb.Uid;
                        bool selected = NotebookController.Instance.SelectedNotebook != null && NotebookController.Instance.SelectedNotebook.Uid == index;

                        nb = Notebooks.FirstOrDefault(n => n.Uid == index);
                        SetFocus(nb, selected);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            } 

        }

        /// <summary>
        /// Validates without a TextBox, so the closed handler skips restoring focus.
        /// </summary>
        public bool? CheckNotebookName( string newName, string oldName)
        {
            return CheckNotebookName(null, false, newName, oldName);
        }

        /// <summary>
        /// Runs the action tagged on the clicked menu item. Export and Properties act on the
        /// keyboard-focused list item.
        /// </summary>
        void _control_MenuItemClick(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem mi = (MenuItem)e.OriginalSource;
                if (mi.Tag is CategoryMenuItem)
                {
                    switch ((CategoryMenuItem)mi.Tag)
                    {
                        case CategoryMenuItem.Create:
                            ExecuteInsert();
                            break;

                        case CategoryMenuItem.Delete:
                            ExecuteRemove();
                            break;

                        case CategoryMenuItem.Rename:
                            ExecuteRename();
                            break;

                        case CategoryMenuItem.Export:
                            if (Keyboard.FocusedElement is TreeListItem)
                            {
                                TreeListItem focused = (TreeListItem)Keyboard.FocusedElement;

                                Notebook currentNotebook = (Notebook)focused.DataContext;
                                // The focused notebook's note ids are passed for export, with its
                                // name as the last argument.
                                AppCommands.Instance.ExportNotesToFile(currentNotebook.Notes, true, currentNotebook.Name);
                            }
                            break;
                            
                        case CategoryMenuItem.Properties:
                            if (Keyboard.FocusedElement is TreeListItem)
                            {
                                TreeListItem focused = (TreeListItem)Keyboard.FocusedElement;
                                Notebook nb = (Notebook)focused.DataContext;
                                int index = nb.Uid;
                                // Selection state and Uid are captured before the modal properties
                                // dialog, and the notebook is looked up again afterward so focus
                                // goes to whatever object Notebooks holds under that Uid.
                                bool selected = NotebookController.Instance.SelectedNotebook == null ? !QueryDefinition.Instance.TrashSelected : NotebookController.Instance.SelectedNotebook.Uid == index;
                                InsertNotebookDialogController dialog = InsertNotebookDialogController.CreateUpdateDialog(nb, GetParentWindow());
                                dialog.ShowDialog();
                                nb = Notebooks.FirstOrDefault(n => n.Uid == index);                                                               
                                SetFocus(nb, selected);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }

        }      
   
        /// <summary>
        /// Detaches the controller and facade event handlers subscribed in the constructor, then
        /// calls base.Dispose. Exceptions are logged.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                _control.MenuItemClick -= _control_MenuItemClick;

                NoteController.Instance.NoteDeleted -= Instance_NoteDeleted;
                NoteController.Instance.NotesUpdated -= Instance_NotesUpdated;
                NoteController.Instance.NoteCreated -= Instance_NoteCreated;

                NotebookController.Instance.NotebookDeleted -= Instance_NotebookDeleted;
                NotebookController.Instance.NotebookCreated -= Instance_NotebookCreated;

                QueryDefinition.Instance.QueryDefinitionChanged -= OnQueryDefinitionChanged;                

                Facade.OnAfterDatabaseOpen -= Facade_OnAfterDatabaseOpen;
                Facade.OnAfterDatabaseClose -= Facade_OnAfterDatabaseClose;
                
                base.Dispose();
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Invoke runs the clear on the dispatcher thread before this handler returns.
        /// </summary>
        void Facade_OnAfterDatabaseClose()
        {
            try
            {
                Invoke(new System.Action(ClearRefreshView));
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// When the list has items, records the root expansion as Notebooks.Count &gt; 1. It then
        /// clears the notebook source and marks the list unloaded, so the next RefreshDataView
        /// takes its first-load branches.
        /// </summary>
        private void ClearRefreshView()
        {
            try
            {
                if (_control.lstNotebooks != null && _control.lstNotebooks.ItemsSource != null && Notebooks.Count > 0)
                {
                    _isRootExpanded = Notebooks.Count > 1;
                }

                NotebookController.Instance.UpdateNotebookSource(null);
                _isNotebooksLoaded = false;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }


        /// <summary>
        /// Reloads only while connected and not closing.
        /// </summary>
        public void InvokeLoadNotebooks()
        {
            if (!Facade.Closing && Facade.Connected)
            {
                Invoke(new System.Action(OnSync));
            }
        }

        void Instance_SyncCommitted(IntPtr sync, IntPtr transaction, SyncHints hints)
        {
            try
            {
                UpdateOnSync(hints);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Only the Notebooks or Stacks hint flags cause a reload, each tested on its own. A commit
        /// whose hints carry neither returns without reloading.
        /// </summary>
        private void UpdateOnSync(SyncHints hints)
        {
            try
            {
                if (Facade.Closing || !Facade.Connected)
                    return;

                var isSignificantChanges = ((hints & SyncHints.Notebooks) == SyncHints.Notebooks) ||
                                            ((hints & SyncHints.Stacks) == SyncHints.Stacks);
                if (isSignificantChanges)
                {
                    Invoke(new System.Action(OnSync));
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        void Facade_OnAfterDatabaseOpen()
        {
            try
            {
                Invoke(new System.Action(RefreshView));
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// On dialog OK, adds the new notebook to the root's Items and expands the container at
        /// index 0 if it is collapsed. The new entry gets focus and selection only when keyboard
        /// focus is already inside this control.
        /// </summary>
        public void CreateNotebook()
        {
            try
            {
                InsertNotebookDialogController controller = InsertNotebookDialogController.CreateInsertDialog(GetParentWindow());

                if (controller.ShowDialog() ?? false)
                {
                    Notebook nb = controller.Notebook;
                    ((IList<Notebook>)Notebooks[0].Items).Add(nb);
                    TreeListItem tli = (TreeListItem)_control.lstNotebooks.ItemContainerGenerator.ContainerFromIndex(0);
                    if (tli != null && !tli.IsExpanded)
                    {
                        tli.IsExpanded = true;                        
                    }

                    if (_control.IsKeyboardFocusWithin)
                    {
                        SetFocus(nb, true);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Brings the main form's notebook list into view and focuses the selected notebook as
        /// selected. It does nothing when there is no selection.
        /// </summary>
        public void SetFocusOnEscBtn()
        {
            try
            {
                if(SelectedNotebook!=null)
                {
                    MainFormController mainController = ExistingControllers.Instance.GetController<MainFormController>();
                    mainController.Control.notebookList.lstNotebooks.BringIntoView();
                    SetFocus(SelectedNotebook, true);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// When the item's container exists, it is focused with true if it is already selected,
        /// otherwise with isSelected. When the container does not exist and there is more than one
        /// entry, the target and flag go into the list's Tag and the list scrolls to the item;
        /// ItemContainerGenerator_StatusChanged finishes the work. Otherwise the item is selected
        /// directly on both the list and the controller.
        /// </summary>
        private void SetFocus(Notebook notebook, bool isSelected)
        {
            try
            {
                if (notebook != null)
                {
                    TreeListItem tli = (TreeListItem)_control.lstNotebooks.ItemContainerGenerator.ContainerFromItem(notebook);
                    if (tli != null)
                    {
                        tli.Focus(tli.IsSelected ? true : isSelected);
                    }
                    else
                    {
                        if (Notebooks.Count > 1)
                        {
                            _control.lstNotebooks.Tag = new object[] { notebook, isSelected };
                            // Removing before adding keeps at most one subscription when SetFocus
                            // is called again before generation completes.
                            _control.lstNotebooks.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                            _control.lstNotebooks.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;

                            _control.lstNotebooks.ScrollIntoView(notebook);
                        }
                        else
                        {
                            _control.lstNotebooks.SelectedItem = NotebookController.Instance.SelectedNotebook = notebook;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Acts once the generator reports ContainersGenerated and a pending Tag exists. It
        /// unsubscribes at that point even if the container is still missing, but clears Tag only
        /// after focusing successfully.
        /// </summary>
        void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            try
            {
                if (_control.lstNotebooks.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated && _control.lstNotebooks.Tag != null)
                {
                    object[] tag = (object[])_control.lstNotebooks.Tag;
                    TreeListItem tli = (TreeListItem)_control.lstNotebooks.ItemContainerGenerator.ContainerFromItem(tag[0]);

                    _control.lstNotebooks.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                    if (tli != null)
                    {
                        _control.lstNotebooks.Tag = null;

                        var setFocus = (bool)tag[1];
                        tli.Focus(setFocus);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Runs in order: Uid 0 cancels silently; a non-local notebook with no other non-local
        /// notebook in the root shows a notice and cancels; a confirmation names the notebook; a
        /// second confirmation gives the note count when there are notes. Each step continues
        /// unless the result is Cancel.
        /// </summary>
        private void ExecuteRemove()
        {
            try
            {
                if (Keyboard.FocusedElement is TreeListItem)
                {
                    TreeListItem focused = (TreeListItem)Keyboard.FocusedElement;
                    Notebook nb = (Notebook)focused.DataContext;
                    // Index of the notebook in Notebooks, used to choose a neighbor to focus after
                    // removal.
                    int i = Notebooks.IndexOf(nb);
                    MessageBoxResult result = MessageBoxResult.Yes;
                    bool selected = focused.IsSelected;

                    if (nb.Uid == 0)
                    {
                        result = MessageBoxResult.Cancel;
                    }

                    if (result != MessageBoxResult.Cancel && !nb.IsLocal)
                    {
                        Notebook currentNotebook = nb;
                        Notebook notebookReplacement = Notebooks[0].Items.FirstOrDefault(nb1 => !nb1.IsLocal && nb1.Uid != currentNotebook.Uid);
                        
                        if (notebookReplacement == null)
                        {
                            MessageBoxController dialog = MessageBoxController.CreateMessageBoxSmall(GetTopWindow(), Resources.NotebookListController_LastNonLocalFormat(currentNotebook.Name), MessageBoxButton.OK);
                            dialog.ShowDialog();
                            result = MessageBoxResult.Cancel;
                        }
                    }

                    if (result != MessageBoxResult.Cancel)
                    {
                        MessageBoxController mbController = MessageBoxController.CreateDeleteNotebookMessageBox(GetMainWindow(), nb.Name);
                        result = mbController.ShowDialog();
                    }

                    if (result != MessageBoxResult.Cancel && nb.Notes.Count() > 0)
                    {
                        MessageBoxController mbController = MessageBoxController.CreateDeleteNotebookMessageBox(GetMainWindow(), nb.Notes.Count());
                        result = mbController.ShowDialog();
                    }

                    if (result != MessageBoxResult.Cancel)
                    {                        
                        try
                        {
                            // Set around the removal so ChangeByQuery ignores notebook changes
                            // raised meanwhile; the finally block clears it.
                            _isInternalChanging = true;
                            bool res = Notebooks.Remove(nb);
                            if (res)
                            {
                                // Moves the index back when it falls on or past the new last
                                // position. With 5 entries and index 4 removed, the count becomes
                                // 4 and 4 >= 3, so the entry at index 3 is focused. With index 1
                                // removed, 1 < 3, so the entry that moved into slot 1 is focused.
                                if (i >= Notebooks.Count - 1)
                                    i--;
                                // Queues removal of the deleted notebook's note ids from the Uid 0
                                // entry.
                                RefreshNoteNotebook(0, nb.Notes, true);                                
                                nb = Notebooks[i];
                                // Forces selection when Trash is not selected and either the
                                // neighbor is already the controller's selection or fewer than 5
                                // entries remain. Otherwise it keeps the removed item's selection
                                // state.
                                selected = (!QueryDefinition.Instance.TrashSelected && (nb == NotebookController.Instance.SelectedNotebook || Notebooks.Count < 5)) ? true : selected;
                                SetFocus(nb, selected);
                            }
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
        /// Handles notes that moved between notebooks and are not deleted, in two passes. The first
        /// queues removal of each note id from the first root notebook other than Uid 0 that still
        /// lists it. The second queues adding it to the notebook in its NotebookID. The first pass
        /// reads note arrays before any queued update has run.
        /// </summary>
        void Instance_NotesUpdated(List<UpdatedNote> updatedNotes, IBrowserWrapper arg2)
        {        
             try
            {
                foreach (var updatedNote in updatedNotes)
                {
                    if ((updatedNote.NoteChanges & NoteChanges.Notebook) == NoteChanges.Notebook && !updatedNote.IsDeletedNote)
                    {
                        foreach (var nb in Notebooks[0].Items)
                        {
                            if (nb.Uid != 0 && nb.Notes.Contains(updatedNote.Note.Uid))
                            {
                                RefreshNoteNotebook(nb.Uid, new int[] { updatedNote.Note.Uid }, true);
                                break;
                            }
                        }
                    }
                }

                foreach (var updatedNote in updatedNotes)
                {
                    if ((updatedNote.NoteChanges & NoteChanges.Notebook) == NoteChanges.Notebook && !updatedNote.IsDeletedNote)
                    {
                        RefreshNoteNotebook(updatedNote.Note.NotebookID.Value, new int[] { updatedNote.Note.Uid }, false);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Queues removal of each note that is not flagged as deleted from its notebook and from
        /// the Uid 0 entry. A null collection is ignored.
        /// </summary>
        void Instance_NoteDeleted(IEnumerable<Note> notes, NoteController.DeleteNotesReason arg2)
        {
           try
           {
               if (notes != null)
               {
                   foreach (var note in notes)
                   {
                       if (!note.IsDeletedNote)
                       {
                           RefreshNotesNotebooks((int)note.NotebookID, new int[] { note.Uid }, true);
                       }
                   }
               }
           }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }

        }
        
        /// <summary>
        /// Queues adding the note to its notebook and to the Uid 0 entry. A note whose NotebookID
        /// is 0 is skipped.
        /// </summary>
        void Instance_NoteCreated(Note note, NoteController.NoteCreatedAction arg2)
        {
            try
            {
                Logger.Instance.Info(string.Format("CREATE NOTE: NOTE CREATED @ NotebookListController. Note - {0}", note.Uid));
                if (note.NotebookID.Value != 0)
                {
                    RefreshNotesNotebooks(note.NotebookID.Value, new int[] { note.Uid }, false);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Edits a copy of the notebook's note ids and assigns a new array back. Adds skip ids
        /// already present; removes drop the first occurrence. For example, with {1, 2} and notes
        /// {2, 3}, adding gives {1, 2, 3} and removing gives {1}. An unknown notebook, a null notes
        /// argument or empty notes leave the notebook untouched.
        /// </summary>
        private void RefreshAmountNotesNotebook(int notebookId, IEnumerable<int> notes, bool isRemove)
        {
            try
            {
                Notebook nb = Notebook.FindNotebookByUid(Notebooks, notebookId);
                if (nb != null && notes != null && notes.Count() > 0)
                {
                    List<int> nbNotes = nb.Notes.ToList();
                    foreach (var n in notes)
                    {
                        if (isRemove)
                        {
                            nbNotes.Remove(n);
                        }
                        else if (!nbNotes.Contains(n))
                        {
                            nbNotes.Add(n);
                        }
                    }
                    nb.Notes = nbNotes.ToArray();
                }
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Queues the update with BeginInvoke and returns before it is applied.
        /// </summary>
        public void RefreshNoteNotebook(int notebookId, IEnumerable<int> notes, bool isRemove)
        {
            try
            {
                BeginInvoke(new System.Action<int, IEnumerable<int>, bool>(RefreshAmountNotesNotebook), notebookId, notes, isRemove);
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Updates the given notebook and the Uid 0 entry with the same ids.
        /// </summary>
        public void RefreshNotesNotebooks(int notebookId, IEnumerable<int> notes, bool isRemove)
        {
            try
            {
                RefreshNoteNotebook(notebookId, notes, isRemove);
                RefreshNoteNotebook(0, notes, isRemove);
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void OnSync()
        {
            try
            {
                RefreshView();
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Invoke runs ChangeByQuery on the dispatcher thread before returning.
        /// </summary>
        void OnQueryDefinitionChanged(QueryDefinition.ReasonOfChange reason)
        {
            try
            {
                Invoke(new System.Action<QueryDefinition.ReasonOfChange>(ChangeByQuery), reason);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Reacts only to notebook-related changes and not while this controller is changing the
        /// selection itself. Trash clears the selection. Before the first load, the requested name
        /// is deferred to RefreshDataView.
        /// </summary>
        void ChangeByQuery(QueryDefinition.ReasonOfChange reason)
        {
            try
            {
                if ((reason & QueryDefinition.ReasonOfChange.Notebook) == QueryDefinition.ReasonOfChange.Notebook && !_isInternalChanging)
                {
                    _isInternalChanging = true;

                    if ((reason & QueryDefinition.ReasonOfChange.Trash) == QueryDefinition.ReasonOfChange.Trash)
                    {
                        _control.lstNotebooks.SelectedItem = NotebookController.Instance.SelectedNotebook = null;
                    }

                    else if (_isNotebooksLoaded)
                    {
                        // An empty notebook name selects root item 0 when the root has more than 3
                        // items, otherwise root item 1. Any other name is looked up with
                        // FindNotebookByName.
                        Notebook nb = QueryDefinition.Instance.NotebookName == string.Empty ?
                                             Notebooks[0].Items[Notebooks[0].Items.Count > 3 ? 0 : 1] :
                                             Notebook.FindNotebookByName(Notebooks, QueryDefinition.Instance.NotebookName);
                        if (nb != null)
                        {
                            _control.lstNotebooks.SelectedItem = NotebookController.Instance.SelectedNotebook = nb;
                        }
                    }
                    else
                    {
                        _notebookNameToSelect = QueryDefinition.Instance.NotebookName;
                    }

                    _isInternalChanging = false;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }
        
        /// <summary>
        /// Loads notebooks through the task processor. With MarshalCompletedToDefaultThread set,
        /// completion is delivered to task_ExecuteCompleted on the default thread.
        /// </summary>
        void RefreshView()
        {
            try
            {
                var task = new LoadNotebooksTask();
                
                task.MarshalCompletedToDefaultThread = true;
                task.ExecuteCompleted += task_ExecuteCompleted;
                TaskProcessorController.Instance.PushTask(task);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }

        }

        /// <summary>
        /// Detaches so each task reports once. A result that is not a List&lt;Notebook&gt; becomes
        /// null before being passed on.
        /// </summary>
        void task_ExecuteCompleted(Task arg1, TaskFinishEventArgs arg2)
        {
            try
            {
                arg1.ExecuteCompleted -= task_ExecuteCompleted;
                var notebooks = arg1.Result as List<Notebook>;
                Invoke(new System.Action<List<Notebook>>(RefreshDataView), notebooks);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Rebuilds the list from freshly loaded notebooks and restores the selection by name. It
        /// also fixes up root expansion, first-load focus and the default clipping notebook, and
        /// finally marks the list loaded.
        /// </summary>
        void RefreshDataView(List<Notebook> notebooks)
        {
            try
            {
                _isInternalChanging = true;
                // Keeps the current selection's name to restore after the reload; with no
                // selection, any name deferred by ChangeByQuery is kept.
                _notebookNameToSelect = _control.lstNotebooks.SelectedItem != null ? ((Notebook)_control.lstNotebooks.SelectedItem).Name : _notebookNameToSelect;
                // An open context menu tagged with a notebook is closed before the source is
                // replaced.
                if (Keyboard.FocusedElement is ContextMenu)
                {
                    var ctxMenu = (ContextMenu) Keyboard.FocusedElement;
                    if (ctxMenu.IsOpen && ctxMenu.Tag is Notebook)
                        ctxMenu.IsOpen = false;
                }

                NotebookController.Instance.UpdateNotebookSource(notebooks);

                if (Notebooks.Count > 0)
                {
                    // When the view shows nothing, the source is reassigned to the controller's
                    // current collection.
                    if (_notebooksSource.View.IsEmpty)
                    {
                        _notebooksSource.Source = NotebookController.Instance.Notebooks;
                    }

                    Notebook nb = Notebook.FindNotebookByName(Notebooks, _notebookNameToSelect);
                    // On the first load the flag is left false, and on later loads true, while the
                    // selection below is set. It is cleared again at the end of this method.
                    _isInternalChanging = _isNotebooksLoaded;
                    if (nb != null)
                    {
                        _control.lstNotebooks.SelectedItem = NotebookController.Instance.SelectedNotebook = nb;                        
                    }
                    else if (!QueryDefinition.Instance.TrashSelected)
                    {
                        // With no name match and Trash not selected, the list selects index 1 and
                        // the controller gets the root's first item.
                        _control.lstNotebooks.SelectedIndex = 1;
                        NotebookController.Instance.SelectedNotebook = Notebooks[0].Items[0];
                    }

                    _notebookNameToSelect = string.Empty;
                    TreeListItem tlitem = (TreeListItem)_control.lstNotebooks.ItemContainerGenerator.ContainerFromIndex(0);
                    if (tlitem != null)
                    {
                        // With the root meant to be expanded and fewer than two entries, expansion
                        // is toggled off and on to apply it again.
                        if (_isRootExpanded && Notebooks.Count < 2)
                        {
                            tlitem.IsExpanded = false;
                            tlitem.IsExpanded = true;
                        }
                        // On the first load with something selected, when no notes are listed yet,
                        // the main scroll viewer goes to the top and the root entry gets focus
                        // without selection.
                        if (!_isNotebooksLoaded && _control.lstNotebooks.SelectedIndex != -1)
                        {
                            NoteContainerController NoteContainerController = ExistingControllers.Instance.GetController<NoteContainerController>();
                            if (NoteContainerController == null || NoteContainerController.CurrentNoteList == null || NoteContainerController.CurrentNoteList.Count == 0)
                            {
                                MainFormController mainController = ExistingControllers.Instance.GetController<MainFormController>();
                                if (mainController != null && mainController.Control != null && mainController.Control.scrollViewer != null)
                                {
                                    mainController.Control.scrollViewer.ScrollToTop();
                                }
                                SetFocus((Notebook)tlitem.DataContext, false);
                            }
                        }
                    }


                    if (_isRootExpanded)
                    {
                        _control.lstNotebooks.ExpandedItems.Add(Notebooks[0]);
                    }


                    // Rebinds the default clipping notebook to the loaded object with the same
                    // Uid, falling back to a name match on the first load only. The setting is
                    // written only when the name or Uid differs.
                    if (Facade.AppSettingsManager.DefaultClippingNotebook != null)
                    {
                        var prevDefaultNotebook = Facade.AppSettingsManager.DefaultClippingNotebook;
                        var defaultNotebook = Notebook.FindNotebookByUid(Notebooks, prevDefaultNotebook.Uid);

                        if (!_isNotebooksLoaded && defaultNotebook == null)
                        {
                            defaultNotebook = Notebook.FindNotebookByName(Notebooks, prevDefaultNotebook.Name);
                        }

                        if (defaultNotebook != null)
                        {
                            if (prevDefaultNotebook.Name != defaultNotebook.Name || prevDefaultNotebook.Uid != defaultNotebook.Uid)
                            {
                                Facade.AppSettingsManager.DefaultClippingNotebook = defaultNotebook;
                            }
                        }
                    }
                }

                _isInternalChanging = false;
                _isNotebooksLoaded = true;

            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }
    }
}
