namespace Evernote.Core.NativeObjects
{
    /// <summary>
    /// Values of the EnNoteFlag field of a clip package, as the native side writes them.
    /// </summary>
    public enum ENNoteFlags
    {
        /// <summary>
        /// The clip comes from an Outlook note.
        /// </summary>
        OLNOTE = 1,
    }
}
