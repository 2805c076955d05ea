/*
 * Builds the window title from bound values: the note title and a numeric flag, then the current
 * user name, a specific title and the application status, each with its braces doubled.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using Evernote.Common.Constants;
using Evernote.Common.Logging;
using Evernote.UI.Controllers;
using Evernote.UI.UIControllers;

namespace Evernote.UI
{
  public class ApplicationTitleConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      // values[0] is the note title and values[1] a number; an unset, null or unparsable second
      // value counts as 0. For example, title "Plan", flag "1" and user "ann" give "Plan - 1 - ann
      // - " followed by the specific title, a space and the status.
      string noteTitle = (values[0] != DependencyProperty.UnsetValue && values[0] != null && !string.IsNullOrEmpty(values[0].ToString())) ? values[0].ToString() : string.Empty;
      noteTitle = GetReformatString(noteTitle);

      int isDirty = 0;
      if (values[1] != DependencyProperty.UnsetValue && values[1] != null && Int32.TryParse(values[1].ToString(), out isDirty))
      {
      }

      string userName = GetReformatString(ApplicationController.Instance.CurrentContext.UserName);
      string _specificTitle = GetReformatString(MainFormController.SpecificTitle);
      string _appStatus = GetReformatString(ApplicationConstants.Instance.AppStatus);

      return (string.IsNullOrEmpty(noteTitle) ? "" : noteTitle + " - " + isDirty + " - ") +
        (string.IsNullOrEmpty(userName) ? "" : userName + " - ") + 
        _specificTitle + " " + _appStatus;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    private static string GetReformatString(string str)
    {
      if (string.IsNullOrEmpty(str)) return string.Empty;
      StringBuilder formatedString = new StringBuilder();
      for (int i = 0; i < str.Length; i++)
      {
        // Every brace is written twice, so "a{b}" becomes "a{{b}}", which String.Format reads back
        // as literal braces.
        if ((str[i] == '}') || (str[i] == '{')) formatedString.Append(str[i]);
        formatedString.Append(str[i]);
      }
      return formatedString.ToString();
    }
  }
}
