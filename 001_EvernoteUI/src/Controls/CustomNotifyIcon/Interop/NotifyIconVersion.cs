namespace Evernote.UI.Controls.CustomNotifyIcon.Interop
{
    /// <summary>
    /// Notification icon version.
    /// </summary>
    public enum NotifyIconVersion
    {
        /// <summary>
        /// Windows 95 behavior.
        /// </summary>
        Win95 = 0x00,

        /// <summary>
        /// Windows 2000 behavior.
        /// </summary>
        Win2000 = 0x03,

        /// <summary>
        /// Windows Vista behavior.
        /// </summary>
        Vista = 0x04
    }
}
