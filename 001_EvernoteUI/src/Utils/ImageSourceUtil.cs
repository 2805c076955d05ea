/*
 * Declares four WPF attached properties, Image, DefaultImage, CustomViewbox and Viewbox, each with
 * the usual static Get/Set accessor pair. This lets XAML attach an image source, a fallback image
 * source, a flag and a viewbox rectangle to any DependencyObject. Values are stored on the target
 * object through GetValue and SetValue, not in this class.
 */
using System.Windows;
using System.Windows.Media;

namespace Evernote.UI.Utils
{
    public class ImageSourceUtil
    {
        #region Image

        public static readonly DependencyProperty ImageProperty;
        public static readonly DependencyProperty DefaultImageProperty;
        public static readonly DependencyProperty CustomViewboxProperty;
        public static readonly DependencyProperty ViewboxProperty;

        /// <summary>
        /// Registration happens once, in the static constructor, so all four fields are set before
        /// any accessor runs. The defaults are null for both image sources, false for CustomViewbox
        /// and Rect.Empty for Viewbox.
        /// </summary>
        static ImageSourceUtil()
        {
            FrameworkPropertyMetadata FMP = new FrameworkPropertyMetadata(null);

            // Each registration receives its own metadata object; FMP serves only Image.
            ImageProperty = DependencyProperty.RegisterAttached("Image", typeof(ImageSource), typeof(ImageSourceUtil), FMP);

            DefaultImageProperty = DependencyProperty.RegisterAttached("DefaultImage", typeof(ImageSource), typeof(ImageSourceUtil), new FrameworkPropertyMetadata(null));

            CustomViewboxProperty = DependencyProperty.RegisterAttached("CustomViewbox", typeof(bool), typeof(ImageSourceUtil), new PropertyMetadata(false));

            ViewboxProperty = DependencyProperty.RegisterAttached("Viewbox", typeof(Rect), typeof(ImageSourceUtil), new PropertyMetadata(Rect.Empty));
        }

        /// <summary>
        /// The accessors cast the stored value directly, and obj must not be null.
        /// </summary>
        public static System.Windows.Media.ImageSource GetImage(DependencyObject obj)
        {
            return (ImageSource)obj.GetValue(ImageProperty);
        }
        public static void SetImage(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(ImageProperty, value);
        }

        public static System.Windows.Media.ImageSource GetDefaultImage(DependencyObject obj)
        {
            return (ImageSource)obj.GetValue(DefaultImageProperty);
        }

        public static void SetDefaultImage(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(DefaultImageProperty, value);
        }

        /// <summary>
        /// The bool and Rect unboxing relies on the registered value types: an unset property
        /// returns its default, false or Rect.Empty, never null.
        /// </summary>
        public static bool GetCustomViewbox(DependencyObject obj)
        {
            return (bool)obj.GetValue(CustomViewboxProperty);
        }

        public static void SetCustomViewbox(DependencyObject obj, bool value)
        {
            obj.SetValue(CustomViewboxProperty, value);
        }

        public static Rect GetViewbox(DependencyObject obj)
        {
            return (Rect)obj.GetValue(ViewboxProperty);
        }

        public static void SetViewbox(DependencyObject obj, Rect value)
        {
            obj.SetValue(ViewboxProperty, value);
        }

        #endregion
    }
}
