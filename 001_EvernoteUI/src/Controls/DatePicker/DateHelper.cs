using System.Collections.Generic;
using System.Globalization;

namespace Evernote.UI.Controls.DatePicker
{
    /// <summary>
    /// Month names of the current culture, read afresh on each use so they follow a change of
    /// language.
    /// </summary>
    public static class DateHelper
    {
        /// <summary>
        /// Full month names, as the calendar's title shows them.
        /// </summary>
        public static Dictionary<Months, string> MonthsDictionary
        {
            get { return ToDictionary(CultureInfo.CurrentCulture.DateTimeFormat.MonthNames); }
        }

        /// <summary>
        /// Short month names, as the cells of the month view show them.
        /// </summary>
        public static Dictionary<Months, string> AbbreviatedMonthNames
        {
            get { return ToDictionary(CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedMonthNames); }
        }

        /// <summary>
        /// The culture's name arrays have 13 entries (the last is empty outside 13-month
        /// calendars); entry 0 is January.
        /// </summary>
        private static Dictionary<Months, string> ToDictionary(string[] names)
        {
            var result = new Dictionary<Months, string>();
            for (int month = 1; month <= 12; month++)
                result.Add((Months)month, names[month - 1]);
            return result;
        }
    }
}
