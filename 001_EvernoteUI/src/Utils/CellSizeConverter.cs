/*
 * Computes a calendar cell's width or height from an available size, a CategoryCalendar name and a
 * parameter that is either "Width" or anything else.
 */
using System;
using Evernote.UI.Controls.DatePicker;
using System.Linq;
using System.Windows.Data;

namespace Evernote.UI.Utils
{
    public class CellSizeConverter : IMultiValueConverter
    {
        const int daysToFitHorizontal = 7;
        const int monthToFitHorizontal = 4;
        const int monthToFitVertical = 3;
        const double minHeight = 20;
        const double minimumValue = 10;

        /// <summary>
        /// Width divides the size by 7 in Day mode or by 4 otherwise, floors at 10 and subtracts 1,
        /// so 210 in Day mode gives 29 and 20 gives 9. Height in Day mode divides the size by
        /// itself, so any positive size gives 19; otherwise it is size/3 floored at 20, minus 1, so
        /// 150 gives 49. A null parameter or non-numeric size returns 20.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double r;
            if (parameter != null && double.TryParse(values[0].ToString(), out r))
            {
                bool day = true;
                if (values[1] != null)
                {
                    // A null category keeps Day mode, while an unknown name makes Enum.Parse
                    // throw.
                    CategoryCalendar ct = (CategoryCalendar)Enum.Parse(typeof(CategoryCalendar), values[1].ToString());
                    day = ct == CategoryCalendar.Day;
                }

                return parameter.ToString() == "Width" 
                    ? Math.Max((r / (day ? daysToFitHorizontal : monthToFitHorizontal)), minimumValue) - 1 
                    : Math.Max(r / (day ? r : monthToFitVertical), minHeight) -1;
            }

            return minHeight;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
