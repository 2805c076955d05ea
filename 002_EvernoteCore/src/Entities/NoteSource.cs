using System.Collections.Generic;
using System.Linq;

namespace Evernote.Core.Entities
{
    /// <summary>
    /// An ordered set of notes that is also looked up by uid. NoteList is the live list the note
    /// list view shows, so every change keeps that same list instance; readers on other threads
    /// lock SynchronizationObject, which every member here also takes.
    /// </summary>
    public class NoteSource
    {
        private readonly object _sync = new object();
        private readonly List<Note> _notes = new List<Note>();
        private readonly Dictionary<int, Note> _byUid = new Dictionary<int, Note>();

        public NoteSource(IEnumerable<Note> notes)
        {
            if (notes != null)
            {
                foreach (var note in notes)
                    Add(note);
            }
        }

        /// <summary>
        /// The note with that uid, or null when the source does not hold it.
        /// </summary>
        public Note this[int uid]
        {
            get
            {
                lock (_sync)
                {
                    Note note;
                    return _byUid.TryGetValue(uid, out note) ? note : null;
                }
            }
        }

        public object SynchronizationObject
        {
            get { return _sync; }
        }

        public int Count
        {
            get
            {
                lock (_sync)
                    return _notes.Count;
            }
        }

        /// <summary>
        /// The notes in their order; the same list for the life of the source.
        /// </summary>
        public List<Note> NoteList
        {
            get { return _notes; }
        }

        /// <summary>
        /// A read-only view of NoteList that follows its changes.
        /// </summary>
        public IList<Note> NoteListReadOnly
        {
            get { return _notes.AsReadOnly(); }
        }

        /// <summary>
        /// Appends the note unless the source already holds one with its uid.
        /// </summary>
        public void Add(Note note)
        {
            if (note == null)
                return;
            lock (_sync)
            {
                if (_byUid.ContainsKey(note.Uid))
                    return;
                _notes.Add(note);
                _byUid.Add(note.Uid, note);
            }
        }

        public bool Contains(int uid)
        {
            lock (_sync)
                return _byUid.ContainsKey(uid);
        }

        /// <summary>
        /// The note's position in NoteList, or -1.
        /// </summary>
        public int IndexOfNoteByUid(int uid)
        {
            lock (_sync)
                return _notes.FindIndex(n => n.Uid == uid);
        }

        public int[] GetUids()
        {
            lock (_sync)
                return _notes.Select(n => n.Uid).ToArray();
        }

        public void Remove(Note note)
        {
            if (note != null)
                Remove(new[] { note.Uid });
        }

        public void Remove(int[] uids)
        {
            if (uids == null)
                return;
            lock (_sync)
            {
                var toRemove = new HashSet<int>(uids);
                _notes.RemoveAll(n => toRemove.Contains(n.Uid));
                foreach (var uid in toRemove)
                    _byUid.Remove(uid);
            }
        }

        /// <summary>
        /// The notes of the source whose uid is in uids, in the source's order; null for no uids.
        /// </summary>
        public List<Note> Intersect(int[] uids)
        {
            if (uids == null)
                return null;
            lock (_sync)
            {
                var wanted = new HashSet<int>(uids);
                return _notes.Where(n => wanted.Contains(n.Uid)).ToList();
            }
        }

        /// <summary>
        /// Splits uids, keeping their order, into those the source does not hold (notInSource)
        /// and those it holds (inSource).
        /// </summary>
        public void GetDifference(int[] uids, out int[] notInSource, out int[] inSource)
        {
            lock (_sync)
            {
                var all = uids ?? new int[0];
                notInSource = all.Where(uid => !_byUid.ContainsKey(uid)).ToArray();
                inSource = all.Where(uid => _byUid.ContainsKey(uid)).ToArray();
            }
        }

        /// <summary>
        /// Reorders NoteList in place to follow uids (the order a sort returned). Notes missing from
        /// uids keep their relative order after the sorted ones; uids the source does not hold are
        /// skipped.
        /// </summary>
        public void SortAccordingUidArray(int[] uids)
        {
            if (uids == null)
                return;
            lock (_sync)
            {
                var sorted = new List<Note>(_notes.Count);
                var placed = new HashSet<int>();
                foreach (var uid in uids)
                {
                    Note note;
                    if (_byUid.TryGetValue(uid, out note) && placed.Add(uid))
                        sorted.Add(note);
                }
                sorted.AddRange(_notes.Where(n => !placed.Contains(n.Uid)));
                _notes.Clear();
                _notes.AddRange(sorted);
            }
        }
    }
}
