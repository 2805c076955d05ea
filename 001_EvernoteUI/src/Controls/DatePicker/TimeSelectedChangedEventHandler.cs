/*
 * Event delegate taking a sender object and TimeSelectedChangedRoutedEventArgs.
 */
namespace Evernote.UI.Controls.DatePicker
{
    public delegate void TimeSelectedChangedEventHandler(object sender, TimeSelectedChangedRoutedEventArgs e);
}
