/*
 * Declares three values, Hour, Minute and TimeFormat, numbered zero to two.
 */
namespace Evernote.UI.Controls.DatePicker
{
    public enum Changes
    {
        Hour,
        Minute,
        TimeFormat
    }
}
