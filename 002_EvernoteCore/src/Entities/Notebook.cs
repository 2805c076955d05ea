using System;
using System.Collections.Generic;

namespace Evernote.Core.Entities
{
    /// <summary>
    /// A notebook and the ids of its notes; NotebookChanges records which parts changed since the
    /// last save, as TagChanges does for a tag.
    /// </summary>
    public class Notebook : BindableObject, IUidProvider
    {
        private string _name;
        private NotebookFlags _notebookFlags;
        private bool _isDefaultNotebook;
        private int[] _notes = new int[0]; // a new notebook has no notes
        private string _url;
        private string _description;

        /// <summary>
        /// Raised when a saved notebook (positive Uid) changes outside an edit.
        /// </summary>
        public static event Action<Notebook> UpdateNotebook;

        public Notebook(int uid, string name, NotebookFlags flags)
        {
            Uid = uid;
            _name = name;
            _notebookFlags = flags;
            _isDefaultNotebook = (flags & NotebookFlags.DefaultNotebook) == NotebookFlags.DefaultNotebook;
            NotebookChanges = NotebookChanges.None;
            Items = new NotebookListSource { Parent = this };
        }

        /// <summary>
        /// The notebooks listed under this one in the notebook tree.
        /// </summary>
        public NotebookListSource Items { get; private set; }

        /// <summary>
        /// The entry this notebook is listed under, when that is not the tree's top level.
        /// </summary>
        public Notebook Parent { get; set; }

        public bool IsLocal
        {
            get { return (_notebookFlags & NotebookFlags.NotebookTypeMask) == NotebookFlags.LocalNotebook; }
        }

        /// <summary>
        /// Copies the name, flags, default mark, notes, address and description into the
        /// destination while it is in edit mode, then clears its changes.
        /// </summary>
        public void Copy(Notebook destination)
        {
            if (destination == null)
                return;
            try
            {
                destination.BeginEdit();
                destination.Name = Name;
                destination.NotebookFlags = NotebookFlags;
                destination.IsDefaultNotebook = IsDefaultNotebook;
                destination.Notes = Notes;
                destination.Url = Url;
                destination.Description = Description;
                destination.NotebookChanges = NotebookChanges.None;
            }
            finally
            {
                destination.EndEdit();
            }
        }

        /// <summary>
        /// Depth-first search of the tree; the first notebook with that uid, or null.
        /// </summary>
        public static Notebook FindNotebookByUid(IEnumerable<Notebook> notebooks, int uid)
        {
            if (notebooks == null)
                return null;
            foreach (var notebook in notebooks)
            {
                if (notebook.Uid == uid)
                    return notebook;
                var found = FindNotebookByUid(notebook.Items, uid);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static Notebook FindNotebookByName(IEnumerable<Notebook> notebooks, string name)
        {
            return FindNotebookByName(notebooks, name, null, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Depth-first search of the tree, then of the extra list (such as the notebooks being
        /// imported); the first notebook with that name, or null.
        /// </summary>
        public static Notebook FindNotebookByName(IEnumerable<Notebook> notebooks, string name, IEnumerable<Notebook> others, StringComparison comparison)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            foreach (var list in new[] { notebooks, others })
            {
                if (list == null)
                    continue;
                foreach (var notebook in list)
                {
                    if (string.Equals(notebook.Name, name, comparison))
                        return notebook;
                    var found = FindNotebookByName(notebook.Items, name, null, comparison);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        public int Uid { get; set; }

        public NotebookChanges NotebookChanges { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    // OldName keeps the name from before the first unsaved rename.
                    if ((NotebookChanges & NotebookChanges.Name) != NotebookChanges.Name)
                        OldName = _name ?? value;
                    _name = value;
                    Changed(NotebookChanges.Name, "Name");
                }
            }
        }

        public string OldName { get; private set; }

        public NotebookFlags NotebookFlags
        {
            get { return _notebookFlags; }
            set
            {
                if (_notebookFlags != value)
                {
                    var sortChanged = (_notebookFlags & NotebookFlags.SortFlagsMask) != (value & NotebookFlags.SortFlagsMask);
                    _notebookFlags = value;
                    if (sortChanged)
                        NotebookChanges |= NotebookChanges.Sorting;
                    Changed(NotebookChanges.Type, "NotebookFlags");
                }
            }
        }

        public bool IsDefaultNotebook
        {
            get { return _isDefaultNotebook; }
            set
            {
                if (_isDefaultNotebook != value)
                {
                    _isDefaultNotebook = value;
                    // The store takes the default mark with the type (NotebookManager.UpdateNotebook).
                    _notebookFlags = value ? _notebookFlags | NotebookFlags.DefaultNotebook : _notebookFlags & ~NotebookFlags.DefaultNotebook;
                    Changed(NotebookChanges.IsDefault | NotebookChanges.Type, "IsDefaultNotebook");
                }
            }
        }

        public int[] Notes
        {
            get { return _notes; }
            set
            {
                _notes = value;
                Changed(NotebookChanges.Notes, "Notes");
            }
        }

        public string Url
        {
            get { return _url; }
            set
            {
                if (_url != value)
                {
                    _url = value;
                    Changed(NotebookChanges.Url, "Url");
                }
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    Changed(NotebookChanges.Description, "Description");
                }
            }
        }

        /// <summary>
        /// Read from the sort bits of the flags: no bits means by created date, descending.
        /// </summary>
        public NoteSortOrder SortOrder
        {
            get
            {
                return (_notebookFlags & NotebookFlags.SortByUpdated) == NotebookFlags.SortByUpdated
                    ? NoteSortOrder.SortByUpdated
                    : NoteSortOrder.SortByCreated;
            }
            set { SetSortFlag(NotebookFlags.SortByUpdated, value == NoteSortOrder.SortByUpdated); }
        }

        public bool IsAscending
        {
            get { return (_notebookFlags & NotebookFlags.SortAscending) == NotebookFlags.SortAscending; }
            set { SetSortFlag(NotebookFlags.SortAscending, value); }
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Name, Uid);
        }

        private void SetSortFlag(NotebookFlags flag, bool on)
        {
            var flags = on ? _notebookFlags | flag : _notebookFlags & ~flag;
            if (flags != _notebookFlags)
            {
                _notebookFlags = flags;
                Changed(NotebookChanges.Sorting, "SortOrder");
            }
        }

        private void Changed(NotebookChanges change, string propertyName)
        {
            NotebookChanges |= change;
            if (!IsEditing && UpdateNotebook != null && Uid > 0)
                UpdateNotebook(this);
            RaisePropertyChanged(propertyName);
        }
    }
}
