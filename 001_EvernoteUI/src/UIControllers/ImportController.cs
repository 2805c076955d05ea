/*
 * Imports a chosen file into a newly created local notebook, showing progress through an
 * export/import progress dialog and then either finalizing the notebook or removing what was
 * imported. Import picks the file (or asks for one), creates the notebook, lists it as importing,
 * subscribes to the progress controller's finish, cancel and exception events and starts the
 * import. When processing finishes, accounts not flagged premium get every imported resource
 * checked against storage rules; a failing resource raises a notification task whose answer
 * decides whether only the offending notes or the whole import is deleted. Otherwise the notebook
 * is finalized and placed in the notebook list. The parent window, import notebook and the
 * premium, cancel and finished flags are fields shared by all these callbacks.
 */
using Evernote.Common;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.Core.Exceptions;
using Evernote.Core.Helpers;
using Evernote.Core.Managers;
using Evernote.Core.NativeObjects;
using Evernote.Core.TaskProcessorCore;
using Evernote.UI;
using Evernote.UI.Controllers;
using Evernote.UI.Dialogs;
using Evernote.UI.Entities;
using Evernote.UI.Properties;
using Evernote.UI.Tasks.UI;
using Evernote.UI.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WpfControls = System.Windows.Controls;
using WPFWindow = System.Windows.Window;
using System.Collections;
using Evernote.UI.UIControllers;
using System.IO;
using System.Windows.Forms;

namespace Evernote.UI.UIControllers
{
    public class ImportController
    {
        #region Public methods 

        /// <summary>
        /// Owner window for the dialogs; OnInvokeException sets it to null.
        /// </summary>
        private WPFWindow _parent;
        /// <summary>
        /// Notebook receiving the import; each path that finalizes or removes it also sets this
        /// field back to null.
        /// </summary>
        private Notebook _importNotebook;
        /// <summary>
        /// Set asynchronously from account usage data; until that task reports, it keeps its
        /// earlier value (false on a new instance).
        /// </summary>
        private bool _isPremiumAccount;
        /// <summary>
        /// Set by the progress controller's Cancel event and read in Import's finally to delete the
        /// notebook.
        /// </summary>
        private bool _isCancel;
        /// <summary>
        /// Guards the ImportCount decrement, so that Import's finally and
        /// controller_ProcessingFinish between them lower the count once.
        /// </summary>
        private bool _isImportFinished;

        /// <summary>
        /// Passes no file name, so the user is always prompted, and uses the parent window of the
        /// focused or integrated note view controller.
        /// </summary>
        public void Import()
        {
            Import(null, NoteViewController.GetFocusedOrIntegratedController.GetParentWindow());
        }

        public void Import(string fileName, WPFWindow parent)
        {
            ExportProgressDialogController exportController = null;
            try
            {
                _parent = parent;
                _isCancel = false;
                // A negative count is clamped to zero before the increment, so -1 becomes 0 and
                // then 1.
                if (ApplicationController.Instance.ImportCount < 0)
                {
                    ApplicationController.Instance.ImportCount = 0;
                }

                _isImportFinished = false;
                ApplicationController.Instance.ImportCount++;

                AccountDetailsManager accountDetailManager = ApplicationController.Instance.Facade.AccountDetailsManager;
                // Only queues the usage query; the premium flag is updated later, when the task
                // completes.
                LoadAccountUsageData(accountDetailManager);

                DialogResult result = DialogResult.Cancel;
                // A non-empty path to an existing file skips the dialog; otherwise result stays
                // Cancel unless the user confirms a file.
                bool isValidFile = !string.IsNullOrEmpty(fileName) && File.Exists(fileName);
                if (!isValidFile)
                {
                    using (OpenFileDialog openFileDialog = new OpenFileDialog())
                    {
                        openFileDialog.FileName = Resources.Application_Title;
                        openFileDialog.Filter = Resources.ImportController_Filter;
                        openFileDialog.FilterIndex = 0;
                        using (OnlyActiveWindowHelper.GetHelper(_parent, true))
                        {
                            result = openFileDialog.ShowDialog(BaseController.GetIWin32Window(_parent));
                            fileName = openFileDialog.FileName;
                        }
                    }
                }

                // The progress dialog is created before the file check, so on cancel the else
                // branch finishes it at once.
                exportController = (ExportProgressDialogController)ProgressDialogController.CreateProgressDialog(_parent, ProgressDialogType.Export);
                if (result == DialogResult.OK || isValidFile)
                {
                    string notebookName = Resources.ImportController_NotebookName;
                    notebookName = NotebookController.Instance.AdjustNotebookName(notebookName);

                    _importNotebook = NotebookController.Instance.CreateLocalNotebook(_parent, notebookName);
                    // If CreateLocalNotebook returns null, no import starts and the dialog is not
                    // finished here.
                    if (_importNotebook != null)
                    {
                        // The notebook stays in ImportingNotebooks until finalization, removal or
                        // error handling takes it out.
                        NotebookController.Instance.ImportingNotebooks.Add(_importNotebook);

                        // Handlers are attached before StartImport so that events raised during
                        // the import reach this instance.
                        exportController.InvokeException += controller_InvokeException;
                        exportController.Cancel += controller_Cancel;
                        exportController.ProcessingFinish += controller_ProcessingFinish;

                        exportController.SetManager(ApplicationController.Instance.Facade.ExportImportManager);
                        exportController.StartImport(fileName, _importNotebook.Uid);
                    }
                }
                else
                {
                    exportController.Finish();
                }
            }
            catch (Exception ex)
            {
                // On failure the dialog is detached and finished, then OnInvokeException shows any
                // import message and deletes the partial notebook and notes.
                Logger.Instance.Error(ex);
                if (exportController != null)
                {
                    exportController.InvokeException -= controller_InvokeException;
                    exportController.Cancel -= controller_Cancel;
                    exportController.ProcessingFinish -= controller_ProcessingFinish;
                    exportController.Finish();
                }

                OnInvokeException(ex);
            }
            finally
            {
                // Runs on every exit, whether the import was started, skipped or failed.
                if (exportController != null)
                {
                    exportController.InvokeException -= controller_InvokeException;
                    exportController.Cancel -= controller_Cancel;
                    exportController.ProcessingFinish -= controller_ProcessingFinish;
                }

                // A cancel reported during the import discards the newly created notebook.
                if (_isCancel && _importNotebook != null)
                {
                    NotebookController.Instance.DeleteNotebook(_importNotebook);
                }

                // If controller_ProcessingFinish already ran, the flag is true and the count is
                // not lowered a second time.
                if (!_isImportFinished)
                {
                    ApplicationController.Instance.ImportCount--;
                    _isImportFinished = true;
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Handles the end of processing: lowers ImportCount once, detaches from the dialog's
        /// controller, then decides between the storage check and finalization.
        /// </summary>
        private void controller_ProcessingFinish(ProgressDialog obj)
        {
            try
            {
                if (!_isImportFinished)
                {
                    ApplicationController.Instance.ImportCount--;
                    _isImportFinished = true;
                }

                obj.Controller.InvokeException -= controller_InvokeException;
                obj.Controller.Cancel -= controller_Cancel;
                obj.Controller.ProcessingFinish -= controller_ProcessingFinish;

                // For accounts not flagged premium, each resource of each imported note is loaded
                // with hash, loaded state and MIME data and tested; the first one that
                // AllowStoreResource rejects queues a notification task and returns, leaving
                // cleanup to attachmentsTask_Closing.
                if (!_isPremiumAccount)
                {
                    int[] notes = ApplicationController.Instance.Facade.NoteManager.GetNoteBookNotes(_importNotebook.Uid);
                    foreach (int noteId in notes)
                    {
                        int[] resources = ApplicationController.Instance.Facade.ResourceManager.GetNoteResourceItems(noteId);
                        foreach (int resourceId in resources)
                        {
                            Resource resource = ApplicationController.Instance.Facade.ResourceManager.LoadResource(resourceId, ResourceLoad.Hash | ResourceLoad.Loaded | ResourceLoad.MimeData);
                            if (!ApplicationController.Instance.Facade.AccountDetailsManager.AllowStoreResource(resource))
                            {
                                NotifyWrongAttachmentsTask attachmentsTask = new NotifyWrongAttachmentsTask() { IsAsync = true, IsImport = true };
                                attachmentsTask.Closed += attachmentsTask_Closing;
                                TaskProcessorController.Instance.PushTask(attachmentsTask);
                                return;
                            }
                        }
                    }
                }

                // Reached when the account is premium or every resource passed the check.
                FinalizeImportedNotebook();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// The result handler is attached only for the duration of the call; afterwards it is
        /// detached and _importNotebook is cleared, so Instance_ResultFinalizeImportedNotebook acts
        /// only on a result raised while FinalizeImportedNotebook is still running.
        /// </summary>
        private void FinalizeImportedNotebook()
        {
            try
            {
                NotebookController.Instance.ResultFinalizeImportedNotebook += Instance_ResultFinalizeImportedNotebook;
                NotebookController.Instance.FinalizeImportedNotebook(_importNotebook.Uid, _parent);
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            finally
            {
                NotebookController.Instance.ResultFinalizeImportedNotebook -= Instance_ResultFinalizeImportedNotebook;
                NotebookController.Instance.ImportingNotebooks.Remove(_importNotebook);
                _importNotebook = null;
            }
        }

        /// <summary>
        /// Applies the finalize result to the import notebook when the uid matches. Missing flags
        /// leave the notebook untouched; otherwise the flags are written inside a BeginEdit/EndEdit
        /// pair, the notebook is updated and reloaded, added to the items of entry 0 and, when the
        /// list has more than one entry, inserted into the list after re-sorting.
        /// </summary>
        private void Instance_ResultFinalizeImportedNotebook(int uid, NotebookFlags flags)
        {
            try
            {
                if (_importNotebook != null && _importNotebook.Uid == uid)
                {
                    try
                    {
                        NotebookController.Instance.ResultFinalizeImportedNotebook -= Instance_ResultFinalizeImportedNotebook;
                        if (flags != NotebookFlags.Missing)
                        {
                            try
                            {
                                _importNotebook.BeginEdit();
                                _importNotebook.NotebookFlags = flags;
                            }
                            finally
                            {
                                _importNotebook.EndEdit();
                            }
                            // The second argument is true unless the returned flags include
                            // Starred.
                            NotebookController.Instance.UpdateNotebook(_importNotebook, (flags & NotebookFlags.Starred) != NotebookFlags.Starred);

                            Notebook notebook = NotebookController.Instance.LoadNotebook(_importNotebook.Uid);
                            NotebookController.Instance.ImportingNotebooks.Remove(_importNotebook);
                            // The reloaded instance, not _importNotebook, is what goes into the
                            // lists.
                            NotebookController.Instance.Notebooks[0].Items.BaseAdd(notebook);

                            if (NotebookController.Instance.Notebooks.Count > 1)
                            {
                                NotebookController.Instance.Notebooks[0].Items.Sort(new UI.Utils.Comparer());
                                // The list index is one past the sorted item index; for example,
                                // an item sorted to position 2 is inserted at list index 3.
                                int index = NotebookController.Instance.Notebooks[0].Items.IndexOf(notebook) + 1;
                                NotebookController.Instance.Notebooks.Insert(index, notebook);

                                Notebook allNotebooks = Notebook.FindNotebookByUid(NotebookController.Instance.Notebooks, 0);
                                if (allNotebooks != null)
                                {
                                    // The new notebook's notes are placed ahead of the existing
                                    // notes of the notebook with uid 0.
                                    List<int> list = notebook.Notes.ToList();
                                    list.AddRange(allNotebooks.Notes);
                                    allNotebooks.Notes = list.ToArray();
                                }
                                

                                // The note query is reloaded only when the notebook with uid 0 is
                                // selected, so its listing picks up the added notes.
                                if (NotebookController.Instance.SelectedNotebook != null && NotebookController.Instance.SelectedNotebook.Uid == 0)
                                {
                                    QueryDefinition.Instance.ReloadNotes();
                                }
                            }

                            TaglistController taglistController = ExistingControllers.Instance.GetController<TaglistController>();
                            if (taglistController != null)
                            {
                                taglistController.RefreshView(false);
                            }
                        }
                    }
                    finally
                    {
                        // Cleanup runs even if updating the lists throws, so the notebook never
                        // stays marked as importing.
                        NotebookController.Instance.ImportingNotebooks.Remove(_importNotebook);
                        _importNotebook = null;

                        // The notebook list view is refreshed only when the list holds exactly
                        // five entries.
                        if (NotebookController.Instance.Notebooks.Count == 5)
                        {
                            NotebookListController notebookList = ExistingControllers.Instance.GetController<NotebookListController>();
                            if (notebookList != null)
                            { 
                                notebookList.RefershNotebooks();
                            }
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
        /// Handles the answer to the attachment notification. With No, only notes holding at least
        /// one rejected resource are deleted and the notebook is kept; any other answer, or No with
        /// no such notes found, deletes every imported note and the notebook.
        /// </summary>
        private void attachmentsTask_Closing(NotifyWrongAttachmentsTask sender, MessageBoxResult result)
        {
            try
            {
                if (sender != null)
                    sender.Closed -= attachmentsTask_Closing;

                int[] notes = ApplicationController.Instance.Facade.NoteManager.GetNoteBookNotes(_importNotebook.Uid);
                bool removeImportedNotebook = true;

                if (result == MessageBoxResult.No)
                {
                    List<int> oversizeNotes = new List<int>();
                    foreach (int noteId in notes)
                    {
                        bool isWrongSize = false;
                        int[] resources = ApplicationController.Instance.Facade.ResourceManager.GetNoteResourceItems(noteId);
                        foreach (int resourceId in resources)
                        {
                            Resource resource = ApplicationController.Instance.Facade.ResourceManager.LoadResource(resourceId, ResourceLoad.Hash | ResourceLoad.Loaded | ResourceLoad.MimeData);
                            if (!ApplicationController.Instance.Facade.AccountDetailsManager.AllowStoreResource(resource))
                            {
                                isWrongSize = true;
                                break;
                            }
                        }

                        if (isWrongSize)
                            oversizeNotes.Add(noteId);
                    }

                    // Example: ten imported notes, two with a rejected resource, answer No: those
                    // two are deleted and the notebook with the other eight is finalized by
                    // RemoveImportData.
                    if (oversizeNotes.Count > 0)
                    {
                        removeImportedNotebook = false;
                        notes = oversizeNotes.ToArray();
                    }
                }

                RemoveImportData(_importNotebook.Uid, notes, removeImportedNotebook);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            finally
            {
                // Clears the import state even if the lookup or deletion failed.
                NotebookController.Instance.ImportingNotebooks.Remove(_importNotebook);
                _importNotebook = null;
            }
        }

        /// <summary>
        /// Only records the cancel; Import's finally deletes the notebook.
        /// </summary>
        private void controller_Cancel()
        {
            _isCancel = true;
        }

        /// <summary>
        /// Detaches from the failing dialog's controller, closes the dialog and hands the exception
        /// to OnInvokeException.
        /// </summary>
        private void controller_InvokeException(ProgressDialog arg1, Exception arg2)
        {
            if (arg1 != null)
            {
                if (arg1.Controller != null)
                {
                    arg1.Controller.InvokeException -= controller_InvokeException;
                }
                arg1.Close();
            }

            OnInvokeException(arg2);
        }

        /// <summary>
        /// Only ExportImportException shows a message: the limit-reached text for
        /// EDAM_LIMIT_REACHED and the general error text for any other code. The finally block runs
        /// for every exception, lowering ImportCount, clearing the parent and deleting the import
        /// notebook together with all of its notes.
        /// </summary>
        private void OnInvokeException(Exception exception)
        {
            try
            {
                ExportImportException importException = exception as ExportImportException;
                if (importException != null)
                {
                    string text = (importException.ErrorCode == ErrorCodes.EDAM_LIMIT_REACHED) ? Resources.Import_LimitReachedMsg : Resources.Import_GeneralErrorMsg;
                    MessageBoxController msgBox = MessageBoxController.CreateMessageBox(_parent, text, MessageBoxButton.OK);
                    msgBox.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            finally
            {
                ApplicationController.Instance.ImportCount--;
                _parent = null;
                NotebookController.Instance.ImportingNotebooks.Remove(_importNotebook);
                if (_importNotebook != null)
                {
                    int[] notes = ApplicationController.Instance.Facade.NotebookManager.GetNotebooksNotes(_importNotebook.Uid);
                    RemoveImportData(_importNotebook.Uid, notes, true);
                }
                _importNotebook = null;
            }
        }

        /// <summary>
        /// Deletes the given notes and, if requested, the notebook in one transaction. The tags
        /// that only these notes carry, which the import created, are deleted first.
        /// </summary>
        private void RemoveImportData(int uid, int[] notes, bool removeNotebook)
        {
            try
            {
                using (Transaction tran = ApplicationController.Instance.Facade.TransactionManager.CreateTransaction())
                {
                    // A HashSet gathers each tag once even when several of the given notes carry
                    // it.
                    var tags = new HashSet<int>();
                    foreach (int noteId in notes)
                    {
                        int[] noteTags;
                        ApplicationController.Instance.Facade.CurrentENBase.GetNoteTags(noteId, out noteTags);
                        tags.UnionWith(noteTags);
                    }
                    // For example, if tag 7 is on notes 1 and 2 and both are being removed, it is
                    // deleted; if it is also on note 3 outside the list, it stays.
                    foreach (int tag in tags.Where(t => ApplicationController.Instance.Facade.TagManager.GetNotesTag(t).All(notes.Contains)))
                    {
                        ApplicationController.Instance.Facade.TagManager.DeleteTag(tran, tag);
                    }

                    // An empty note list skips the note deletion; the tag step and notebook step
                    // still run.
                    if (notes.Length > 0)
                    {
                        ApplicationController.Instance.Facade.NoteManager.DeleteNotes(tran, notes);
                    }

                    if (removeNotebook)
                    {
                        ApplicationController.Instance.Facade.NotebookManager.DeleteNotebook(uid, tran);
                    }

                    // All deletions are committed together in this one transaction.
                    tran.Commit();
                }

                // A kept notebook still holds the remaining notes, so it is finalized, which also
                // clears _importNotebook.
                if (!removeNotebook)
                {
                    FinalizeImportedNotebook();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void LoadAccountUsageData(AccountDetailsManager accountManager)
        {
            try
            {
                // Completion is marshalled to the default thread, and the handler then invokes
                // onto the parent window's dispatcher.
                AccountDetailsManager.AccountUsageDataTask task = new AccountDetailsManager.AccountUsageDataTask(accountManager);
                task.MarshalCompletedToDefaultThread = true;
                task.ExecuteCompleted += getAccountUsageTask_ExecuteCompleted;
                TaskProcessorController.Instance.PushTask(task);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void getAccountUsageTask_ExecuteCompleted(Task arg1, TaskFinishEventArgs arg2)
        {
            try
            {
                AccountUsageData accountUsageData = arg1.Result as AccountUsageData;
                if (accountUsageData != null)
                {
                    // A result that is not AccountUsageData leaves the premium flag unchanged.
                    _parent.Dispatcher.Invoke(new Action<AccountUsageData>(PopulateUIWithAccountUsageData), accountUsageData);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void PopulateUIWithAccountUsageData(AccountUsageData obj)
        {
            try
            {
                // Premium and every privilege level ordered above it in the enum count as premium.
                _isPremiumAccount = obj.AccountType >= UserPrivilegeLevel.Premium;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        #endregion
    }
}
