/*
 * WPF validation rule that accepts a value only when its text parses as a date and time in the
 * binding's culture; null and unparsable input both fail with the same resource message.
 */
using System;
using System.Windows.Controls;
using System.Globalization;

namespace Evernote.UI.Utils
{
  public class DateTimeValidator : ValidationRule
  {
    static readonly string ErrorMessage = Evernote.UI.Properties.Resources.DateTimeValidator_ErrorMessage;
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      if (value == null)
        return new ValidationResult(false, ErrorMessage);
      DateTime date;
      if (DateTime.TryParse(value.ToString(), cultureInfo, DateTimeStyles.None, out date))
      {
        return ValidationResult.ValidResult;
      }

      return new ValidationResult(false, ErrorMessage);
    }


  }
}
