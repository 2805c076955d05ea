/*
 * Binding converter that turns a latitude/longitude pair into a map-view Uri, using the string
 * built by ApplicationConstants.OnViewOnMap. It returns null when the input does not hold exactly
 * two values, when both coordinates come out as zero, or when the string cannot form a Uri.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Evernote.Common.Constants;
using System.Globalization;

namespace Evernote.UI.Utils
{
    public class GeoToUrlConverter : IMultiValueConverter
    {
        #region Methods

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Uri uri = null;
            double longitude = 0;
            double latitude = 0;

            // values[0] is read as latitude and values[1] as longitude; any other count leaves uri
            // null.
            if (values != null && values.Count() == 2)
            {
                // An unset, null or unparsable entry leaves the coordinate at 0, because TryParse
                // writes 0 on failure.
                if (values[0] != DependencyProperty.UnsetValue && values[0] != null && (double.TryParse(values[0].ToString(), out latitude)))
                {
                    latitude = System.Convert.ToDouble(values[0]);
                }

                if (values[1] != DependencyProperty.UnsetValue && values[1] != null && (double.TryParse(values[1].ToString(), out longitude)))
                {
                    longitude = System.Convert.ToDouble(values[1]);
                }

                // The point (0, 0) is treated as no location. For example, 0 and 0 yield null,
                // while 0 and 12.5 build a Uri.
                if (latitude != 0 || longitude != 0)
                {
                    Uri.TryCreate(ApplicationConstants.OnViewOnMap(latitude, longitude), UriKind.RelativeOrAbsolute, out uri);
                }
            }

            return uri;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

        #endregion
    }
}
