/*
 * Merges a set of notes through the native ENMergeWrapper against the facade's current base, in
 * the caller's transaction, and returns the wrapper's integer result. A null array returns 0
 * without calling the wrapper.
 */
using System.Linq;
using Evernote.Core.Entities;
using Evernote.Core.NativeObjects;

namespace Evernote.Core.Managers
{
    public class MergeNotesManager : BaseManager
    {
        private readonly ENMergeWrapper _wrapper;

        public MergeNotesManager(Facade facade)
            : base(facade)
        {
            _wrapper = new ENMergeWrapper();
        }

        public int MergeNotes(Transaction tran, int[] notesToMerge, bool deleteAfterMerge)
        {
            if (notesToMerge == null)
            {
                return 0;
            }
            // ToArray hands the wrapper a copy rather than the caller's array.
            return _wrapper.MergeNotes(Facade.CurrentENBase, tran, notesToMerge.ToArray(), deleteAfterMerge);
        }
    }
}
