/*
 * Converts a UserPrivilegeLevel value into a localized account-type label for one-way WPF
 * bindings.
 */
using System;
using System.Windows.Data;
using Evernote.Core.Entities;

namespace Evernote.UI.Utils
{
    public class AccountTypeConverter : IValueConverter
    {
        /// <summary>
        /// NORMAL maps to AccountPrivileges_None and PLUS to AccountPrivileges_Free; any other
        /// level, and any value that fails the cast such as null, yields an empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                UserPrivilegeLevel accountType = (UserPrivilegeLevel)value;

                if (accountType == UserPrivilegeLevel.NORMAL)
                {
                    return Properties.Resources.AccountPrivileges_None;
                }

                if (accountType == UserPrivilegeLevel.PLUS)
                {
                    return Properties.Resources.AccountPrivileges_Free;
                }

                if (accountType == UserPrivilegeLevel.PREMIUM)
                {
                    return Properties.Resources.AccountPrivileges_Premium;
                }

                if (accountType == UserPrivilegeLevel.VIP)
                {
                    return Properties.Resources.AccountPrivileges_VIP;
                }

                if (accountType == UserPrivilegeLevel.MANAGER)
                {
                    return Properties.Resources.AccountPrivileges_Admin;
                }
            }
            catch (Exception ex)
            {
                // Cast failures go to the console rather than to the logger.
                Console.WriteLine(ex);
            }

            return "";
        }

        /// <summary>
        /// Returns null, so a two-way binding writes nothing usable back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
