namespace Evernote.UI.Controls.CustomNotifyIcon.Interop
{
    /// <summary>
    /// Used with the NIWinApi.Shell_NotifyIcon function to modify the taskbar's status area.
    /// </summary>
    public enum NotifyCommand
    {
        /// <summary>
        /// Adds an icon to the status area.
        /// </summary>
        Add = 0x00000000,

        /// <summary>
        /// Modifies an icon in the status area.
        /// </summary>
        Modify = 0x00000001,

        /// <summary>
        /// Deletes an icon from the status area.
        /// </summary>
        Delete = 0x00000002,

        /// <summary>
        /// For Windows Vista and later. Sets the focus to the taskbar notification area. 
        /// </summary>
        SetFocus = 0x00000003,

        /// <summary>
        /// Directs the status area to use either version 4 or the Windows XP and earlier
        /// behavior.
        /// </summary>
        SetVersion = 0x00000004
    }
}
