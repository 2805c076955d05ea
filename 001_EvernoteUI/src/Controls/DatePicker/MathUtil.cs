/*
 * Provides static helpers that step numbers through a range, wrapping at both ends, and toggle
 * between two format strings. Both step methods first pass their input through the matching
 * Validate method.
 */
using System;
using System.Linq;
using Evernote.Common.Logging;

namespace Evernote.UI.Controls.DatePicker
{
    public static class MathUtil
    {
        /// <summary>
        /// Toggles between the two formats: first becomes second, second becomes first, and any
        /// other value is validated to first and so returns second.
        /// </summary>
        public static string IncrementDecrementTimeFormat(string format, string firstTimeFormat, string secondTimeFormat)
        {
            format = ValidateTimeFormat(format, firstTimeFormat, secondTimeFormat);
            if (format != firstTimeFormat)
            {
                return firstTimeFormat;
            }
            return secondTimeFormat;
        }


        /// <summary>
        /// With a range of 0 to 59, "59" incremented gives 0 and "0" decremented gives 59.
        /// Unparsable text becomes 0 before the step is taken.
        /// </summary>
        public static int IncrementDecrementNumber(string num, int minValue, int maxVal, bool increment)
        {
            var returnedVal = ValidateNumber(num, minValue, maxVal);
            if (!increment)
            {
                return (returnedVal != minValue) ? returnedVal -= 1 : maxVal;
            }
            return (returnedVal != maxVal) ? returnedVal += 1 : minValue;
        }

        public static int ValidateNumber(string newNum, int minValue, int maxValue)
        {
            int newVal;
            if (!int.TryParse(newNum, out newVal))
            {
                return 0;
            }

            // A value above maxValue + 1 keeps only its last character. With a maximum of 59, "75"
            // becomes 5. If that character is not a digit, the failed parse leaves newVal at 0.
            if (newVal > (maxValue + 1) && int.TryParse(newNum.Substring(newNum.Length - 1), out newVal))
            {
                return ValidateNumber(newVal, minValue, maxValue);
            }

            return ValidateNumber(newVal, minValue, maxValue);
        }

        /// <summary>
        /// Values below minValue rise to it, and exactly maxValue + 1 wraps to minValue. With a
        /// range of 0 to 59, -3 gives 0, 60 gives 0 and 42 stays 42.
        /// </summary>
        public static int ValidateNumber(int newNum, int minValue, int maxValue)
        {
            var haltSeconds = maxValue + 1;
            newNum = Math.Max(newNum, minValue);
            newNum = (newNum != haltSeconds) ?
                (Math.Min(newNum, haltSeconds))
                : minValue;

            return newNum;
        }

        public static string ValidateTimeFormat(string newValue, string firstTimeFormat, string secondTimeFormat)
        {
            if (newValue != firstTimeFormat && newValue != secondTimeFormat)
            {
                return firstTimeFormat;
            }
            return newValue;
        }
    }
}
