/*
 * Tracks which window is in the foreground, and which window has focus, by polling every 100 ms on
 * a System.Timers.Timer. Each tick reads the foreground window, skips windows whose class is
 * restricted, and records the rest in ForegroundWindow. When that window belongs to the thread
 * that built the helper, its focused window is fetched through the application dispatcher into
 * FocusedWindow. Polling starts at construction only if the facade is connected; it pauses before
 * the database closes and resumes after it opens, and Dispose stops it for good.
 */
namespace Evernote.UI.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;

    using Common.Logging;
    using Common.Utils;
    using Core.Managers;
    using UI.Utils;
    using UIControllers;

    using Timer = System.Timers.Timer;

    public class ForegroundWindowHelper : IDisposable
    {
        private const int TickInterval = 100;

        private readonly Timer _timer;

        private Facade _facade;

        private bool _disposed;

        /// <summary>
        /// Window class names that are never recorded as the foreground window. The second list
        /// matches by prefix.
        /// </summary>
        private readonly HashSet<string> _restrictedClasses;

        private readonly List<string> _restrictedStartsWithClasses;

        /// <summary>
        /// Gets the foreground window.
        /// </summary>
        /// <value>The foreground window.</value>
        public IntPtr ForegroundWindow { get; protected set; }

        /// <summary>
        /// Gets the focused window.
        /// </summary>
        /// <value>The focused window.</value>
        public IntPtr FocusedWindow { get; protected set; }

        public ForegroundWindowHelper(Facade facade)
        {
            _currentThreadId = WinAPI.GetCurrentThreadId();
            getFocusDelegate = WinAPI.GetFocus;
            _facade = facade;
            _restrictedClasses = new HashSet<string> { "Progman", "Shell_TrayWnd", "NotifyIconOverflowWindow", "TaskSwitcherWnd", "Evernote_TaskBarIcon" };
            _restrictedStartsWithClasses = new List<string> { "Evernote_TaskBarIcon" };
            _timer = new Timer(TickInterval);
            _timer.Elapsed += _timer_Elapsed;

            _facade.OnBeforeDatabaseClose += OnBeforeDatabaseClose;
            _facade.OnAfterDatabaseOpen += OnAfterDatabaseOpen;

            if (facade.Connected)
            {
                _timer.Start();
            }
        }

        private void OnAfterDatabaseOpen()
        {
            Resume();
        }

        private void OnBeforeDatabaseClose(CloseDatabaseArguments obj)
        {
            Pause();
        }

        private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (this._disposed)
                {
                    return;
                }
                var foregroundWindow = WinAPI.GetForegroundWindow();
                
                if (foregroundWindow != IntPtr.Zero)
                {
                    // The class check runs only when the foreground handle differs from the
                    // recorded one, so an unchanged window costs no class lookup. FocusedWindow is
                    // still refreshed on each tick.
                    if (ForegroundWindow != foregroundWindow)
                    {
                        string className = WinAPI.GetWindowClass(foregroundWindow);
                        // A restricted window returns before either property changes, so
                        // activating such a window keeps the previously recorded window and focus.
                        if (_restrictedClasses.Contains(className) || _restrictedStartsWithClasses.Find(className.StartsWith) != null)
                        {
                            return;
                        }

                        ForegroundWindow = foregroundWindow;
                    }
                    FocusedWindow = GetFocusedWindow(foregroundWindow);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private IntPtr GetFocusedWindow(IntPtr foregroundWindow)
        {
            int processId;
            var threadId = WinAPI.GetWindowThreadProcessId(foregroundWindow, out processId);

            var focusedWindow = IntPtr.Zero;
            // GetFocus reports focus only for the calling thread, and Elapsed runs on a
            // thread-pool thread. So the call is made only when the foreground window is owned by
            // the constructing thread, and it is marshalled onto the application dispatcher;
            // otherwise the result is IntPtr.Zero.
            if (_currentThreadId == threadId && this.getFocusDelegate != null && Application.Current != null)
            {
                Dispatcher dispatcher = Application.Current.Dispatcher;
                if (dispatcher != null)
                {
                    // Runs at Background priority and waits at most one tick interval. A timeout
                    // or a null result leaves IntPtr.Zero.
                    object result = dispatcher.Invoke(DispatcherPriority.Background, TimeSpan.FromMilliseconds(TickInterval), this.getFocusDelegate);
                    focusedWindow = result == null ? IntPtr.Zero : (IntPtr)result;
                }
            }

            return focusedWindow;
        }

        /// <summary>
        /// Pauses this instance.
        /// </summary>
        public void Pause()
        {
            if (_disposed)
            {
                return;
            }

            _timer.Stop();
        }

        /// <summary>
        /// Resumes this instance.
        /// </summary>
        public void Resume()
        {
            if (_disposed)
            {
                return;
            }
            _timer.Start();
        }

        #region Implementation of IDisposable

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
            }
            // Set after stopping the timer so that ticks still in flight, Pause and Resume all
            // become no-ops.
            _disposed = true;
        }

        #endregion

        private int _currentThreadId;

        private RetAction<IntPtr> getFocusDelegate;
    }
}
