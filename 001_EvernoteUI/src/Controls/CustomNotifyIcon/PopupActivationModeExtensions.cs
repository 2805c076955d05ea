using Evernote.UI.Controls.CustomNotifyIcon.Interop;

namespace Evernote.UI.Controls.CustomNotifyIcon
{
    public static class PopupActivationModeExtensions
    {
        /// <summary>
        /// Whether the icon event opens a popup set to this mode. Clicks count when the button is
        /// released; moving the mouse or clicking the balloon opens nothing, not even with All.
        /// </summary>
        public static bool IsMatch(this PopupActivationMode mode, MouseEvent mouseEvent)
        {
            switch (mode)
            {
                case PopupActivationMode.LeftClick:
                    return mouseEvent == MouseEvent.IconLeftMouseUp;
                case PopupActivationMode.RightClick:
                    return mouseEvent == MouseEvent.IconRightMouseUp;
                case PopupActivationMode.DoubleClick:
                    return mouseEvent == MouseEvent.IconDoubleClick;
                case PopupActivationMode.LeftOrRightClick:
                    return mouseEvent == MouseEvent.IconLeftMouseUp || mouseEvent == MouseEvent.IconRightMouseUp;
                case PopupActivationMode.LeftOrDoubleClick:
                    return mouseEvent == MouseEvent.IconLeftMouseUp || mouseEvent == MouseEvent.IconDoubleClick;
                case PopupActivationMode.MiddleClick:
                    return mouseEvent == MouseEvent.IconMiddleMouseUp;
                case PopupActivationMode.All:
                    return mouseEvent == MouseEvent.IconLeftMouseUp || mouseEvent == MouseEvent.IconRightMouseUp
                           || mouseEvent == MouseEvent.IconMiddleMouseUp || mouseEvent == MouseEvent.IconDoubleClick;
                default:
                    return false;
            }
        }
    }
}
