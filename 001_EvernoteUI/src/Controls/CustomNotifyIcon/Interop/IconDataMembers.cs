using System;

namespace Evernote.UI.Controls.CustomNotifyIcon.Interop
{
    /// <summary>
    /// The NotifyIconData members that one NIWinApi.Shell_NotifyIcon call reads (uFlags).
    /// </summary>
    [Flags]
    public enum IconDataMembers
    {
        /// <summary>
        /// The callback message id is valid.
        /// </summary>
        Message = 0x01,

        /// <summary>
        /// The icon handle is valid.
        /// </summary>
        Icon = 0x02,

        /// <summary>
        /// The tooltip text is valid.
        /// </summary>
        Tip = 0x04,

        /// <summary>
        /// The icon state and its mask are valid.
        /// </summary>
        State = 0x08,

        /// <summary>
        /// The balloon text, title and icon are valid.
        /// </summary>
        Info = 0x10,

        /// <summary>
        /// For Windows Vista and later. Shows the standard tooltip, which the version 4 behaviour
        /// otherwise suppresses.
        /// </summary>
        ShowTip = 0x80
    }
}
