/*
 * Shows a System.Drawing image inside a WPF control and animates multi-frame images such as GIFs
 * through GDI+ ImageAnimator. Assigning Source stops and disposes the previous image, then
 * registers the new one with ImageAnimator. ImageAnimator's frame-changed callback posts
 * InvalidateVisual through the control's Dispatcher. Each render moves to the current frame,
 * converts it to a GDI bitmap handle and wraps it as a WPF BitmapSource. It draws that stretched
 * to the control's size, then frees the handle.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Evernote.Core.Helpers;
using Image = System.Drawing.Image;

namespace Evernote.UI.Controls
{
    public class GifViewer : UserControl
    {
        /// <summary>
        /// The control disposes this image when a new one is assigned.
        /// </summary>
        private Image _source;

        public GifViewer()
        {
        }

        public Image Source
        {
            get
            {
                return _source;
            }
            set
            {
                SetImageSource(value);
            }
        }

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        private void SetImageSource(Image image)
        {
            // The old image is unregistered before disposal so the frame callback stops being
            // raised for it.
            if (_source != null)
            {
                if (ImageAnimator.CanAnimate(_source))
                {
                    ImageAnimator.StopAnimate(_source, OnFrameChangedHandler);
                }
                _source.Dispose();
            }

            _source = image;
            // A null image is accepted, since CanAnimate returns false for null and nothing is
            // registered.
            if (ImageAnimator.CanAnimate(_source))
            {
                ImageAnimator.Animate(_source, OnFrameChangedHandler);
            }
        }

        private void OnFrameChangedHandler(object sender, EventArgs e)
        {
            // ImageAnimator raises this on its own background thread, so the redraw is handed to
            // the Dispatcher instead of being called directly.
            var invalidationAction = new Action(InvalidateVisual);
            SafelyInvoker.BeginInvoke(Dispatcher, invalidationAction);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (_source != null)
            {
                if (ImageAnimator.CanAnimate(_source))
                {
                    // Advances the image to the frame the animator has reached, so the bitmap
                    // copied below is the current one.
                    ImageAnimator.UpdateFrames(_source);
                }
                // The cast requires Source to be a Bitmap. GetHbitmap allocates a GDI object that
                // the finally block releases, even if conversion or drawing throws.
                IntPtr hBitmap = ((Bitmap)_source).GetHbitmap();
                try
                {
                    BitmapSource source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    // Stretched to ActualWidth by ActualHeight, without keeping the aspect ratio.
                    drawingContext.DrawImage(source, new Rect(0, 0, ActualWidth, ActualHeight));
                }
                finally
                {
                    DeleteObject(hBitmap);
                }
            }
        }
    }
}
