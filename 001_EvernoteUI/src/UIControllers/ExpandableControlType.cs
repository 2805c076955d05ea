/*
 * Identifies which list an IExpandable control is, as returned by its ExpandableType.
 */
namespace Evernote.UI.UIControllers
{
    public enum ExpandableControlType
    {
        NotebookList,

        TagList,

        AttributesList,

        SavedSearchList,
    }
}
