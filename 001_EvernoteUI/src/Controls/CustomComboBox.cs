/*
 * ComboBox that, when editable and read-only, swaps the inner text box template for a label
 * showing the selected item plus a dashed focus rectangle, toggles the drop-down on text box
 * clicks and does type-ahead search. Typed characters build up in the timer's Tag, and 300 ms
 * after the last keystroke the timer selects the next item whose text starts with them. It also
 * records whether a selection began with a mouse press while the drop-down was open. During drags
 * carrying the AllowDropType format, it makes the text box invisible to hit testing. PopupWidth
 * sizes the popup from the widest item.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Evernote.UI.Controls
{
	/// <summary>
	/// Override ComboBox
	/// </summary>
	public class CustomComboBox : ComboBox
	{
		/// <summary>
		/// Format name, taken through ToString, that must be present in drag data before the inner
		/// text box is made invisible to hit testing.
		/// </summary>
		public static DependencyProperty AllowDropTypeProperty = DependencyProperty.Register("AllowDropType", typeof(object), typeof(CustomComboBox));
		public static readonly DependencyProperty SelectionBoxItemTemplateProperty = DependencyProperty.Register("SelectionBoxItemTemplate", typeof(DataTemplate), typeof(CustomComboBox));
		/// <summary>
		/// Flips on each text box mouse-up so that only every second mouse-up toggles the
		/// drop-down. Getting focus sets it to true and losing focus resets it.
		/// </summary>
		bool _wasDown;
		TextBox _textBox;
		Popup _popup;
		/// <summary>
		/// Records that this control itself turned off hit testing, so the restore path undoes only
		/// its own change.
		/// </summary>
		bool _isChangedIsHitTestVisible;
		/// <summary>
		/// Width of the part outside the text box, measured once as ActualWidth minus the text box
		/// width and then cached.
		/// </summary>
		double _buttonWidth;
		/// <summary>
		/// Debounces type-ahead input; its Tag holds the prefix typed so far.
		/// </summary>
		readonly DispatcherTimer _dispatcherTimer;

		public object AllowDropType
		{
			get { return GetValue(AllowDropTypeProperty); }
			set
			{
				SetValue(AllowDropTypeProperty, value);
			}
		}

		public DataTemplate SelectionBoxItemTemplate
		{
			get { return (DataTemplate)GetValue(SelectionBoxItemTemplateProperty); }
			set { SetValue(SelectionBoxItemTemplateProperty, value); }
		}

		/// <summary>
		/// True when a mouse press arrived while the drop-down was open; selection change, popup
		/// close and text box focus changes reset it.
		/// </summary>
		public bool IsSelectedByMouseClick
		{
			get;
			private set;
		}

		/// <summary>
		/// Width of popup
		/// </summary>
		public double PopupWidth
		{
			get
			{
				double width = 0;
				// Without a template popup or popup content the width stays 0.
				if (_popup != null && _popup.Child != null)
				{
					// Retried on each call until both widths are laid out (greater than 0), then
					// kept. For example, 120 minus 100 gives 20.
					if (_buttonWidth == 0 && ActualWidth > 0 && _textBox != null && _textBox.ActualWidth > 0)
						_buttonWidth = ActualWidth - _textBox.ActualWidth;
					foreach (var item in Items)
					{
						var label = new Label() { Content = item };
						// Each item is measured in a throwaway Label with unlimited space to get
						// its natural width. Widest 80 plus button 20 gives 100.
						label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
						if (label.DesiredSize.Width > width)
							width = label.DesiredSize.Width;
					}
					width += _buttonWidth;
				}
				return width;
			}
		}
		
		public CustomComboBox()
			: base()
		{
			_dispatcherTimer = new DispatcherTimer();
			_dispatcherTimer.Interval = TimeSpan.FromMilliseconds(300);
			_dispatcherTimer.Tick += _dispatcherTimer_Tick;
			// Starts as an empty string so the text appended in OnPreviewTextInput builds the
			// prefix from nothing.
			_dispatcherTimer.Tag = string.Empty;
		}

		void _dispatcherTimer_Tick(object sender, EventArgs e)
		{
			_dispatcherTimer.Stop();
			if (HasItems)
			{
				int count = Items.Count;
				int minIndex = SelectedIndex;
				// Search starts just after the current selection and wraps to 0 past the end; with
				// no selection (-1) it starts at 0.
				int start = minIndex + 1 >= count ? 0 : minIndex + 1;
				for (int i = start; i < count; i++)
				{
					// Case-insensitive prefix match on each item's ToString; null items are
					// skipped.
					if (Items[i] != null && Items[i].ToString().ToLower().StartsWith(_dispatcherTimer.Tag.ToString().ToLower()))
					{
						minIndex = i;
						break;
					}
					// On reaching the last item without a match, the loop restarts at 0 with count
					// = start - 1. With 5 items and selection 2, it checks 3 and 4, then 0 and 1;
					// the current item is never rechecked.
					if (i == Items.Count - 1 && start > 0)
					{
						count = start - 1;
						i = -1;
					}
				}
				// If nothing matched, minIndex still equals the old SelectedIndex and the
				// selection stays put.
				SelectedIndex = minIndex;
			}
			// Clearing the prefix makes the next keystroke begin a new search.
			_dispatcherTimer.Tag = string.Empty;
		}

		/// <summary>
		/// Called when need override template
		/// </summary>
		public override void OnApplyTemplate()
		{
			// The finally ensures the PreviewMouseDown hook and base template handling run even if
			// building the replacement template throws.
			try
			{
				_textBox = GetTemplateChild("PART_EditableTextBox") as TextBox;
				_popup = GetTemplateChild("PART_Popup") as Popup;

				// Override template only for editable with read only combobox type
				if (_textBox != null)
				{
					if (IsEditable && IsReadOnly)
					{
						// The template is a grid holding a label bound to SelectedItem through
						// SelectionBoxItemTemplate and a dotted rectangle over it that shows only
						// while the text box has keyboard focus.
						var grid = new FrameworkElementFactory(typeof(Grid), "PART_Grid");
						// Tab stops on the pin/unpin and pane mode view toggles
						grid.SetValue(Control.IsTabStopProperty, IsTabStop);

						// set template for the rectangle around text box
						var rectangle = new FrameworkElementFactory(typeof(Rectangle), "PART_Rect");
						rectangle.SetValue(Rectangle.StrokeThicknessProperty, 1.0);
						rectangle.SetValue(Rectangle.StrokeProperty, Brushes.Black);
						rectangle.SetValue(Rectangle.StrokeDashArrayProperty, new DoubleCollection() { 1, 2 });
						rectangle.SetValue(Rectangle.SnapsToDevicePixelsProperty, true);
						
						// If SelectionBoxItemTemplate is null then use ItemTemplate
						if (SelectionBoxItemTemplate == null) {
							// Writes the fallback into the dependency property, so later
							// ItemTemplate changes do not reach it.
							SelectionBoxItemTemplate = ItemTemplate;
						}

						// set template for the label - main part of the ComboBox
						var border = new FrameworkElementFactory(typeof(Label), "PART_Label");
						border.SetBinding(Label.ContentTemplateProperty, new Binding("SelectionBoxItemTemplate") { Source = this });
						border.SetBinding(Label.ContentProperty, new Binding("SelectedItem") { Source = this, Mode = BindingMode.OneWay });
						border.SetValue(Label.IsTabStopProperty, IsTabStop);
						rectangle.SetBinding(Rectangle.VisibilityProperty, new Binding("IsKeyboardFocused") { Source = _textBox, Converter = new BooleanToVisibilityConverter() });
						border.SetValue(Label.VerticalAlignmentProperty, VerticalAlignment.Center);
						border.SetValue(Label.IsEnabledProperty, true);
						border.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center);
						_textBox.OverridesDefaultStyle = true;
						grid.AppendChild(border);
						grid.AppendChild(rectangle);
						_textBox.Template = new ControlTemplate { VisualTree = grid };
						// The mouse-up and focus handlers drive drop-down toggling, since the text
						// box no longer shows editable text.
						_textBox.AddHandler(UIElement.MouseUpEvent, new RoutedEventHandler(textBox_MouseUp));
						_textBox.AddHandler(UIElement.LostFocusEvent, new RoutedEventHandler(textBox_GotLostFocus));
						_textBox.AddHandler(UIElement.GotFocusEvent, new RoutedEventHandler(textBox_GotLostFocus));
					}
					_textBox.VerticalContentAlignment = VerticalAlignment.Center;
					_textBox.VerticalAlignment = VerticalAlignment.Center;
					// Hooked for every text box, read-only or not, so drags over the text area can
					// reach the combo box.
					_textBox.AddHandler(DragEnterEvent, new DragEventHandler(textBox_DragEnter));
				}
				if (_popup != null)
				{
					_popup.Closed += _popup_Closed;
				}
			}
			finally
			{
				PreviewMouseDown += CustomComboBox_PreviewMouseDown;
				base.OnApplyTemplate();
			}
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);
			if (e.Key == Key.Home || e.Key == Key.End)
			{									
				// Home and End jump to the first or last item only while the drop-down is open in
				// editable read-only mode.
				if (IsEditable && IsReadOnly && IsDropDownOpen && HasItems)
				{
					SelectedIndex = e.Key == Key.Home ? 0 : Items.Count - 1;
				} 
			}
		}

		protected override void OnPreviewTextInput(TextCompositionEventArgs e)
		{
			base.OnPreviewTextInput(e);
			// Only text typed into the inner text box counts. Restarting the timer on each
			// keystroke means the search runs 300 ms after the last one, so quickly typing "a"
			// then "b" searches for "ab".
			if (IsEditable && IsReadOnly && e.OriginalSource is TextBox)
			{
				_dispatcherTimer.Stop();
				_dispatcherTimer.Tag = _dispatcherTimer.Tag + e.Text;
				_dispatcherTimer.Start();
			}
		}

		void CustomComboBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Captured before the press is handled, so it reflects whether the drop-down was
			// already open.
			IsSelectedByMouseClick = IsDropDownOpen;
		}

		void _popup_Closed(object sender, EventArgs e)
		{
			IsSelectedByMouseClick = false;
		}

		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			try
			{
				base.OnSelectionChanged(e);
			}
			finally
			{
				// Reset in finally so the flag does not outlive the selection change even if base
				// handling throws.
				IsSelectedByMouseClick = false;
			}
		}

		void textBox_DragEnter(object sender, DragEventArgs e)
		{
			SetHitTestVisible(e, false);
		}

		void SetHitTestVisible(DragEventArgs e, bool value)
		{
			// Passing false turns off hit testing only when the drag data holds the AllowDropType
			// format and this control has not already done so. Passing true restores it only if
			// this control turned it off.
			if (value == false)
			{
				if (_textBox != null && _textBox.IsHitTestVisible && _isChangedIsHitTestVisible == false &&
					AllowDropType != null && e != null &&
					e.Data.GetDataPresent(AllowDropType.ToString()))
				{
					_isChangedIsHitTestVisible = true;
					_textBox.IsHitTestVisible = false;
				}
			}
			else
			{
				if (_isChangedIsHitTestVisible && _textBox != null)
				{
					_isChangedIsHitTestVisible = false;
					_textBox.IsHitTestVisible = true;
				}
			}
		}

		protected override void OnDragEnter(DragEventArgs e)
		{
			try
			{
				SetHitTestVisible(e, false);
			}
			finally
			{
				base.OnDragEnter(e);
			}
		}

		protected override void OnDragLeave(DragEventArgs e)
		{
			try
			{
				SetHitTestVisible(e, true);
			}
			finally
			{
				base.OnDragLeave(e);
			}
		}

		protected override void OnPreviewDrop(DragEventArgs e)
		{
			try
			{
				SetHitTestVisible(e, true);
			}
			finally
			{
				base.OnPreviewDrop(e);
			}
		}

		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			try
			{
				// A plain mouse move restores hit testing after a drag that ended without a drop
				// or leave reaching this control.
				SetHitTestVisible(null, true);
			}
			finally
			{
				base.OnPreviewMouseMove(e);
			}
		}

		protected override void OnGotFocus(RoutedEventArgs e)
		{
			try
			{
				SetHitTestVisible(null, true);
			}
			finally
			{
				base.OnGotFocus(e);
			}

		}

		void textBox_MouseUp(object sender, RoutedEventArgs e)
		{
			if (_wasDown)
			{
				_wasDown = false;
				// Reached on every second mouse-up, starting with the first one after the text box
				// got focus.
				IsDropDownOpen = !IsDropDownOpen;
			}
			else
			{
				_wasDown = true;
			}
		}

		void textBox_GotLostFocus(object sender, RoutedEventArgs e)
		{
			IsSelectedByMouseClick = false;
			if (e.RoutedEvent == UIElement.LostFocusEvent)
			{
				// Losing focus closes the drop-down, resets the click parity and scrolls the text
				// back to its start.
				IsDropDownOpen = _wasDown = false;
				TextBox textBox = (TextBox)sender;
				textBox.ScrollToHome();
			}
            else
                _wasDown = true;
		}
	}
}
