/*
 * Notebook operations over the current native base: listing ids, loading NotebookInfo records into
 * Notebook entities, creating local, synchronized and published notebooks, updating, deleting and
 * checking the notebook limit. Mutating methods either use the caller's Transaction without
 * committing, or open their own through TransactionManager and commit before it is disposed.
 * Updates are driven by the entity's NotebookChanges flags, and the single-argument UpdateNotebook
 * clears those flags only after a successful commit. LoadNotebook resets the flags after filling
 * an entity so loaded values do not count as edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evernote.Core.Entities;
using Evernote.Common.Logging;
using Evernote.Core.NativeObjects;

namespace Evernote.Core.Managers
{
    public class NotebookManager : BaseManager
    {
        public NotebookManager(Facade facade) : base(facade)
        {
        }

        #region Public

        public List<int> GetAllNotebooks()
        {
            int[] notebooks;

            CurrentENBase.GetNotebooks(out notebooks);
            // A null id array from the base gives null, not an empty list.
            return notebooks == null ? null : notebooks.ToList();
        }

        public Notebook GetDefaultNotebook()
        {
            return LoadNotebook(CurrentENBase.GetDefaultNotebook());
        }

        /// <summary>
        /// Any failure from the base is logged and returned as Guid.Empty.
        /// </summary>
        public Guid GetGuid(int uid)
        {
            try
            {
                return CurrentENBase.GetItemGuid(uid);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return Guid.Empty;
            }
        }

        public Notebook LoadNotebook(NotebookInfo notebookInfo)
        {
            Notebook notebook = new Notebook(notebookInfo.Uid, notebookInfo.DisplayName, notebookInfo.NotebookFlags); 
            try
            {
                // Property assignments are bracketed by BeginEdit and EndEdit, and the finally
                // block makes sure EndEdit runs even if a setter throws.
                notebook.BeginEdit();
                notebook.IsDefaultNotebook = (notebookInfo.NotebookFlags & NotebookFlags.DefaultNotebook) == NotebookFlags.DefaultNotebook;
                notebook.Notes = notebookInfo.Notes;
                notebook.Url = notebookInfo.PublishingUrl;
                notebook.Description = notebookInfo.Description;
                notebook.IsDefaultNotebook = notebookInfo.IsDefault;
                // Cleared after loading so the assignments above are not treated as pending edits
                // by UpdateNotebook.
                notebook.NotebookChanges = NotebookChanges.None;
            }
            finally
            {
                notebook.EndEdit();
            }
            return notebook;
        }


        public Notebook LoadNotebook(int uid)
        {
            NotebookInfo notebookInfo = CurrentENBase.LoadNotebook(uid);
            return LoadNotebook(notebookInfo);
        }


        public List<Notebook> LoadNotebooks(IEnumerable<int> uids)
        {
            // Null input gives null; an empty or null result from the base gives an empty list.
            if (uids == null)
            {
                return null;
            }
            var notebooks = new List<Notebook>();
            var notebookInfos = Facade.CurrentENBase.LoadNotebooks(uids.ToArray());
            if (notebookInfos != null && notebookInfos.Count > 0)
            {
                foreach (NotebookInfo notebookInfo in notebookInfos)
                {
                    notebooks.Add(LoadNotebook(notebookInfo));
                }                
            }
            return notebooks;
        }

        public List<Notebook> LoadNotebooks()
        {
            return LoadNotebooks(GetAllNotebooks());
        }

        public Notebook CreateNotebook(string name)
        {
            // Passes no transaction to the base.
            int uid = CurrentENBase.CreateNotebook(null, name);
            return LoadNotebook(uid);
        }

        public Notebook CreateLocalNotebook(string name)
        {
            int uid = CurrentENBase.CreateLocalNotebook(name);
            // Builds the entity from the given name and the LocalNotebook flag instead of
            // reloading it from the base.
            return new Notebook(uid, name, NotebookFlags.LocalNotebook);
        }

        /// <summary>
        /// Returns a name no existing notebook uses, appending " [n]" as needed. Candidates are
        /// found with a case-insensitive prefix match, but the clash test compares exact text.
        /// Example: with "Work" and "Work [1]" present, "Work" becomes "Work [1]", which also
        /// exists, so the result is "Work [2]".
        /// </summary>
        public string AdjustNotebookName(string name)
        {
            // Loads every notebook on each call.
            var notebooks = Facade.NotebookManager.LoadNotebooks();

            var lowerName = name.ToLower();
            var names = notebooks.FindAll(
                    notebook => !string.IsNullOrEmpty(notebook.Name) && notebook.Name.ToLower().StartsWith(lowerName))
                .Distinct().Select(n => n.Name).ToList();

            var index = 1;
            var nameWithIndex = name;
            while (names.Contains(nameWithIndex))
            {
                nameWithIndex = name + " [" + index + "]";
                ++index;
            }

            return nameWithIndex;
        }

        public Notebook CreateSynchronizedNotebook(string name)
        {
            int uid = 0;
            // The transaction is committed inside the using block and disposed when it ends; the
            // entity is built from the name and flag rather than reloaded.
            using (Transaction tran = Facade.TransactionManager.CreateTransaction())
            {
                uid = CurrentENBase.CreateNotebook(tran, name);
                CurrentENBase.SetNotebookType(tran, uid, NotebookFlags.SynchronizedNotebook);
                tran.Commit();
            }
            return new Notebook(uid, name, NotebookFlags.SynchronizedNotebook);
        }

        /// <summary>
        /// Uses the caller's transaction and leaves committing to the caller. The default notebook
        /// is set only when asked, and the entity's flag is set to match.
        /// </summary>
        public Notebook CreateNotebook(Transaction transaction, string name, NotebookFlags notebookFlags, bool isDefault)
        {
            int uid = CurrentENBase.CreateNotebook(transaction, name);
            CurrentENBase.SetNotebookType(transaction, uid, notebookFlags);
            if (isDefault)
            {
                CurrentENBase.SetDefaultNotebook(transaction, uid);
            }
            return new Notebook(uid, name, notebookFlags) { IsDefaultNotebook = isDefault };
        }

        public Notebook CreatePublishedNotebook(string name, string uri, string description, NoteSortOrder sortOrder, bool ascending)
        {
            // Creation, type, sorting, optional description and URI are all written in one
            // transaction. The returned entity gets the description and URL only when the commit
            // reports changes and the matching setter returned true. An empty description is never
            // sent, so setDescr stays false.
            int uid = 0;
            bool setDescr = false;
            bool setUri;
            bool hasChanges;
            using (var tran = Facade.TransactionManager.CreateTransaction())
            {
                uid = CurrentENBase.CreateNotebook(tran, name);
                CurrentENBase.SetNotebookType(tran, uid, NotebookFlags.PublishedNotebook);
                CurrentENBase.SetNotebookSorting(tran, uid, sortOrder, ascending);
                if (!string.IsNullOrEmpty(description))
                {
                    setDescr = CurrentENBase.SetNotebookDescription(tran, uid, description);
                }
                setUri = CurrentENBase.SetNotebookPublishingURI(tran, uid, uri);
                hasChanges = tran.Commit();
            }
            var notebook = new Notebook(uid, name, NotebookFlags.PublishedNotebook);
            if (hasChanges)
            {
                if (setDescr)
                {
                    notebook.Description = description;
                }
                if (setUri)
                {
                    notebook.Url = uri;
                }
            }
            return notebook;
        }

        public void SetDefaultNotebook(Transaction tran, Notebook notebook)
        {
            // A null notebook is ignored. The entity is marked default at once, before the caller
            // commits the transaction.
            if (notebook != null)
            {
                CurrentENBase.SetDefaultNotebook(tran, notebook.Uid);
                notebook.IsDefaultNotebook = true;
            }
        }

        public int[] GetNotebooksNotes(int notebookId)
        {
            int[] notesArray;
            CurrentENBase.GetNoteBookNotes(notebookId, out notesArray);
            return notesArray;
        }

        /// <summary>
        /// Opens and commits its own transaction and returns the base's delete result; any
        /// exception is logged and gives false.
        /// </summary>
        public bool DeleteNotebook(int notebook)
        {
            try
            {
                bool retVal = false;
                using (Transaction tran = Facade.TransactionManager.CreateTransaction())
                {
                    retVal = CurrentENBase.DeleteNotebook(tran, notebook);
                    tran.Commit();
                }
                return retVal;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return false;
        }

        /// <summary>
        /// Runs inside the caller's transaction; exceptions are logged and not rethrown.
        /// </summary>
        public void DeleteNotebook(int notebook, Transaction tran)
        {
            try
            {
                CurrentENBase.DeleteNotebook(tran, notebook);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        public int DeleteNotebooks(List<int> notebooks)
        {
            // Passes no transaction, and calling ToArray on a null list throws.
            return CurrentENBase.DeleteNotebooks(null, notebooks.ToArray());
        }

        public bool SetNotebookNotes(Transaction tran, int notebookUid, int[] notes)
        {
            return CurrentENBase.SetNotebookNotes(tran, notebookUid, notes);
        }

        public int GetNotebooksCount()
        {
            return CurrentENBase.GetNotebooksCount();
        }

        public bool UpdateNotebook(Transaction transaction, Notebook notebook)
        {
            // Returns false for a null notebook or transaction, or when nothing is flagged as
            // changed. Otherwise it returns true after calling the setters that match the flags.
            if (notebook == null || transaction == null)
            {
                return false;
            }
            NotebookChanges notebookChanges = notebook.NotebookChanges;
            if (notebookChanges == NotebookChanges.None)
            {
                return false;
            }
            // Sorting, URL and description changes reach the base only for published notebooks;
            // for other notebooks those flags are left as they are.
            bool isPublished = (notebook.NotebookFlags & NotebookFlags.PublishedNotebook) == NotebookFlags.PublishedNotebook;
            if ((notebookChanges & NotebookChanges.Name) == NotebookChanges.Name)
            {
                CurrentENBase.SetDisplayName(transaction, notebook.Uid, notebook.Name);
            }
            if ((notebookChanges & NotebookChanges.Sorting) == NotebookChanges.Sorting)
            {
                if (isPublished)
                {
                    CurrentENBase.SetNotebookSorting(transaction, notebook.Uid, notebook.SortOrder, notebook.IsAscending);
                }
            }
            if ((notebookChanges & NotebookChanges.Url) == NotebookChanges.Url)
            {
                if (isPublished)
                {
                    CurrentENBase.SetNotebookPublishingURI(transaction, notebook.Uid, notebook.Url);
                }
            }
            if ((notebookChanges & NotebookChanges.Description) == NotebookChanges.Description)
            {
                if (isPublished)
                {
                    CurrentENBase.SetNotebookDescription(transaction, notebook.Uid, notebook.Description);
                }
            }
            if ((notebookChanges & NotebookChanges.Type) == NotebookChanges.Type)
            {
                // A type change on a default notebook sets it as default before the new type is
                // written.
                if ((notebook.NotebookFlags & NotebookFlags.DefaultNotebook) == NotebookFlags.DefaultNotebook)
                {
                    CurrentENBase.SetDefaultNotebook(transaction, notebook.Uid);
                }
                CurrentENBase.SetNotebookType(transaction, notebook.Uid, notebook.NotebookFlags);
            }
            return true;
        }

        /// <summary>
        /// Returns true whenever changes were flagged, even if the commit fails. On a failed commit
        /// the flags are kept and the failure is logged, so a later call can write the same changes
        /// again.
        /// </summary>
        public bool UpdateNotebook(Notebook notebook)
        {
            if (notebook == null)
            {
                return false;
            }
            var notebookChanges = notebook.NotebookChanges;
            if (notebookChanges == NotebookChanges.None)
            {
                return false;
            }
            using (var tran = Facade.TransactionManager.CreateTransaction())
            {
                UpdateNotebook(tran, notebook);
                if (tran.Commit())
                {
                    notebook.NotebookChanges = NotebookChanges.None;
                }
                else
                {
                    Logger.Instance.Error("Failed commit transaction. Notebook: " + notebook.ToString());
                }
            }

            return true;
        }

        public bool SetNotebookQuotaHit(Transaction tran, Notebook notebook)
        {
            // Local notebooks are skipped; the result tells whether the quota flag was sent to the
            // base.
            if ((notebook.NotebookFlags & NotebookFlags.LocalNotebook) != NotebookFlags.LocalNotebook)
            {
                CurrentENBase.SetNotebookQuotaHit(tran, notebook.Uid);
                return true;
            }
            return false;
        }

        /// <summary>
        /// With fewer than 100 notebooks in total the answer is true without a per-notebook scan.
        /// Otherwise it counts notebooks whose type code is not 2. Example: 120 notebooks, 30 of
        /// them type 2, gives 90, which is below 100, so true.
        /// </summary>
        public bool CanCreateNonLocalNotebook()
        {
            int count = GetNotebooksCount();
            if (count < 100)
            {
                return true;
            }
            int[] notebooks;
            CurrentENBase.GetNotebooks(out notebooks);
            int nonLocalCount = 0;
            foreach (int notebook in notebooks)
            {
                if (CurrentENBase.GetNotebookType(notebook) != 2)
                {
                    nonLocalCount++;
                }
            }
            return nonLocalCount < 100;
        }
	#endregion Public

    }
}
