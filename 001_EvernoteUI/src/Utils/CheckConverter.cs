/*
 * Converts between numbers and 0/1 flags for bindings.
 */
using System;
using System.Windows.Data;
using Evernote.Common.Logging;

namespace Evernote.UI.Utils
{
    public class CheckConverter : IValueConverter
    {
        /// <summary>
        /// Returns 1 for any value whose text parses as a number above zero, and 0 for null, zero,
        /// negatives or non-numeric text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value == null)
                {
                    return 0;
                }

                double d;
                if (double.TryParse(value.ToString(), out d) && d > 0)
                {
                    return 1;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }

            return 0;
        }

        /// <summary>
        /// parameter must not be null. With "Bool", "True" gives 1, and "False" or unparseable text
        /// gives 0. With "String", integer text is returned as an int, and anything else gives 0.
        /// Any other parameter returns the value unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!string.IsNullOrEmpty(parameter.ToString()))
            {

                if (parameter.ToString() == "Bool")
                {
                    bool res;
                    if (bool.TryParse(value.ToString(), out res))
                    {
                        return res ? 1 : 0;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else if (parameter.ToString() == "String")
                {
                    int res;
                    if (int.TryParse(value.ToString(), out res))
                    {
                        return res;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            return value;
        }
    }
}
