using System;
using System.Runtime.InteropServices;

namespace Evernote.UI.Controls.CustomNotifyIcon.Interop
{
    /// <summary>
    /// The structure NIWinApi.Shell_NotifyIcon sends to the taskbar's status area. NIWinApi binds
    /// the ANSI entry point, so the strings are marshalled as ANSI here too; longer texts are cut
    /// to fit their buffers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NotifyIconData
    {
        /// <summary>
        /// Size of this structure in bytes.
        /// </summary>
        public uint cbSize;

        /// <summary>
        /// The window that receives the callback message of the icon.
        /// </summary>
        public IntPtr WindowHandle;

        /// <summary>
        /// The application's id of the icon; together with WindowHandle it names the icon.
        /// </summary>
        public uint TaskbarIconId;

        /// <summary>
        /// Which of the other members a call reads.
        /// </summary>
        public IconDataMembers ValidMembers;

        /// <summary>
        /// The message sent to WindowHandle on mouse and balloon events.
        /// </summary>
        public uint CallbackMessageId;

        public IntPtr IconHandle;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string ToolTipText;

        public IconState IconState;

        /// <summary>
        /// Which bits of IconState are set or read.
        /// </summary>
        public IconState StateMask;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string BalloonText;

        /// <summary>
        /// The balloon timeout, or with NotifyCommand.SetVersion the NotifyIconVersion.
        /// </summary>
        public uint VersionOrTimeout;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string BalloonTitle;

        /// <summary>
        /// The balloon's icon (dwInfoFlags): the BalloonIcon values are the shell's own.
        /// </summary>
        public BalloonIcon BalloonFlags;

        public Guid TaskbarIconGuid;

        public IntPtr CustomBalloonIconHandle;
    }
}
