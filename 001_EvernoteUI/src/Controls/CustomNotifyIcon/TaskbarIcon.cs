using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Evernote.Common.Utils;
using Evernote.UI.Controls.CustomNotifyIcon.Interop;

namespace Evernote.UI.Controls.CustomNotifyIcon
{
    /// <summary>
    /// The application's icon in the taskbar's status area. The element itself takes no room; it
    /// adds the icon when it is built, shows Icon and ToolTipText there, hides the icon while its
    /// Visibility is not Visible, opens its ContextMenu at the cursor on a right click, and removes
    /// the icon on Dispose or when its dispatcher shuts down.
    /// </summary>
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        private const uint IconId = 1;

        private readonly object _lock = new object();
        private readonly WindowMessageSink _messageSink;
        private NotifyIconData _iconData;

        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(System.Drawing.Icon), typeof(TaskbarIcon),
            new PropertyMetadata(null));

        public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register("ToolTipText", typeof(string), typeof(TaskbarIcon),
            new PropertyMetadata(string.Empty));

        public TaskbarIcon()
        {
            _messageSink = new WindowMessageSink();
            _iconData = new NotifyIconData
            {
                cbSize = (uint)Marshal.SizeOf(typeof(NotifyIconData)),
                WindowHandle = _messageSink.MessageWindowHandle,
                TaskbarIconId = IconId,
                CallbackMessageId = WindowMessageSink.WM_TRAYMOUSEEVENT,
                ToolTipText = string.Empty,
                IconState = IconState.Visible,
                StateMask = IconState.Hidden,
                BalloonText = string.Empty,
                BalloonTitle = string.Empty
            };

            _messageSink.MouseEventReceived += OnMouseEvent;
            _messageSink.TaskbarCreated += CreateTaskbarIcon;
            Dispatcher.ShutdownStarted += OnDispatcherShutdownStarted;

            CreateTaskbarIcon();
        }

        public System.Drawing.Icon Icon
        {
            get { return (System.Drawing.Icon)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public string ToolTipText
        {
            get { return (string)GetValue(ToolTipTextProperty); }
            set { SetValue(ToolTipTextProperty, value); }
        }

        /// <summary>
        /// False until the shell has taken the icon (it may not run yet; the icon is added again
        /// when the taskbar is created).
        /// </summary>
        public bool IsTaskbarIconCreated { get; private set; }

        public bool IsDisposed { get; private set; }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            lock (_lock)
            {
                if (e.Property == IconProperty)
                {
                    var icon = (System.Drawing.Icon)e.NewValue;
                    _iconData.IconHandle = icon == null ? IntPtr.Zero : icon.Handle;
                    WriteIconData(NotifyCommand.Modify, IconDataMembers.Icon);
                }
                else if (e.Property == ToolTipTextProperty)
                {
                    _iconData.ToolTipText = (string)e.NewValue ?? string.Empty;
                    WriteIconData(NotifyCommand.Modify, IconDataMembers.Tip | IconDataMembers.ShowTip);
                }
                else if (e.Property == VisibilityProperty)
                {
                    _iconData.IconState = (Visibility)e.NewValue == Visibility.Visible ? IconState.Visible : IconState.Hidden;
                    WriteIconData(NotifyCommand.Modify, IconDataMembers.State);
                }
            }
        }

        /// <summary>
        /// Adds the icon with everything set so far, then asks for the newest behaviour the shell
        /// knows (the message sink reads every version's callback).
        /// </summary>
        private void CreateTaskbarIcon()
        {
            lock (_lock)
            {
                if (IsDisposed)
                {
                    return;
                }

                _iconData.ValidMembers = IconDataMembers.Message | IconDataMembers.Icon | IconDataMembers.Tip | IconDataMembers.ShowTip | IconDataMembers.State;
                IsTaskbarIconCreated = NIWinApi.Shell_NotifyIcon(NotifyCommand.Add, ref _iconData);
                if (!IsTaskbarIconCreated)
                {
                    return;
                }

                foreach (var version in new[] { NotifyIconVersion.Vista, NotifyIconVersion.Win2000 })
                {
                    _iconData.VersionOrTimeout = (uint)version;
                    if (NIWinApi.Shell_NotifyIcon(NotifyCommand.SetVersion, ref _iconData))
                    {
                        return;
                    }
                }
                _iconData.VersionOrTimeout = (uint)NotifyIconVersion.Win95;
            }
        }

        /// <summary>
        /// Sends the given members to the shell; nothing is sent before the icon exists or after
        /// it is removed (CreateTaskbarIcon sends them all).
        /// </summary>
        private void WriteIconData(NotifyCommand command, IconDataMembers members)
        {
            if (!IsTaskbarIconCreated || IsDisposed)
            {
                return;
            }

            _iconData.ValidMembers = members;
            NIWinApi.Shell_NotifyIcon(command, ref _iconData);
        }

        /// <summary>
        /// Runs on the thread that built the icon, which is the thread of its message window.
        /// </summary>
        private void OnMouseEvent(MouseEvent mouseEvent)
        {
            if (IsDisposed)
            {
                return;
            }

            if (mouseEvent == MouseEvent.IconRightMouseUp)
            {
                ShowContextMenu();
            }
        }

        /// <summary>
        /// Opens the menu at the cursor and makes it the foreground window, without which it
        /// would not close when the user clicks elsewhere.
        /// </summary>
        private void ShowContextMenu()
        {
            if (ContextMenu == null)
            {
                return;
            }

            // The cursor is in screen pixels; the menu's offsets are in device-independent units.
            var cursor = System.Windows.Forms.Control.MousePosition;
            var position = new Point(cursor.X, cursor.Y);
            var source = PresentationSource.FromVisual(this);
            if (source != null && source.CompositionTarget != null)
            {
                position = source.CompositionTarget.TransformFromDevice.Transform(position);
            }

            ContextMenu.Placement = PlacementMode.AbsolutePoint;
            ContextMenu.HorizontalOffset = position.X;
            ContextMenu.VerticalOffset = position.Y;
            ContextMenu.IsOpen = true;

            var menuSource = PresentationSource.FromVisual(ContextMenu) as HwndSource;
            WinAPI.SetForegroundWindow(menuSource != null ? menuSource.Handle : _messageSink.MessageWindowHandle);
        }

        private void OnDispatcherShutdownStarted(object sender, EventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// Removes the icon from the status area and destroys its message window.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                if (IsDisposed)
                {
                    return;
                }

                Dispatcher.ShutdownStarted -= OnDispatcherShutdownStarted;
                if (IsTaskbarIconCreated)
                {
                    _iconData.ValidMembers = IconDataMembers.Message;
                    NIWinApi.Shell_NotifyIcon(NotifyCommand.Delete, ref _iconData);
                    IsTaskbarIconCreated = false;
                }
                IsDisposed = true;
                _messageSink.Dispose();
            }
        }
    }
}
