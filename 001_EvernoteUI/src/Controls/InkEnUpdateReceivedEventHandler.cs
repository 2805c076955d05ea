/*
 * Delegate receiving an InkHwndHost plus integer msg, wParam and lParam values.
 */
namespace Evernote.UI.Controls
{
    public delegate void InkEnUpdateReceivedEventHandler(InkHwndHost host, int msg, int wParam, int lParam);
}
