/*
 * Carries the new and previous DateTime for a date-selection routed event raised with the given
 * RoutedEvent.
 */
using System.Windows;


namespace Evernote.UI.Controls.DatePicker
{
    public class DateSelectedChangedRoutedEventArgs : RoutedEventArgs
    {
        public DateSelectedChangedRoutedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }

        public System.DateTime NewDate { get; set; }
        public System.DateTime OldDate { get; set; }

    }
}
