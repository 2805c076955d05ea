/*
 * Animates a WPF Image by cycling through a supplied list of BitmapFrames on a
 * System.Timers.Timer. Each tick runs on a thread-pool thread, takes the _sync lock, picks the
 * current frame and posts SetSource through the control's Dispatcher. SetSource shows the frame at
 * a fixed 16 by 16 size. AnimationFrames can be replaced while the timer runs because its setter
 * takes the same lock. StartAnimate and StopAnimate both reset the position to the first frame.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Timers;
using System.Windows.Media.Imaging;
using Evernote.Common.Logging;
using Evernote.Core.Helpers;

namespace Evernote.UI.Controls
{
    public class ImageGifViewer : System.Windows.Controls.Image
    {
        /// <summary>
        /// Milliseconds, the unit of Timer.Interval.
        /// </summary>
        public const int DefaultInterval = 100;

        private readonly object _sync = new object();

        private readonly System.Timers.Timer _timer;

        private ReadOnlyCollection<BitmapFrame> _frames;

        private int _frameNumber;

        /// <summary>
        /// Created once in the constructor and reused on every tick.
        /// </summary>
        private Action<BitmapFrame> _setSource;

        public ImageGifViewer()
        {
            _setSource = SetSource;
            _timer = new System.Timers.Timer();
            // AutoReset defaults to true, so Elapsed repeats each interval until StopAnimate.
            _timer.Elapsed += _timer_Elapsed;
        }

        private void SetSource(BitmapFrame frame)
        {
            Source = frame;
            Width = 16;
            Height = 16;
        }

        public ReadOnlyCollection<BitmapFrame> AnimationFrames
        {
            get
            {
                return _frames;
            }
            set
            {
                lock (_sync)
                {
                    _frames = value;
                }
            }
        }

        public void StartAnimate(int interval)
        {
            _frameNumber = 0;
            // Timer rejects an interval of zero or less with an ArgumentException.
            _timer.Interval = interval;
            _timer.Start();
        }

        public void StartAnimate()
        {
            StartAnimate(DefaultInterval);
        }

        public void StopAnimate()
        {
            _frameNumber = 0;
            _timer.Stop();
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                lock (_sync)
                {
                    if (_frames != null)
                    {
                        // A thread's name can be set only once, hence the null check.
                        if (Thread.CurrentThread.Name == null)
                        {
                            Thread.CurrentThread.Name = "GifViewer";
                        }
                        // With 3 frames, ticks show 0, 1, 2, 0 and so on. The modulo also keeps
                        // the index valid after a swap to a shorter list: position 4 with 3 frames
                        // shows frame 1. An empty list throws DivideByZeroException here.
                        SafelyInvoker.BeginInvoke(Dispatcher, _setSource, _frames[_frameNumber % _frames.Count]);
                        _frameNumber = (_frameNumber + 1) % _frames.Count;
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors are logged and not rethrown, and the timer keeps ticking.
                Logger.Instance.Error(exception);
            }
        }
    }
}
