/*
 * Validation rule that accepts text parsing as an integer from 2 to 9999; 1, 0, negatives and
 * 10000 all fail, and both results carry no error content.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Evernote.UI.Utils
{
    public class YearValidation : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int year;
            if (int.TryParse((string) value, out year) && (year > 1 && year <= 9999))
            {
                return new ValidationResult(true, null);
            }
            return new ValidationResult(false, null);
        }
    }
}
