/*
 * Keeps the Chromium HWND host control for this partial controller, subscribes its handler to the
 * application's closing event, and lets ClearControl drop the control reference.
 */
using Evernote.UI.Controllers;
using Evernote.UI.Controls;

namespace Evernote.UI.UIControllers
{
    public partial class ChromeHWNDHostController
    {
        private ChromiumHwndHost _control;

        public ChromeHWNDHostController(ChromiumHwndHost control)
        {
            _control = control;
            ApplicationController.Instance.OnApplicationClosing += Instance_OnApplicationClosing;
        }

        public void ClearControl()
        {
            _control = null;
        }
    }
}
