/*
 * Declares two values: Header, the default zero, and Item, one.
 */
namespace Evernote.UI.Controls.CustomTreeView
{
    public enum ItemKind
    {
        Header,
        Item
    }
}
