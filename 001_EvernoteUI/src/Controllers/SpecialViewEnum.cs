namespace Evernote.UI.Controllers
{
    /// <summary>
    /// Uids of the views that NotebookController puts into the notebook list beside the stored
    /// notebooks. "All notebooks" is uid 0; the other predefined entries lie below it (Trash -1,
    /// the header NotebookController.NotebookHeaderUid), and stored notebooks start above
    /// MAX_DEFINED_VIEW_UID.
    /// </summary>
    public enum SpecialViewEnum
    {
        ALL_NOTES = 0,
        MAX_DEFINED_VIEW_UID = ALL_NOTES
    }
}
