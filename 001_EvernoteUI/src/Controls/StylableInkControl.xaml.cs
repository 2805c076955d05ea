using System;
using System.Windows.Controls;
using Evernote.UI.Controls;
using Evernote.UI.UIControllers;
using System.Windows;
using Evernote.Core.Helpers;

namespace Evernote.UI.Controls
{
    /// <summary>
    /// Interaction logic for StylableInkControl.xaml
    /// </summary>
    public partial class StylableInkControl
    {

        #region Dependence Property

        /// <summary>
        /// The editing toolbar starts Hidden until a value is set.
        /// </summary>
        public static readonly DependencyProperty EditingToolbarVisibilityProperty = DependencyProperty.Register(
           "EditingToolbarVisibility",
           typeof(Visibility),
           typeof(StylableInkControl),
           new PropertyMetadata(Visibility.Hidden));

        public Visibility EditingToolbarVisibility
        {
            get { return (Visibility)GetValue(EditingToolbarVisibilityProperty); }
            set { SetValue(EditingToolbarVisibilityProperty, value); }
        }

        #endregion

        public StylableInkController Controller { get; private set; }

        public StylableInkControl()
        {
            InitializeComponent();

            // InitializeComponent has already assigned the named elements by the time the
            // controller receives this control.
            Controller = new StylableInkController(this);
            SizeChanged += StylableInkControl_SizeChanged;
        }

        /// <summary>
        /// The ink area takes the full width and the height left below the toolbar's set Height
        /// (or its actual height when none is set), never less than zero.
        /// For example, a 300-high control with a 40-high toolbar leaves 260.
        /// </summary>
        private void StylableInkControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                ink.Width = e.NewSize.Width;
            }
            if (e.HeightChanged)
            {
                double toolbarHeight = double.IsNaN(pnlInkTools.Height) ? pnlInkTools.ActualHeight : pnlInkTools.Height;
                ink.Height = Math.Max(0, e.NewSize.Height - toolbarHeight);
            }
        }
    }
}
