namespace Evernote.UI.Controllers
{
    /// <summary>
    /// Chooses how Comparer and TagComparer order tags.
    /// </summary>
    public enum TagViewSort
    {
        SortByName,
        SortByNoteCount,
        // The default and the tag list's "no sort" menu item both mean by name.
        ByName = SortByName,
        NoSort = SortByName
    }
}
