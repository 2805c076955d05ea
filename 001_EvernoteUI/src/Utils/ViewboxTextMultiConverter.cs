/*
 * Multi-binding converter that turns its inputs into a comma-separated string of invariant-culture
 * numbers, multiplying the first value by the third. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Evernote.UI.Utils
{
    public class ViewboxTextMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var validValues = new double[values.Length];
            {
                int index = 0;

                foreach (object v in values)
                {
                    double b;
                    // Each value is parsed from its ToString text using the current culture; text
                    // that will not parse, and NaN, both become 0.
                    validValues[index] = (Double.TryParse(v.ToString(), out b) && !Double.IsNaN(b)) ? b : 0;

                    // Example: inputs 10, 20 and 1.5 produce "15,20,1.5"; with fewer than three
                    // inputs nothing is scaled.
                    if (index == 2)
                    {
                        validValues[0] *= validValues[index];
                    }

                    index++;
                }
            }
            string result = string.Empty;
            {
                foreach (double v in validValues)
                {
                    if (!string.IsNullOrEmpty(result))
                    {
                        result += ",";
                    }

                    result += v.ToString(CultureInfo.InvariantCulture);
                }
            }

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
                                    CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
