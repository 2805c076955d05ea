/*
 * A ScrollViewer whose font size follows a FontSize-typed dependency property. Every change to
 * that property runs a callback that copies its Pt value into the viewer's ordinary FontSize. Any
 * exception raised while doing so is logged and goes no further.
 */
using System.Windows;
using System.Windows.Controls;
using Evernote.Common.Logging;
using Evernote.Core.Entities;

namespace Evernote.UI.Controls
{
    public class CustomScrollViewer : ScrollViewer
    {
        /// <summary>
        /// The default is a FontSize built from 12 and 12. A change invalidates both measure and
        /// arrange, and each change runs the callback below.
        /// </summary>
        public static readonly DependencyProperty OverrideFontSizeProperty =
            DependencyProperty.Register("OverrideFontSize", typeof(FontSize), typeof(CustomScrollViewer),
                new FrameworkPropertyMetadata(new FontSize(12, 12), FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                    FrameworkPropertyMetadataOptions.AffectsArrange,
                    OnOverrideFontSizeChanged));

        private static void OnOverrideFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                var scrollViewer = (CustomScrollViewer) d;
                // A null override leaves the current FontSize as it is rather than resetting it.
                if (scrollViewer.OverrideFontSize != null)
                {
                    scrollViewer.FontSize = scrollViewer.OverrideFontSize.Pt;
                }
            }
            catch (System.Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        public FontSize OverrideFontSize
        {
            get => (FontSize) GetValue(OverrideFontSizeProperty);
            set => SetValue(OverrideFontSizeProperty, value);
        }
    }
}
