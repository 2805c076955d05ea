/*
 * Code-behind for the main menu control that creates its MainMenuController when MainMenu_Loaded
 * runs. A flag keeps repeated Loaded events from replacing a working controller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Evernote.Common;
using Evernote.Common.Logging;
using Evernote.UI.Dialogs;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Controls
{
    public partial class MainMenu
    {
        /// <summary>
        /// Set only after a controller is built, so if construction throws, the error is logged and
        /// a later Loaded event tries again.
        /// </summary>
        private bool _loaded;

        public MainMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Controller for main menu
        /// </summary>
        public MainMenuController Controller { get; protected set; }

        private void MainMenu_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_loaded)
                {
                    return;
                }
                // Disposes any controller left from an earlier attempt before creating the new
                // one.
                if (Controller != null) Controller.Dispose();
                Controller = new MainMenuController(this);
                _loaded = true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
    }
}
