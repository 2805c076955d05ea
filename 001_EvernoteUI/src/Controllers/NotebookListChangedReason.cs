namespace Evernote.UI.Controllers
{
    /// <summary>
    /// Why the notebook list was raised as changed.
    /// </summary>
    public enum NotebookListChangedReason
    {
        NotebookDeleted,
        NotebookUpdated,
        NotebookCreated,
        Other,
        // The short name some handlers use for a deletion.
        Deleted = NotebookDeleted
    }
}
