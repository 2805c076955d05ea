/*
 * Hosts an ad view: its controller is created on the first Loaded event, and a click raises
 * CloseBtnClicked so the owner can close it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Controls
{
    /// <summary>
    ///   Логика взаимодействия для AdsControl.xaml
    /// </summary>
    public partial class AdsControl
    {
        public event Action CloseBtnClicked;

        public AdsControl()
        {
            InitializeComponent();

            Loaded += AdsControl_Loaded;
        }

        private bool _loaded;

        private void AdsControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires again each time the control re-enters a visual tree, so this flag keeps
            // a single controller.
            if (_loaded) return;

            new AdsControlController(this);
            _loaded = true;
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            if (CloseBtnClicked != null) CloseBtnClicked();
        }
    }
}
