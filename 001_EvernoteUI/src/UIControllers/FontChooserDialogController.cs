/*
 * Wraps the font chooser window and turns the user's choices into a FontChooserResult when OK is
 * pressed. CreateDialog builds the window and returns its controller, and ShowDialog shows it
 * modally. The OK and Cancel buttons both close the window. Result is only set by OK, so after
 * Cancel it keeps its previous value, which is null for a new dialog.
 */
using System;
using System.Windows;
using Evernote.Common.Logging;
using Evernote.UI.Entities;
using Evernote.UI.Helper;

using FontDialogSample;

namespace Evernote.UI.UIControllers
{
	public class FontChooserDialogController : BaseController<FontChooser>
	{
		public class FontChooserResult
		{
			public bool HasBold { get; set; }
			public bool HasItalic { get; set; }
			public bool HasUnderline { get; set; }
			public bool HasStrikeout { get; set; }

			public string FontFamily { get; set; }
			public string ForeColor { get; set; }
			/// <summary>
			/// Null when no size was selected in the list.
			/// </summary>
			public double? FontSize { get; set; }
		}

		public FontChooserResult Result { get; protected set; }

		public FontChooserDialogController( FontChooser control )
			: base( control )
		{
			AddClickHandler( control.btnOk, OnOkClick );
			AddClickHandler( control.btnCancel, OnCancelClick );
		}

		#region UI events

		private void OnOkClick( object sender, RoutedEventArgs e )
		{
			try
			{
				// The result is built before Close, so it is ready by the time ShowDialog returns.
				PopulateResult( );
				Control.Close( );

			}
			catch( Exception ex )
			{
				Logger.Instance.Error( ex );
			}
		}

		private void OnCancelClick( object sender, RoutedEventArgs e )
		{
			try
			{
				Control.Close( );
			}
			catch( Exception ex )
			{
				Logger.Instance.Error( ex );
			}
		}

		#endregion

		private void PopulateResult( )
		{
			Result = new FontChooserResult( );
			// Bold and italic come from the selected typeface entries, matched by display name
			// without regard to case; an entry named "Bold Italic" matches neither test.
			foreach( TypefaceListItem item in Control.typefaceList.SelectedItems )
			{
				if( item.DisplayName.ToLower( ) == "bold" )
				{
					Result.HasBold = true;
				}
				if( item.DisplayName.ToLower( ) == "italic" )
				{
					Result.HasItalic = true;
				}
			}
			// A checkbox in the indeterminate state (null) counts as unchecked.
			Result.HasUnderline = Control.underlineCheckBox.IsChecked ?? false;
			Result.HasStrikeout = Control.strikethroughCheckBox.IsChecked ?? false;
			Result.FontFamily = Control.fontFamilyTextBox.Text ?? string.Empty;
			if( Control.sizeList.SelectedItem != null )
			{
				// The selected list item supplies its size in points.
				Result.FontSize = ( (FontSizeListItem)Control.sizeList.SelectedItem ).SizeInPoints;
			}
			else
			{
				Result.FontSize = null;
			}
		}

		public static FontChooserDialogController CreateDialog( Window owner )
		{
			var dialog = new FontChooser { Owner = owner };
			return dialog.Controller;
		}

		public void ShowDialog( )
		{
			Control.ShowCustomDialog( );
		}
	}
}
