namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// Describes what the objects being dragged are.
    /// </summary>
    enum DragObjectType
    {
        /// <summary>
        /// Res is one of the draggable object kinds, next to notes and tag lists.
        /// </summary>
        Note,

        TagList,

        Res,
        NotebookSharingWrapper,
        Util
    }
}
