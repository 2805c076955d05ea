/*
 * Models a tag as a bindable tree node with a name, a parent, a sub-tag list and a list of note
 * numbers, and records what changed in TagChanges flags. A rename, or a change to the notes list,
 * can raise the static UpdateTag event when the tag is not editing; a rename needs a positive Uid,
 * a notes change does not. The notes handlers store the pending items in NotesChanged before a
 * change and set the Notes flag afterwards. Setting Changes to None clears NotesChanged. Copy
 * moves the name, parent and notes list onto another tag inside BeginEdit/EndEdit and leaves its
 * Changes at None.
 */
using System.Collections.Generic;
using System;
using System.Collections.Specialized;
using Evernote.Core.NativeObjects;
using Evernote.Core.Helpers;
using Evernote.Core.Entities;
using Evernote.Core.Managers;
using System.Runtime.CompilerServices;
namespace Evernote.Core.Entities
{
    public class Tag : BindableObject, IUidProvider, IClonable
    {
        private string _name;
        private Tag _parentTag;
        private ListHelper<int> _notes;
        private readonly TagListSource _subTags;
        private TagChanges _changes;
        public int Uid { get; set; }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    // OldName keeps the name from before the first rename since Changes last lost
                    // its Name flag. Example: with name "A", setting "B" gives OldName "A", and
                    // then setting "C" keeps "A". If the previous name was null, OldName takes the
                    // new value.
                    if ((_changes & TagChanges.Name) != TagChanges.Name || string.IsNullOrEmpty(_name))
                    {
                        OldName = _name ?? value;
                    }
                    _name = value;
                    _changes |= TagChanges.Name;

                    if (!IsEditing && UpdateTag != null && Uid > 0)
                        UpdateTag(this);
                    RaisePropertyChanged("Name");
                }
            }
        }
        public string OldName { get; private set; }
        public Tag ParentTag
        {
            get
            {
                return _parentTag;
            }
            set
            {
                if (_parentTag != value)
                {
                    _parentTag = value;
                    // A ParentTag change is flagged and raises a property change, but never
                    // UpdateTag.
                    _changes |= TagChanges.Parent;
                    RaisePropertyChanged("ParentTag");
                }
            }
        }

        /// <summary>
        /// Holds the items from the last notes-changing notification made while not editing, and
        /// becomes null once Changes is set to None.
        /// </summary>
        public IEnumerable<int> NotesChanged { get; private set; }

        public IListHelper<Tag> SubTags => _subTags;



        public TagChanges Changes
        {
            get
            {
                return _changes;
            }
            set
            {
                _changes = value;
                if(_changes == TagChanges.None)
                    NotesChanged = null;
            }
        }


        public static event System.Action<Tag> UpdateTag;
        public ListHelper<int> Notes
        {
            get
            {
                return _notes;
            }
            // Each assignment subscribes the handlers on the new list without removing them from
            // the old one, which is why Copy unsubscribes both tags before assigning.
            internal set
            {
                _notes = value;
                _notes.ListItemsChanged += _notes_ListItemsChanged;
                _notes.ListItemsChanging += _notes_ListItemsChanging;
                RaisePropertyChanged("Notes");
            }
        }

        public Tag()
        {
            _changes = TagChanges.None;
            Notes = new ListHelper<int>(this);
            _subTags = new TagListSource { Parent = this };
            _subTags.CollectionChanged += _subTags_CollectionChanged;
        }

        void _subTags_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("SubTags");
        }


        /// <summary>
        /// A null or empty name gives null. Otherwise the search is pre-order depth-first and
        /// returns the first tag with a positive Uid whose Name matches ordinally, ignoring case.
        /// Tags with Uid 0 or less never match, but their sub-tags are still searched.
        /// </summary>
        public static Tag FindTagByName(IEnumerable<Tag> tags, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            foreach (Tag tag in tags)
            {
                if (tag.Uid > 0 && String.Compare(name, tag.Name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return tag;
                }
                if (tag.SubTags != null && tag.SubTags.Count > 0)
                {
                    var ct = FindTagByName(tag.SubTags, name);
                    if (ct != null)
                        return ct;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same traversal with an exact Uid match and no Uid filter, so a search for 0 can
        /// return an unsaved tag.
        /// </summary>
        public static Tag FindTagByUid(IEnumerable<Tag> tags, int uid)
        {
            foreach (Tag tag in tags)
            {
                if (tag.Uid == uid)
                {
                    return tag;
                }
                if (tag.SubTags != null && tag.SubTags.Count > 0)
                {
                    var ct = FindTagByUid(tag.SubTags, uid);
                    if (ct != null)
                        return ct;
                }
            }
            return null;
        }

        private void _notes_ListItemsChanging(ref bool cancel, IEnumerable<int> items)
        {
            if (!IsEditing)
                NotesChanged = items;
            // The handler always clears cancel, so it never vetoes a notes change.
            cancel = false;
        }

        private void _notes_ListItemsChanged()
        {
            RaisePropertyChanged("Notes");
            // A notes change made while editing raises only the Notes property change: it sets no
            // flag and raises no UpdateTag.
            if (!IsEditing)
            {
                _changes |= TagChanges.Notes;
                if (UpdateTag != null)
                    UpdateTag(this);
            }
        }




        public void Copy(object destination)
        {
            Copy(this, destination);
        }

        /// <summary>
        /// Does nothing unless both arguments are non-null Tags.
        /// </summary>
        public void Copy(object source, object destination)
        {
            if (source != null && destination != null && source is Tag && destination is Tag)
            {
                Tag customSource = (Tag)source;
                Tag customDestination = (Tag)destination;

                try
                {

                    customDestination.BeginEdit();
                    customDestination.Name = customSource.Name;
                    customDestination.ParentTag = customSource.ParentTag;

                    // Both tags stop listening to their current lists. Assigning Notes then
                    // subscribes the destination to the source's list, so afterwards only the
                    // destination reacts to changes in that list.
                    customDestination.UnSubscribeNotesChangedEvent();
                    customSource.UnSubscribeNotesChangedEvent();
                    customDestination.Notes = customSource.Notes;
                    // Clears the flags that the Name and ParentTag assignments just set, and
                    // through the setter also clears NotesChanged.
                    customDestination.Changes = TagChanges.None;
    
                }
                finally
                {
                    customDestination.EndEdit();
                }

            }
        }

        public void UnSubscribeNotesChangedEvent()
        {
            Notes.ListItemsChanged -= _notes_ListItemsChanged;
            Notes.ListItemsChanging -= _notes_ListItemsChanging;
        }

        public override string ToString()
        {
            return string.Format("{0}", _name);
        }
    }
}
