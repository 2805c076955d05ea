/*
 * Notebook insertion dialog, which only creates its controller, plus two one-way converters for
 * its bindings. VisibilityValueConverter turns a number into Visible or Collapsed depending on
 * IsEqualZero; NotebookTypeConverter turns a boolean into a resource label.
 */
using System.Windows.Controls;
using Evernote.Core.Entities;
using Evernote.UI.Properties;
using Evernote.UI.UIControllers;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Evernote.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for InsertNotebookDialog.xaml
	/// </summary>
	public partial class InsertNotebookDialog : ChromeDialog
	{
		#region Properties

		public InsertNotebookDialogController Controller
		{
			get;
			private set;
		}

		#endregion

		#region Constructors

		public InsertNotebookDialog()
		{
			InitializeComponent();
			Controller = new InsertNotebookDialogController( this );
		}

		#endregion
	}

	public class VisibilityValueConverter : IValueConverter
	{
		#region Properties

		/// <summary>
		/// When true, zero shows the element; when false, any nonzero value shows it.
		/// </summary>
		public bool IsEqualZero { get; set; }

		#endregion
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			int intValue;
			// Null or text that isn't an integer gives Visible, e.g. "abc" or 3.5; with
			// IsEqualZero true, "0" gives Visible and "5" Collapsed.
			if (value == null || !int.TryParse(value.ToString(), out intValue))
				return Visibility.Visible;
			if (IsEqualZero)
				return intValue == 0 ? Visibility.Visible : Visibility.Collapsed;
			else
				return intValue != 0 ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Only one-way bindings are supported; converting back throws.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}

	public class NotebookTypeConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			bool boolValue;
			// Parses the value's text, so a bool or a string such as "true" or "False" works;
			// anything else gives an empty string.
			if (value == null || !bool.TryParse(value.ToString(), out boolValue))
				return string.Empty;
			
			// false maps to the synchronized label, true to the local-only label.
			if (!boolValue)
				return Resources.InsertNotebook_Synchronized;
			return Resources.InsertNotebook_LocalOnly;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
