/*
 * Groups items by a property in the same way as PropertyGroupDescription, with one exception. When
 * the base group name is a DateTime equal to DateTime.MinValue and a second property name was
 * supplied, the item is grouped by that second property instead. The second property's value
 * passes through the same converter. Its PropertyInfo is looked up once and reused for every later
 * item.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

namespace Evernote.UI.Controls
{
    public class CustomGroupDescription : PropertyGroupDescription
    {
        #region Constructors
        private readonly string _secondProperty;
        /// <summary>
        /// Resolved from the type of the first item that reaches CustomGroupNameFromItem and never
        /// refreshed, so every later item is read through that same PropertyInfo.
        /// </summary>
        private PropertyInfo _propertyInfo;

        public CustomGroupDescription(string propertyName, string secondProperty, IValueConverter converter, StringComparison stringComparison) : base(propertyName, converter, stringComparison)
        {
            // Only this constructor sets the second property; with the other constructors
            // GroupNameFromItem always returns the base result.
            _secondProperty = secondProperty;
        }


        public CustomGroupDescription(string propertyName, IValueConverter converter, StringComparison stringComparison) : base(propertyName, converter, stringComparison)
        {
        }

        public CustomGroupDescription(string propertyName, IValueConverter converter) : base(propertyName, converter)
        {
        }

        public CustomGroupDescription(string propertyName) : base(propertyName)
        {
        }

        public CustomGroupDescription()
        {
        }
        #endregion

        public override object GroupNameFromItem(object item, int level, CultureInfo culture)
        {
            var groupNameFromItem = base.GroupNameFromItem(item, level, culture);
            if (groupNameFromItem is DateTime && !string.IsNullOrEmpty(_secondProperty))
            {
                // Only a value equal to DateTime.MinValue (whose Date part is itself) triggers the
                // fallback; any other date, or any non-DateTime value, keeps the base group name.
                if ((DateTime) groupNameFromItem == DateTime.MinValue.Date)
                {
                    groupNameFromItem = CustomGroupNameFromItem(item, level, culture);
                }
            }
            return groupNameFromItem;
        }

        public object CustomGroupNameFromItem(object item, int level, CultureInfo culture)
        {
            if (item != null)
            {
                var type = item.GetType();
                if (_propertyInfo == null)
                {
                    _propertyInfo = type.GetProperty(_secondProperty);
                }
                object value = _propertyInfo.GetValue(item, null);

                if (Converter != null)
                {
                    // The converter receives the item's runtime type as targetType and the
                    // grouping level as its parameter.
                    return Converter.Convert(value, type, level, culture);
                }

                return value;
            }
            // A null item yields a null group name.
            return item;
        }
    }
}
