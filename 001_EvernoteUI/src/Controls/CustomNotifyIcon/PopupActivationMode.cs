namespace Evernote.UI.Controls.CustomNotifyIcon
{
    /// <summary>
    ///     Specifies the mouse events that will open the popup window.
    /// </summary>
    public enum PopupActivationMode
    {
        /// <summary>
        ///     Left clicking the icon opens the popup.
        /// </summary>
        LeftClick = 0,

        /// <summary>
        ///     Right clicking the icon opens the popup.
        /// </summary>
        RightClick = 1,

        /// <summary>
        ///     Double-clicking the icon opens the popup.
        /// </summary>
        DoubleClick = 2,

        /// <summary>
        ///     Left- and right-clicking the icon opens the popup.
        /// </summary>
        LeftOrRightClick = 3,

        /// <summary>
        ///     Left- and double-clicking the icon opens the popup.
        /// </summary>
        LeftOrDoubleClick = 4,

        /// <summary>
        ///     Middle-clicking the icon opens the popup.
        /// </summary>
        MiddleClick = 5,

        /// <summary>
        ///     Any icon interaction opens the popup.
        /// </summary>
        All = 6
    }
}
