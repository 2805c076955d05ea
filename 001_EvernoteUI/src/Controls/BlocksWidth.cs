/*
 * Declares two values: Auto, the default zero, and All, one.
 */
namespace Evernote.UI.Controls
{
    public enum BlocksWidth
    {
        Auto,
        All
    }
}
