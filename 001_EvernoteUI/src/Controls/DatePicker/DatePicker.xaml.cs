/*
 * Implements a date picker built on an editable combo box whose drop-down popup hosts a Picker
 * calendar taken from the "containerGrid" resource. The selected value lives in the
 * CurrentlySelectedDate dependency property, and its change callback writes the short date string
 * into the combo box text. Text typed into the box is parsed back into the property on Enter, on
 * focus loss, or when the box is cleared without focus. Picking a day in the calendar replaces
 * only the date part and keeps the time of day. A drop overlay named stack appears when tag-list
 * data is dragged in and is hidden again on drop, drag leave, mouse movement over it, or text-box
 * focus. Each instance handler logs any exception instead of letting it propagate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Evernote.UI.UIControllers;
using Evernote.Common.Logging;

namespace Evernote.UI.Controls.DatePicker
{
    public partial class DatePicker
    {
        /// <summary>
        /// Set once the popup has received the calendar grid, so later Loaded events skip the
        /// template lookup and the handlers are not attached a second time.
        /// </summary>
        private bool _comboLoaded;

        /// <summary>
        /// The DateTime.Now default is evaluated once, when the property is registered, so every
        /// instance that never sets a value shares that same moment rather than its own creation
        /// time.
        /// </summary>
        public static readonly DependencyProperty CurrentlySelectedDateProperty = DependencyProperty.Register(
          "CurrentlySelectedDate", typeof(DateTime), typeof(Controls.DatePicker.DatePicker),
          new UIPropertyMetadata(DateTime.Now, CurrentlySelectedDatePropertyChanged));

        public static DependencyProperty AllowDropTypeProperty = DependencyProperty.Register(
            "AllowDropType", typeof(object), typeof(Controls.DatePicker.DatePicker));

        public DateTime CurrentlySelectedDate
        {
            get { return (DateTime)GetValue(CurrentlySelectedDateProperty); }
            set { SetValue(CurrentlySelectedDateProperty, value); }
        }

        public Object AllowDropType
        {
            get { return GetValue(AllowDropTypeProperty); }
            set { SetValue(AllowDropTypeProperty, value); }
        }

        static DatePicker()
        {
            // Class handlers apply to every UIElement and cannot be removed, so one is added for
            // the type. The Target check dispatches each call to the matching instance.
            EventManager.RegisterClassHandler(typeof(UIElement), AccessKeyManager.AccessKeyPressedEvent, new AccessKeyPressedEventHandler(OnAccessKeyPressedClass));
        }

        private static void OnAccessKeyPressedClass(object sender, AccessKeyPressedEventArgs e)
        {
            var picker = e.Target as DatePicker;
            if (picker != null)
            {
                picker.OnAccessKeyPressed(sender, e);
            }
        }

        public DatePicker()
        {
            InitializeComponent();
            comboBox.Loaded += comboBox_Loaded;
            control.PreviewDrop += control_previewDrop;
            control.DragEnter += control_dragEnter;
            control.DragLeave += control_previewDrop;
            stack.PreviewMouseMove += stack_PreviewMouseMove;
        }

        /// <summary>
        /// Focus moves to the combo box only when this picker is the access-key target and its
        /// window is active, so an access key pressed in an inactive window is ignored.
        /// </summary>
        private void OnAccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
        {
            try
            {
                if (e.Target == this && comboBox != null)
                {
                    var mainWindow = Window.GetWindow(this);
                    if (mainWindow != null && mainWindow.IsActive)
                    {
                        comboBox.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Any mouse movement over the overlay hides it, so it stays visible only while a drag is
        /// hovering over the control.
        /// </summary>
        private void stack_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                stack.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void PART_Now_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var currentDate = DateTime.Now;
                // Rebuilding the value from its components drops the sub-second ticks: a current
                // time of 14:05:09.734 is stored as 14:05:09.000.
                CurrentlySelectedDate = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, currentDate.Hour, currentDate.Minute, currentDate.Second);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void control_dragEnter(object sender, DragEventArgs e)
        {
            try
            {
                // The overlay appears only for data carrying the TagList drag format; other drags
                // leave it hidden.
                if (e.Data.GetDataPresent(DragObjectType.TagList.ToString()))
                {
                    stack.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Shared by PreviewDrop and DragLeave, so the overlay is hidden whether the drag is
        /// completed or abandoned.
        /// </summary>
        private void control_previewDrop(object sender, DragEventArgs e)
        {
            try
            {
                stack.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// A stored year of 1 (the DateTime.MinValue year) is shown as the Tag date, or as MinValue
        /// when Tag is null. Tag must hold a DateTime, because the cast has no try block here and
        /// an InvalidCastException would reach whoever set the property.
        /// </summary>
        private static void CurrentlySelectedDatePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var control = (DatePicker)obj;
            var defaultDate = control.Tag != null ? (DateTime)control.Tag : DateTime.MinValue;
            var date = (DateTime)e.NewValue;
            control.comboBox.Text = date.Year == DateTime.MinValue.Year ? defaultDate.ToShortDateString() : date.ToShortDateString();
        }

        private void comboBox_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_comboLoaded)
                {
                    return;
                }

                // These template parts exist only after the combo box template has been applied,
                // which is why they are looked up in Loaded rather than in the constructor.
                var textBox = comboBox.Template.FindName("PART_EditableTextBox", comboBox) as TextBox;
                var popup = comboBox.Template.FindName("PART_Popup", comboBox) as Popup;

                if (textBox != null)
                {
                    textBox.LostKeyboardFocus += textBox_LostKeyboardFocus;
                    textBox.KeyDown += textBox_KeyDown;
                    textBox.TextChanged += textBox_TextChanged;
                    textBox.GotFocus += textBox_GotFocus;
                }

                var grid = (Picker)(FindResource("containerGrid"));

                // When the popup is not found, the flag stays false, so the next Loaded event runs
                // the lookup again.
                if (popup != null && grid != null)
                {
                    grid.SelectedDateChanged += grid_SelectedDateChanged;
                    // The calendar from the resource becomes the popup content, and its
                    // SelectedDateChanged is what writes calendar clicks back into
                    // CurrentlySelectedDate.
                    popup.Child = grid;
                    popup.Opened += popup_Opened;
                    _comboLoaded = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                stack.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var textBox = (TextBox)sender;
                // Clearing the box while it lacks keyboard focus restores a date through
                // AssignDate. The restored text is not empty, so the TextChanged event it raises
                // does not call AssignDate again.
                if (string.IsNullOrEmpty(textBox.Text) && !textBox.IsKeyboardFocusWithin)
                {
                    AssignDate(sender);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    AssignDate(sender);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        void textBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                AssignDate(sender);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Enter, focus loss and clearing all funnel here. Parsable text changes only the date
        /// part: if the current value is at 09:30:15, typed text for some day yields that day at
        /// 09:30:15, and the property callback then rewrites the text in short date format.
        /// Unparsable text is replaced with the current date instead.
        /// </summary>
        private void AssignDate(object sender)
        {
            try
            {
                if (sender is TextBox)
                {
                    var textBox = (TextBox)sender;
                    DateTime date;
                    if (DateTime.TryParse(textBox.Text, out date))
                    {
                        CurrentlySelectedDate = new DateTime(date.Year, date.Month, date.Day, CurrentlySelectedDate.Hour, CurrentlySelectedDate.Minute, CurrentlySelectedDate.Second);
                    }
                    else
                    {
                        var grid = (Picker)(FindResource("containerGrid"));
                        // A current value in year 1 shows the calendar's own selected date
                        // instead; any other value shows its own short date.
                        textBox.Text = grid != null && CurrentlySelectedDate.Year == DateTime.MinValue.Year ? grid.CurrentlySelectedDate.ToShortDateString() : CurrentlySelectedDate.ToShortDateString();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// When the drop-down opens, a parsable combo text moves the calendar view to that date.
        /// Otherwise the text is reset to the current value and the calendar keeps its previous
        /// view.
        /// </summary>
        private void popup_Opened(object sender, EventArgs e)
        {
            try
            {
                var popup = (Popup)sender;
                if (popup.Child != null && popup.Child is Picker)
                {
                    DateTime selectedDate;
                    var grid = (Picker)popup.Child;
                    if (DateTime.TryParse(comboBox.Text, out selectedDate))
                    {
                        grid.DefaultViewedDate = selectedDate;
                    }
                    else
                    {
                        comboBox.Text = CurrentlySelectedDate.ToShortDateString();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void grid_SelectedDateChanged(object sender, DateSelectedChangedRoutedEventArgs e)
        {
            try
            {
                var picker = (Picker)sender;
                var date = picker.CurrentlySelectedDate;
                // Only year, month and day come from the calendar; hour, minute and second are
                // kept from the current value.
                var newDate = new DateTime(date.Year, date.Month, date.Day, CurrentlySelectedDate.Hour, CurrentlySelectedDate.Minute, CurrentlySelectedDate.Second);
                CurrentlySelectedDate = newDate;
                // A selection without the month-changed flag closes the drop-down. With the flag
                // set, the popup stays open and the view moves to the new date.
                if (!picker.IsMonthChanged)
                {
                    comboBox.IsDropDownOpen = false;
                }
                else
                {
                    picker.DefaultViewedDate = CurrentlySelectedDate;
                }

                // The flag is cleared after each selection, so the next day click closes the
                // drop-down unless the calendar sets the flag again.
                picker.IsMonthChanged = false;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
