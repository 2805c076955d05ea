/*
 * Declares two enums with explicit values: four item states and two kinds.
 */
namespace Evernote.UI
{
    public enum ItemsControlSelect
    {
        Unselect = 0,
        Select = 1,
        ContextMenu = 2,
        DragEnter = 3,

    }
    public enum TypeOfControl
    {
        Header = 0,
        Item = 1,
    }
}
