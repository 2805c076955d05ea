/*
 * Declares two values: Tree, the default zero, and List, one.
 */
namespace Evernote.UI.Controls.CustomTreeView
{
    public enum View
    {
        Tree,
        List
    }
}
