/*
 * Turns a bool into a visibility: true gives Visible, while false gives Hidden, so the element
 * keeps its layout space. Anything else, including UnsetValue and null, gives Visible, and only
 * one-way binding is supported.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Evernote.UI.Utils
{
    public class CanExpandConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != DependencyProperty.UnsetValue &&
                value != null &&
                value is bool)
            {
                return (bool)value ? Visibility.Visible : Visibility.Hidden;
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
