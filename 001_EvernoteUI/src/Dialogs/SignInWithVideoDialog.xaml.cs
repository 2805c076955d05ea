using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Evernote.Common.Logging;
using Evernote.Common.Utils;
using Evernote.UI.Utils;

namespace Evernote.UI.Dialogs
{
    using System.Security.Cryptography;

    using Evernote.UI.UIControllers;

    /// <summary>
    /// Interaction logic for SignInWithVideoDialog.xaml
    /// </summary>
    public partial class SignInWithVideoDialog : Window
    {
        /// <summary>
        /// Created only after InitializeComponent has run, so the controller can reach every named
        /// element of the window.
        /// </summary>
        public SignInWithVideoDialogController Controller { get; private set; }

        public event RoutedEventHandler MenuItemClick;

        public SignInWithVideoDialog()
        {
            InitializeComponent();

            // When the video is disabled, the hosted movie control is taken out of the tree, so it
            // is never created as a child window.
            if (SignInWithVideoDialogController.DisableSignInVideo)
            {
                movieGrid.Children.Remove(movie);
            }

            // Short Italian string wraps awkwardly at default dialog size
            // Red hole pic is displayed incompletely in Italian
            // ZH & ZHTW - wrong text alignment because of dynamic build
            // Adjusting of width doesn't project to all languages
            double linkTextWidth = TextUtils.GetTextWidth(Properties.Resources.SignInDialog_GetFreeAccountNow,
                txtGetFreeEvernoteAccountLink.FlowDirection,
                new Typeface(txtGetFreeEvernoteAccountLink.FontFamily, txtGetFreeEvernoteAccountLink.FontStyle,
                    txtGetFreeEvernoteAccountLink.FontWeight, txtGetFreeEvernoteAccountLink.FontStretch),
                txtGetFreeEvernoteAccountLink.FontSize);
            // Rounded up to whole pixels and then to an even width, e.g. a measured 101.3 becomes
            // 102 and 103.6 becomes 104.
            linkTextWidth = Math.Ceiling(linkTextWidth);
            layoutGetFreeEvernoteAccount.Width = linkTextWidth % 2 == 0 ? linkTextWidth : (linkTextWidth + 1);

            this.Controller = new SignInWithVideoDialogController(this);
        }

        #region Connected Methods

        /// <summary>
        /// Forwards clicks from any item of the top menu to subscribers; an exception a handler
        /// throws is logged and does not escape into WPF.
        /// </summary>
        private void mainMenu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MenuItemClick != null)
                    MenuItemClick(sender, e);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
        #endregion
    }
}
