namespace Evernote.UI.Entities
{
    /// <summary>
    /// Defines actions availale to be mapped to a hot key combination.
    /// </summary>
    public enum HotkeyActions
    {
        /// <summary>
        /// The order defines the numeric values; any stored mapping depends on it.
        /// </summary>
        CopySelection,
        CaptureScreen,
        NewNote,
        PasteClipboard,
        FindInEvernote
    }
}
