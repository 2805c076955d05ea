using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for AutoUpdateFolderDialog.xaml
	/// </summary>
	public partial class AutoUpdateFolderDialog
	{
		public AutoUpdateFolderDialogController Controller { get; private set; }

		/// <summary>
		/// Raised by each row's notebook combo box when it first loads, so the controller can fill it.
		/// </summary>
		public event RoutedEventHandler CmbNotebookListLoaded;

		/// <summary>
		/// Raised when a row's folder path box gets or loses the focus.
		/// </summary>
		public event RoutedEventHandler TxtPath_OnGotFocus;
		public event RoutedEventHandler TxtPath_OnLostFocus;

		public AutoUpdateFolderDialog()
		{
			InitializeComponent();
			new BaseWindowDecorator(this).DecoreateWindow();
			Controller = new AutoUpdateFolderDialogController(this);
		}

		private void CmbNotebookList_OnLoaded(object sender, RoutedEventArgs e)
		{
			if (CmbNotebookListLoaded != null) CmbNotebookListLoaded(sender, e);

			var cmbNotebookList = sender as ComboBox;
			// As in the options' FileImport page: only the first Loaded of each box is passed on.
			if (cmbNotebookList != null) cmbNotebookList.Loaded -= CmbNotebookList_OnLoaded;
		}

		private void TxtPath_GotFocus(object sender, RoutedEventArgs e)
		{
			if (TxtPath_OnGotFocus != null) TxtPath_OnGotFocus(sender, e);
		}

		private void TxtPath_LostFocus(object sender, RoutedEventArgs e)
		{
			if (TxtPath_OnLostFocus != null) TxtPath_OnLostFocus(sender, e);
		}
	}

	/// <summary>
	/// Shows a folder's "1" or "0" flag (Folder.Recursive) as a check box's state, and writes it back.
	/// </summary>
	public class FolderFlagConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return "1".Equals(value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return true.Equals(value) ? "1" : "0";
		}
	}
}
