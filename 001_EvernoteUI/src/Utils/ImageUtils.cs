/*
 * Loads the application and tray icons from WPF resource streams as System.Drawing icons, and
 * converts GDI+ bitmaps and icons into WPF ImageSource objects. The icon loaders return null when
 * the resource or its stream is missing. GetApplicationIconAsSource chains the sized loader into
 * the icon conversion and disposes the intermediate Icon afterwards.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Evernote.UI.Utils
{
    public static class ImageUtils
    {
        /// <summary>
        /// These paths are resolved as relative URIs by Application.GetResourceStream.
        /// </summary>
        public const string ApplicationIconPath = "LocalResources/Evernote.ico";
        public const string ApplicationTrayIconPath = "LocalResources/EvernoteTray.ico";

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        #region Methods
        /// <summary>
        /// The tray icon is requested at 16x16, and Icon picks the image in the file that best
        /// matches that size.
        /// </summary>
        public static Icon GetTrayIcon()
        {
            Uri resource = new Uri(ApplicationTrayIconPath, UriKind.Relative);
            System.Windows.Resources.StreamResourceInfo info = Application.GetResourceStream(resource);

            if (info != null && info.Stream != null)
            { 
                using (System.IO.Stream stream = info.Stream)
                {
                    return new Icon(stream, 16, 16);
                }
            }

            return null;
        }

        public static Icon GetApplicationIcon()
        {
            Uri resource = new Uri(ApplicationIconPath, UriKind.Relative);
            System.Windows.Resources.StreamResourceInfo info = Application.GetResourceStream(resource);

            if (info != null && info.Stream != null)
            {
                using (System.IO.Stream stream = info.Stream)
                {
                    return new Icon(stream);
                }
            }

            return null;
        }

        /// <summary>
        /// width and height select the closest image size stored in the icon file.
        /// </summary>
        public static Icon GetApplicationIcon(int width, int height)
        {
            Uri resource = new Uri(ApplicationIconPath, UriKind.Relative);
            System.Windows.Resources.StreamResourceInfo info = Application.GetResourceStream(resource);

            if (info != null && info.Stream != null)
            {
                using (System.IO.Stream stream = info.Stream)
                {
                    return new Icon(stream, width, height);
                }
            }

            return null;
        }

        /// <summary>
        /// If the resource is missing, the null icon passes through the using block, and
        /// ConvertImageToSource(Icon) returns null.
        /// </summary>
        public static ImageSource GetApplicationIconAsSource(int width, int height)
        {
            using (Icon icon = ImageUtils.GetApplicationIcon(width, height))
            {
                return ImageUtils.ConvertImageToSource(icon);
            }
        }

        public static ImageSource ConvertImageToSource(System.Drawing.Image image)
        {
            if (image == null)
            {
                return null;
            }

            // Only Bitmap instances are converted; other Image types return null. The HBITMAP from
            // GetHbitmap is deleted after the conversion.
            if (image is Bitmap)
            {
                Bitmap bitmap = (Bitmap)image;
                IntPtr hBitmap = bitmap.GetHbitmap();
                try
                {
                    // IntPtr.Zero as the palette and Int32Rect.Empty as the source rectangle
                    // convert the whole bitmap.
                    return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DeleteObject(hBitmap);
                }
            }

            return null;
        }

        /// <summary>
        /// The BitmapSource is built from icon.Handle while the caller still owns the Icon;
        /// GetApplicationIconAsSource disposes the Icon only after this returns.
        /// </summary>
        public static ImageSource ConvertImageToSource(Icon icon)
        {
            if (icon == null)
            {
                return null;
            }

            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(icon.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
        #endregion
    }
}
