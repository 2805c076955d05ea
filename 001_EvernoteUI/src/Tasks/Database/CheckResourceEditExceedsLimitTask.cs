/*
 * Decides whether replacing one stored resource with data of a new size would push its owning note
 * past the account's current maximum note size. It returns a boolean and, only when the limit
 * would be exceeded, records the note's display name in NoteTitle for the caller's warning.
 */
using Evernote.Core.TaskProcessorCore.Database;

namespace Evernote.UI.Tasks.Database
{
    public class CheckResourceEditExceedsLimitTask : DatabaseTask
    {
        public int ResourceId { get; protected set; }

        public int ResourceIndex { get; protected set; }

        public string ResourceFileName { get; protected set; }

        public long ResourceSize { get; protected set; }

        public string NoteTitle { get; protected set; }

        public CheckResourceEditExceedsLimitTask(int resourceId, int resourceIndex, string resourceFileName, long resourceSize)
        {
            ResourceId = resourceId;
            ResourceIndex = resourceIndex;
            ResourceFileName = resourceFileName;
            ResourceSize = resourceSize;
        }

        protected override object ExecuteInternal()
        {
            // Each early exit answers false, meaning no limit warning: a zero id or size, a
            // missing ENBase, a resource with no owning note, or a deleted note.
            if (ResourceId == 0 || ResourceSize == 0)
            {
                return false;
            }

            if (ENBase == null)
            {
                return false;
            }

            uint noteId = ENBase.GetResourceNote((uint)ResourceId);

            if (noteId == 0)
            {
                return false;
            }

            if (ENBase.IsDeletedNote((int)noteId))
            {
                return false;
            }

            uint noteSize = ENBase.GetNoteSize((int)noteId);
            uint resourceSize = ENBase.GetItemDataSize(ResourceId);

            // Swaps the stored resource size for the new one: for example, a note of 900 bytes
            // with a stored resource of 100 and a new size of 300 gives 900 - 100 + 300 = 1100,
            // which is then compared with the limit.
            bool result = noteSize - resourceSize + ResourceSize > Facade.AccountDetailsManager.CurrentMaxNoteSize;

            if (result)
            {
                // Fetched only on the exceeding path, so NoteTitle stays unset whenever the result
                // is false.
                NoteTitle = ENBase.GetDisplayName((int)noteId);
            }

            return result;
        }
    }
}
