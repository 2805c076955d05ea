/*
 * Formats a bound value with the StringFormat composite format string, passing a new
 * NumeralsFormatter as the format provider.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Evernote.UI.Entities.Localization;

namespace Evernote.UI.Utils
{
    internal class LocalizedNumericStringConverter : IValueConverter
    {
        public string StringFormat { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            NumeralsFormatter numFormatter = new NumeralsFormatter();
            // StringFormat must be set, because string.Format throws ArgumentNullException when
            // the format is null. The value is inserted as argument {0}.
            return string.Format(numFormatter, StringFormat, value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
