using System.Windows;

namespace Evernote.UI.Utils
{
    /// <summary>
    /// An attached width that an element may carry apart from its layout width. Unset it is null;
    /// ToolsPanelController reads it as a number and falls back to ActualWidth otherwise.
    /// </summary>
    public static class SizeUtils
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.RegisterAttached("Width", typeof(object), typeof(SizeUtils), new PropertyMetadata(null));

        public static object GetWidth(DependencyObject obj)
        {
            return obj.GetValue(WidthProperty);
        }

        public static void SetWidth(DependencyObject obj, object value)
        {
            obj.SetValue(WidthProperty, value);
        }
    }
}
