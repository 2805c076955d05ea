/*
 * Runs a three-step wizard dialog in which the user picks a source notebook and its sections, then
 * imports the checked sections as notes into a newly created local notebook. Next and Back move
 * _step between First, Second and Third, and swap between the information grid and the selection
 * grid. On the third Next, the checked leaf sections are collected and handed to a progress
 * dialog, which runs the import through _import. The importer's Started event creates the notebook
 * and a transaction, and each NewPage event writes one note into that transaction. The progress
 * dialog then reports either a failure, which deletes everything this import created, or
 * completion, which finalizes the notebook and adds it to the notebook lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.Core.ImportExport;
using Evernote.Core.NativeObjects;
using Evernote.UI.Controls;
using Evernote.UI.Controllers;
using Evernote.UI.Dialogs;
using Evernote.UI.Entities;
using Evernote.UI.Entities.Localization;
using Evernote.UI.Properties;
using Evernote.UI.Utils;

namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// Obtain instances through CreateDialog, which returns null instead of a controller when the
    /// import prerequisite check fails, and then call ShowDialog.
    /// </summary>
    public class ImportOneNoteDialogController : BaseController<ImportOneNoteDialog>
    {
        /// <summary>
        /// Created only when the dialog's first ControlGrid child is an ImportOneNoteControl; it
        /// supplies the notebook list, the section XML and the Started and NewPage events.
        /// </summary>
        private readonly OneNoteImport _import;
        /// <summary>
        /// Created in import_Started together with _importNotebook, and shared by every page write,
        /// the rollback and the final commit.
        /// </summary>
        private Transaction _transaction;
        private Notebook _importNotebook;
        /// <summary>
        /// Caches the tag used last, so consecutive pages or names with the same tag skip the
        /// lookup; it is reset after each import finishes.
        /// </summary>
        private Tag _noteTag;
        /// <summary>
        /// Wizard position: First shows the introduction, Second shows the notebook and section
        /// pickers, and Third shows the summary, where Next acts as Finish.
        /// </summary>
        private Steps _step = Steps.First;
        /// <summary>
        /// Uids of every note created by this import; they are used to assign the notes to the
        /// notebook on success and to delete them on failure.
        /// </summary>
        private readonly List<int> _noteList;
        /// <summary>
        /// Uids of the tags this import created, as opposed to existing tags it reused, so that a
        /// rollback deletes only these.
        /// </summary>
        private readonly List<int> _importedTags = new List<int>();
        /// <summary>
        /// Set just before the import starts, because import_Started reads it to create the local
        /// notebook.
        /// </summary>
        private string _notebookName;
        /// <summary>
        /// Ensures that ApplicationController.ImportCount is decremented exactly once per import,
        /// whether it ends by failure or by completion.
        /// </summary>
        bool _isImportFinished;

        public ImportOneNoteDialogController(ImportOneNoteDialog control)
            : base(control)
        {
            
            control.Closed += new EventHandler(control_Closed);
            control.Dialog.btnCancel.Click += new RoutedEventHandler(btnCancel_Click);
            control.Dialog.btnBack.IsEnabled = false;
            control.Dialog.btnNext.IsEnabled = true;
            BaseVisible = true;
            control.Dialog.txtHeader.Text = Resources.OneNoteImport_FirstHeader;
            control.Dialog.txtInforamtion.Text = Resources.OneNoteImport_FirstInformation;
            control.Dialog.txtAction.Text = Resources.OneNoteImport_FirstAction;
            _noteList = new List<int>();
            
            // Next, Back, the notebook combo and the importer events are wired only when the
            // selection control is present; Cancel and Closed are wired in every case.
            if (control.Dialog.ControlGrid.Children != null && control.Dialog.ControlGrid.Children.Count > 0 && control.Dialog.ControlGrid.Children[0] is ImportOneNoteControl)
            {
                _import = new OneNoteImport();
                ((ImportOneNoteControl)control.Dialog.ControlGrid.Children[0]).
                    cmbNotebook.SelectionChanged += new SelectionChangedEventHandler(cmbNotebook_SelectionChanged);
                ((ImportOneNoteControl)control.Dialog.ControlGrid.Children[0]).
                    cmbNotebook.ItemsSource = _import.NoteBooks;
                // Started must create the notebook and transaction before any NewPage call,
                // because import_NewPage does nothing while either of them is null.
                _import.Started += new Action(import_Started);
                _import.NewPage += new Action<Evernote.Core.ImportExport.Page, double>(import_NewPage);                
                control.Dialog.btnNext.Click += new RoutedEventHandler(btnNext_Click);
                control.Dialog.btnBack.Click += new RoutedEventHandler(btnBack_Click);
            }
        }

        /// <summary>
        /// Disposes the transaction without committing it, so any page writes that have not been
        /// committed yet are left to the transaction's own Dispose behaviour.
        /// </summary>
        public override void Dispose()
        {
            if (_transaction != null)
                _transaction.Dispose();

            if (_control != null)
                _control.Close();
            base.Dispose();
        }

        /// <summary>
        /// Write-only toggle that keeps the two grids mutually exclusive: true shows BaseGrid
        /// (header and text), and false shows ControlGrid (the pickers).
        /// </summary>
        bool BaseVisible
        {
            set
            {
                if(value)
                {
                    _control.Dialog.BaseGrid.Visibility = Visibility.Visible;
                    _control.Dialog.ControlGrid.Visibility = Visibility.Hidden;
                }
                else
                {
                    _control.Dialog.BaseGrid.Visibility = Visibility.Hidden;
                    _control.Dialog.ControlGrid.Visibility = Visibility.Visible;
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _control.Close();
        }

        /// <summary>
        /// Back always re-enables Next, because the third step may have disabled it when no section
        /// was checked.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            _control.Dialog.btnNext.IsEnabled = true;
            if(_step == Steps.Second)
            {
                _step = Steps.First;
                _control.Dialog.btnBack.IsEnabled = false;
                _control.Dialog.txtHeader.Text = Resources.OneNoteImport_FirstHeader;
                _control.Dialog.txtInforamtion.Text = Resources.OneNoteImport_FirstInformation;
                _control.Dialog.txtAction.Text = Resources.OneNoteImport_FirstAction;
                BaseVisible = true;
            }
            else if (_step == Steps.Third)
            {
                _step = Steps.Second;
                // Restores the Next caption, which the third step may have changed to Finish.
                _control.Dialog.btnNext.Content = Resources.ImportOneNoteDialog_Next;
                BaseVisible = false;
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            _control.Dialog.btnBack.IsEnabled = true;
            // A fresh list on every click; it is filled only on the Second and Third steps, by
            // walking the section tree.
            IList list = new List<Section>();
            if (_step == Steps.First)
            {
                _step = Steps.Second;
                BaseVisible = false;
            }
            else if (_step == Steps.Second)
            {
                _step = Steps.Third;
                // Collects the checked sections only to count them for the summary; this list is
                // discarded, and the tree is walked again when the import actually starts.
                OneNoteImport(((ImportOneNoteControl)_control.Dialog.ControlGrid.Children[0]).treeSections.ItemsSource, ref list);
                _control.Dialog.txtHeader.Text = Resources.OneNoteImport_SecondHeader;
                // With nothing checked, Next is disabled and the user can only go Back or Cancel.
                if(list.Count == 0)
                {
                    _control.Dialog.btnNext.IsEnabled = false;
                    _control.Dialog.txtInforamtion.Text = Resources.OneNoteImport_NoSectionsInformation;
                    _control.Dialog.txtAction.Text = Resources.OneNoteImport_SecondAction;
                }
                else
                {
                    NumeralsFormatter formatter = new NumeralsFormatter();
                    // Inserts the section count into the summary text through NumeralsFormatter;
                    // for example, three checked leaf sections give list.Count 3.
                    _control.Dialog.txtInforamtion.Text = string.Format(formatter, Resources.OneNoteImport_SelectSectionsInformation , list.Count);
                    _control.Dialog.txtAction.Text = Resources.OneNoteImport_ThirdAction;
                    _control.Dialog.btnNext.Content = Resources.ImportOneNoteDialog_Finish;
                }
                BaseVisible = true;

            }
            else if (_step == Steps.Third)
            {
                // start converting
                try
                {
                    _control.Hide();
                    // Re-reads the tree at this point so that the import uses the check state at
                    // the moment Finish is pressed.
                    OneNoteImport(((ImportOneNoteControl)_control.Dialog.ControlGrid.Children[0]).treeSections.ItemsSource, ref list);
                    ExportProgressDialogController controller =
                            (ExportProgressDialogController)ProgressDialogController.CreateProgressDialog(GetMainWindow(), ProgressDialogType.Export);
                    controller.InvokeException += new Action<ProgressDialog, Exception>(controller_InvokeException);
                    controller.ProcessingFinish += new Action<ProgressDialog>(controller_ProcessingFinish);
                    // The progress dialog drives _import; its InvokeException and ProcessingFinish
                    // events lead to rollback or finalization respectively.
                    controller.SetManager(_import);
                    // The combo text is passed through AdjustNotebookName before use, and the
                    // adjusted name is what import_Started gives to CreateLocalNotebook.
                    _notebookName = ((ImportOneNoteControl)_control.Dialog.ControlGrid.Children[0]).cmbNotebook.Text;
                    _notebookName = NotebookController.Instance.AdjustNotebookName(_notebookName);
                    controller.StartOneNoteImport(list, _notebookName);
                    
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ex);
                }
            }
            
        }

        /// <summary>
        /// Unsubscribes first so that this progress dialog's controller no longer calls back here,
        /// closes the progress dialog, and then rolls back the import.
        /// </summary>
        void controller_InvokeException(ProgressDialog arg1, Exception arg2)
        {
            arg1.Controller.InvokeException -= new Action<ProgressDialog, Exception>(controller_InvokeException);
            arg1.Close();
            OnInvokeException(arg2);
        }

        /// <summary>
        /// Everything runs inside try, so a failing delete or commit is only logged, and the
        /// finally block still releases the notebook and the import counter.
        /// </summary>
        void OnInvokeException(Exception exception)
        {
            try
            {
                // Rollback runs only when a notebook and transaction were both created in
                // import_Started; the tags this import created are deleted first, then the
                // notes, then the notebook, and the deletion is committed as one unit.
                if (_importNotebook != null && _transaction != null)
                {
                    int[] notes = _noteList.ToArray();
                    foreach (int tag in _importedTags)
                    {
                        ApplicationController.Instance.Facade.TagManager.DeleteTag(_transaction, tag);
                    }
                    if (notes.Length > 0)
                    {
                        ApplicationController.Instance.Facade.NoteManager.DeleteNotes(_transaction, notes);
                    }
                    ApplicationController.Instance.Facade.NotebookManager.DeleteNotebook(_importNotebook.Uid, _transaction);

                    _transaction.Commit();
                }
                // The transaction is disposed even when no rollback ran, for example when the
                // notebook could not be created.
                if (_transaction != null)
                    _transaction.Dispose();
                if (_control != null)
                    _control.Close();

            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            finally
            {
                // Always clears the in-progress state so the notebook no longer appears as
                // importing.
                NotebookController.Instance.ImportingNotebooks.Remove(_importNotebook);
                _importNotebook = null;
                if (!_isImportFinished)
                {
                    ApplicationController.Instance.ImportCount -= 1;
                    _isImportFinished = true;
                }
            }

        }

        /// <summary>
        /// Handles one source page: it creates a note, copies the dates, title and HTML, attaches
        /// tags and resources, and saves the note in the shared transaction. Any exception is
        /// logged and skips only this page.
        /// </summary>
        private void import_NewPage(Evernote.Core.ImportExport.Page page, double percent)
        {
            try
            {
                // Pages that arrive before import_Started has created the notebook and transaction
                // are ignored.
                if (page != null && _importNotebook != null && _transaction != null && _noteList != null)
                {
                    Note note = Facade.NoteManager.CreateNote(String.Empty, NoteType.NORMAL, _transaction, 3);
                    note.DateCreated = page.CreateDate;
                    note.Title = page.Title;
                    note.DateUpdated = page.ModificationDate;
                    // A null or empty HtmlText becomes an empty string; otherwise every "=3D"
                    // sequence is replaced by "=".
                    note.HtmlContent = string.IsNullOrEmpty(page.HtmlText)? String.Empty:page.HtmlText.Replace("=3D", "=");

                    
                    if (!String.IsNullOrEmpty(page.Tag))
                    {
                        // The tag text is comma-separated; for example, "work, home" gives "work"
                        // and " home", which trim to "work" and "home".
                        string[] tags = page.Tag.Split(new char[] { ',' });
                        foreach (string s in tags)
                        {
                            string tagName = s.Trim();
                            // Names longer than 100 characters are skipped, and at most 99 tags
                            // are attached per note, because the check stops once note.Tags.Count
                            // reaches 99.
                            if (tagName.Length <= 100 && note.Tags.Count < 99)
                            {
                                // The name is looked up only when it differs from the cached tag.
                                // An existing tag is found by exact name, and otherwise a new tag
                                // is created in the transaction.
                                if (_noteTag == null || _noteTag.Name != tagName)
                                {
                                    bool tagExists = Facade.TagManager.TagExist(tagName);
                                    _noteTag = tagExists ?
                                        Facade.TagManager.GetTags().Find(t => t.Name == tagName) :
                                        Facade.TagManager.CreateTag(_transaction, tagName);
                                    // Only newly created tags are recorded for deletion on
                                    // rollback; reused existing tags are never deleted.
                                    if (!tagExists && _noteTag != null)
                                        _importedTags.Add(_noteTag.Uid);
                                }

                                if (_noteTag != null)
                                {
                                    note.Tags.Add(_noteTag);
                                    // The note uid is added to the tag's note list only once. The
                                    // change is wrapped in BeginEdit and EndEdit, and then
                                    // persisted with UpdateTag.
                                    if (!_noteTag.Notes.Contains(note.Uid))
                                    {
                                        try
                                        {
                                            _noteTag.BeginEdit();
                                            _noteTag.Notes.Add(note.Uid);
                                        }
                                        finally { _noteTag.EndEdit(); }

                                        Facade.TagManager.UpdateTag(_transaction, _noteTag);
                                    }


                                }
                            }


                        }
                    }


                    // The uid is recorded before the resources are processed, so the note is still
                    // tracked for rollback or assignment if a later resource step throws.
                    _noteList.Add(note.Uid);

                    if (page.Resources != null && page.Resources.Count > 0)
                    {
                        foreach (var item in page.Resources)
                        {
                            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(item.Value.Bytes))
                            {
                                try
                                {
                                    // Metafile images are re-encoded as PNG and the resource bytes
                                    // are replaced. Other images keep their original bytes.
                                    using (System.Drawing.Image image = System.Drawing.Image.FromStream(memoryStream))
                                    {
                                        if (image is System.Drawing.Imaging.Metafile)
                                        {
                                            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                                            {
                                                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                                                item.Value.Bytes = stream.ToArray();
                                            }
                                        }
                                    }
                                }
                                catch (ArgumentException ex)
                                {
                                    Logger.Instance.Info(ex.ToString());
                                }
                            }

                            // The resource dictionary key becomes the resource's SourceUrl, and
                            // its value's bytes become the content.
                            var resource = new Evernote.Core.Entities.Resource()
                                {
                                    Content = item.Value.Bytes,
                                    SourceUrl = item.Key
                                };
                            Facade.ResourceManager.CreateResource(_transaction, note.Uid, resource);
                            note.Resources.Add(resource);
                        }
                    }
                    Facade.NoteManager.UpdateNote(note, _transaction, ConversionType.PLAIN_TEXT);
                    // Commits part-way once the transaction Size reaches 16777216 (2^24). Later
                    // pages continue in the same transaction object, and OnInvokeException removes
                    // already committed items by the ids in _noteList and _importedTags.
                    if (_transaction.Size >= 16777216u)
                    {
                        _transaction.Commit();
                    }

                }

            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            
        }

        /// <summary>
        /// Successful end of the import: it decrements the import count once, asks
        /// NotebookController to finalize the notebook, clears the per-import state and activates
        /// the main window.
        /// </summary>
        void controller_ProcessingFinish(ProgressDialog obj)
        {
            try
            {
                if (!_isImportFinished)
                {
                    ApplicationController.Instance.ImportCount -= 1;
                    _isImportFinished = true;
                }
                if (_importNotebook != null)
                {
                    // The handler is subscribed here and removed again in the finally block, so
                    // Instance_ResultFinalizeImportedNotebook acts only if
                    // FinalizeImportedNotebook raises its result before returning. The same
                    // finally block also sets _importNotebook to null.
                    NotebookController.Instance.ResultFinalizeImportedNotebook += new Action<int, NotebookFlags>(Instance_ResultFinalizeImportedNotebook);
                    NotebookController.Instance.FinalizeImportedNotebook(_importNotebook.Uid);
                }
                _noteList.Clear();
                _noteTag = null;
                Application.Current.MainWindow.Activate();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            finally
            {
                NotebookController.Instance.ResultFinalizeImportedNotebook -= new Action<int, NotebookFlags>(Instance_ResultFinalizeImportedNotebook);
                NotebookController.Instance.ImportingNotebooks.Remove(_importNotebook);
                _importNotebook = null;

            }
        }

        /// <summary>
        /// Completes finalization for the notebook with the matching uid; results for other uids
        /// fall through to the state reset at the end.
        /// </summary>
        void Instance_ResultFinalizeImportedNotebook(int uid, NotebookFlags flags)
        {
            try
            {
                if (_importNotebook != null && _importNotebook.Uid == uid)
                {
                    try
                    {
                        NotebookController.Instance.ResultFinalizeImportedNotebook -= new Action<int, NotebookFlags>(Instance_ResultFinalizeImportedNotebook);
                        // A result still flagged IMPORTING changes nothing. Otherwise the
                        // collected notes are assigned, the flags are stored and the notebook is
                        // updated. The last UpdateNotebook argument is true only when the REMOTE
                        // bit is not set.
                        if (flags != NotebookFlags.IMPORTING)
                        {
                            NotebookController.Instance.SetNotebookNotes(_transaction, _importNotebook.Uid, _noteList.ToArray());
                            try
                            {
                                _importNotebook.BeginEdit();
                                _importNotebook.NotebookFlags = flags;
                            }
                            finally { _importNotebook.EndEdit(); }
                            NotebookController.Instance.UpdateNotebook(_transaction, _importNotebook, (flags & NotebookFlags.REMOTE) != NotebookFlags.REMOTE);

                            bool result = _transaction.Commit();
                            // The notebook lists are changed only after a successful commit. The
                            // notebook is reloaded from storage and added to the items of
                            // Notebooks[0].
                            if (result)
                            {
                                NotebookController.Instance.ImportingNotebooks.Remove(_importNotebook);

                                Notebook notebook = NotebookController.Instance.LoadNotebook(_importNotebook.Uid);
                                NotebookController.Instance.Notebooks[0].Items.BaseAdd(notebook);
                                if(NotebookController.Instance.Notebooks.Count > 1)
                                {
                                    NotebookController.Instance.Notebooks[0].Items.Sort(new Evernote.UI.Utils.Comparer());
                                    // Inserts into the flat Notebooks list one past the notebook's
                                    // sorted position among the items. For example, sorted items
                                    // [A, New, C] give IndexOf 1, so it is inserted at index 2.
                                    int notebookIndex = NotebookController.Instance.Notebooks[0].Items.IndexOf(notebook) + 1;
                                    NotebookController.Instance.Notebooks.Insert(notebookIndex, notebook);
                                    Notebook allNotes = Notebook.FindNotebookByUid(NotebookController.Instance.Notebooks, (int)SpecialViewEnum.ALL_NOTES);

                                    if(allNotes != null)
                                    {
                                        // The new notebook's notes are placed ahead of the
                                        // existing ALL_NOTES notes; for example, [7, 8] and [1, 2]
                                        // become [7, 8, 1, 2].
                                        List<int> notes = new List<int>(notebook.Notes);
                                        notes.AddRange(allNotes.Notes);
                                        allNotes.Notes = notes.ToArray();
                                    }

                                    // The visible note list is reloaded only when the ALL_NOTES
                                    // view is currently selected.
                                    if(NotebookController.Instance.SelectedNotebook != null && NotebookController.Instance.SelectedNotebook.Uid == (int)SpecialViewEnum.ALL_NOTES)
                                    {
                                        QueryDefinition.Instance.ReloadNotes();
                                    }

                                }
                                var taglistController = ExistingControllers.Instance.GetController<TaglistController>();
                                if (taglistController != null)
                                {
                                    taglistController.RefreshView(false);
                                }
                                
                                
                            }
                            

                        }
                    }
                    finally
                    {
                        NotebookController.Instance.ImportingNotebooks.Remove(_importNotebook);
                        _importNotebook = null;
                        // Refreshes the notebook list controller only when the list holds exactly
                        // MAX_DEFINED_VIEW_UID + 1 entries.
                        if (NotebookController.Instance.Notebooks.Count == (int)SpecialViewEnum.MAX_DEFINED_VIEW_UID + 1)
                        {
                            var controller = ExistingControllers.Instance.GetController<NotebookListController>();
                            if (controller != null)
                            {
                                controller.RefershNotebooks();
                            }
                        }
                    }
                }
                _noteList.Clear();
                _noteTag = null;
                Application.Current.MainWindow.Activate();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }

        }

        /// <summary>
        /// Raised by _import when the import begins: it registers the import, creates the target
        /// notebook and opens the transaction that later pages write into.
        /// </summary>
        private void import_Started()
        {
            try
            {
                // Resets a negative counter to zero before counting this import, and clears the
                // finished flag so that the end handlers decrement it once.
                if(ApplicationController.Instance.ImportCount < 0)
                {
                    ApplicationController.Instance.ImportCount = 0;
                }
                _isImportFinished = false;
                
                ApplicationController.Instance.ImportCount += 1;
                _noteList.Clear();
                _importedTags.Clear();
                // If notebook creation returns null, no transaction is created, and every later
                // NewPage call is ignored.
                _importNotebook = NotebookController.Instance.CreateLocalNotebook(_control, _notebookName);
                if (_importNotebook != null)
                {
                    NotebookController.Instance.ImportingNotebooks.Add(_importNotebook);

                    // Starts with an empty note array; the real note list is assigned during
                    // finalization from _noteList.
                    _importNotebook.Notes = new int[] { };
                    _transaction = Facade.TransactionManager.CreateTransaction();
                }
                _control.Hide();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }

        }

        /// <summary>
        /// Replaces the section tree with the sections of the newly selected notebook, using the
        /// combo's SelectedValue as the notebook id.
        /// </summary>
        void cmbNotebook_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ((ImportOneNoteControl)_control.Dialog.ControlGrid.Children[0]).treeSections.ItemsSource = GetSectionsByNoteBookID(((ComboBox)sender).SelectedValue);
                ((ImportOneNoteControl)_control.Dialog.ControlGrid.Children[0]).treeSections.Focus();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void control_Closed(object sender, EventArgs e)
        {
            _import.Dispose();
        }

        /// <summary>
        /// Returns a tree of Sections for one notebook id. The result is never null: it is empty
        /// when no XML is returned or when an error occurs.
        /// </summary>
        public IList GetSectionsByNoteBookID(object noteBookID)
        {
            
            IList parent = new List<Sections>();
            try
            {
                System.Xml.XmlNode node = _import.GetSectionsXmlByNoteBookID(noteBookID);
                if (node != null)
                {
                    
                    GetSections(node, parent);



                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return parent;
        }

        /// <summary>
        /// Walks the child XML nodes recursively. "one:Section" becomes a leaf, and
        /// "one:SectionGroup" becomes a node whose children are filled before Initialize is called.
        /// Other nodes are ignored, and an exception ends the walk at this level but keeps the
        /// entries already added.
        /// </summary>
        private static void GetSections(System.Xml.XmlNode rootNode, IList parent)
        {
            try
            {
                foreach (System.Xml.XmlNode node in rootNode.ChildNodes)
                {

                    if (node.Name.Equals("one:Section"))
                    {
                        parent.Add(new Sections(node.Attributes["ID"].Value, node.Attributes["name"].Value));

                    }
                    else if (node.Name.Equals("one:SectionGroup"))
                    {
                        Sections section = new Sections(node.Attributes["ID"].Value, node.Attributes["name"].Value);
                        GetSections(node, section.Children);
                        section.Initialize();
                        parent.Add(section);
                    }

                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }

        }

        /// <summary>
        /// Depth-first walk that adds one Section per checked leaf. A node with children is always
        /// descended into, whatever its own check state. Leaves whose IsChecked is false or null
        /// are skipped, and the notebook combo text is attached to each section.
        /// </summary>
        private void OneNoteImport(IEnumerable enumerable, ref IList list)
        {
            try
            {
                foreach (Sections item in enumerable)
                {

                    if (item.Children.Count > 0)
                    {
                        OneNoteImport(item.Children, ref list);
                    }
                    else if (item.IsChecked == true)
                    {
                        list.Add(new Evernote.Core.ImportExport.Section(item.ID, item.Name, ((ImportOneNoteControl)_control.Dialog.ControlGrid.Children[0]).cmbNotebook.Text));

                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Creates the OneNote import dialog, or reports that OneNote is not installed
        /// </summary>
        public static ImportOneNoteDialogController CreateDialog(Window owner)
        {
            // When the prerequisite check fails, a small OK message box is shown modally, and the
            // caller receives null.
            if (!Evernote.Core.ImportExport.OneNoteImport.CheckOneNoteInstalled())
            {
                
                MessageBoxController messageBox = MessageBoxController.CreateMessageBoxSmall(
                    owner,
                    Resources.ImportOneNoteDialogController_MessageDontInstallOneNote,
                    MessageBoxButton.OK);
                messageBox.ShowDialog();
                return null;

            }
            else
            {
                return new ImportOneNoteDialog() { Owner = owner }.Controller;
            }

        }

        /// <summary>
        /// Shows the dialog through the control's ShowCustomDialog and returns its nullable result.
        /// </summary>
        public bool? ShowDialog()
        {
            return _control.ShowCustomDialog();
        }
    }
}
