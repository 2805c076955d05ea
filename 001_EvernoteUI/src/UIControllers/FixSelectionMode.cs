namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// Selects how the editor repairs its selection, either the default way or by moving to the
    /// first table cell.
    /// </summary>
    public enum FixSelectionMode
    {
        /// <summary>
        /// A plain call to
        /// <see cref="NoteContentEditor.FixSelection()"/>.
        /// </summary>
        Default,

        /// <summary>
        /// Specifies that the first cell of a table should be used.
        /// </summary>
        FirstTableCell,
    }
}
