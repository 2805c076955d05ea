/*
 * Turns a weekday index into the UI culture's abbreviated day name, reading the index relative to
 * the current thread culture's first day of week. On any failure the input is returned unchanged.
 */
using System;
using System.Windows.Data;
using Evernote.Common.Logging;
using Evernote.UI.Controllers;
using System.Threading;
using System.Globalization;

namespace Evernote.UI.Utils
{
  public class DayConverter : IValueConverter
  {
    #region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        int day;
        // A null value throws here; like an out-of-range index, the error is logged and the value
        // is returned as given.
        if (int.TryParse(value.ToString(), out day))
        {
				  CultureInfo uiCulture = ApplicationController.Instance.Facade.UiCulture;
          // In a Sunday-first culture the index is used as is. Otherwise 0 means Monday, so day 0
          // maps to name index 1 and day 6 wraps to index 0, Sunday.
          return Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek == DayOfWeek.Sunday ? uiCulture.DateTimeFormat.AbbreviatedDayNames[day] : day == 6 ? uiCulture.DateTimeFormat.AbbreviatedDayNames[0] : uiCulture.DateTimeFormat.AbbreviatedDayNames[++day];
        }
      }
      catch (Exception ex)
      {
        Logger.Instance.Error(ex);
      }
      return value;
    }

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    #endregion
  }
}
