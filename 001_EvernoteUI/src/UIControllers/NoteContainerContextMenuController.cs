/*
 * Provides one shared note-list context menu, loaded from application resources on the first
 * construction and then attached to each control passed to SubscribeControl. The constructor finds
 * the top-level items by Uid and routes every item's Click to item_Click. Each time the menu
 * opens, ContextMenu_Openning sets item visibility and count-based headers from the trash state
 * and the current selection, and refills the move-to-notebook submenu. Once that submenu's
 * containers exist, ItemContainerGenerator_StatusChanged attaches the same click handler to each
 * notebook entry. item_Click then dispatches on the clicked item's Uid, either to AppCommands or,
 * for a notebook entry, to a transactional move of the selected notes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.UI.Controllers;
using Evernote.UI.Entities.Localization;
using Evernote.UI.Properties;

namespace Evernote.UI.UIControllers
{
    public class NoteContainerContextMenuController: BaseController
    {
        /// <summary>
        /// Static, so every instance and every subscribed control shares the one menu object from
        /// resources.
        /// </summary>
        private static ContextMenu _menu;
        private readonly MenuItem _cmiCreateNote;
        private readonly MenuItem _cmiExports;
        private readonly MenuItem _cmiNotebooks;
        private readonly MenuItem _cmiMergeNotes;
        private readonly MenuItem _cmiOpenNote;
        private readonly MenuItem _cmiDeleteNote;
        private readonly MenuItem _cmiTag;
        private readonly MenuItem _cmiUndeleteNote;
        private static NoteContainerController NoteContainerController
        {
            get { return ExistingControllers.Instance.GetController<NoteContainerController>(); }
        }
        public NoteContainerContextMenuController()
        {
            // The lookup and click wiring run only when the shared menu has not been loaded yet,
            // so the item fields are assigned only in that constructor call.
            if (_menu == null)
            {
                _menu = (ContextMenu)System.Windows.Application.Current.Resources["noteContainerContextMenu"];
                foreach (MenuItem item in _menu.Items)
                {
                    if (item.Uid == "cmiMoveToNotebook")
                        _cmiNotebooks = item;
                    else if (item.Uid == "cmiCreateNote")
                        _cmiCreateNote = item;
                    else if (item.Uid == "cmiExport")
                        _cmiExports = item;
                    else if (item.Uid == "cmiMergeNotes")
                        _cmiMergeNotes = item;
                    else if (item.Uid == "cmiOpenNote")
                        _cmiOpenNote = item;
                    else if (item.Uid == "cmiDeleteNote")
                        _cmiDeleteNote = item;
                    else if (item.Uid == "cmiTag")
                        _cmiTag = item;
                    else if (item.Uid == "cmiUndeleteNote")
                        _cmiUndeleteNote = item;
                    // Every top-level item is wired, including ones whose Uid matches none of the
                    // branches above.
                    item.Click += item_Click;
                }
            }
        }

        internal void SubscribeControl(Control control)
        {
            control.ContextMenu = _menu;
            // Registers for ContextMenuOpening, so visibility and headers are recomputed on every
            // open rather than once.
            AddHandler(control, FrameworkElement.ContextMenuOpeningEvent, new ContextMenuEventHandler(ContextMenu_Openning));
        }

        void ContextMenu_Openning(object sender, RoutedEventArgs e)
        {
            try
            {
                var formater = new NumeralsFormatter();
                TrashPanelController trashPanelController = ExistingControllers.Instance.GetController<TrashPanelController>();
                NoteContainerController noteContainerController = ExistingControllers.Instance.GetController<NoteContainerController>();
                // When the trash is selected, Export and Create are hidden and Undelete (below) is
                // shown instead.
                _cmiExports.Visibility = trashPanelController.TrashSelected ? Visibility.Collapsed : Visibility.Visible;
                _cmiCreateNote.Visibility = trashPanelController.TrashSelected ? Visibility.Collapsed : Visibility.Visible;
                _cmiMergeNotes.Visibility = AppCommands.Instance.MergeNotesMenuEnabled() ? Visibility.Visible : Visibility.Collapsed;
                _cmiUndeleteNote.Visibility = trashPanelController.TrashSelected ? Visibility.Visible : Visibility.Collapsed;
                // Subscribed on each open; the handler unsubscribes itself once containers are
                // generated, so only one subscription is active at a time.
                _cmiNotebooks.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
                // NumeralsFormatter is the format provider for the count placeholder; with three
                // notes selected, the count passed here is 3.
                _cmiDeleteNote.Header = string.Format(formater,Resources.GridContainerMenu_Delete, noteContainerController.GetSelectedNotes().Count);
                _cmiUndeleteNote.Header = string.Format(formater, Resources.GridContainerMenu_Undelete, noteContainerController.GetSelectedNotes().Count);
                _cmiExports.Header = string.Format(formater,Resources.GridContainerMenu_ExportNotes, noteContainerController.GetSelectedNotes().Count);

                // The move submenu appears only when the first notebook list holds more than three
                // entries; otherwise its items are not rebuilt.
                _cmiNotebooks.Visibility = NotebookController.Instance.Notebooks[0].Items.Count > 3 ? Visibility.Visible : Visibility.Collapsed;
                if (_cmiNotebooks.Visibility == Visibility.Visible)
                {
                    // -1 means no selected notebook, so no entry is excluded by Uid below.
                    int selectedNotebookUid = NotebookController.Instance.SelectedNotebook != null
                                                  ? NotebookController.Instance.SelectedNotebook.Uid
                                                  : -1;
                    // Uid 0 means the selection's own notebooks decide which one to exclude. Notes
                    // in notebooks 5 and 5 leave 5, so notebook 5 is hidden; notes in 5 and 7 set
                    // 5, then 7 differs, so the value becomes -1 and the loop stops.
                    if (selectedNotebookUid == 0 && NoteController.Instance.SelectedNotes != null)
                    {
                        foreach (var note in NoteController.Instance.SelectedNotes)
                        {
                            if(selectedNotebookUid > 0 && note.NotebookID != selectedNotebookUid)
                            {
                                selectedNotebookUid = -1;
                                break;
                            }
                            selectedNotebookUid = note.NotebookID;
                        }
                    }

                    // Keeps notebooks with a positive Uid, other than the one computed above, and
                    // not currently being imported.
                    List<Core.Entities.Notebook> menuItems =
                        NotebookController.Instance.Notebooks[0].Items.Where(
                            n =>
                            n.Uid > 0 && n.Uid != selectedNotebookUid &&
                            Notebook.FindNotebookByUid(NotebookController.Instance.ImportingNotebooks, n.Uid) == null)
                                          .ToList();
                    // Replacing ItemsSource creates new submenu containers, which is why the
                    // StatusChanged hook above is needed to wire their clicks.
                    _cmiNotebooks.ItemsSource = NotebookController.Instance.Sort(menuItems);
                    _cmiNotebooks.Items.Refresh();
                }
                _cmiTag.Visibility = !trashPanelController.TrashSelected ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                // A failure partway leaves the items set so far in place and the menu still opens.
                Logger.Instance.Error(ex);
            }
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            try
            {
                // StatusChanged also fires for intermediate statuses; only ContainersGenerated
                // means ContainerFromItem can return the entries.
                if (_cmiNotebooks.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                {
                    _cmiNotebooks.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                    foreach (Notebook notebook in _cmiNotebooks.Items)
                    {
                        var item = (MenuItem)_cmiNotebooks.ItemContainerGenerator.ContainerFromItem(notebook);
                        if (item != null)
                        {
                            // Removing before adding keeps one handler per container even if the
                            // same container is wired on a later open.
                            item.Click -= item_Click;
                            item.Click += item_Click;
                        }
                    }
                }
            }
            catch(Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        /// <summary>
        /// Static so the handler can be attached from static menu items and generated notebook
        /// entries alike.
        /// </summary>
        private static void item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // OriginalSource is the item actually clicked, so a notebook entry in the submenu
                // arrives here with its own Uid and falls through to the final branch. The click is
                // handled here, so it doesn't bubble on to the submenu's item and move the notes
                // a second time.
                var selectedMenuItem = (MenuItem) e.OriginalSource;
                e.Handled = true;
                if (selectedMenuItem.Uid == "cmiCreateNote")
                {
                    Logger.Instance.Info(string.Format("CREATE NOTE: Creator - NoteContainerContextMenu;"));
                    AppCommands.Instance.CreateNewNote();
                }
                else if (selectedMenuItem.Uid == "cmiDeleteNote")
                {
                    AppCommands.Instance.DeleteNotes();
                }
                else if (selectedMenuItem.Uid == "cmiTag")
                {
                    AppCommands.Instance.AssignTags();
                }
                else if (selectedMenuItem.Uid == "cmiExport")
                {
                    // Export passes only the note Uids, taken from the current grid selection at
                    // click time.
                    var notes = NoteContainerController.GetSelectedNotes();
                    var noteIds = notes.Select(n => n.Uid).ToArray();
                    AppCommands.Instance.ExportNotesToFile(noteIds);
                }
                else if (selectedMenuItem.Uid == "cmiMergeNotes")
                {
                    AppCommands.Instance.MergeNotes();
                }
                else if (selectedMenuItem.Uid == "cmiUndeleteNote")
                {
                    AppCommands.Instance.RestoreNotes(false);
                }
                else
                {
                    // Fetched once for both remaining cases; only the notebook move uses it.
                    var selectedNotes = NoteContainerController.GetSelectedNotes();
                    if (selectedMenuItem.Uid == "cmiOpenNote")
                    {
                        AppCommands.Instance.OpenNotes();
                    }
                    else if (selectedMenuItem.DataContext is Notebook && selectedNotes != null && selectedNotes.Count > 0)
                    {
                        var selectedNotebook = (Notebook)selectedMenuItem.DataContext;
                        using (var transaction = ApplicationController.Instance.Facade.TransactionManager.CreateTransaction())
                        {
                            for (int i = 0; i < selectedNotes.Count; i++)
                            {
                                Note note = selectedNotes[i];
                                // The note entity is changed in place before UpdateNote records it
                                // in the shared transaction.
                                note.NotebookID = selectedNotebook.Uid;
                                NoteController.Instance.UpdateNote(note, transaction);
                                // PreferedTransactionSize is 25 × 1024 × 1024 bytes. When the
                                // transaction grows past this, it is committed partway and the same
                                // transaction keeps being used for the remaining notes.
                                if (transaction.Size > Transaction.PreferedTransactionSize)
                                {
                                    bool commited = transaction.Commit();
                                    // A failed partial commit returns at once: later notes are not
                                    // updated, the using block disposes the transaction, and the
                                    // restore step below is skipped.
                                    if (!commited)
                                        return;
                                }
                            }
                            // Commits whatever remains after the last partial commit; its result
                            // is not checked.
                            transaction.Commit();
                        }
                        // After the move, RestoreNotes runs on the moved notes when no notebook is
                        // selected or the selected one has Uid -1.
                        if (NotebookController.Instance.SelectedNotebook == null || NotebookController.Instance.SelectedNotebook.Uid == -1)
                        {
                            NoteController.Instance.RestoreNotes(selectedNotes);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }
    }
}
