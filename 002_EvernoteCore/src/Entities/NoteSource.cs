using System.Collections.Generic;
using System.Linq;

namespace Evernote.Core.Entities
{
    /// <summary>
    /// An ordered set of notes that is also looked up by uid.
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
                {
                    if (note != null && !_byUid.ContainsKey(note.Uid))
                    {
                        _notes.Add(note);
                        _byUid.Add(note.Uid, note);
                    }
                }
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

        public int[] GetUids()
        {
            lock (_sync)
                return _notes.Select(n => n.Uid).ToArray();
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
    }
}
