/*
 * Binding converter that ignores its input and returns a new copy of
 * NotebookController.Instance.LastLoaded with the first notebook whose Uid is 0 removed. It
 * returns an empty list when nothing is loaded, and null after logging an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.UI.Controllers;

namespace Evernote.UI.Utils
{
    public class GetNotebooksConverter : IValueConverter
    {
        #region Methods
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                List<Notebook> notebooks = new List<Notebook>();

                // Copying into a new list leaves LastLoaded unchanged. When no notebook has Uid 0,
                // Remove(null) finds nothing and the list stays as copied.
                if (NotebookController.Instance.LastLoaded != null)
                {
                    notebooks.AddRange(NotebookController.Instance.LastLoaded);
                    notebooks.Remove(notebooks.FirstOrDefault(n => n.Uid == 0));
                }

                return notebooks;

            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter,

        CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
