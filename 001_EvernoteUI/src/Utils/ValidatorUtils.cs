/*
 * Validates WPF TextBox input against a regular expression plus optional length limits and numeric
 * bounds, and lets XAML set these through attached properties. RegexValidationRule does the
 * checking: its RegexText setter can strip a range suffix from the pattern into min and max
 * values, and Validate tests the length and value limits before the pattern. RegexValidator
 * registers five attached properties for TextBox; any change to one finds or adds a single
 * RegexValidationRule in the Text binding's ValidationRules and copies all five values onto it. If
 * the box is not yet initialized, that copy waits for its Initialized event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Evernote.UI.Utils;
using Evernote.UI.Entities.Localization;
using Evernote.Common;
using Evernote.Common.Logging;

namespace Evernote.UI.Utils
{
    public class RegexValidationRule : ValidationRule
    {
        /// <summary>
        /// Numeric bounds parsed from a RegexText suffix; null means no bound. Only the RegexText
        /// setter assigns them and nothing clears them, so bounds from an earlier pattern stay in
        /// force when a later pattern has no suffix.
        /// </summary>
        private double? _minValue = null;
        private double? _maxValue = null;
        private string _regexText = null;
        private RegexOptions _regexOptions;
        public RegexValidationRule() { }
        public RegexValidationRule(string regexText) { RegexText = regexText; }

        public RegexValidationRule(string regexText, int minLength, int maxLength)
            : this(regexText)
        {
            RegexText = regexText;
            MinLength = minLength;
            MaxLength = maxLength;
        }

        public RegexValidationRule(string regexText, string errorMessage)
            : this(regexText)
        {
            RegexOptions = _regexOptions;
            ErrorMessage = errorMessage;
        }

        public RegexValidationRule(string regexText, string errorMessage, int minLength, int maxLength)
            : this(regexText)
        {
            RegexOptions = _regexOptions;
            ErrorMessage = errorMessage;
            MinLength = minLength;
            MaxLength = maxLength;
        }

        public RegexValidationRule(string regexText, string errorMessage, RegexOptions regexOptions)
            : this(regexText)
        {
            RegexText = regexText;
            ErrorMessage = errorMessage;
            RegexOptions = regexOptions;
        }

        public RegexValidationRule(string regexText, string errorMessage, RegexOptions regexOptions, int minLength, int maxLength)
            : this(regexText)
        {
            RegexText = regexText;
            ErrorMessage = errorMessage;
            RegexOptions = regexOptions;
            MinLength = minLength;
            MaxLength = maxLength;
        }

        /// <summary>
        /// limitMessage is a format string that receives the minimum bound as {0} and the maximum
        /// bound as {1}, each formatted with "{0:.0}".
        /// </summary>
        public RegexValidationRule(string regexText, string errorMessage, string limitMessage, RegexOptions regexOptions, int minLength, int maxLength)
            : this(regexText)
        {
            RegexText = regexText;
            ErrorMessage = errorMessage;
            RegexOptions = regexOptions;
            MinLength = minLength;
            MaxLength = maxLength;
            LimitMessage = limitMessage;
        }


        /// <summary>
        /// When only the pattern fails, ErrorMessage takes priority over LimitMessage; with neither
        /// set, the failed result carries an empty message.
        /// </summary>
        public string ErrorMessage { get; set; }
        public string LimitMessage { get; set; }

        public RegexOptions RegexOptions
        {
            get
            {
                return _regexOptions;
            }
            set
            {
                _regexOptions = value;
            }
        }

        public string RegexText
        {
            get
            {
                return _regexText;
            }
            set
            {
                string tempRegText = value;

                // A pattern not ending in "$" may carry a numeric range suffix after its last "$",
                // e.g. "^\d+$" + "{[max=10,min=-2.5]}". The suffix is cut off and parsed into the
                // value limits; if there is no "$" at all, the pattern is kept whole.
                if (!value.EndsWith("$") && value.Contains("$"))
                {
                    // maxPos is the index just past the last "$", so the kept pattern keeps its
                    // end anchor and the suffix holds everything after it.
                    int maxPos = tempRegText.LastIndexOf("$") + 1;
                    string maxRegText = tempRegText.Substring(maxPos);
                    tempRegText = tempRegText.Substring(0, maxPos);
                    // The suffix must list max before min, each as an optional minus sign, digits
                    // and an optional fraction, and it counts only when the kept pattern contains
                    // \d. When it does not match, the suffix is still dropped from the pattern,
                    // since tempRegText was already cut.
                    string dotNetNumberText = @"^\{\[max=(-)?\d*(\.\d*)?\,min=(-)?\d*(\.\d*)?\]}$";
                    if (Regex.IsMatch(maxRegText, dotNetNumberText) && tempRegText.Contains(@"\d"))
                    {
                        // Trimming braces and brackets from both ends leaves "max=10,min=-2.5",
                        // which the comma split turns into two parameters.
                        maxRegText = maxRegText.Trim(new char[] { '{', '}', '[', ']' });
                        string[] arrParam = maxRegText.Split(new char[] { ',' });

                        foreach (string param in arrParam)
                        {
                            bool? isMax = null;
                            if (param.StartsWith("max="))
                            {
                                isMax = true;
                            }
                            else if (param.StartsWith("min="))
                            {
                                isMax = false;
                            }
                            if (isMax != null)
                            {
                                // Removes the prefix to leave the number text, e.g. "-2.5" from
                                // "min=-2.5".
                                string strMaxLength = param.Replace(isMax.GetValueOrDefault() ? "max=" : "min=", string.Empty);
                                double maxLength;

                                // Parsed with the invariant culture, since the suffix always uses
                                // a dot; a bound that fails to parse leaves the earlier value in
                                // place.
                                if (double.TryParse(strMaxLength, NumberStyles.Float, CultureInfo.InvariantCulture, out maxLength))
                                {
                                    if (isMax != null && isMax.GetValueOrDefault())
                                    {
                                        _maxValue = maxLength;
                                    }
                                    else
                                    {
                                        _minValue = maxLength;
                                    }
                                }
                            }
                        }
                    }
                }

                _regexText = tempRegText;
            }
        }

        /// <summary>
        /// A MinLength or MaxLength of 0 or less means no length limit, because Validate checks
        /// them only when they are positive.
        /// </summary>
        public int MaxLength { get; set; }
        public int MinLength { get; set; }

        /// <summary>
        /// Checks run in order: too long or above the maximum, then too short or below the minimum,
        /// then the pattern; the first failure decides the result. A null or empty RegexText makes
        /// every value valid, and a non-string value is validated as empty text.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = ValidationResult.ValidResult;

            if (!string.IsNullOrEmpty(RegexText))
            {
                NumeralsFormatter formatter = new NumeralsFormatter();
                string text = (value as string) ?? string.Empty;
                // Bounds are compared by parsing the text with en-US and NumberStyles.Any, so
                // "1,000" reads as 1000, while text that is not a number skips the range checks
                // and goes on to the pattern.
                CultureInfo enUSCulture = CultureInfo.CreateSpecificCulture("en-US");

                // Example with the suffix max=10,min=-2.5 and no length limits: "12" parses above
                // 10 and lands in the else branch further down, "-3" fails the minimum check
                // below, and "5" passes both and goes on to the pattern test.
                if (!((MaxLength > 0 && text.Length > MaxLength) || (_maxValue != null && double.TryParse(text, NumberStyles.Any, enUSCulture, out double topValue) && (topValue > _maxValue))))
                {
                    if ((MinLength > 0 && text.Length < MinLength)
                        || (_minValue != null && double.TryParse(text, NumberStyles.Any, enUSCulture, out double bottomValue) && (bottomValue < _minValue)))
                    {
                        // Bounds are formatted with "{0:.0}" in the current culture, so 10 becomes
                        // "10.0" or "10,0"; Replace then turns every comma in the finished
                        // message, template text included, into a dot.
                        string message = string.IsNullOrEmpty(LimitMessage) ? string.Format(Evernote.UI.Properties.Resources.RegexValidationRule_ValueShouldBeBigger, string.Format("{0:.0}", _minValue))
                            : string.Format(LimitMessage, string.Format("{0:.0}", _minValue), string.Format("{0:.0}", _maxValue)).Replace(',', '.');
                        // The range message is used whenever a maximum bound exists; otherwise the
                        // message reports MinLength, formatted through the NumeralsFormatter.
                        result = new ValidationResult(false, (_maxValue != null) ? message : string.Format(formatter, Evernote.UI.Properties.Resources.RegexValidationRule_TextShouldBeLonger, MinLength));

                    }
                    else
                    {
                        // Length limits are measured on the raw text but the pattern is matched
                        // against the trimmed text, so surrounding spaces count toward length but
                        // not toward the match.
                        if (!Regex.IsMatch(text.Trim(), RegexText, RegexOptions))
                        {
                            if (!string.IsNullOrEmpty(ErrorMessage))
                            {
                                result = new ValidationResult(false, ErrorMessage);
                            }
                            else if (!string.IsNullOrEmpty(LimitMessage))
                            {
                                result = new ValidationResult(false, string.Format(LimitMessage, string.Format("{0:.0}", _minValue), string.Format("{0:.0}", _maxValue)).Replace(',', '.'));
                            }
                            else
                            {
                                result = new ValidationResult(false, string.Empty);
                            }
                        }
                    }
                }
                else
                {
                    // Mirrors the minimum branch: without LimitMessage the resource text gets only
                    // the maximum, and the MaxLength message is used when no maximum bound exists.
                    string message = string.IsNullOrEmpty(LimitMessage) ? string.Format(Evernote.UI.Properties.Resources.RegexValidationRule_ValueShouldBeLess, string.Format("{0:.0}", _maxValue))
                            : string.Format(LimitMessage, string.Format("{0:.0}", _minValue), string.Format("{0:.0}", _maxValue)).Replace(',', '.');
                    result = new ValidationResult(false, (_maxValue != null) ? message : string.Format(formatter, Evernote.UI.Properties.Resources.RegexValidationRule_TextShouldBeShorter, MaxLength));
                }
            }

            return result;
        }
    }

    public static class RegexValidator
    {
        /// <summary>
        /// Each property's metadata defaults to null and sends every change to
        /// OnAttachedPropertyChanged. MinLength and MaxLength are typed object, so any value is
        /// accepted here and filtered when copied to the rule.
        /// </summary>
        static RegexValidator()
        {
            RegexTextProperty = DependencyProperty.RegisterAttached("RegexText", typeof(string), typeof(RegexValidator), new UIPropertyMetadata(null, OnAttachedPropertyChanged));
            ErrorMessageProperty = DependencyProperty.RegisterAttached("ErrorMessage", typeof(string), typeof(RegexValidator), new UIPropertyMetadata(null, OnAttachedPropertyChanged));
            LimitMessageProperty = DependencyProperty.RegisterAttached("LimitMessage", typeof(string), typeof(RegexValidator), new UIPropertyMetadata(null, OnAttachedPropertyChanged));
            MinLengthProperty = DependencyProperty.RegisterAttached("MinLength", typeof(object), typeof(RegexValidator), new UIPropertyMetadata(null, OnAttachedPropertyChanged));
            MaxLengthProperty = DependencyProperty.RegisterAttached("MaxLength", typeof(object), typeof(RegexValidator), new UIPropertyMetadata(null, OnAttachedPropertyChanged));
        }

        public static readonly DependencyProperty LimitMessageProperty;
        public static readonly DependencyProperty ErrorMessageProperty;
        public static readonly DependencyProperty RegexTextProperty;
        public static readonly DependencyProperty MinLengthProperty;
        public static readonly DependencyProperty MaxLengthProperty;

        public static string GetLimitMessage(TextBox textBox)
        {
            return textBox.GetValue(LimitMessageProperty) as string;
        }

        public static void SetLimitMessage(TextBox textBox, string value)
        {
            textBox.SetValue(LimitMessageProperty, value);
        }

        public static string GetErrorMessage(TextBox textBox)
        {
            return textBox.GetValue(ErrorMessageProperty) as string;
        }

        public static void SetErrorMessage(TextBox textBox, string value)
        {
            textBox.SetValue(ErrorMessageProperty, value);
        }

        public static string GetRegexText(TextBox textBox)
        {
            return textBox.GetValue(RegexTextProperty) as string;
        }

        public static void SetRegexText(TextBox textBox, string value)
        {
            textBox.SetValue(RegexTextProperty, value);
            // Moves the caret to just before the last character; with empty text it goes to 0.
            textBox.SelectionStart = Math.Max(0, textBox.Text.Length - 1);
        }

        public static object GetMinLength(TextBox textBox)
        {
            return textBox.GetValue(MinLengthProperty);
        }

        public static void SetMinLength(TextBox textBox, object value)
        {
            textBox.SetValue(MinLengthProperty, value);
        }

        public static object GetMaxLength(TextBox textBox)
        {
            return textBox.GetValue(MaxLengthProperty);
        }

        public static void SetMaxLength(TextBox textBox, object value)
        {
            textBox.SetValue(MaxLengthProperty, value);
        }

        /// <summary>
        /// Runs on a change to any of the five properties and re-syncs the rule with all current
        /// values each time; exceptions are logged rather than passed back into the property
        /// system.
        /// </summary>
        static void OnAttachedPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (depObj == null)
                {
                    Logger.Instance.Error("The RegexValidator can only be used with a TextBox.");
                    return;
                }
                VerifyRegexValidationRule(depObj as TextBox);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Returns null when the box is not yet initialized, when Text has no binding, or on error;
        /// in each of these cases no rule is configured now.
        /// </summary>
        static RegexValidationRule GetRegexValidationRuleForTextBox(TextBox textBox)
        {
            try
            {
                if (!textBox.IsInitialized)
                {
                    // The handler is declared before it is assigned so it can unsubscribe itself,
                    // which makes the deferred sync run once, on Initialized, reading the property
                    // values as they are at that moment.
                    EventHandler callback = null;
                    callback = delegate
                    {
                        textBox.Initialized -= callback;
                        VerifyRegexValidationRule(textBox);
                    };
                    textBox.Initialized += callback;
                    return null;
                }

                BindingExpression bindingExpr = textBox.GetBindingExpression(TextBox.TextProperty);
                if (bindingExpr != null)
                {
                    Binding parentBinding = bindingExpr.ParentBinding;
                    if (parentBinding == null)
                    {
                        Logger.Instance.Error("Unexpected situation: the TextBox.Text binding expression has no parent binding.");
                    }

                    RegexValidationRule rule = null;

                    if (parentBinding != null)
                    {
                        // The first RegexValidationRule found is the one configured; any further
                        // ones are logged and left untouched.
                        foreach (ValidationRule valRule in parentBinding.ValidationRules)
                        {
                            if (valRule is RegexValidationRule)
                            {
                                if (rule == null)
                                {
                                    rule = valRule as RegexValidationRule;
                                }
                                else
                                {
                                    Logger.Instance.Error("There should not be more than one RegexValidationRule in a Binding's ValidationRules.");
                                }
                            }
                        }

                        if (rule == null)
                        {
                            // When the binding has no such rule, a blank one is added, so the
                            // attached properties alone can switch validation on for a bound
                            // TextBox.
                            rule = new RegexValidationRule();
                            parentBinding.ValidationRules.Add(rule);
                        }
                    }
                    return rule;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return null;
        }

        static void VerifyRegexValidationRule(TextBox textBox)
        {
            RegexValidationRule rule = GetRegexValidationRuleForTextBox(textBox);
            if (rule != null)
            {
                rule.RegexText = textBox.GetValue(RegexTextProperty) as string;
                rule.ErrorMessage = textBox.GetValue(ErrorMessageProperty) as string;
                rule.LimitMessage = textBox.GetValue(LimitMessageProperty) as string;
                // Only boxed int values count; anything else, such as a string, becomes 0, which
                // Validate treats as no limit.
                rule.MinLength = textBox.GetValue(MinLengthProperty) is int ? (int)textBox.GetValue(MinLengthProperty) : 0;
                rule.MaxLength = textBox.GetValue(MaxLengthProperty) is int ? (int)textBox.GetValue(MaxLengthProperty) : 0;
            }
        }
    }
}
