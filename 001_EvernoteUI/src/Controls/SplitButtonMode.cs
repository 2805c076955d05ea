/*
 * Declares two values: Split, the default zero, and Dropdown, one.
 */
namespace Evernote.UI.Controls
{
    public enum SplitButtonMode
    {
        Split,
        Dropdown
    }
}
