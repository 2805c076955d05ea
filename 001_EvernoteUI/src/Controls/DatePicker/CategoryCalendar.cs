/*
 * Three explicitly numbered values: Day is 0, Month 1, Year 2.
 */
namespace Evernote.UI.Controls.DatePicker
{
    public enum CategoryCalendar
    {
        Day = 0,
        Month = 1,
        Year = 2
    }
}
