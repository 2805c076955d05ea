/*
 * Declares two values: Increment, the default zero, and Decrement, one.
 */
namespace Evernote.UI.Controls.DatePicker
{
    public enum IncDecType
    {
        Increment,
        Decrement
    }
}
