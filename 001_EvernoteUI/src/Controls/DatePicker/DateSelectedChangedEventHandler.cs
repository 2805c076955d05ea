/*
 * Event delegate taking a sender object and DateSelectedChangedRoutedEventArgs.
 */
namespace Evernote.UI.Controls.DatePicker
{
    public delegate void DateSelectedChangedEventHandler(object sender, DateSelectedChangedRoutedEventArgs e);
}
