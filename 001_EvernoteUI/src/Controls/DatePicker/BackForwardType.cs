/*
 * Declares two assembly-internal values, Back at zero and Forward at one.
 */
namespace Evernote.UI.Controls.DatePicker
{
    internal enum BackForwardType
    {
        Back,
        Forward
    }
}
