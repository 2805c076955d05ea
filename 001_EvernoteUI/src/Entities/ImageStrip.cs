/*
 * Wraps a single GDI+ bitmap that holds six equal-width button frames laid side by side, one per
 * ImageState, and draws the frame for a requested state. Factory methods load the bitmap from a
 * file, a stream or an application resource. ImageWidth and ImageHeight give the size of one
 * frame, and Dispose releases the bitmap.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net.Mime;
using System.Windows;
using System.Windows.Resources;


namespace Evernote.UI.Entities
{
    public class ImageStrip : IDisposable
    {
        /// <summary>
        /// The numeric value of each state is its frame's position from the left, so reordering the
        /// members changes which frame is drawn.
        /// </summary>
        public enum ImageState
        {
            Normal = 0,
            Pushed = 1,
            Hover = 2,
            HoverPushed = 3,
            Disabled = 4,
            DisabledPushed = 5
        }

        private const int _imageCount = 6;
        private Bitmap _bitmap;

        private ImageStrip(string fileName)
        {
            _bitmap = new Bitmap(fileName);
        }

        private ImageStrip(Stream stream)
        {
            _bitmap = new Bitmap(stream);
        }

        public static ImageStrip FromFile(string fileName)
        {
            return new ImageStrip(fileName);
        }

        public static ImageStrip FromStream(Stream stream)
        {
            return new ImageStrip(stream);
        }

        public static ImageStrip FromResource(string resourcePath)
        {
            StreamResourceInfo resourceInfo = System.Windows.Application.GetResourceStream(new Uri(resourcePath, UriKind.Relative));
            using (Stream resourceStream = resourceInfo.Stream)
            {
                // The resource is copied into a memory stream that stays with the Bitmap, and the
                // resource stream is closed when this returns.
                MemoryStream memoryStream = new MemoryStream();
                resourceStream.CopyTo(memoryStream);
                memoryStream.Position = 0;
                return new ImageStrip(memoryStream);
            }
        }

        public void Draw(Graphics gx, float x, float y)
        {
            this.Draw(gx, x, y, ImageState.Normal);
        }

        public void Draw(Graphics gx, float x, float y, ImageState imageState)
        {
            // The source rectangle starts at state × frame width. For a 120-pixel-wide strip each
            // frame is 20 pixels, so Hover (2) copies pixels 40–59 at full height.
            gx.DrawImage(_bitmap, x, y, new RectangleF((float)((int)imageState * ImageWidth), 0, ImageWidth, ImageHeight), GraphicsUnit.Pixel);
        }

        public int ImageCount
        {
            get { return _imageCount; }
        }
        public int ImageWidth
        {
            get
            {
                // This is integer division, so for a width not divisible by six the remainder
                // pixels at the right edge are never drawn.
                return _bitmap.Width / ImageCount;
            }
        }
        public int ImageHeight
        {
            get
            {
                return _bitmap.Height;
            }
        }

        public void Dispose()
        {
            _bitmap.Dispose();
        }
    }
}
