using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Evernote.Common.Utils;

namespace Evernote.UI.Controls.CustomNotifyIcon.Interop
{
    /// <summary>
    /// The hidden top-level window that receives the tray icon's callback messages
    /// (WM_TRAYMOUSEEVENT) and the shell's "TaskbarCreated" broadcast, which reaches top-level
    /// windows only. Its class name starts with ClassNamePrefix, which ForegroundWindowHelper skips.
    /// Messages arrive on the thread that created the sink.
    /// </summary>
    public class WindowMessageSink : IDisposable
    {
        /// <summary>
        /// The callback message the icon is registered with (WM_APP + 1).
        /// </summary>
        public const int WM_TRAYMOUSEEVENT = 0x8001;

        public const string ClassNamePrefix = "Evernote_TaskBarIcon";

        private const int WM_MOUSEMOVE = 0x0200;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_LBUTTONUP = 0x0202;
        private const int WM_LBUTTONDBLCLK = 0x0203;
        private const int WM_RBUTTONDOWN = 0x0204;
        private const int WM_RBUTTONUP = 0x0205;
        private const int WM_MBUTTONDOWN = 0x0207;
        private const int WM_MBUTTONUP = 0x0208;
        private const int NIN_BALLOONUSERCLICK = 0x0405;

        // Kept in a field: the native class holds only a pointer to this delegate.
        private readonly WindowProcedure _messageHandler;
        private readonly string _className;
        private readonly IntPtr _instance;
        private readonly uint _taskbarRestartMessageId;

        public IntPtr MessageWindowHandle { get; private set; }

        /// <summary>
        /// A mouse or balloon event on the icon.
        /// </summary>
        public event Action<MouseEvent> MouseEventReceived;

        /// <summary>
        /// The taskbar was created again (Explorer restarted), so icons must be added anew.
        /// </summary>
        public event Action TaskbarCreated;

        public WindowMessageSink()
        {
            _className = ClassNamePrefix + "_" + Guid.NewGuid();
            _instance = Marshal.GetHINSTANCE(typeof(WindowMessageSink).Module);
            _messageHandler = OnWindowMessageReceived;

            var windowClass = new WindowClass
            {
                lpfnWndProc = _messageHandler,
                hInstance = _instance,
                lpszClassName = _className
            };
            if (NIWinApi.RegisterClass(ref windowClass) == 0)
            {
                throw new Win32Exception();
            }

            _taskbarRestartMessageId = NIWinApi.RegisterWindowMessage("TaskbarCreated");

            MessageWindowHandle = WinAPI.CreateWindowEx(0, _className, string.Empty, 0, 0, 0, 1, 1,
                IntPtr.Zero, IntPtr.Zero, _instance, 0);
            if (MessageWindowHandle == IntPtr.Zero)
            {
                throw new Win32Exception();
            }
        }

        /// <summary>
        /// Reads the event from a WM_TRAYMOUSEEVENT lParam. The low word holds the message in
        /// every icon version (version 4 puts the icon id in the high word). Messages MouseEvent
        /// has no value for (right or middle double clicks, keyboard selection, WM_CONTEXTMENU,
        /// the other balloon notifications) give false.
        /// </summary>
        public static bool TryGetMouseEvent(long lParam, out MouseEvent mouseEvent)
        {
            switch ((int)(lParam & 0xFFFF))
            {
                case WM_MOUSEMOVE: mouseEvent = MouseEvent.MouseMove; return true;
                case WM_LBUTTONDOWN: mouseEvent = MouseEvent.IconLeftMouseDown; return true;
                case WM_LBUTTONUP: mouseEvent = MouseEvent.IconLeftMouseUp; return true;
                case WM_LBUTTONDBLCLK: mouseEvent = MouseEvent.IconDoubleClick; return true;
                case WM_RBUTTONDOWN: mouseEvent = MouseEvent.IconRightMouseDown; return true;
                case WM_RBUTTONUP: mouseEvent = MouseEvent.IconRightMouseUp; return true;
                case WM_MBUTTONDOWN: mouseEvent = MouseEvent.IconMiddleMouseDown; return true;
                case WM_MBUTTONUP: mouseEvent = MouseEvent.IconMiddleMouseUp; return true;
                case NIN_BALLOONUSERCLICK: mouseEvent = MouseEvent.BalloonToolTipClicked; return true;
                default: mouseEvent = MouseEvent.MouseMove; return false;
            }
        }

        private IntPtr OnWindowMessageReceived(IntPtr hWnd, uint messageId, IntPtr wParam, IntPtr lParam)
        {
            if (_taskbarRestartMessageId != 0 && messageId == _taskbarRestartMessageId)
            {
                var handler = TaskbarCreated;
                if (handler != null)
                {
                    handler();
                }
            }
            else if (messageId == WM_TRAYMOUSEEVENT)
            {
                MouseEvent mouseEvent;
                var handler = MouseEventReceived;
                if (handler != null && TryGetMouseEvent(lParam.ToInt64(), out mouseEvent))
                {
                    handler(mouseEvent);
                }
            }

            return NIWinApi.DefWindowProc(hWnd, messageId, wParam, lParam);
        }

        public void Dispose()
        {
            if (MessageWindowHandle == IntPtr.Zero)
            {
                return;
            }

            NIWinApi.DestroyWindow(MessageWindowHandle);
            NIWinApi.UnregisterClass(_className, _instance);
            MessageWindowHandle = IntPtr.Zero;
        }
    }
}
