/*
 * Shows a WPF ToolTip after a delay and hides it when the mouse moves, when an auto-hide timer
 * elapses, or when the system suspends. Show restarts the open timer, whose Elapsed handler runs
 * on a timer thread and passes ShowInternal to the tooltip's dispatcher through SafelyInvoker,
 * unless a cancel flag was set in the meantime. ShowInternal builds a fresh ToolTip on each show
 * from the content given to SetToolTipContent, captures the mouse and records its position, so the
 * first move away from that point hides it. The cancel flag and the _sync lock are shared between
 * the timer threads and the UI thread.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Evernote.Common.Logging;
using Evernote.Common.Utils;
using Evernote.Core.Helpers;
using Evernote.UI.Controllers;
using Timer = System.Timers.Timer;

namespace Evernote.UI.Controls
{
    public class EvernoteToolTip : IDisposable
    {
        #region Private Variables

        /// <summary>
        /// _toolTip is replaced on every show, so the swap and the reads of it go through this
        /// lock.
        /// </summary>
        private readonly object _sync = new object();
        private ToolTip _toolTip;
        /// <summary>
        /// Starts at the System.Timers.Timer default of 100 ms, which ShowInternal treats as "no
        /// auto-hide".
        /// </summary>
        private Timer _closeTimer;
        private Timer _openTimer;
        private bool _disposed;
        /// <summary>
        /// Set by Hide and StartStopTimer(false); a pending open tick that sees it true does
        /// nothing.
        /// </summary>
        private bool _cancelShow;
        private object _content;
        /// <summary>
        /// Mouse position relative to the tooltip when it opened; any other position seen on a
        /// later move hides it.
        /// </summary>
        private Point _startPosition;
        
        #endregion


        #region Constructors

        public EvernoteToolTip()
        {
            // Removed again in Dispose; otherwise the application controller's event would keep
            // this instance reachable.
            ApplicationController.Instance.SystemSuspended += Instance_SystemSuspended;
            _toolTip = new ToolTip();
            _closeTimer = new Timer();
            _closeTimer.Elapsed += _timer_Elapsed;
            // Default open delay of one second; OpenInInterval reads and changes it in
            // milliseconds.
            _openTimer = new Timer(1000);
            _openTimer.Elapsed += _openTimer_Elapsed;
        }

        #endregion


        #region Timers

        /// <summary>
        /// Unlike Show, it does not stop the timer first, so calling it while the timer runs does
        /// not restart the countdown.
        /// </summary>
        public void StartStopTimer(bool start)
        {
            if (start)
            {
                _openTimer.Start();
                _cancelShow = false;
            }
            else
            {
                _openTimer.Stop();
                _cancelShow = true;
            }
        }

        private void Instance_SystemSuspended()
        {
            try
            {
                _closeTimer.Stop();
                _openTimer.Stop();
                if (_toolTip != null)
                    SafelyHide();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        public int OpenInInterval
        {
            get { return (int)_openTimer.Interval; }
            set
            {
                _openTimer.Interval = value;
            }
        }

        /// <summary>
        /// The timer is stopped before showing, so each Show gives at most one open per tick.
        /// </summary>
        void _openTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        { 
            try
            {
                if (!_cancelShow)
                {
                    _openTimer.Stop();
                    SafelyShow();                    
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                _closeTimer.Stop();
                SafelyHide();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void SafelyHide()
        {
            var hide = new Action(Hide);
            SafelyInvoker.Invoke(_toolTip.Dispatcher, hide);
        }

        private void SafelyShow()
        {
            // When WinAPI.IsKeyPushedDown(1) reports true, nothing is shown, and the open timer is
            // already stopped, so it takes another Show to try again.
            if (!WinAPI.IsKeyPushedDown(1))
            {
                var show = new Action(ShowInternal);
                SafelyInvoker.Invoke(_toolTip.Dispatcher, show);
            }
        }

        public void AutoHideInterval(int seconds)
        {
            // Converts seconds to milliseconds, for example 3 gives 3000. A value of 0 gives an
            // interval of 0, which System.Timers.Timer rejects with an exception.
            _closeTimer.Interval = seconds * 1000;
        }

        public void SetToolTipContent(object content)
        {
            _content = content;
        }

        #endregion 
    
    
        #region Show/Hide

        /// <summary>
        /// Stopping before starting restarts the countdown, so repeated calls push the open further
        /// back.
        /// </summary>
        public void Show()
        {
            _cancelShow = false;
            _openTimer.Stop();
            _openTimer.Start();            
        }

        public void ShowInternal()
        {  
            lock (_sync)
            {
                // Closes the previous instance before replacing it, so at most one tooltip from
                // this object is open.
                if (_toolTip != null)
                    _toolTip.IsOpen = false;
                _toolTip = new ToolTip();
                _toolTip.Content = _content;
                _toolTip.Focusable = false;
                _toolTip.StaysOpen = false;
                _toolTip.IsOpen = true;
                // With the mouse captured, the tooltip gets PreviewMouseMove even when the pointer
                // is outside it, which is what lets any move close it.
                _toolTip.CaptureMouse();
                _startPosition = Mouse.GetPosition(_toolTip);
                _toolTip.PreviewMouseMove += _toolTip_PreviewMouseMove;
            }
            // With the default 100 ms interval the close timer never starts; AutoHideInterval(1)
            // sets 1000 ms and turns auto-hide on.
            if (_closeTimer.Interval > 100)
                _closeTimer.Start();
        }

        private void _toolTip_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (_startPosition != e.GetPosition(_toolTip))
                {
                    lock (_sync)
                    {
                        // Capture is released under the lock because a concurrent show may be
                        // replacing _toolTip.
                        _toolTip.ReleaseMouseCapture();
                    }
                    SafelyHide();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        public void Hide()
        {
            // Set before closing, so an open tick that is already due is dropped.
            _cancelShow = true;
            lock (_sync)
            {
                if (_toolTip != null)
                    _toolTip.IsOpen = false;
            }
            _closeTimer.Stop();
        }

        #endregion 
    
    
        #region Properties

        public bool IsOpened
        {
            get 
            {
                lock (_sync)
                {
                    return _toolTip == null ? false : _toolTip.IsOpen;
                }
            }
        }

        public int AutohideInterval
        {
            // Uses integer division, so an interval of 2500 ms reports 2.
            get { return (int)_closeTimer.Interval / 1000; } 
        }

        #endregion


        #region Disposable methods

        /// <summary>
        /// Runs Dispose only when it was not already called explicitly.
        /// </summary>
        ~EvernoteToolTip()
        {
            if (!_disposed)
                Dispose();
        }

        public void Dispose()
        {
            ApplicationController.Instance.SystemSuspended -= Instance_SystemSuspended;
            if(_toolTip!=null)
              SafelyHide();
            if (_closeTimer != null)
            {
                _closeTimer.Stop();
                _closeTimer.Dispose();
            }
            _disposed = true;
        }

        #endregion
    }
}
