/*
 * Declares two values: None, the default zero, and ByParent, one.
 */
namespace Evernote.UI.Controls.CustomTreeView
{
    public enum ItemsSelectionMode
    {
        None,
        ByParent
    }
}
