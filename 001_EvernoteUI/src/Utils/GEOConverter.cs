/*
 * Multi-binding converter that builds a location caption from six values: four place texts, then
 * latitude and longitude. If any place text is present, the texts are joined. Otherwise non-zero
 * coordinates are shown as degrees, minutes and seconds with hemisphere letters. An input of fewer
 * or more than six values gives an empty string.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Evernote.UI.Utils
{
  public class GEOConverter : IMultiValueConverter
  {
    #region IMultiValueConverter Members

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      string ret = string.Empty;

      if (values != null && values.Length == 6)
      {
        if ((values[0] != DependencyProperty.UnsetValue && values[0] != null && !string.IsNullOrEmpty(values[0].ToString())) ||
          (values[1] != DependencyProperty.UnsetValue && values[1] != null && !string.IsNullOrEmpty(values[1].ToString())) ||
          (values[2] != DependencyProperty.UnsetValue && values[2] != null && !string.IsNullOrEmpty(values[2].ToString())) ||
          (values[3] != DependencyProperty.UnsetValue && values[3] != null && !string.IsNullOrEmpty(values[3].ToString())))
        {
          // Texts are joined with ", ", and a text already contained in the result is skipped.
          // Adding index 0 also skips index 1, so "Paris", "75001", "France", "" gives "Paris,
          // France".
          for (int i = 0; i < 4; i++)
          {
            if (values[i] != null && !string.IsNullOrEmpty(values[i].ToString()) && !ret.Contains(values[i].ToString()))
            {
              if (!string.IsNullOrEmpty(ret)) ret += ", ";
              ret += values[i].ToString();
              if (i == 0) i++;
            }
          }
        }
        else
        {
          double dlatitude = 0;
          double dlongitude = 0;
          if (values[4] != DependencyProperty.UnsetValue && values[4] != null)
            Double.TryParse(values[4].ToString(), out dlatitude);
          if (values[5] != DependencyProperty.UnsetValue && values[5] != null)
            Double.TryParse(values[5].ToString(), out dlongitude);
          // Coordinates parse in the current culture, and a failed parse leaves 0. When both are 0
          // the result stays empty, so a point exactly at 0,0 is not shown.
          if (dlatitude != 0 || dlongitude != 0)
          {
            // The hemisphere letters carry the signs: south of the equator and west of Greenwich
            // are the negative values.
            string latitude = GetGeoCoordinates(Math.Abs(dlatitude));
            string longitude = GetGeoCoordinates(Math.Abs(dlongitude));
            ret = latitude + " " + (dlatitude < 0 ? Evernote.UI.Properties.Resources.GEOConverter_South : Evernote.UI.Properties.Resources.GEOConverter_North) + " " +
              longitude + " " + (dlongitude < 0 ? Evernote.UI.Properties.Resources.GEOConverter_West : Evernote.UI.Properties.Resources.GEOConverter_East);
          }
        }
      }
      return ret;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Splits a non-negative decimal degree value, rounded to six places, into whole degrees, whole
    /// minutes of the fraction, and seconds from the minute fraction cut to five decimals times 60.
    /// For 12.5, temp is 12500000, giving 12 degrees; the fraction 0.5 gives 30 minutes and 0
    /// seconds, so the result is 12°30'0".
    /// </summary>
    private static string GetGeoCoordinates(double coordinate)
    {
      double temp = Math.Abs(Math.Round(coordinate * 1000000));
      double sign = (coordinate < 0) ? -1 : 1;
      string ret = Math.Floor(temp / 1000000) * sign + "°" +
        Math.Floor((temp / 1000000 - Math.Floor(temp / 1000000)) * 60) + "'" +
        Math.Floor(((temp / 1000000 - Math.Floor(temp / 1000000)) * 60 - Math.Floor((temp / 1000000 - Math.Floor(temp / 1000000)) * 60)) * 100000) * 60 / 100000 + "\"";
      return ret;
    }

    #endregion
  }
}
