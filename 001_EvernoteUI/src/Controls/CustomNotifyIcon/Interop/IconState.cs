namespace Evernote.UI.Controls.CustomNotifyIcon.Interop
{
    /// <summary>
    /// Used with the NotifyIconData structure to set or receive icon states.
    /// </summary>
    public enum IconState
    {
        /// <summary>
        /// Show the icon in the tray.
        /// </summary>
        Visible = 0x0000,

        /// <summary>
        /// Hide the icon.
        /// </summary>
        Hidden = 0x0001
    }
}
