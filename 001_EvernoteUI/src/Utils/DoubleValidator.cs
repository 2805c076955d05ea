using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;

using System.Globalization;

namespace Evernote.UI.Utils
{
    /// <summary>
    /// This rule is to ensure that the value entered in a textbox is numeric.
    /// </summary>
    public class DoubleValidator : System.Windows.Controls.ValidationRule
    {
        /// <summary>Error message</summary>
        private static readonly string ErrorMessage = Evernote.UI.Properties.Resources.DoubleValidator_ErrorMessage;

        /// <summary>
        /// This method validates if the current textbox value is numeric
        /// </summary>
        /// <param name="value">Current textbox value (which has to be vaildated)</param>
        /// <param name="cultureInfo">CultureInfo object</param>
        /// <returns>ValidationResult</returns>
        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // Null is rejected, while an empty or whitespace-only string is accepted below.
            if(value == null)
                return new System.Windows.Controls.ValidationResult(false, ErrorMessage);

            double value2;
            // NumberStyles.Any with the binding's culture accepts separators and currency symbols,
            // e.g. "1,234.5" in en-US.
            if ((double.TryParse(value.ToString().Trim(), System.Globalization.NumberStyles.Any, cultureInfo, out value2) == true) || value.ToString().Trim() == string.Empty)
            {
                return ValidationResult.ValidResult;
            }
            else
            {
                // Any non-empty text that does not parse fails with the shared resource message.
                return new System.Windows.Controls.ValidationResult(false, ErrorMessage);
            }

        }
    }

}
