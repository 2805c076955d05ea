/*
 * Converts a 24-hour number into 12-hour form when the current thread culture has an AM
 * designator. Converting back returns the last number it was given.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Data;

namespace Evernote.UI.Controls.DatePicker
{

    public class HourConverter : IValueConverter
    {
        private const int maxValueHour = 12;

        /// <summary>
        /// The last hour converted by this converter instance; App.xaml gives each TimePicker's
        /// binding an instance of its own (x:Shared="False").
        /// </summary>
        private int? reallyHour;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int val;
            if (int.TryParse(value.ToString(), out val))
            {
                reallyHour = val;

                if (!string.IsNullOrEmpty(Thread.CurrentThread.CurrentCulture.DateTimeFormat.AMDesignator))
                {
                    // 0 shows as 12, 1 to 12 pass through, and higher values drop by 12, so 15
                    // shows as 3.
                    if (val <= maxValueHour)
                        return val == 0 ? maxValueHour : val;
                    return val - maxValueHour;
                }

                return val;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the remembered 24-hour value rather than the edited value; the incoming
            // value is returned only before any successful Convert.
            return reallyHour == null ? value : reallyHour;
        }
    }

}
