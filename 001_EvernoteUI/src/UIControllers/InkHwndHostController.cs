/*
 * Keeps a reference to an InkHwndHost until the host unloads, and subscribes to the application's
 * closing event when constructed.
 */
using System.Windows;
using System.Windows.Interop;
using Evernote.UI.Controls;
using Evernote.UI.Controllers;

namespace Evernote.UI.UIControllers
{
    public partial class InkHwndHostController
    {
        private InkHwndHost _control;

        public InkHwndHostController(InkHwndHost control)
        {
            _control = control;
            _control.Unloaded += _control_Unloaded;

            //register for the closing event
            ApplicationController.Instance.OnApplicationClosing += Instance_OnApplicationClosing;
        }

        /// <summary>
        /// Unloading drops only the host reference; the closing subscription stays in place.
        /// </summary>
        private void _control_Unloaded(object sender, RoutedEventArgs e)
        {
            _control = null;
        }
    }
}
