using System;
using System.Runtime.InteropServices;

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
            Notes = new int[Math.Max(info.NotesCount, 0)];
            // The notes buffer belongs to the native record and is freed with it.
            if (info.Notes != IntPtr.Zero && info.NotesCount > 0)
                Marshal.Copy(info.Notes, Notes, 0, info.NotesCount);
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
