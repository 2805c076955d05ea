/*
 * Maps an integer nesting level to a left margin of 19 units per level.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Evernote.UI.Utils
{
    public class LevelToIndentConverter : IValueConverter
    {
        #region Methods

        private const double IndentSize = 19.0;

        public object Convert(object o, System.Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            // o must be a boxed int, or the cast throws InvalidCastException. For example, level 3
            // gives Thickness(57, 0, 0, 0).
            return new Thickness((int)o * IndentSize, 0, 0, 0);
        }

        public object ConvertBack(object o, System.Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
