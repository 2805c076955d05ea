/*
 * Event data describing a change to the notebook list: the reason, the notebook involved and,
 * optionally, its previous name; all values are fixed at construction.
 */
using System;
using Evernote.Core.Entities;

namespace Evernote.UI.Controllers
{
    public class NotebookListChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Left at the enum's default value when the parameterless constructor is used.
        /// </summary>
        private readonly NotebookListChangedReason _changeReason;

        private readonly Notebook _notebook;

        /// <summary>
        /// Null unless the three-argument constructor was given a name.
        /// </summary>
        private readonly string _oldName;

        // ReSharper disable EmptyConstructor
        public NotebookListChangedEventArgs()
        {}
        // ReSharper restore EmptyConstructor

        public NotebookListChangedEventArgs(NotebookListChangedReason changeReason, Notebook notebook)
            : this(changeReason, notebook, null)
        {}

        public NotebookListChangedEventArgs(NotebookListChangedReason changeReason, Notebook notebook, string oldName)
        {
            _changeReason = changeReason;
            _notebook = notebook;
            _oldName = oldName;
        }

        public NotebookListChangedReason ChangeReason
        {
            get { return _changeReason; }
        }

        public Notebook Notebook
        {
            get { return _notebook; }
        }

        public string OldName
        {
            get { return _oldName; }
        }
    }
}
