/*
 * Checks under de-DE that month-category cells show the culture's abbreviated month names and that
 * the month dictionary holds the full names. The thread's culture is swapped for the test and
 * restored in finally, so later tests on the same thread keep their own culture.
 */
using System.Globalization;
using System.Threading;
using Evernote.UI.Controls.DatePicker;
using Xunit;

namespace Tests.UI
{
    public class DatePickerTests
    {
        [Fact]
        public void MonthCellsShowTheCulturesShortMonthNames()
        {
            var saved = Thread.CurrentThread.CurrentCulture;
            var culture = new CultureInfo("de-DE");
            Thread.CurrentThread.CurrentCulture = culture;
            try
            {
                for (int month = 1; month <= 12; month++)
                {
                    // Day 1 and year 2020 only fill the constructor; in Month category the cell's
                    // content is the month.
                    var cell = new DayCell(1, month, 2020, CategoryCalendar.Month);
                    Assert.Equal(culture.DateTimeFormat.GetAbbreviatedMonthName(month), cell.Content);
                    Assert.Equal(culture.DateTimeFormat.GetMonthName(month), DateHelper.MonthsDictionary[(Months)month]);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }
    }
}
