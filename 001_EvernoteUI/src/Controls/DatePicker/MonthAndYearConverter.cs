/*
 * Provides two WPF binding converters for the calendar header, both one-way, since each
 * ConvertBack throws. Both parse a display-mode value into CategoryCalendar; Enum.Parse throws
 * when that value is not a member name or number, and a null value fails on ToString.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Markup;
using Evernote.Common.Logging;

namespace Evernote.UI.Controls.DatePicker
{
    /// <summary>
    /// Shows the day grid only in Day mode and collapses it in every other mode.
    /// </summary>
    public class VisibiliyOfDaysConveter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var calVal = (CategoryCalendar)Enum.Parse(typeof(CategoryCalendar), value.ToString());
            if (calVal == CategoryCalendar.Day)
                return System.Windows.Visibility.Visible;

            return System.Windows.Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Builds the header text from a multi-binding whose values are read by index: 0 is the month
    /// number, 1 is the year, 2 is the display mode, and 3 and 4 are optional minimum and maximum
    /// DateTimes.
    /// </summary>
    public class MonthAndYearConverter : IMultiValueConverter
    {
        /// <summary>
        /// Zero-pads years to four digits, so year 5 is shown as "0005".
        /// </summary>
        const string YearFormat = "{0:D4}";

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string str = string.Empty;

            var currentDisplay = (CategoryCalendar)Enum.Parse(typeof(CategoryCalendar), values[2].ToString());
            int currCenturyYear;
            // An unparsable year falls back to the current year, as the month does further down.
            if (!int.TryParse(values[1].ToString(), out currCenturyYear))
            {
                currCenturyYear = DateTime.Now.Year;
            }

            if (currentDisplay == CategoryCalendar.Year)
            {
                // The loop overwrites the digit on every pass, so it ends holding the year's last
                // digit. A leading minus sign fails the parse and is skipped.
                var displayCenturyDigit = 0;
                foreach (var c in currCenturyYear.ToString())
                {
                    int numDigit;
                    if (int.TryParse(c.ToString(), out numDigit))
                    {
                        displayCenturyDigit = numDigit;
                    }
                }
                var minDate = values[3] is DateTime ? (DateTime)values[3] : DateTime.MinValue;
                var maxDate = values[4] is DateTime ? (DateTime)values[4] : DateTime.MaxValue;
                // Subtracting the last digit gives the start of the decade: 1987 gives the range
                // 1980-1989. The start is raised to minDate's year and the end is lowered to
                // maxDate's year when those limits fall inside the decade.
                var minYear = currCenturyYear - displayCenturyDigit <= minDate.Year ? minDate.Year : currCenturyYear - displayCenturyDigit;
                var maxYear = minYear + 9 >= maxDate.Year ? maxDate.Year : minYear + 9;
                str = string.Format(YearFormat, minYear) + "-" + string.Format(YearFormat, maxYear);
            }
            else
            {
                if (currentDisplay == CategoryCalendar.Day)
                {
                    int monthIndex;
                    if (!int.TryParse(values[0].ToString(), out monthIndex))
                    {
                        monthIndex = DateTime.Now.Month;
                    }
                    // The month number is parsed as an enum value and looked up in the month-name
                    // dictionary, giving text such as "<month name>, 1987". Modes other than Year
                    // and Day show only the padded year.
                    string monthStr = DateHelper.MonthsDictionary[(Months)Enum.Parse(typeof(Months), monthIndex.ToString())];
                    str = monthStr + ", ";
                }
                str += string.Format(YearFormat, currCenturyYear);
            }
            return str;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
