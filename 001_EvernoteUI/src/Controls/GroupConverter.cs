/*
 * Turns a grouping value into a group header label, chosen by the sort field held in
 * NoteContainerController.LastSortField. Dates become short dates in the current thread culture
 * and an empty source URL becomes a resource label. An integer size is formatted with a pattern
 * taking that number and the next one. Until a NoteContainerController can be found, every value
 * converts to an empty string. Other sort fields, or values of an unexpected type, pass through
 * unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Evernote.Core.Entities;
using Evernote.UI.Properties;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Controls
{
    public class GroupConverter : IValueConverter
    {
        /// <summary>
        /// Shared by all converter instances; while the registry returns null, each access queries
        /// it again.
        /// </summary>
        private static NoteContainerController _controller;
        public static NoteContainerController Controller
        {
            get
            {
                if (_controller == null)
                {
                    _controller = ExistingControllers.Instance.GetController<NoteContainerController>();
                }
                return _controller;
            }
        }

        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Controller == null)
            {
                return "";
            }
            // The branch depends on the static LastSortField, so the Controller check above acts
            // only as a gate.
            switch (NoteContainerController.LastSortField)
            {
                case NoteSortField.Created:
                    {
                        if (value is DateTime)
                        {
                            return
                                GetDateStringRepresentation(((DateTime)
                                                                      value));
                        }
                        break;
                    }
                case NoteSortField.Updated:
                    {
                        if (value is DateTime)
                        {
                            return
                                GetDateStringRepresentation(((DateTime)
                                                                      value));
                        }
                        break;
                    }
                case NoteSortField.SourceURL:
                    {
                        var valueStr = value as string;
                        if (string.IsNullOrEmpty(valueStr))
                        {
                            return Resources.Group_EmptyURL;
                        }
                        return valueStr;
                    }
                case NoteSortField.Size:
                    {
                        if (value is int)
                        {
                            int i = (int)value;
                            // For value 3 the pattern is filled with 3 and 4.
                            return string.Format(Resources.Group_SizePattern, i, i + 1);
                        }
                        break;
                    }
            }

            return value;
        }

        /// <summary>
        /// Returns its input unchanged, so a two-way binding writes back the label it displayed.
        /// </summary>
        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {
            return value;
        }
        #endregion

        private static string GetDateStringRepresentation(IFormattable time)
        {
            // "d" is the short date pattern; the culture argument passed to Convert is not used
            // here.
            return time.ToString("d",
                                 System.Threading.Thread.CurrentThread.CurrentCulture);
        }
    }
}
