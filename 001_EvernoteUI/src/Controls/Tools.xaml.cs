using System.Windows;
using System.Windows.Controls;

namespace Evernote.UI.Controls {
    /// <summary>
    /// Interaction logic for Tools.xaml
    /// </summary>
    public partial class Tools : UserControl
    {
        static Tools() {
            // Attached with Inherits so descendant buttons pick up the mode without bindings;
            // IconAndText applies when no ancestor sets it.
            ButtonsTypeProperty = DependencyProperty.RegisterAttached("ButtonsType", typeof(ButtonsTypeEnum), typeof(Tools), new FrameworkPropertyMetadata((ButtonsTypeEnum)ButtonsTypeEnum.IconAndText, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits));
        }

        /// <summary>
        /// Sets or gets a value that indicates how the toolbar's buttons are displayed.
        /// </summary>
        public ButtonsTypeEnum ButtonsType
        {
            // XAML and bindings bypass this wrapper, so keep it free of extra logic.
            get { return (ButtonsTypeEnum)GetValue(ButtonsTypeProperty); }
            set { SetValue(ButtonsTypeProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ButtonsType.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ButtonsTypeProperty;

        public Tools() 
        {
            InitializeComponent();
        }
    }
}
