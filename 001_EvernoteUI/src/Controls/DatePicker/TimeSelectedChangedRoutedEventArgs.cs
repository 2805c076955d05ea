/*
 * Carries the new and previous time of day for a time-selection routed event raised with the given
 * RoutedEvent.
 */
using System;
using System.Windows;

namespace Evernote.UI.Controls.DatePicker
{
    public class TimeSelectedChangedRoutedEventArgs : RoutedEventArgs
    {
        public TimeSpan NewTime { get; set; }
        public TimeSpan OldTime { get; set; }


        public TimeSelectedChangedRoutedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }
    }
}
