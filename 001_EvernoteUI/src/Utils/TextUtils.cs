/*
 * Measures how wide a string renders for a given typeface, em size and flow direction, formatting
 * it in the application's UI culture.
 */
using System.Windows;
using System.Windows.Media;
using Evernote.UI.Controllers;

namespace Evernote.UI.Utils
{
    public static class TextUtils
    {
        public static double GetTextWidth(string text, FlowDirection flowDirection, Typeface typeface, double emSize)
        {
            var descText = new FormattedText(text, ApplicationController.Instance.Facade.UiCulture,
                                          flowDirection, typeface,
                                          emSize, Brushes.Black);
            // The width of the highlight bounds is the result; a null geometry yields 0, and the
            // black brush is there only because the constructor needs one.
            Geometry highlightGeometry = descText.BuildHighlightGeometry(new Point(0, 0));
            return (highlightGeometry != null) ? highlightGeometry.Bounds.Width : 0;
        }
    }
}
