using System;
using System.Runtime.InteropServices;

namespace Evernote.UI.Controls.CustomNotifyIcon.Interop
{
    /// <summary>
    /// Native calls used by the tray icon.
    /// </summary>
    internal static class NIWinApi
    {
        ///<summary>
        ///The Shell_NotifyIcon function sends a message to the taskbar's status area.
        ///</summary>
        ///<param name="cmd">
        ///Specifies the action to be taken by the taskbar when modifying an icon in the status
        ///area. 
        ///</param>
        ///<param name="data">
        ///Pointer to an NotifyIconData structure. The content of the structure depends on the
        ///flag passed.
        ///</param>
        ///<returns>Returns true if successful, or false otherwise.</returns>
        [DllImport("shell32.Dll")]
        public static extern bool Shell_NotifyIcon(NotifyCommand cmd, [In] ref NotifyIconData data);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern ushort RegisterClass(ref WindowClass lpWndClass);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool UnregisterClass(string lpClassName, IntPtr hInstance);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr DefWindowProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Gives the id of a message every top-level window may receive, such as "TaskbarCreated".
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool DestroyWindow(IntPtr hWnd);
    }
}
