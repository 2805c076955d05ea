/*
 * Models a node in a tree of named, queryable attributes that carries a list of note ids and a set
 * of change flags. Property setters and note-list events OR bits into the flags and raise
 * property-change notifications. Note-list changes made outside an edit session
 * (BeginEdit/EndEdit) also fire the static UpdateAttribute event. Child attributes live in an
 * AttributeListSource whose Parent points back at the owner. Two static helpers search a forest of
 * attributes depth-first, one by Uid and one by Query.
 */
namespace Evernote.Core.Entities {
    using System; 
    using System.Collections;
    using System.Collections.Generic;

    using System.Collections.Specialized;
    using System.Windows;

    using Evernote.Common;
    using Evernote.Common.Logging;
    using Evernote.Core.Helpers;

    public class Attribute : BindableObject, IUidProvider {
        string _name;
        string _query;
        ListHelper<int> _notes;
        readonly AttributeListSource _childs;
        Attribute _parent;
        /// <summary>
        /// Bit set of AttributeChanges built up by the setters and note events; nothing in this
        /// class clears it after construction, so callers reset it through Changes. For example,
        /// after Name and Parent change it holds 1 | 8 = 9.
        /// </summary>
        AttributeChanges _changes;

        public int Uid { get; set; }

        public string Name {
            get { return _name; }
            set {
                // Only a real change sets the flag and notifies, so assigning the same name twice
                // leaves Changes untouched.
                if (_name != value) {
                    _name = value;
                    _changes |= AttributeChanges.Name;
                    RaisePropertyChanged("Name");
                }
            }
        }

        public string Query {
            get { return _query; }
            set {
                if (_query != value) {
                    _query = value;
                    _changes |= AttributeChanges.Query;
                }
            }
        }

        public Attribute Parent {
            get { return _parent; }
            set {
                if (_parent != value) {
                    _parent = value;
                    _changes |= AttributeChanges.Parent;
                    RaisePropertyChanged("Parent");
                }
            }
        }

        public ListHelper<int> Notes {
            get { return _notes; }
            // A replacement list gets the same two handlers the constructor hooks, so its changes
            // are tracked the same way.
            internal set {
                _notes = value;
                _notes.ListItemsChanged += _notes_ListItemsChanged;
                _notes.ListItemsChanging += _notes_ListItemsChanging;
                RaisePropertyChanged("Notes");
            }
        }

        public IEnumerable<int> NotesChanged { get; private set; }

        public IListHelper<Attribute> SubAttributes {
            get { return _childs; }
        }

        public bool AllowOnlyOneItemsSelect { get; set; }

        public static event Action<Attribute> UpdateAttribute;

        public AttributeChanges Changes {
            get { return _changes; }
            set { _changes = value; }
        }

        public Attribute() {
            _changes = AttributeChanges.None;
            // Setting Parent to this lets the child list pass this attribute as the parent to its
            // CreateAttributes event.
            _childs = new AttributeListSource {
                Parent = this,                
            };
            _childs.CollectionChanged += _subAttributes_CollectionChanged;
            _notes = new ListHelper<int>(this);
            _notes.ListItemsChanged += _notes_ListItemsChanged;
            _notes.ListItemsChanging += _notes_ListItemsChanging;
        }

        /// <summary>
        /// Depth-first, pre-order search: each attribute is checked before its children and the
        /// first match wins, so with duplicate Uids the one reached earliest is returned; null when
        /// nothing matches.
        /// </summary>
        public static Attribute FindAttributeByUid(IEnumerable<Attribute> attributes, int uid) {
            foreach (var x in attributes) {
                if (x.Uid == uid) {
                    return x;
                }
                if (x.SubAttributes != null && x.SubAttributes.Count > 0) {
                    var result = FindAttributeByUid(x.SubAttributes, uid);
                    if (result != null) {
                        return result;
                    }
                }
            }
            return null;
        }

        public static Attribute FindAttributeByQuery(IEnumerable<Attribute> attributes, string query) {
            foreach (var x in attributes) {
                // Uses the string == operator, so the comparison is ordinal and a null query
                // matches attributes whose Query is null.
                if (x.Query == query) {
                    return x;
                }
                if (x.SubAttributes != null && x.SubAttributes.Count > 0) {
                    var result = FindAttributeByQuery(x.SubAttributes, query);
                    if (result != null) {
                        return result;
                    }
                }
            }
            return null;
        }

        void _subAttributes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            RaisePropertyChanged("SubAttributes");
        }

        /// <summary>
        /// Runs before the note list changes: outside an edit session it records the incoming ids
        /// in NotesChanged, and it never cancels the change.
        /// </summary>
        void _notes_ListItemsChanging(ref bool cancel, IEnumerable<int> items) {
            if (!IsEditing) {
                NotesChanged = items;
            }

            cancel = false;
        }

        /// <summary>
        /// Notes is re-raised on every change, but the Notes flag and the static UpdateAttribute
        /// event happen only when IsEditing is false, so changes made between BeginEdit and EndEdit
        /// are not reported this way.
        /// </summary>
        void _notes_ListItemsChanged() {
            RaisePropertyChanged("Notes");
            if (!IsEditing) {
                _changes |= AttributeChanges.Notes;

                if (UpdateAttribute != null) {
                    UpdateAttribute(this);
                }
            }
        }

        public override string ToString() {
            return string.Format("Uid: {0}, Name: {1}, Query: {2}.", Uid, _name, _query);
        }

        /// <summary>
        /// Values are powers of two, so several changes combine in one value with |.
        /// </summary>
        [Flags]
        public enum AttributeChanges {
            None = 0,
            Name = 1,
            Notes = 2,
            Tags = 4,
            Parent = 8,
            Query = 16,
        }
    }
}
