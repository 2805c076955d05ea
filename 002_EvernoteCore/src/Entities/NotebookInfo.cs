using Evernote.Common.Utils;

namespace Evernote.Core.Entities
{
    /// <summary>
    /// Managed copy of a NotebookInfoInternal read from the native side.
    /// </summary>
    public class NotebookInfo
    {
        internal NotebookInfo(NotebookInfoInternal info)
        {
            Uid = info.Uid;
            NotebookFlags = info.NotebookFlags;
            DisplayName = info.DisplayName;
            PublishingUrl = info.PublishingUrl;
            Description = info.Description;
            IsDefault = info.IsDefault;
            // The notes buffer belongs to the native record and is freed with it.
            int[] notes;
            ArrayUtils.CreateArray(info.Notes, info.NotesCount, out notes, false);
            Notes = notes;
        }

        public int Uid { get; private set; }
        public NotebookFlags NotebookFlags { get; private set; }
        public string DisplayName { get; private set; }
        public string PublishingUrl { get; private set; }
        public string Description { get; private set; }
        public bool IsDefault { get; private set; }
        public int[] Notes { get; private set; }
    }
}
