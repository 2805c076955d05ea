/*
 * Holds one folder's import settings as strings and notifies listeners when Drive, Notebook, Path
 * or Root is set. DeleteAfterImport and Recursive raise no notification and read back as "0" when
 * unset. The constructors chain down to the two-argument one, so a bare Folder gets notebook "0"
 * and an empty path.
 */
using System.ComponentModel;

namespace Evernote.UI.UIControllers
{
    public class Folder : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private string _deleteAfterImport;
        private string _recursive;
        private string _drive;
        private string _notebook;
        private string _path;
        private string _root;
        /// <summary>
        /// The getter returns "0" while the field is null or empty, so assigning an empty string
        /// also reads back as "0".
        /// </summary>
        public string DeleteAfterImport
        {
            get
            {
                if (string.IsNullOrEmpty(_deleteAfterImport))
                    return "0";
                return _deleteAfterImport;
            }
            set
            {
                _deleteAfterImport = value;
            }
        }
        public string Drive
        {
            get { return _drive; }
            set {
                _drive = value;
                RaisePropertyChanged("Drive");
            }
        }
        public string Notebook
        {
            get { return _notebook; }
            set {
                _notebook = value;
                RaisePropertyChanged("Notebook");
            }
        }
        public string Path
        {
            get { return _path; }
            set {
                _path = value;
                RaisePropertyChanged("Path");
            }
        }
        public string Root
        {
            get { return _root; }
            set {
                _root = value;
                RaisePropertyChanged("Root");
            }
        }
        /// <summary>
        /// Defaults to "0" on null or empty, like DeleteAfterImport, and setting it raises no
        /// PropertyChanged.
        /// </summary>
        public string Recursive
        {
            get
            {
                if (string.IsNullOrEmpty(_recursive))
                    return "0";
                return _recursive;
            }
            set
            {
                _recursive = value;
            }
        }

        /// <summary>
        /// Chains to Folder("0"), which then calls Folder("0", string.Empty).
        /// </summary>
        public Folder() : this("0") {}

        public Folder(string notebook)
            : this(notebook, string.Empty)
        {
        }

        public Folder(string notebook, string path)
        {
            // Going through the setters raises PropertyChanged here, but no handler can be
            // attached yet during construction.
            Notebook = notebook;
            Path = path;
        }

        /// <summary>
        /// Protected, so derived types can raise the event for property names of their own.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventArgs propertyChangedEventArgs = GetEventArgs(propertyName);
            // A null or empty name makes GetEventArgs return null, so no event is raised at all.
            if (propertyChangedEventArgs == null)
                return;
            if (PropertyChanged != null)
                PropertyChanged(this, propertyChangedEventArgs);
        }
        private static PropertyChangedEventArgs GetEventArgs(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
                return null;
            return new PropertyChangedEventArgs(propertyName);
        }
    }
}
