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
        // The selected notebook changed; and the short name some handlers use for a deletion.
        Selection,
        Deleted = NotebookDeleted
    }
}
