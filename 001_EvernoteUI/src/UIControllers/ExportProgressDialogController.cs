/*
 * Drives a progress dialog through one of three jobs: a file export or import run by
 * ExportImportManager, or a OneNote section import run by OneNoteImport. A caller first attaches
 * the matching manager with SetManager, then calls one Start method, which records the job
 * arguments and shows the dialog. The first visibility change of the dialog then hands the actual
 * work to BeginInvoke. Manager events feed UpdateInfo, which sets the progress value and a title
 * chosen by _processType. Finish, reached from the managers' finish events, unhooks the
 * export/import manager and closes the dialog through the base class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using Evernote.Common.Logging;
using Evernote.Core.ImportExport;
using Evernote.Core.Managers;
using Evernote.Core.NativeObjects;
using Evernote.UI.Dialogs;
using Evernote.UI.Properties;
using Page = Evernote.Core.ImportExport.Page;

namespace Evernote.UI.UIControllers
{
    public class ExportProgressDialogController : ProgressDialogController
    {
        #region Fields

        /// <summary>
        /// Holds Import, the first enum member, until a Start method sets it, so UpdateInfo called
        /// before any Start shows the import title.
        /// </summary>
        ProcessType _processType;
        ExportImportManager _manager;
        OneNoteImport _oneNoteImportManager;        
        /// <summary>
        /// Set only by StartExport from the uid count; it scales the running note count shown in
        /// the export title.
        /// </summary>
        int _notesCount;
        string _name;
        bool _tags;
        int[] _uids;
        int? _uid;
        IList<Section> _sections;
        Point _startPos;

	    #endregion

        public ExportProgressDialogController(ProgressDialog control)
            : base(control)
        {
        }

        #region Methods

        /// <summary>
        /// Import and export events go to the same three handlers, so one dialog serves either
        /// direction; DetachManager removes exactly these six subscriptions.
        /// </summary>
        public void SetManager(ExportImportManager manager)
        {
            _manager = manager;
            manager.ExportStarted += ExportStarted;
            manager.ExportFinished += ExportFinished;
            manager.ExportProgress += ExportProgress;
            manager.ImportStarted += ExportStarted;
            manager.ImportFinished += ExportFinished;
            manager.ImportProgress += ExportProgress;
        }

        public void SetManager(OneNoteImport manager)
        {
            _oneNoteImportManager = manager;
            _oneNoteImportManager.Started += _oneNoteImportManager_Started;
            _oneNoteImportManager.NewPage += _oneNoteImportManager_NewPage;
            _oneNoteImportManager.Finished += _oneNoteImportManager_Finished;
        }

        void _oneNoteImportManager_Finished()
        {
            try
            {
                Finish();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                OnInvokeException(ex);
            }
        }

        void _oneNoteImportManager_NewPage(Page arg1, double arg2)
        {
            try
            {
                // The page title becomes the name shown in the title, and the fractional progress
                // is truncated, so 37.9 percent shows as 37.
                _name = arg1.Title;
                UpdateInfo((int)arg2);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                OnInvokeException(ex);
            }
        }

        void _oneNoteImportManager_Started()
        {
            try
            {
                // Replaces the name that StartOneNoteImport stored with the notebook-creation text
                // before the first title update at zero percent.
                _name = Resources.OneNoteImport_CreateNotebookFormat(_name);
                UpdateInfo(0);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                OnInvokeException(ex);
            }
        }

        void ExportProgress(int percentDone, ref bool cancel)
        {
            try
            {
                // Passes the user's cancel back through the ref flag on every tick; IsCanceled is
                // set by the base class when the dialog closes before the bar reaches 100.
                cancel = IsCanceled;
                UpdateInfo(percentDone);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                OnInvokeException(ex);
            }
        }

        private void UpdateInfo(int percentDone)
        {
            try
            {
                string info;
                if (_processType == ProcessType.Export)
                {
                    // Notes done are the count scaled by the percentage and truncated: 40 notes at
                    // 25 percent gives (40 / 100.0) * 25 = 10, and 7 notes at 50 percent gives
                    // 3.5, shown as 3.
                    info =
                        Resources.ExportController_ExportInformationFormat((int)((_notesCount / 100.0) * percentDone),
                                                                            _notesCount);
                }
                else if (_processType == ProcessType.Import)
                {
                    info = Resources.ProgressDialog_ImportingNote;
                }
                else
                {
                    info = Resources.OneNoteImport_CreateNoteFormat(_name);
                }
                UpdateProgress(percentDone);
                UpdateStatus(info);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                OnInvokeException(ex);
            }
        }

        private void ExportFinished(int percentdone)
        {
            try
            {
                Finish();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                OnInvokeException(ex);
            }
        }

        private void ExportStarted(int percentDone)
        {
            UpdateInfo(percentDone);
        }

        /// <summary>
        /// Also reached without an export, when the save dialog is cancelled after SetManager.
        /// </summary>
        public override void Finish()
        {
            // Manager events are removed first so no late progress or finish event reaches a
            // dialog that is closing.
            DetachManager();
            base.Finish();
        }

        private void DetachManager()
        {
            // Only the export/import manager is unhooked; with none set, as in a OneNote import,
            // this returns at once.
            if (_manager == null)
                return;
            _manager.ExportStarted -= ExportStarted;
            _manager.ExportFinished -= ExportFinished;
            _manager.ExportProgress -= ExportProgress;
            _manager.ImportStarted -= ExportStarted;
            _manager.ImportFinished -= ExportFinished;
            _manager.ImportProgress -= ExportProgress;
        }

        public void StartOneNoteImport(IList sections, string name)
        {
            _processType = ProcessType.OneNoteImport;
            // The list must really be an IList<Section>; any other list makes this cast throw
            // before the dialog is shown.
            _sections = (IList<Section>)sections;
            _name = name;
            Control.IsVisibleChanged += Control_IsVisibleChanged;
            Control.ShowCustomDialog();
        }

        public void StartExport(string name, bool tags, int[] uids)
        {
            _processType = ProcessType.Export;
            _name = name;
            _tags = tags;
            _uids = uids;
            // A null uids array throws here, before the dialog appears.
            _notesCount = uids.Length;
            // The handler is attached before the dialog is shown, so the dialog's first visibility
            // change starts the job.
            Control.IsVisibleChanged += Control_IsVisibleChanged;
            Control.ShowCustomDialog();
        }

        public void StartImport(string name, int? uid)
        {
            _processType = ProcessType.Import;
            _name = name;
            _uid = uid;
            Control.IsVisibleChanged += Control_IsVisibleChanged;
            Control.ShowCustomDialog();
        }

        void Control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _startPos = new Point(Control.Left, Control.Top);
            // Removed at once so that hiding or re-showing the dialog does not start the job a
            // second time.
            Control.IsVisibleChanged -= Control_IsVisibleChanged;
            if (_processType == ProcessType.Export)
            {
                RetAction<bool, string, bool, int[]> act = Export;
                BeginInvoke(act, _name, _tags, _uids);
            }
            else if (_processType == ProcessType.Import)
            {
                Action<string, int?> act = Import;
                BeginInvoke(act, _name, _uid);
            }
            else if (_processType == ProcessType.OneNoteImport)
            {
                Action<IList<Section>> act = ImportOneNote;
                BeginInvoke(act, _sections);
            }
        }

        private void ImportOneNote(IList<Section> sections)
        {
            try
            {
                _oneNoteImportManager.ImportSections(sections);
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(ex);
                OnInvokeException(ex);
            }
        }

        private void Import(string filePath, int? uid)
        {
            try
            {
                _manager.Import(filePath, uid);
            }
            catch (Exception ex)
            {
                // Unhooking before reporting keeps later manager events from updating a dialog
                // whose job has already failed.
                DetachManager();
                Logger.Instance.Error(ex);
                OnInvokeException(ex);
            }
        }

        private bool Export(string filePath, bool includeTags, int[] uids)
        {
            try
            {
                return _manager.Export(filePath, includeTags, uids);
            }
            catch (Exception ex)
            {
                DetachManager();
                Logger.Instance.Error(ex);
                OnInvokeException(ex);
            }
            // Reached only when the manager call threw; the failure has already been logged and
            // passed to InvokeException.
            return false;
        }

        #endregion

        /// <summary>
        /// OneNoteImport selects both the OneNote job in the visibility handler and the per-page
        /// title in UpdateInfo.
        /// </summary>
        public enum ProcessType
        {
            Import,
            Export,
            OneNoteImport
        }
    }
}
