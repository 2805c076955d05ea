/*
 * Turns a button into a drop-down menu. Its Items are the items of a ContextMenu that is created
 * on first use. A click on the template's PART_DropDown part, or on the whole button in any Mode
 * other than Split, opens that menu under the button if it has items. Four placement properties
 * borrowed from ContextMenuService are copied onto the menu when they change. OnApplyTemplate
 * attaches the click and menu-opening handlers. Unloaded detaches them and subscribes Loaded,
 * which attaches them again.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Evernote.UI.Controls
{
    [TemplatePart(Name = "PART_DropDown", Type = typeof(Button))]
    [DefaultProperty("Items")]
    [ContentProperty("Items")]
    public class SplitButton : Button
    {
        /// <summary>
        /// Reuses ContextMenuService's property with SplitButton metadata. The change callback
        /// below forwards each new value to the menu, and the other three placement properties
        /// follow the same pattern.
        /// </summary>
        public static readonly DependencyProperty PlacementProperty =
            ContextMenuService.PlacementProperty.AddOwner(typeof(SplitButton),
                new FrameworkPropertyMetadata(PlacementMode.Bottom, OnPlacementChanged));

        public static readonly DependencyProperty PlacementRectangleProperty =
            ContextMenuService.PlacementRectangleProperty.AddOwner(typeof(SplitButton),
                new FrameworkPropertyMetadata(Rect.Empty, OnPlacementRectangleChanged));

        public static readonly DependencyProperty HorizontalOffsetProperty =
            ContextMenuService.HorizontalOffsetProperty.AddOwner(typeof(SplitButton),
                new FrameworkPropertyMetadata(0d, OnHorizontalOffsetChanged));

        public static readonly DependencyProperty VerticalOffsetProperty =
            ContextMenuService.VerticalOffsetProperty.AddOwner(typeof(SplitButton),
                new FrameworkPropertyMetadata(0d, OnVerticalOffsetChanged));

        /// <summary>
        /// In Split mode a click on the button body stays an ordinary click and only PART_DropDown
        /// opens the menu. SplitButton_Click reads this on every click.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(SplitButtonMode), typeof(SplitButton),
                new FrameworkPropertyMetadata(SplitButtonMode.Split));

        static SplitButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitButton), new FrameworkPropertyMetadata(typeof(SplitButton)));
        }

        public PlacementMode Placement
        {
            get { return (PlacementMode)GetValue(PlacementProperty); }
            set { SetValue(PlacementProperty, value); }
        }

        private static void OnPlacementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SplitButton button = d as SplitButton;
            if (button == null)
            {
                return;
            }
            // Creates the menu if needed before writing to it, so a placement set in XAML before
            // any Items still reaches the menu.
            button.EnsureContextMenuIsValid();
            button.ContextMenu.Placement = (PlacementMode)e.NewValue;
        }

        public Rect PlacementRectangle
        {
            get { return (Rect)GetValue(PlacementRectangleProperty); }
            set { SetValue(PlacementRectangleProperty, value); }
        }

        private static void OnPlacementRectangleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SplitButton button = d as SplitButton;
            if (button == null)
            {
                return;
            }
            button.EnsureContextMenuIsValid();
            button.ContextMenu.PlacementRectangle = (Rect)e.NewValue;
        }

        public double HorizontalOffset
        {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        private static void OnHorizontalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SplitButton button = d as SplitButton;
            if (button == null)
            {
                return;
            }
            button.EnsureContextMenuIsValid();
            button.ContextMenu.HorizontalOffset = (double)e.NewValue;
        }

        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        private static void OnVerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SplitButton button = d as SplitButton;
            if (button == null)
            {
                return;
            }
            button.EnsureContextMenuIsValid();
            button.ContextMenu.VerticalOffset = (double)e.NewValue;
        }

        public SplitButtonMode Mode
        {
            get { return (SplitButtonMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        /// <summary>
        /// Items is the ContentProperty, so XAML child elements land here. Reading it creates the
        /// ContextMenu first, so the collection is never null.
        /// </summary>
        public ItemCollection Items
        {
            get
            {
                EnsureContextMenuIsValid();
                return ContextMenu.Items;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ButtonBase dropDown = Template.FindName("PART_DropDown", this) as ButtonBase;
            if (dropDown != null)
            {
                dropDown.Click += SplitButton_Click;
            }
            Unloaded += SplitButton_Unloaded;
            Click += SplitButton_Click;
            ContextMenuOpening += SplitButton_ContextMenuOpening;
        }

        /// <summary>
        /// Detaches each handler that OnApplyTemplate attached and subscribes Loaded. The removal
        /// just before adding keeps repeated unloads from stacking Loaded handlers.
        /// </summary>
        private void SplitButton_Unloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= SplitButton_Unloaded;
            Loaded -= SplitButton_Loaded;
            Loaded += SplitButton_Loaded;
            Click -= SplitButton_Click;
            ContextMenuOpening -= SplitButton_ContextMenuOpening;
            ButtonBase dropDown = Template.FindName("PART_DropDown", this) as ButtonBase;
            if (dropDown != null)
            {
                dropDown.Click -= SplitButton_Click;
            }
        }

        /// <summary>
        /// Each handler is removed before it is added, so one already attached is not added a
        /// second time when the control is loaded again.
        /// </summary>
        private void SplitButton_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= SplitButton_Loaded;
            Unloaded -= SplitButton_Unloaded;
            Unloaded += SplitButton_Unloaded;
            Click -= SplitButton_Click;
            Click += SplitButton_Click;
            ContextMenuOpening -= SplitButton_ContextMenuOpening;
            ContextMenuOpening += SplitButton_ContextMenuOpening;
            ButtonBase dropDown = Template.FindName("PART_DropDown", this) as ButtonBase;
            if (dropDown != null)
            {
                dropDown.Click -= SplitButton_Click;
                dropDown.Click += SplitButton_Click;
            }
        }

        private void EnsureContextMenuIsValid()
        {
            if (ContextMenu == null)
            {
                ContextMenu = new ContextMenu();
            }
        }

        /// <summary>
        /// Stops the menu from opening on a right-click and marks the event handled, so the menu
        /// opens only through SplitButton_Click.
        /// </summary>
        private void SplitButton_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            EnsureContextMenuIsValid();
            ContextMenu.IsOpen = false;
            e.Handled = true;
        }

        private void SplitButton_Click(object sender, RoutedEventArgs e)
        {
            // Returns without opening when the click came from the button body in Split mode, or
            // when there is no menu or it has no items. For example, in Split mode a click on
            // PART_DropDown has the part as sender and goes on to open the menu.
            if ((Mode == SplitButtonMode.Split && sender.Equals(this)) || ContextMenu == null || !ContextMenu.HasItems)
            {
                return;
            }
            // Anchors the menu to the whole button, so Placement, PlacementRectangle and the
            // offsets are measured against it.
            ContextMenu.PlacementTarget = this;
            ContextMenu.IsOpen = true;
            // Marking the routed Click handled keeps a PART_DropDown click from also reaching the
            // SplitButton's own Click subscribers as it bubbles up.
            e.Handled = true;
        }
    }
}
