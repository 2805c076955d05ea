namespace Evernote.UI.Controllers
{
    /// <summary>
    /// Chooses how Comparer and TagComparer order tags.
    /// </summary>
    public enum TagViewSort
    {
        SortByName,
        SortByNoteCount
    }
}
