/*
 * Chooses an expander's visibility from two bound values: a bool and a CustomTreeView.View.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using Evernote.UI.Controls;
using CustomTreeView = Evernote.UI.Controls.CustomTreeView;

namespace Evernote.UI.Utils
{
    public class CanExpandMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// values needs at least two entries. In List view the result is Collapsed; otherwise the
        /// bool is inverted, with false giving Visible and true giving Hidden. If either value is
        /// missing or of another type, the result is Visible.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] != DependencyProperty.UnsetValue &&
                values[0] != null &&
                values[0] is bool &&
                values[1] != DependencyProperty.UnsetValue &&
                values[1] != null &&
                values[1] is CustomTreeView.View)
            {
                return (CustomTreeView.View)values[1] == CustomTreeView.View.List
                    ? Visibility.Collapsed
                    :
                     (!(bool)values[0] ? Visibility.Visible : Visibility.Hidden);
            }

            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
