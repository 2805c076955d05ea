/*
 * Declares two values, SelectToSelect at zero and SelectToUnselect at one.
 */
namespace Evernote.UI.Controls.CustomTreeView
{
    public enum ItemSelectionMode
    {
        SelectToSelect,
        SelectToUnselect
    }
}
