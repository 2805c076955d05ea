/*
 * Lets the user edit the time of day of a DateTime through parts taken from the control template:
 * hour and minute text boxes, an AM/PM box when the current culture has an AM designator, and
 * increment and decrement buttons. SelectedTime is the central value. Its change callback copies
 * the hour, minute and AM/PM string into SelectedHour, SelectedMinute and SelectedTimeFormat while
 * _isUpdatingTime is set, then raises the bubbling SelectedTimeChanged event. Changes to the hour
 * or minute go the other way, through SetNewTime, into a new SelectedTime. Typing, arrow keys and
 * held buttons act on whichever box _currentlySelectedTextBox points to, and Cut, Paste, dropping
 * and context menus are turned off on those boxes.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Evernote.Common.Logging;

namespace Evernote.UI.Controls.DatePicker
{
    [TemplatePart(Name = "PART_DecrementTime", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_TimeFormat", Type = typeof(CustomTextBox))]
    [TemplatePart(Name = "PART_IncreaseTime", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_Hours", Type = typeof(CustomTextBox))]
    [TemplatePart(Name = "PART_Minutes", Type = typeof(CustomTextBox))]
    public class TimePicker : Control
    {
        #region Static fields

        /// <summary>
        /// Bounds passed to MathUtil for hours and minutes. The hour range 0 to 23 means
        /// SelectedHour holds 24-hour values, and AM/PM is applied separately by
        /// SelectedTimeFormatPropertyChanged.
        /// </summary>
        private const int HourMaxValue = 23;
        private const int MinuteMaxValue = 59;
        private const int HourMinValue = 0;
        private const int MinuteMinValue = 0;
        /// <summary>
        /// Holds "AM" at index 0 and "PM" at index 1, set in the static constructor; the handlers
        /// compare against these entries rather than the culture's own designators.
        /// </summary>
        private static readonly string[] _timeFormats;

        #endregion Static fields

        #region Private fields

        /// <summary>
        /// Set while SelectedTimePropertyChanged pushes values into the part properties, so that
        /// SetNewTime and the nested SelectedTime callback skip their own work instead of feeding
        /// back into SelectedTime.
        /// </summary>
        private bool _isUpdatingTime;
        /// <summary>
        /// True when the thread culture at construction has a non-empty AM designator; decides
        /// whether the AM/PM box is wired or collapsed and whether SelectedTimeFormat keeps a
        /// value.
        /// </summary>
        public readonly bool _isContainTimeFormat;
        /// <summary>
        /// The increment or decrement button currently held down; it is cleared on mouse up, and a
        /// null value stops the repeat timer on its next tick.
        /// </summary>
        private ButtonBase _pressedButton;
        private CustomTextBox _hours;
        private CustomTextBox _minutes;
        private CustomTextBox _timeFormat;
        /// <summary>
        /// The text box that buttons and arrow keys act on. It is set when a box gets focus or
        /// mouse capture, and it starts as the minutes box once that box loads.
        /// </summary>
        private TextBox _currentlySelectedTextBox;
        /// <summary>
        /// Repeat timer for a held button, replaced on each press; its Tag carries the step
        /// direction.
        /// </summary>
        private DispatcherTimer _tmr;

        #endregion Private fields

        #region Dependency properties & RoutedEvents

        /// <summary>
        /// Defaults to DateTime.MaxValue, so the constructor's assignment of DateTime.Now is always
        /// a change and runs the full sync.
        /// </summary>
        public static readonly DependencyProperty SelectedTimeProperty = DependencyProperty.Register(
            "SelectedTime", typeof(DateTime), typeof(TimePicker),
            new UIPropertyMetadata(DateTime.MaxValue, SelectedTimePropertyChanged));

        public static readonly DependencyProperty SelectedHourProperty = DependencyProperty.Register(
            "SelectedHour", typeof(int), typeof(TimePicker),
            new UIPropertyMetadata(0, SelectedHourPropertyChanged));

        public static readonly DependencyProperty SelectedMinuteProperty = DependencyProperty.Register(
            "SelectedMinute", typeof(int), typeof(TimePicker),
            new UIPropertyMetadata(0, SelectedMinutePropertyChanged));

        /// <summary>
        /// The field is private although the wrapper property is public. The value holds the AM or
        /// PM string, or is empty when the culture has no AM designator.
        /// </summary>
        private static readonly DependencyProperty SelectedTimeFormatProperty = DependencyProperty.Register(
            "SelectedTimeFormat", typeof(string), typeof(TimePicker),
            new UIPropertyMetadata(SelectedTimeFormatPropertyChanged));

        /// <summary>
        /// Value forwarded to each template text box's AllowDropType by AllowDropPropertyChanged
        /// and OnApplyTemplate.
        /// </summary>
        public static DependencyProperty AllowDropTypeProperty = DependencyProperty.Register(
            "AllowDropType", typeof(object), typeof(TimePicker),
            new PropertyMetadata(AllowDropPropertyChanged));

        /// <summary>
        /// Bubbles, so ancestors of the picker can handle time changes; raised from
        /// OnTimeSelectedChanged with times of day only.
        /// </summary>
        public static readonly RoutedEvent SelectedTimeChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedTimeChanged", RoutingStrategy.Bubble,
                                             typeof(TimeSelectedChangedEventHandler), typeof(TimePicker));

        #endregion

        public DateTime SelectedTime
        {
            get { return (DateTime)GetValue(SelectedTimeProperty); }
            set { SetValue(SelectedTimeProperty, value); }
        }

        /// <summary>
        /// Date parsed from Tag. It survives only while the resolved SelectedTime equals
        /// DateTime.MinValue, and while it is set SetNewTime takes its date instead of the date of
        /// SelectedTime.
        /// </summary>
        public DateTime? OtherDateTime { get; private set; }

        /// <summary>
        /// First resolves the new value: a Year of 1 means no date was given, so the Tag date is
        /// used instead, or DateTime.MaxValue when Tag is missing or does not parse. Unless a sync
        /// is already running, it then copies hours, minutes and the AM/PM string into the part
        /// properties with _isUpdatingTime set, writes the resolved value back, raises
        /// SelectedTimeChanged and pads the minutes text.
        /// </summary>
        private static void SelectedTimePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TimePicker timePicker = (TimePicker)sender;
            DateTime otherSelectedDateTime;
            if (timePicker.Tag != null && DateTime.TryParse(timePicker.Tag.ToString(), out otherSelectedDateTime))
            {
                timePicker.OtherDateTime = otherSelectedDateTime;
            }
            else
            {
                otherSelectedDateTime = DateTime.MaxValue;
            }

            DateTime newSelectedTime = ((DateTime)e.NewValue).Year != 1 ? ((DateTime)e.NewValue) : otherSelectedDateTime;
            // Reached only when the resolved value still has year 1, which requires a Tag date
            // with year 1; the OtherDateTime date is then combined with the resolved time of day.
            if (newSelectedTime.Year == 1 && timePicker.OtherDateTime != null)
            {
                DateTime dateTime = new DateTime(timePicker.OtherDateTime.Value.Year, timePicker.OtherDateTime.Value.Month, timePicker.OtherDateTime.Value.Day,
                       newSelectedTime.Hour, newSelectedTime.Minute, newSelectedTime.Second, newSelectedTime.Millisecond);
                newSelectedTime = dateTime;
            }

            TimeSpan newTimeSpan = newSelectedTime.TimeOfDay;
            TimeSpan oldTimeSpan = ((DateTime)e.OldValue).TimeOfDay;
            // Any value after DateTime.MinValue clears OtherDateTime, so it stays set only when
            // the resolved value is exactly DateTime.MinValue.
            if (newSelectedTime > DateTime.MinValue)
            {
                timePicker.OtherDateTime = null;
            }
            if (!timePicker._isUpdatingTime)
            {

                // With the flag set, the SelectedHour and SelectedMinute callbacks still validate,
                // but their SetNewTime calls return at once, so SelectedTime is not rebuilt from
                // half-updated parts.
                timePicker.BeginUpdateSelectedTime();

                if (timePicker.SelectedHour != newTimeSpan.Hours)
                    timePicker.SelectedHour = newTimeSpan.Hours;

                if (timePicker.SelectedMinute != newTimeSpan.Minutes)
                    timePicker.SelectedMinute = newTimeSpan.Minutes;

                if (timePicker._isContainTimeFormat)
                {
                    // The tt format gives the culture's AM or PM designator for the new time, e.g.
                    // 15:30 gives the PM designator. The SelectedTimeFormat callback is not
                    // guarded by the flag and may shift SelectedHour by 12.
                    var selectedTimeFormat = string.Format("{0:tt}", newSelectedTime);

                    if (timePicker.SelectedTimeFormat != selectedTimeFormat)
                        timePicker.SelectedTimeFormat = selectedTimeFormat;
                }

                // Writes back the resolved value, which differs from e.NewValue when a year-1
                // value was replaced; the nested callback this triggers skips the sync because the
                // flag is still set.
                timePicker.SelectedTime = newSelectedTime;

                timePicker.EndUpdateSelectedTime();

                // Raised after the flag is cleared and carries only times of day, so a change of
                // date alone still raises the event, with equal new and old times.
                timePicker.OnTimeSelectedChanged(timePicker.SelectedTime.TimeOfDay, oldTimeSpan);

                timePicker.SetCorrectTypeOfMinute();
            }
        }

        public int SelectedHour
        {
            get { return (int)GetValue(SelectedHourProperty); }
            set { SetValue(SelectedHourProperty, value); }
        }

        /// <summary>
        /// Writes back the result of MathUtil.ValidateNumber when it differs from the current hour.
        /// That write re-enters this callback with the corrected value before SetNewTime rebuilds
        /// SelectedTime.
        /// </summary>
        private static void SelectedHourPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TimePicker timePicker = (TimePicker)sender;
            int validValue = MathUtil.ValidateNumber(timePicker.SelectedHour, HourMinValue, HourMaxValue);

            if (validValue != timePicker.SelectedHour)
            {
                timePicker.SelectedHour = validValue;
            }

            SetNewTime(timePicker);
        }

        public int SelectedMinute
        {
            get { return (int)GetValue(SelectedMinuteProperty); }
            set { SetValue(SelectedMinuteProperty, value); }
        }

        /// <summary>
        /// Same pattern as the hour callback, with the 0 to 59 minute bounds.
        /// </summary>
        private static void SelectedMinutePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TimePicker timePicker = (TimePicker)sender;
            int validValue = MathUtil.ValidateNumber(timePicker.SelectedMinute, MinuteMinValue, MinuteMaxValue);

            if (validValue != timePicker.SelectedMinute)
                timePicker.SelectedMinute = validValue;

            SetNewTime(timePicker);
        }

        public string SelectedTimeFormat
        {
            get { return (string)GetValue(SelectedTimeFormatProperty); }
            set { SetValue(SelectedTimeFormatProperty, value); }
        }

        /// <summary>
        /// Keeps SelectedHour on the chosen half of the day: AM with 14 turns it into 2, and PM
        /// with 9 turns it into 21, and each hour change then flows through SetNewTime into
        /// SelectedTime. Without an AM designator the value is forced to empty, which re-enters
        /// once and stops because it no longer changes.
        /// </summary>
        private static void SelectedTimeFormatPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TimePicker timePicker = (TimePicker)sender;
            if (timePicker._isContainTimeFormat)
            {
                var validValue = MathUtil.ValidateTimeFormat(timePicker.SelectedTimeFormat, _timeFormats[0], _timeFormats[1]);

                if (validValue != timePicker.SelectedTimeFormat)
                    timePicker.SelectedTimeFormat = validValue;


                // Every value other than "AM" takes the PM branch.
                if (timePicker.SelectedTimeFormat == _timeFormats[0])
                {
                    if (timePicker.SelectedHour >= 12)
                        timePicker.SelectedHour -= 12;
                }
                else if (timePicker.SelectedHour < 12)
                    timePicker.SelectedHour += 12;

            }
            else
            {
                timePicker.SelectedTimeFormat = string.Empty;
            }
        }

        public TimePicker()
        {
            // The culture is read once here, so a culture change after construction does not show
            // or hide the AM/PM box.
            _isContainTimeFormat = !string.IsNullOrEmpty(Thread.CurrentThread.CurrentCulture.DateTimeFormat.AMDesignator);
            // Runs the full SelectedTime sync before any template exists, so the part properties
            // hold the current hour and minute from the start.
            SelectedTime = DateTime.Now;
        }

        static TimePicker()
        {
            // Index 0 is the morning entry and index 1 the afternoon entry; GetTimeFormat, the
            // AM/PM branch of ElementTextChanged and every MathUtil format call rely on that
            // order.
            _timeFormats = new[] { "AM", "PM" };

            // Makes the control look up its default style keyed by the TimePicker type.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(TimePicker), new FrameworkPropertyMetadata(typeof(TimePicker)));
        }

        /// <summary>
        /// Maps a 24-hour value to its half of the day: 0 to 11 give "AM" and 12 or more give "PM",
        /// e.g. 12 gives "PM".
        /// </summary>
        public static string GetTimeFormat(int hours)
        {
            return hours < 12 || hours == 0 ? _timeFormats[0] : _timeFormats[1];
        }

        /// <summary>
        /// Forwards the new value to whichever template boxes already exist; boxes found later
        /// receive the current value in OnApplyTemplate.
        /// </summary>
        private static void AllowDropPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimePicker timePicker = (TimePicker)d;
            if (timePicker._hours != null)
                timePicker._hours.AllowDropType = e.NewValue;
            if (timePicker._minutes != null)
                timePicker._minutes.AllowDropType = e.NewValue;
            if (timePicker._timeFormat != null)
                timePicker._timeFormat.AllowDropType = e.NewValue;
        }

        public object AllowDropType
        {
            get
            {
                return GetValue(AllowDropTypeProperty);
            }
            set
            {
                SetValue(AllowDropTypeProperty, value);
            }
        }

        /// <summary>
        /// Looks up each named part and skips any the template lacks. It wires the text boxes for
        /// validated typing and caret navigation, and the buttons for single and held steps.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // One binding per command is shared by all three boxes; SuppressCommand disables Cut
            // and Paste, and together with the cleared context menus and disabled dropping this
            // keeps text edits inside the handlers below.
            var composition = new CommandBinding(ApplicationCommands.Cut, null, SuppressCommand);
            var pasting = new CommandBinding(ApplicationCommands.Paste, null, SuppressCommand);

            _hours = (GetTemplateChild("PART_Hours") as CustomTextBox);
            if (_hours != null)
            {
                _hours.AllowDrop = false;
                _hours.IsEnableBaseAllowDrop = false;
                _hours.AllowDropType = AllowDropType;
                // The Changes tag tells the shared handlers which field a box edits.
                _hours.Tag = Changes.Hour;
                _hours.PreviewTextInput += ElementTextChanged;
                _hours.KeyUp += ElementsKeyUp;
                _hours.PreviewKeyDown += hoursMinutes_PreviewKeyDown;
                _hours.GotFocus += TextGotFocus;
                // Mouse capture from a click is handled like focus, so clicking into a box records
                // it as current and selects its text.
                _hours.GotMouseCapture += TextGotFocus;
                _hours.ContextMenu = null;
                _hours.CommandBindings.Add(composition);
                _hours.CommandBindings.Add(pasting);
            }

            _minutes = (GetTemplateChild("PART_Minutes") as CustomTextBox);
            if (_minutes != null)
            {
                _minutes.AllowDrop = false;
                _minutes.IsEnableBaseAllowDrop = false;
                _minutes.AllowDropType = AllowDropType;
                _minutes.Tag = Changes.Minute;
                _minutes.PreviewTextInput += ElementTextChanged;
                _minutes.KeyUp += ElementsKeyUp;
                _minutes.PreviewKeyDown += hoursMinutes_PreviewKeyDown;
                _minutes.GotFocus +=  TextGotFocus;
                _minutes.GotMouseCapture += TextGotFocus;
                _minutes.ContextMenu = null;
                _minutes.CommandBindings.Add(composition);
                _minutes.CommandBindings.Add(pasting);
                // Minutes get two extra handlers so their text is padded to two digits when first
                // loaded and whenever focus leaves.
                _minutes.Loaded += minutes_Loaded;
                _minutes.LostFocus += _minutes_LostFocus;
            }

            _timeFormat = (GetTemplateChild("PART_TimeFormat") as CustomTextBox);
            if (_timeFormat != null)
            {
                if (_isContainTimeFormat)
                {
                    _timeFormat.IsEnableBaseAllowDrop = false;
                    _timeFormat.AllowDropType = AllowDropType;
                    _timeFormat.AllowDrop = false;
                    _timeFormat.Tag = Changes.TimeFormat;
                    _timeFormat.PreviewTextInput += ElementTextChanged;
                    _timeFormat.KeyUp += ElementsKeyUp;
                    _timeFormat.PreviewKeyDown += timeFormat_PreviewKeyDown;
                    _timeFormat.GotFocus += TextGotFocus;
                    _timeFormat.GotMouseCapture += TextGotFocus;
                    _timeFormat.ContextMenu = null;
                    _timeFormat.CommandBindings.Add(composition);
                    _timeFormat.CommandBindings.Add(pasting);
                }
                else
                {
                    // Without an AM designator the AM/PM box is hidden and left unwired.
                    _timeFormat.Visibility = Visibility.Collapsed;
                }
            }

            var incrementingTimer = (GetTemplateChild("PART_IncreaseTime") as ButtonBase);
            if (incrementingTimer != null)
            {
                incrementingTimer.Tag = IncDecType.Increment;
                // The buttons cannot take focus, so the text box that had focus stays the target
                // of each step.
                incrementingTimer.Focusable = false;
                incrementingTimer.Click += IncreaseDecrementTime;
                // Both buttons share this handler; the Tag set above tells it and the timer which
                // direction to step.
                incrementingTimer.PreviewMouseLeftButtonDown += decrementButton_MouseDown;
            }

            var decrementingTimer = (GetTemplateChild("PART_DecrementTime") as ButtonBase);
            if (decrementingTimer != null)
            {
                decrementingTimer.Tag = IncDecType.Decrement;
                decrementingTimer.Focusable = false;
                decrementingTimer.Click += IncreaseDecrementTime;
                decrementingTimer.PreviewMouseLeftButtonDown += decrementButton_MouseDown;
            }
        }

        private void _minutes_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                SetCorrectTypeOfMinute();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Detaches itself so it runs once. It marks minutes as current because
        /// SetCorrectTypeOfMinute only pads the current box, e.g. turning "5" into "05".
        /// </summary>
        private void minutes_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var tb = (CustomTextBox)sender;
                tb.Loaded -= minutes_Loaded;
                _currentlySelectedTextBox = tb;
                SetCorrectTypeOfMinute();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }



        /// <summary>
        /// Reports the command as unavailable and handled so it routes no further.
        /// </summary>
        private static void SuppressCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
        }


        #region Private events

        /// <summary>
        /// Ends a held-button repeat: detaches this handler, stops the timer and clears the pressed
        /// button.
        /// </summary>
        private void decrementButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                _pressedButton.PreviewMouseLeftButtonUp -= decrementButton_PreviewMouseLeftButtonUp;
                _tmr.Tick -= tmr_Tick;
                _tmr.Stop();
                _pressedButton = null;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Starts auto-repeat for a held button. Any previous timer is stopped first so two timers
        /// never tick together, and a new 500 ms timer stores the button's direction. The mouse-up
        /// handler is removed before it is added, so repeated presses attach it only once.
        /// </summary>
        private void decrementButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (_tmr != null)
                {
                    _tmr.Tick -= tmr_Tick;
                    _tmr.Stop();
                }
                _pressedButton = (ButtonBase)sender;
                _tmr = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(500),
                    Tag = (IncDecType)_pressedButton.Tag
                };
                _tmr.Tick += tmr_Tick;
                _tmr.Start();
                _pressedButton.PreviewMouseLeftButtonUp -= decrementButton_PreviewMouseLeftButtonUp;
                _pressedButton.PreviewMouseLeftButtonUp += decrementButton_PreviewMouseLeftButtonUp;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Each tick steps once in the timer's direction while the left button stays down, and
        /// stops the timer once it is released.
        /// </summary>
        private void tmr_Tick(object sender, EventArgs e)
        {
            try
            {
                if (_pressedButton == null)
                {
                    _tmr.Tick -= tmr_Tick;
                    _tmr.Stop();
                    return;
                }
                else if (_pressedButton != null)
                {
                    // A pointer dragged off the button skips ticks without stopping the timer, so
                    // moving back onto the button resumes stepping.
                    var position = Mouse.GetPosition(_pressedButton);
                    if (position.X < 0 || position.X > _pressedButton.Width ||
                        position.Y < 0 || position.Y > _pressedButton.Height)
                        return;
                }

                if (Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    if ((IncDecType)_tmr.Tag == IncDecType.Increment)
                    {
                        IncrementDecrementTime(true);
                    }
                    else
                        IncrementDecrementTime(false);
                }
                else
                {
                    // The left button is no longer pressed, so the tick stops the timer itself.
                    _tmr.Tick -= tmr_Tick;
                    _tmr.Stop();
                }

                // Pads the minutes and reselects the current box so the next typed digit replaces
                // the whole field.
                SetCorrectTypeOfMinute();
                if (_currentlySelectedTextBox != null)
                    _currentlySelectedTextBox.SelectAll();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Up and Down toggle AM/PM through IncrementDecrementTime. Every key other than A, P, Up,
        /// Down, Left and Tab is marked handled, so only those reach the box, and a typed A or P is
        /// then handled in ElementTextChanged.
        /// </summary>
        private void timeFormat_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                IncrementDecrementTime(true);
                SetCorrectTypeOfMinute();
            }
            else if (e.Key == Key.Down)
            {
                IncrementDecrementTime(false);
                SetCorrectTypeOfMinute();
            }

            if (e.Key != Key.A && e.Key != Key.P &&
                e.Key != Key.Up && e.Key != Key.Down &&
                e.Key != Key.Left && e.Key != Key.Tab)
                e.Handled = true;
        }

        /// <summary>
        /// Up and Down step the focused hour or minute; Space, Delete and Backspace are swallowed
        /// so the keyboard cannot clear a field.
        /// </summary>
        private void hoursMinutes_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                IncrementDecrementTime(true);
                SetCorrectTypeOfMinute();
            }
            else if (e.Key == Key.Down)
            {
                IncrementDecrementTime(false);
                SetCorrectTypeOfMinute();
            }

            if (e.Key == Key.Space || e.Key == Key.Delete || e.Key == Key.Back)
                e.Handled = true;
        }

        /// <summary>
        /// Records the box as the target of buttons and arrow keys, and selects its text so typing
        /// replaces it.
        /// </summary>
        private void TextGotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                var textBox = ((CustomTextBox)sender);
                _currentlySelectedTextBox = textBox;
                textBox.SelectAll();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Handles all typed text itself and marks it handled, so the TextBox never inserts
        /// characters on its own, and non-digit input in the hour and minute boxes is dropped.
        /// </summary>
        private void ElementTextChanged(object sender, TextCompositionEventArgs e)
        {
            try
            {
                var changes = (Changes)((System.Windows.Controls.TextBox)sender).Tag;

                if (changes != Changes.TimeFormat)
                {
                    int newVal;
                    if (int.TryParse(e.Text.Trim(), out newVal) && _currentlySelectedTextBox != null)
                    {
                        // The caret position is saved before the selected text is removed, because
                        // replacing Text can move the caret; the shorter-text case below uses this
                        // saved position.
                        var caretIndex = _currentlySelectedTextBox.CaretIndex;
                        if (_currentlySelectedTextBox.SelectionLength > 0)
                            _currentlySelectedTextBox.Text = _currentlySelectedTextBox.Text.Remove(_currentlySelectedTextBox.SelectionStart, _currentlySelectedTextBox.SelectionLength);

                        string pressedNumber;
                        // With two characters present, the typed digit replaces the first one when
                        // the caret is at 0 and the second one otherwise: "45" with the caret at 1
                        // and a typed 7 gives "47", and with the caret at 0 and a typed 3 gives
                        // "35". Shorter text gets the digit prepended or appended.
                        if (_currentlySelectedTextBox.Text.Length == 2)
                            pressedNumber = _currentlySelectedTextBox.CaretIndex == 0 ? e.Text + _currentlySelectedTextBox.Text[1] : _currentlySelectedTextBox.Text[0] + e.Text;
                        else
                            pressedNumber = caretIndex == 0 ? e.Text + _currentlySelectedTextBox.Text : _currentlySelectedTextBox.Text + e.Text;
                        var selectedDate = string.Empty;

                        if (changes == Changes.Hour)
                        {
                            // MathUtil.ValidateNumber receives the 0 to 23 bounds, and assigning
                            // SelectedHour runs its callback, which rebuilds SelectedTime through
                            // SetNewTime.
                            SelectedHour = MathUtil.ValidateNumber(pressedNumber, HourMinValue, HourMaxValue);
                            selectedDate = SelectedHour.ToString();

                            AdjustCaretIndexOrMoveToNeighbour(_hours, _minutes);
                        }
                        else if (changes == Changes.Minute)
                        {
                            SelectedMinute = MathUtil.ValidateNumber(pressedNumber, MinuteMinValue, MinuteMaxValue);
                            selectedDate = SelectedMinute.ToString();
                            // Minutes rewrite the box text directly from the validated value and
                            // put the caret at the end.
                            _currentlySelectedTextBox.Text = selectedDate;
                            _currentlySelectedTextBox.CaretIndex = 2;
                            AdjustCaretIndexOrMoveToNeighbour(_minutes, _timeFormat);
                        }

                        // A box left empty by the selection removal is refilled with the new
                        // value, with the caret after its first character.
                        if (string.IsNullOrEmpty(_currentlySelectedTextBox.Text))
                        {
                            _currentlySelectedTextBox.Text = selectedDate;
                            _currentlySelectedTextBox.CaretIndex = 1;
                        }
                    }
                }
                else
                {
                    // Uppercases the typed text and picks AM when it is a prefix of "AM", e.g.
                    // "a", and PM otherwise, e.g. "p"; the result sets both the property and the
                    // box text.
                    var validValue = MathUtil.ValidateTimeFormat(_timeFormats[0].StartsWith(e.Text.ToUpper()) ? _timeFormats[0] : _timeFormats[1],
                        _timeFormats[0], _timeFormats[1]);
                    SelectedTimeFormat = _timeFormat.Text = validValue;
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Caret position seen at the previous KeyUp; -1 means no key has been released yet.
        /// </summary>
        private int _lastCaretIndex = -1;

        /// <summary>
        /// Moves focus only when the caret did not move since the last key release, so an arrow key
        /// must be pressed once more at an edge. In minutes with the caret at 1, a Left brings it
        /// to 0, and only the next Left focuses hours. Shift alone keeps focus so selections can be
        /// extended.
        /// </summary>
        private void ElementsKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (ModifierKeys.Shift != Keyboard.Modifiers && _lastCaretIndex == _currentlySelectedTextBox.CaretIndex)
                {
                    var changes = (Changes)((System.Windows.Controls.TextBox)sender).Tag;

                    if (changes == Changes.Hour)
                        TryFocusNeighbourControl(_hours, null, _minutes, e.Key);
                    else if (changes == Changes.Minute)
                        TryFocusNeighbourControl(_minutes, _hours, _timeFormat, e.Key);
                    else if (changes == Changes.TimeFormat)
                        TryFocusNeighbourControl(_timeFormat, _minutes, null, e.Key);
                }
                _lastCaretIndex = _currentlySelectedTextBox.CaretIndex;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Click handler of both buttons: the direction comes from the button's Tag, then the
        /// minutes are padded and the current box reselected.
        /// </summary>
        private void IncreaseDecrementTime(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((IncDecType)((FrameworkElement)sender).Tag == IncDecType.Increment)
                    IncrementDecrementTime(true);
                else
                    IncrementDecrementTime(false);

                SetCorrectTypeOfMinute();
                if (_currentlySelectedTextBox != null)
                    _currentlySelectedTextBox.SelectAll();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        #endregion

        /// <summary>
        /// Pads a one-character minute text with a leading zero, e.g. "5" becomes "05", but only
        /// while the minutes box is the current one.
        /// </summary>
        internal void SetCorrectTypeOfMinute()
        {
            try
            {
                if (_minutes != null && _minutes == _currentlySelectedTextBox && _minutes.Text.Length < 2)
                {
                    _minutes.Text = "0" + _minutes.Text;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Chooses the field from the current box. Hours step within 0 to 23, and the AM/PM box
        /// toggles without using the direction. Any other case, including no current box, steps
        /// minutes starting from the minutes text.
        /// </summary>
        private void IncrementDecrementTime(bool increment)
        {
            try
            {
                if (_hours == _currentlySelectedTextBox)
                    SelectedHour = MathUtil.IncrementDecrementNumber(SelectedHour.ToString(), HourMinValue, HourMaxValue, increment);
                else if (_timeFormat == _currentlySelectedTextBox)
                    SelectedTimeFormat = MathUtil.IncrementDecrementTimeFormat(_timeFormat.Text, _timeFormats[0], _timeFormats[1]);
                else
                    SelectedMinute = MathUtil.IncrementDecrementNumber(_minutes.Text, MinuteMinValue, MinuteMaxValue, increment);

            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Left moves to the left neighbour only from caret 0, and Right moves to the right
        /// neighbour only from the end of the text; a null neighbour, such as left of hours or
        /// right of AM/PM, means no move.
        /// </summary>
        private static void TryFocusNeighbourControl(TextBox currentControl, TextBox leftControl, TextBox rightControl, Key keyPressed)
        {
            if (keyPressed == Key.Left && leftControl != null && currentControl.CaretIndex == 0)
            {
                leftControl.Focus();
            }
            else if (keyPressed == Key.Right && rightControl != null && currentControl.CaretIndex == currentControl.Text.Length)
            {
                rightControl.Focus();
            }
        }

        /// <summary>
        /// Moves a caret at 0 to position 1, so the next digit goes after the one just typed.
        /// </summary>
        private static void AdjustCaretIndexOrMoveToNeighbour(TextBox current, TextBox neighbour)
        {
            if (current.CaretIndex == 0)
                current.CaretIndex += 1;
        }

        /// <summary>
        /// Rebuilds SelectedTime from SelectedHour and SelectedMinute with seconds set to zero. It
        /// keeps the date of SelectedTime, or of OtherDateTime when that is set. Nothing happens
        /// during a sync or when the time of day already matches. For example, 09:30:15 with the
        /// minute changed to 45 becomes 09:45:00, and that assignment runs the full SelectedTime
        /// callback and raises the event.
        /// </summary>
        private static void SetNewTime(TimePicker timePicker)
        {
            if (!timePicker._isUpdatingTime)
            {
                TimeSpan time = new TimeSpan(timePicker.SelectedHour, timePicker.SelectedMinute, 0);
                if (timePicker.SelectedTime.TimeOfDay != time)
                {
                    int year = timePicker.SelectedTime.Year, month = timePicker.SelectedTime.Month, day = timePicker.SelectedTime.Day;
                    if (timePicker.OtherDateTime != null)
                    {
                        year = timePicker.OtherDateTime.Value.Year;
                        month = timePicker.OtherDateTime.Value.Month;
                        day = timePicker.OtherDateTime.Value.Day;
                    }
                    var dateTime = new DateTime(year, month, day, time.Hours, time.Minutes, time.Seconds);
                    timePicker.SelectedTime = dateTime;
                }

            }

        }

        #region Helpers Methods

        private void BeginUpdateSelectedTime()
        {
            _isUpdatingTime = true;
        }

        private void EndUpdateSelectedTime()
        {
            _isUpdatingTime = false;
        }

        #endregion

        #region Events assigment

        /// <summary>
        /// Builds the routed event args with times of day and raises SelectedTimeChanged from this
        /// control.
        /// </summary>
        private void OnTimeSelectedChanged(TimeSpan newTime, TimeSpan oldTime)
        {
            TimeSelectedChangedRoutedEventArgs args = new TimeSelectedChangedRoutedEventArgs(SelectedTimeChangedEvent);
            args.NewTime = newTime;
            args.OldTime = oldTime;
            RaiseEvent(args);
        }

        /// <summary>
        /// Maps the CLR event onto the routed event, so handlers added here and handlers attached
        /// on ancestors receive the same bubbling notifications.
        /// </summary>
        public event TimeSelectedChangedEventHandler SelectedTimeChanged
        {
            add { AddHandler(SelectedTimeChangedEvent, value); }
            remove { RemoveHandler(SelectedTimeChangedEvent, value); }
        }

        #endregion
    }
}
