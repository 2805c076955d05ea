/*
 * Holds one cell of a calendar grid. The cell shows a day number, an abbreviated month name or a
 * year, according to the CategoryCalendar fixed in the constructor. The day, month and year do not
 * change after construction. IsEnabled and IsInCurrentMonth raise PropertyChanged when set, so
 * bound views refresh.
 */
using System;
using System.ComponentModel;

namespace Evernote.UI.Controls.DatePicker
{
    public class DayCell : INotifyPropertyChanged
    {
        private bool _isInCurrentMonth = false;
        private readonly CategoryCalendar _categoryCalendar;

        public int DayNumber { get; private set; }
        public int MonthNumber { get; private set; }
        public int YearNumber { get; private set; }

        public string Content
        {
            get
            {
                // Day and Month categories choose their own text; any other category value shows
                // the year.
                switch (_categoryCalendar)
                {
                    case CategoryCalendar.Day:
                        return DayNumber.ToString();
                    case CategoryCalendar.Month:
                        // Enum.Parse on a digit string returns the member with that underlying
                        // value, so MonthNumber 3 becomes (Months)3 and is used as the lookup key.
                        return DateHelper.AbbreviatedMonthNames[
                                        (Months)Enum.Parse(typeof(Months), MonthNumber.ToString())];
                    default:
                        return YearNumber.ToString();
                }
            }
        }


        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; OnPropertyChanged("IsEnabled"); }
        }

        public bool IsInCurrentMonth
        {
            get { return _isInCurrentMonth; }
            set { _isInCurrentMonth = value; OnPropertyChanged("IsInCurrentMonth"); }
        }
        public DayCell(int day, int month, int year, CategoryCalendar categoryCalendar)
        {
            _categoryCalendar = categoryCalendar;
            DayNumber = day;
            MonthNumber = month;
            YearNumber = year;
        }

        private void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;


    }
}
