namespace Evernote.UI.Controls.CustomNotifyIcon.Interop
{
    /// <summary>
    /// Flags received through the WM_TRAYMOUSEEVENT message.
    /// </summary>
    public enum MouseEvent
    {
        /// <summary>
        /// The mouse was moved.
        /// </summary>
        MouseMove,

        /// <summary>
        /// The right mouse button was pressed.
        /// </summary>
        IconRightMouseDown,

        /// <summary>
        /// The left mouse button was pressed.
        /// </summary>
        IconLeftMouseDown,

        /// <summary>
        /// The right mouse button was released.
        /// </summary>
        IconRightMouseUp,

        /// <summary>
        /// The left mouse button was released.
        /// </summary>
        IconLeftMouseUp,

        /// <summary>
        /// The middle mouse button was pressed.
        /// </summary>
        IconMiddleMouseDown,

        /// <summary>
        /// The middle mouse button was released.
        /// </summary>
        IconMiddleMouseUp,

        /// <summary>
        /// The icon was double clicked.
        /// </summary>
        IconDoubleClick,

        /// <summary>
        /// The balloon tooltip was clicked.
        /// </summary>
        BalloonToolTipClicked
    }
}
