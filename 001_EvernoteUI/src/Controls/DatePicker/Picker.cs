using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Evernote.Common.Logging;

namespace Evernote.UI.Controls.DatePicker
{
    /// <summary>
    /// The calendar the date picker drops down: a title between back and forward buttons over a
    /// grid of cells. The Day view shows the six weeks around the viewed month; clicking the title
    /// zooms out to the months of the year and then to the years of the decade, and clicking a
    /// month or a year zooms back in. Clicking a day selects it and raises SelectedDateChanged,
    /// with IsMonthChanged set when the day lies outside the month shown.
    /// </summary>
    public class Picker : Grid
    {
        private const int DayCells = 42;

        public static readonly RoutedEvent SelectedDateChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedDateChanged", RoutingStrategy.Bubble, typeof(DateSelectedChangedEventHandler), typeof(Picker));

        private readonly Button _title;
        private readonly UniformGrid _weekDays;
        private readonly UniformGrid _cells;
        private CategoryCalendar _category = CategoryCalendar.Day;
        private DateTime _defaultViewedDate;
        // The first day of the month shown.
        private DateTime _viewed;

        public Picker()
        {
            Background = SystemColors.WindowBrush;
            MinWidth = 200;
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition());
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition());

            AddChild(NewButton("<", BackForwardType.Back, BackForward_Click), 0, 0, 1);
            _title = NewButton(null, null, Title_Click);
            AddChild(_title, 0, 1, 1);
            AddChild(NewButton(">", BackForwardType.Forward, BackForward_Click), 0, 2, 1);
            _weekDays = new UniformGrid { Rows = 1, Columns = 7 };
            AddChild(_weekDays, 1, 0, 3);
            _cells = new UniformGrid();
            AddChild(_cells, 2, 0, 3);

            CurrentlySelectedDate = DateTime.Today;
            DefaultViewedDate = DateTime.Today;
        }

        public event DateSelectedChangedEventHandler SelectedDateChanged
        {
            add { AddHandler(SelectedDateChangedEvent, value); }
            remove { RemoveHandler(SelectedDateChangedEvent, value); }
        }

        /// <summary>
        /// The day last clicked; today until then.
        /// </summary>
        public DateTime CurrentlySelectedDate { get; private set; }

        /// <summary>
        /// True after a click on a day outside the month shown; the date picker clears it.
        /// </summary>
        public bool IsMonthChanged { get; set; }

        /// <summary>
        /// The date the calendar opens on: setting it shows its month in the Day view, with its
        /// day marked.
        /// </summary>
        public DateTime DefaultViewedDate
        {
            get { return _defaultViewedDate; }
            set
            {
                _defaultViewedDate = value;
                _viewed = new DateTime(value.Year, value.Month, 1);
                _category = CategoryCalendar.Day;
                Refresh();
            }
        }

        private void AddChild(UIElement element, int row, int column, int columnSpan)
        {
            SetRow(element, row);
            SetColumn(element, column);
            SetColumnSpan(element, columnSpan);
            Children.Add(element);
        }

        private static Button NewButton(object content, object tag, RoutedEventHandler click)
        {
            var button = new Button { Content = content, Tag = tag, Focusable = false };
            button.Click += click;
            return button;
        }

        private void Refresh()
        {
            var culture = CultureInfo.CurrentCulture;
            _title.Content = new MonthAndYearConverter().Convert(
                new object[] { _viewed.Month, _viewed.Year, _category, DateTime.MinValue, DateTime.MaxValue },
                typeof(string), null, culture);
            _weekDays.Visibility = (Visibility)new VisibiliyOfDaysConveter().Convert(_category, typeof(Visibility), null, culture);

            var format = culture.DateTimeFormat;
            _weekDays.Children.Clear();
            for (int i = 0; i < 7; i++)
            {
                string name = format.ShortestDayNames[((int)format.FirstDayOfWeek + i) % 7];
                _weekDays.Children.Add(new TextBlock { Text = name, HorizontalAlignment = HorizontalAlignment.Center });
            }

            _cells.Children.Clear();
            _cells.Columns = _category == CategoryCalendar.Day ? 7 : 4;
            if (_category == CategoryCalendar.Day)
            {
                // The weeks start on the culture's first day; near the ends of the calendar the
                // cells that would fall outside it are left out.
                int lead = ((int)_viewed.DayOfWeek - (int)format.FirstDayOfWeek + 7) % 7;
                DateTime start = _viewed.AddDays(-Math.Min(lead, (_viewed - DateTime.MinValue).Days));
                for (int i = 0; i < DayCells && i <= (DateTime.MaxValue - start).Days; i++)
                {
                    DateTime date = start.AddDays(i);
                    var cell = new DayCell(date.Day, date.Month, date.Year, CategoryCalendar.Day)
                    {
                        IsInCurrentMonth = date.Month == _viewed.Month
                    };
                    AddCell(cell, date == _defaultViewedDate.Date);
                }
            }
            else if (_category == CategoryCalendar.Month)
            {
                for (int month = 1; month <= 12; month++)
                    AddCell(new DayCell(1, month, _viewed.Year, CategoryCalendar.Month) { IsInCurrentMonth = true }, false);
            }
            else
            {
                // The decade with a year of each neighbour, as MonthAndYearConverter titles it.
                int decade = _viewed.Year - _viewed.Year % 10;
                for (int year = decade - 1; year <= decade + 10; year++)
                {
                    if (year >= DateTime.MinValue.Year && year <= DateTime.MaxValue.Year)
                        AddCell(new DayCell(1, 1, year, CategoryCalendar.Year) { IsInCurrentMonth = year / 10 == decade / 10 }, false);
                }
            }
        }

        private void AddCell(DayCell cell, bool marked)
        {
            var button = NewButton(cell.Content, cell, Cell_Click);
            button.IsEnabled = cell.IsEnabled;
            if (!cell.IsInCurrentMonth)
                button.Foreground = SystemColors.GrayTextBrush;
            if (marked)
                button.FontWeight = FontWeights.Bold;
            _cells.Children.Add(button);
        }

        /// <summary>
        /// Moves the view by a number of months, staying within the calendar's years.
        /// </summary>
        private void MoveView(int months)
        {
            int total = _viewed.Year * 12 + _viewed.Month - 1 + months;
            int year = total / 12;
            if (year < DateTime.MinValue.Year || year > DateTime.MaxValue.Year)
                return;
            _viewed = new DateTime(year, total % 12 + 1, 1);
            Refresh();
        }

        private void BackForward_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int step = _category == CategoryCalendar.Day ? 1 : _category == CategoryCalendar.Month ? 12 : 120;
                MoveView((BackForwardType)((Button)sender).Tag == BackForwardType.Back ? -step : step);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void Title_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_category != CategoryCalendar.Year)
                {
                    _category++;
                    Refresh();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void Cell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var cell = (DayCell)((Button)sender).Tag;
                if (_category == CategoryCalendar.Day)
                {
                    var oldDate = CurrentlySelectedDate;
                    CurrentlySelectedDate = new DateTime(cell.YearNumber, cell.MonthNumber, cell.DayNumber);
                    IsMonthChanged = !cell.IsInCurrentMonth;
                    RaiseEvent(new DateSelectedChangedRoutedEventArgs(SelectedDateChangedEvent)
                    {
                        OldDate = oldDate,
                        NewDate = CurrentlySelectedDate
                    });
                    return;
                }

                // A month opens its days, a year its months.
                _viewed = _category == CategoryCalendar.Month
                    ? new DateTime(_viewed.Year, cell.MonthNumber, 1)
                    : new DateTime(cell.YearNumber, _viewed.Month, 1);
                _category--;
                Refresh();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
    }
}
