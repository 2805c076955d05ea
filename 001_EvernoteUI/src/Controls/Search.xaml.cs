/*
 * Search box control. It binds its grid to a SearchText whose Query starts empty, and on first
 * load it attaches a SearchPanelController. HasFocus reports focus on the query text box and can
 * move keyboard focus to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Evernote.Common.Logging;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Controls
{
    /// <summary>
    /// Interaction logic for Search.xaml
    /// </summary>
    public partial class Search : UserControl, IFocusablePane
    {
        public Search()
        {
            InitializeComponent();
            grid.DataContext = new SearchText { Query = string.Empty };
            Loaded += Search_Loaded;
        }

        void Search_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // WPF can raise Loaded more than once, so this flag keeps a second controller from
                // being attached.
                if (_loaded)
                    return;
                var controller = new SearchPanelController(this);
                _loaded = true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
        private bool _loaded;

        public bool HasFocus
        {
            get { return txtSearchQuery.IsFocused; }
            // Setting false does nothing; only true moves focus.
            set { if (value) txtSearchQuery.Focus(); }
        }
    }

    class SearchText
    {
        public string Query { get; set; }
    }
}
