using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Evernote.Common.Utils;

namespace Evernote.UI.Controls.CustomNotifyIcon.Interop
{
    /// <summary>
    /// Some utilities for finding the info of taskbar icons
    /// </summary>
    public static class TrayInfo
    {
        /// <summary>
        /// Returns a corner of the work area next to the taskbar, in the units of
        /// AppBarInfo.WorkArea. A left taskbar gives bottom-left, 2 px in. A top taskbar gives
        /// top-right. Bottom and right give bottom-right, e.g. work area (0,0)-(1920,1040) gives
        /// (1920,1040). Any other Edge gives (0,0).
        /// </summary>
        public static WinAPI.POINT GetTrayLocation() {
            // Get the location of the taskbar
            AppBarInfo abi = new AppBarInfo();
            abi.GetSystemTaskBarPosition();
            System.Drawing.Rectangle taskbarLocation = abi.WorkArea;
            // Calculate the bottom right of the screen, it will still be
            // irrelevant because we will also know the taskbar position
            int x = 0;
            int y = 0;
            if (abi.Edge == AppBarInfo.ScreenEdge.Left) {
                x = taskbarLocation.Left + 2;
                y = (taskbarLocation.Bottom);
            }
            else if (abi.Edge == AppBarInfo.ScreenEdge.Bottom) {
                x = taskbarLocation.Right;
                y = (taskbarLocation.Bottom);
            }
            else if (abi.Edge == AppBarInfo.ScreenEdge.Top) {
                x = taskbarLocation.Right;
                y = (taskbarLocation.Top);
            }
            else if (abi.Edge == AppBarInfo.ScreenEdge.Right) {
                x = taskbarLocation.Right;
                y = (taskbarLocation.Bottom);
            }
            return new WinAPI.POINT { x = x, y = y };
        }
    }
}
