/*
 * WPF value converter that unwraps a StoryObject<int> into its int value for the binding target.
 * On the way back it writes the edited int into the StoryObject it last unwrapped and returns that
 * same object, so the two directions share state.
 */
namespace Evernote.UI.Utils
{
    #region Usings

    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using Evernote.Core.Entities;

    #endregion

    public class NotebookUidConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Set only by Convert. ConvertBack requires Convert to have received a StoryObject first,
        /// and this one field is shared by every binding that uses this converter instance.
        /// </summary>
        private StoryObject<int> _notebookUid;

        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            var trueValue =
                value != DependencyProperty.UnsetValue && value != null && value is
                                StoryObject<int>;

            if (trueValue)
            {
                _notebookUid = (StoryObject<int>) value;

                return _notebookUid.Value;
            }

            // Null, DependencyProperty.UnsetValue or any other type gives null and leaves the
            // stored object unchanged.
            return null;
        }// Convert

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // The target value is cast to int, so the binding must send back a boxed int.
            _notebookUid.SetValue((int) value);
            return _notebookUid;
        }// ConvertBack

        #endregion
    }
}
