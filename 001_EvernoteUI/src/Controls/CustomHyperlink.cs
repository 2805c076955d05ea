/*
 * Combines a text box, a hyperlink and a drop-down menu in one control, driven by whichever named
 * parts its template supplies. A toggle button opens ContextMenuDropDown, the hyperlink launches
 * NavigateUri through the shell and raises Click, and mouse clicks on the label switch the box
 * into editing. The placement and offset properties are copied onto the menu by change callbacks,
 * which create the menu on demand, and Items exposes that same menu's items. IsInactive is cleared
 * when editing starts and is set again on focus loss or when the menu opens, while Return or
 * Escape hands focus to the parent to end editing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Automation.Peers;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Input;
using Evernote.Common;
using Evernote.Common.Logging;

namespace Evernote.UI.Controls
{
    /// <summary>
    /// These are the parts looked up by name in OnApplyTemplate; each one is optional, because a
    /// missing or wrongly typed part yields null and its wiring is skipped.
    /// </summary>
    [TemplatePart(Name = "PART_DropDown", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "PART_LabelText", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_ContentHost", Type = typeof(ScrollViewer))]
    [TemplatePart(Name = "PART_Href", Type = typeof(Hyperlink))]
    [ContentProperty("Items")]
    [DefaultProperty("Items")]
    public class CustomHyperlink : CustomTextBox
    {
        public CustomHyperlink() {
        }

        #region [DPs and Events]
        /// <summary>
        /// Has no default value, so it stays null until it is assigned or until
        /// EnsureContextMenuDropDownIsValid creates an empty ContextMenu.
        /// </summary>
        public static readonly DependencyProperty ContextMenuDropDownProperty =
                                        DependencyProperty.Register("ContextMenuDropDown",
                                                                    typeof(ContextMenu),
                                                                    typeof(CustomHyperlink));

        /// <summary>
        /// The callback runs only when the value changes, so the default Bottom is not pushed to
        /// the menu by it; _dropDown_Checked re-applies PlacementDropDown every time the menu
        /// opens.
        /// </summary>
        public static readonly DependencyProperty PlacementDropDownProperty =
                                        DependencyProperty.Register("PlacementDropDown",
                                                                    typeof(PlacementMode),
                                                                    typeof(CustomHyperlink),
                                                                    new FrameworkPropertyMetadata(PlacementMode.Bottom,
                                                                    new PropertyChangedCallback(OnPlacementDropDownChanged)));
        
        /// <summary>
        /// Registered as PlacementRectangleDropDown, but its CLR wrapper below is named
        /// PlacementRectangle, so bindings and XAML attributes must use the matching name for each
        /// path.
        /// </summary>
        public static readonly DependencyProperty PlacementRectangleDropDownProperty =
                                        DependencyProperty.Register("PlacementRectangleDropDown",
                                                                    typeof(Rect),
                                                                    typeof(CustomHyperlink),
                                                                    new FrameworkPropertyMetadata(Rect.Empty,
                                                                    new PropertyChangedCallback(OnPlacementRectangleDropDownChanged)));

        public static readonly DependencyProperty HorizontalOffsetDropDownProperty =
                                        DependencyProperty.Register("HorizontalOffsetDropDown",
                                                                    typeof(double),
                                                                    typeof(CustomHyperlink),
                                                                    new FrameworkPropertyMetadata((double)0,
                                                                    new PropertyChangedCallback(OnHorizontalOffsetDropDownChanged)));

        public static readonly DependencyProperty VerticalOffsetDropDownProperty =
                                        DependencyProperty.Register("VerticalOffsetDropDown",
                                                                    typeof(double),
                                                                    typeof(CustomHyperlink),
                                                                    new FrameworkPropertyMetadata((double)0,
                                                                    new PropertyChangedCallback(OnVerticalOffsetDropDownChanged)));

        #region + Click +
        /// <summary>
        /// Plain CLR event raised from two paths: label clicks send this control as sender, and
        /// hyperlink clicks send the hyperlink as sender.
        /// </summary>
        public event RoutedEventHandler Click;
        #endregion

        public ContextMenu ContextMenuDropDown
        {
            get { return (ContextMenu)GetValue(ContextMenuDropDownProperty); }
            set { SetValue(ContextMenuDropDownProperty, value); }
        }

        public PlacementMode PlacementDropDown
        {
            get { return (PlacementMode)GetValue(PlacementDropDownProperty); }
            set { SetValue(PlacementDropDownProperty, value); }
        }

        /// <summary>
        /// For example, setting PlacementDropDown to Top while no menu exists first creates a new
        /// ContextMenu and then sets its Placement to Top. Values are copied only at the moment of
        /// change, so a menu assigned afterwards does not receive them.
        /// </summary>
        private static void OnPlacementDropDownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            CustomHyperlink popupButton = d as CustomHyperlink;
            if (popupButton == null) return;

            popupButton.EnsureContextMenuDropDownIsValid();
            popupButton.ContextMenuDropDown.Placement = (PlacementMode)e.NewValue;
        }

        public Rect PlacementRectangle
        {
            get { return (Rect)GetValue(PlacementRectangleDropDownProperty); }
            set { SetValue(PlacementRectangleDropDownProperty, value); }
        }

        private static void OnPlacementRectangleDropDownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            CustomHyperlink popupButton = d as CustomHyperlink;
            if (popupButton == null) return;

            popupButton.EnsureContextMenuDropDownIsValid();
            popupButton.ContextMenuDropDown.PlacementRectangle = (Rect)e.NewValue;
        }

        public double HorizontalOffsetDropDown
        {
            get { return (double)GetValue(HorizontalOffsetDropDownProperty); }
            set { SetValue(HorizontalOffsetDropDownProperty, value); }
        }

        private static void OnHorizontalOffsetDropDownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            CustomHyperlink popupButton = d as CustomHyperlink;
            if (popupButton == null) return;

            popupButton.EnsureContextMenuDropDownIsValid();
            popupButton.ContextMenuDropDown.HorizontalOffset = (double)e.NewValue;
        }

        public double VerticalOffsetDropDown
        {
            get { return (double)GetValue(VerticalOffsetDropDownProperty); }
            set { SetValue(VerticalOffsetDropDownProperty, value); }
        }

        private static void OnVerticalOffsetDropDownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            CustomHyperlink popupButton = d as CustomHyperlink;
            if (popupButton == null) return;

            popupButton.EnsureContextMenuDropDownIsValid();
            popupButton.ContextMenuDropDown.VerticalOffset = (double)e.NewValue;
        }

        /// <summary>
        /// Reading Items creates the menu first if needed, so it never returns null and XAML
        /// content can be added before any menu is assigned.
        /// </summary>
        public ItemCollection Items
        {
            get { EnsureContextMenuDropDownIsValid(); return ContextMenuDropDown.Items; }
        }

        #region [LabelText]
        public static DependencyProperty LabelTextProperty =
        DependencyProperty.Register("LabelText", typeof(string), typeof(CustomHyperlink), new PropertyMetadata(null));

        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }
        #endregion + LabelText +

        #region [LabelTextColor]
        public static DependencyProperty LabelTextColorProperty =
        DependencyProperty.Register("LabelTextColor", typeof(Brush), typeof(CustomHyperlink), new PropertyMetadata(null));

        public Brush LabelTextColor
        {
            get { return (Brush)GetValue(LabelTextColorProperty); }
            set { SetValue(LabelTextColorProperty, value); }
        }
        #endregion + LabelTextColor +

        #region [LabelTextFontStyle]
        public static DependencyProperty LabelTextFontStyleProperty =
        DependencyProperty.Register("LabelTextFontStyle", typeof(FontStyle), typeof(CustomHyperlink), new PropertyMetadata(FontStyles.Italic));

        public FontStyle LabelTextFontStyle
        {
            get { return (FontStyle)GetValue(LabelTextFontStyleProperty); }
            set { SetValue(LabelTextFontStyleProperty, value); }
        }
        #endregion

        #region [TextColor]
        public static DependencyProperty TextColorProperty =
        DependencyProperty.Register("TextColor", typeof(Brush), typeof(CustomHyperlink), new PropertyMetadata(Brushes.Black));

        public Brush TextColor
        {
            get { return (Brush)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }
        #endregion

        #region [IsInactive]
        /// <summary>
        /// Read-only outside the class and starts as true; only this control changes it, through
        /// the private key.
        /// </summary>
        private static readonly DependencyPropertyKey IsInactivePropertyKey =
        DependencyProperty.RegisterReadOnly("IsInactive", typeof(bool), typeof(CustomHyperlink), new PropertyMetadata(true));

        public static DependencyProperty IsInactiveProperty = IsInactivePropertyKey.DependencyProperty;

        public bool IsInactive
        {
            get { return (bool)GetValue(IsInactiveProperty); }
            private set { SetValue(IsInactivePropertyKey, value); }
        }
        #endregion + IsInactive +

        #region [NavigateUri]
        public static readonly DependencyProperty NavigateUriProperty =
                                        DependencyProperty.Register("NavigateUri",
                                                                    typeof(Uri),
                                                                    typeof(CustomHyperlink));

        public Uri NavigateUri
        {
            get { return (Uri)GetValue(NavigateUriProperty); }
            set { SetValue(NavigateUriProperty, value); }
        }
        #endregion + NavigateUri +

        #region [IsEnableDropDown]
        public static readonly DependencyProperty IsEnableDropDownProperty =
                                        DependencyProperty.Register("IsEnableDropDown",
                                                                    typeof(bool),
                                                                    typeof(CustomHyperlink));

        public bool IsEnableDropDown
        {
            get { return (bool)GetValue(IsEnableDropDownProperty); }
            set { SetValue(IsEnableDropDownProperty, value); }
        }
        #endregion + IsEnableDropDown +

        #region [UseNavigateUri]
        public static readonly DependencyProperty UseNavigateUriProperty =
                                        DependencyProperty.Register("UseNavigateUri",
                                                                    typeof(bool),
                                                                    typeof(CustomHyperlink),
                                                                    new PropertyMetadata(true));

        public bool UseNavigateUri
        {
            get { return (bool)GetValue(UseNavigateUriProperty); }
            set { SetValue(UseNavigateUriProperty, value); }
        }
        #endregion + UseNavigateUri +

        #region [AllowEdit]
        public static readonly DependencyProperty AllowEditProperty =
                                        DependencyProperty.Register("AllowEdit",
                                                                    typeof(bool),
                                                                    typeof(CustomHyperlink));

        public bool AllowEdit
        {
            get { return (bool)GetValue(AllowEditProperty); }
            set { SetValue(AllowEditProperty, value); }
        }
        #endregion + AllowEdit +

        #endregion

        /// <summary>
        /// Template parts found in OnApplyTemplate; they are null before the template is applied or
        /// when the template lacks them.
        /// </summary>
        ToggleButton _dropDown;
        TextBlock _label;
        Hyperlink _href;

        /// <summary>
        /// Set by any key press that reaches this control and cleared on key up or focus loss, so
        /// OnKeyUp reacts only to a key whose press also came here, not to one pressed elsewhere
        /// and released here.
        /// </summary>
        private bool _wasDown;

        #region [OnKeyDown]
        protected override void OnKeyDown(KeyEventArgs e) {
            _wasDown = true;
            base.OnKeyDown(e);
        }
        #endregion

        #region [OnKeyUp]
        protected override void OnKeyUp(KeyEventArgs e) {
            try
            {
                if (_wasDown)
                {
                    if (e.Key == Key.Return || e.Key == Key.Return || e.Key == Key.Escape)
                    {
                        // The parent is briefly made focusable, with no focus visual, so it can
                        // take keyboard focus from the text box. That fires OnLostFocus and sets
                        // IsInactive, after which focusability and the style are restored so the
                        // parent does not stay a tab stop. The cast throws if Parent is not a
                        // FrameworkElement.
                        var p = (FrameworkElement)Parent;
                        var vis = p.FocusVisualStyle;
                        p.Focusable = true;
                        p.FocusVisualStyle = null;
                        p.Focus();
                        p.Focusable = false;
                        p.FocusVisualStyle = vis;
                    }
                }
            }
            finally
            {
                // Runs even if moving focus throws, so the flag is reset and base key handling
                // still happens.
                _wasDown = false;
                base.OnKeyUp(e);
            }
        }
        #endregion

        /// <summary>
        /// Does nothing unless AllowEdit is true; otherwise it leaves the inactive state, focuses
        /// the box and selects all text so typing replaces it.
        /// </summary>
        public void ChangeContent() {
            if (AllowEdit) {
                IsInactive = false;
                Focus();
                SelectAll();
            }
        }

        /// <summary>
        /// Leaving focus discards any pending key press and returns the control to the inactive
        /// state.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e) {
            _wasDown = false;
            IsInactive = true;
            base.OnLostFocus(e);
        }

        protected override void OnGotFocus(RoutedEventArgs e) {
            // Focus alone enters editing only when editing is allowed and the box is empty; with
            // existing text, editing starts through ChangeContent, for example from a label click.
            if (AllowEdit && !HasText)
                IsInactive = false;

            base.OnGotFocus(e);
        }

        /// <summary>
        /// Handlers are attached with AddHandler on whichever parts the new template provides.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            _dropDown = Template.FindName("PART_DropDown", this) as ToggleButton;
            if (_dropDown != null) {
                _dropDown.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(_dropDown_Checked));
                _dropDown.AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(_dropDown_Unchecked));
                _dropDown.AddHandler(KeyDownEvent, new KeyEventHandler(_dropDown_KeyDown));
            }

            _href = Template.FindName("PART_Href", this) as Hyperlink;
            if (_href != null) {
                _href.AddHandler(Hyperlink.ClickEvent, new RoutedEventHandler(_href_Click));
                _href.AddHandler(KeyDownEvent, new KeyEventHandler(_href_KeyDown));
            }

            _label = Template.FindName("PART_LabelText", this) as TextBlock;
            if (_label != null)
            {
                // Label clicks reported by the helper go to clickHelper_Click, which starts
                // editing when allowed and then raises Click.
                Utils.MouseClickHelper clickHelper = new Utils.MouseClickHelper(_label);
                clickHelper.Click += clickHelper_Click;
            }
        }

        #region [_dropDown_KeyDown]
        /// <summary>
        /// Down arrow checks the toggle, which raises Checked and so opens the menu through
        /// _dropDown_Checked.
        /// </summary>
        private static void _dropDown_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Down) {
                ((ToggleButton)sender).IsChecked = true;
            }
        }
        #endregion

        #region [_dropDown_Unchecked]
        /// <summary>
        /// Closes the menu only when one exists and has items, matching the condition under which
        /// _dropDown_Checked opens it.
        /// </summary>
        private void _dropDown_Unchecked(object sender, RoutedEventArgs e) {
            if (ContextMenuDropDown != null && ContextMenuDropDown.HasItems) {
                ContextMenuDropDown.IsOpen = false;
            }
        }
        #endregion

        #region [_dropDown_Checked]
        /// <summary>
        /// With no menu or an empty one, the toggle is unchecked at once so it does not stay
        /// pressed with nothing shown.
        /// </summary>
        private void _dropDown_Checked(object sender, RoutedEventArgs e) {
            if (ContextMenuDropDown == null || !ContextMenuDropDown.HasItems) {
                if (_dropDown != null)
                    _dropDown.IsChecked = false;
                return;
            }
            IsInactive = true;
            // The menu is positioned against the toggle while it opens, and PlacementTarget is set
            // back to the control afterwards.
            ContextMenuDropDown.PlacementTarget = _dropDown;
            ContextMenuDropDown.Placement = PlacementDropDown;
            ContextMenuDropDown.IsOpen = true;
            ContextMenuDropDown.PlacementTarget = this;
            // Removing before adding keeps repeated openings from stacking handlers;
            // ContextMenu_Closed unchecks the toggle when the menu closes.
            ContextMenuDropDown.Closed -= ContextMenu_Closed;
            ContextMenuDropDown.Closed += ContextMenu_Closed;
        }
        #endregion

        #region [clickHelper_Click]
        /// <summary>
        /// ChangeContent also checks AllowEdit, so this check only skips the call.
        /// </summary>
        private void clickHelper_Click(object sender, MouseButtonEventArgs e) {
            if(AllowEdit)
                ChangeContent();

            if (Click != null) {
                Click(this, e);
            }
        }
        #endregion

        #region [_href_KeyDown]
        /// <summary>
        /// Return raises the hyperlink's ClickEvent, so keyboard activation runs _href_Click just
        /// as a mouse click does; Shift+Tab moves focus from the hyperlink back to the text box.
        /// </summary>
        private void _href_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return || e.Key == Key.Return) {
                if (_href != null) {
                    _href.RaiseEvent(new RoutedEventArgs(Hyperlink.ClickEvent));
                }
            }
            else if (e.Key == Key.Tab && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift) {
                Focus();
            }

        }
        #endregion

        #region [_href_Click]
        private void _href_Click(object sender, RoutedEventArgs e) {
            try {
                if (UseNavigateUri && NavigateUri != null && !String.IsNullOrEmpty(NavigateUri.ToString())) {
                    Uri uri = NavigateUri;
                    try {
                        System.Diagnostics.Process.Start(uri.ToString()); 
                    }
                    catch (System.Exception) {
                        System.Diagnostics.Process.Start("http://" + uri); 
                    }
                }
                if (Click != null) {
                    Click(sender, e);
                }
            }
            catch (System.Exception exc) {
                Logger.Instance.Error(exc);
            }
        }
        #endregion

        #region [RunLink]
        /// <summary>
        /// Эмулирует нажатие на линк
        /// </summary>
        public void RunLink() {
            // Goes through the same path as a real click, including navigation. It must be called
            // after a template with PART_Href has been applied, because _href is used without a
            // null check.
            var args = new RoutedEventArgs(Hyperlink.ClickEvent, _href);
            _href.RaiseEvent(args);
        }
        #endregion

        #region [EnsureContextMenuDropDownIsValid]
        /// <summary>
        /// The menu is created through the dependency property, so later reads of
        /// ContextMenuDropDown and Items see the same instance.
        /// </summary>
        private void EnsureContextMenuDropDownIsValid() {
            if (ContextMenuDropDown == null) ContextMenuDropDown = new ContextMenu();
        }
        #endregion

        #region [ContextMenu_Closed]
        /// <summary>
        /// Unsubscribes itself so it runs once per opening, then unchecks the toggle to match the
        /// closed menu; that raises Unchecked, whose IsOpen = false now only repeats the closed
        /// state.
        /// </summary>
        private void ContextMenu_Closed(object sender, RoutedEventArgs e) {
            ContextMenuDropDown.Closed -= ContextMenu_Closed;
            if (_dropDown != null)
                _dropDown.IsChecked = false; ;
        }
        #endregion
    }
}
