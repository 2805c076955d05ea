using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Evernote.Core.Entities;
using Evernote.UI.Dialogs;
using Evernote.UI.Entities;
using Evernote.UI.UIControllers;

namespace FontDialogSample
{
	/// <summary>
	/// The editor's font dialog: family, bold and italic, size, underline and strikethrough, with a
	/// preview of the choice. FontChooserDialogController reads the choice when OK is clicked.
	/// </summary>
	public partial class FontChooser : ChromeDialog
	{
		// The display names are what the controller matches, so they are not translated.
		private readonly TypefaceListItem _boldItem = new TypefaceListItem("Bold", FontWeights.Bold, FontStyles.Normal);
		private readonly TypefaceListItem _italicItem = new TypefaceListItem("Italic", FontWeights.Normal, FontStyles.Italic);

		public FontChooserDialogController Controller { get; private set; }

		/// <summary>
		/// The style of the editor's selection when the dialog opened; only what differs from it is
		/// sent back to the editor.
		/// </summary>
		public SelectionStyle InitStyle { get; set; }

		/// <summary>
		/// Bold and Italic are shown in the typeface list by InvalidateTypefaceListSelection.
		/// </summary>
		public bool Bold { get; set; }

		public bool Italic { get; set; }

		public FontChooser()
		{
			InitializeComponent();

			// The default font comes first, ahead of the installed families, as in the main menu.
			var families = new List<FontFamilyListItem> { new FontFamilyListItem(ApplicationContext.GetDefaultFontFamily().Descr) };
			families.AddRange(Fonts.SystemFontFamilies.Select(f => f.Source).OrderBy(n => n).Select(n => new FontFamilyListItem(n)));
			fontFamilyList.ItemsSource = families;

			typefaceList.Items.Add(_boldItem);
			typefaceList.Items.Add(_italicItem);

			// Only the editor's own sizes are offered: the controller sends no other.
			foreach (var size in new FontSizes())
			{
				sizeList.Items.Add(new FontSizeListItem(size.Pt));
			}

			Controller = new FontChooserDialogController(this);
			new BaseWindowDecorator(this).DecoreateWindow();
			Title = Evernote.UI.Properties.Resources.FontChooser_Title;
		}

		/// <summary>
		/// Selects exactly the typefaces that Bold and Italic name.
		/// </summary>
		public void InvalidateTypefaceListSelection()
		{
			typefaceList.SelectedItems.Clear();
			if (Bold)
			{
				typefaceList.SelectedItems.Add(_boldItem);
			}
			if (Italic)
			{
				typefaceList.SelectedItems.Add(_italicItem);
			}
		}

		public void textDecorationCheckStateChanged(object sender, RoutedEventArgs e)
		{
			UpdatePreview();
		}

		private void PreviewChanged(object sender, RoutedEventArgs e)
		{
			UpdatePreview();
		}

		private void FontFamilyList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A cleared selection leaves the typed name as it is.
			var item = fontFamilyList.SelectedItem as FontFamilyListItem;
			if (item != null)
			{
				fontFamilyTextBox.Text = item.Text;
			}
		}

		private void UpdatePreview()
		{
			string family = fontFamilyTextBox.Text;
			previewTextBlock.Text = family;
			if (!string.IsNullOrEmpty(family))
			{
				previewTextBlock.FontFamily = new FontFamily(family);
			}

			var size = sizeList.SelectedItem as FontSizeListItem;
			if (size != null)
			{
				// Points to device-independent pixels (1/96 inch).
				previewTextBlock.FontSize = size.SizeInPoints * 96.0 / 72.0;
			}

			previewTextBlock.FontWeight = typefaceList.SelectedItems.Contains(_boldItem) ? FontWeights.Bold : FontWeights.Normal;
			previewTextBlock.FontStyle = typefaceList.SelectedItems.Contains(_italicItem) ? FontStyles.Italic : FontStyles.Normal;

			var decorations = new TextDecorationCollection();
			if (underlineCheckBox.IsChecked == true)
			{
				decorations.Add(TextDecorations.Underline);
			}
			if (strikethroughCheckBox.IsChecked == true)
			{
				decorations.Add(TextDecorations.Strikethrough);
			}
			previewTextBlock.TextDecorations = decorations;
		}
	}

	/// <summary>
	/// A font family in the family list, shown by its name.
	/// </summary>
	public class FontFamilyListItem : TextBlock
	{
		public FontFamilyListItem(string name)
		{
			Text = name;
		}

		/// <summary>
		/// Renames the entry, as the default font's entry is when the default font changes.
		/// </summary>
		public void SetDisplayName(string name)
		{
			Text = name;
		}
	}

	/// <summary>
	/// A size in the size list, shown in points.
	/// </summary>
	public class FontSizeListItem : TextBlock
	{
		public FontSizeListItem(double sizeInPoints)
		{
			SizeInPoints = sizeInPoints;
			Text = sizeInPoints.ToString();
		}

		public double SizeInPoints { get; private set; }
	}

	/// <summary>
	/// A typeface in the typeface list, shown in its own weight and style.
	/// </summary>
	public class TypefaceListItem : TextBlock
	{
		public TypefaceListItem(string displayName, FontWeight weight, FontStyle style)
		{
			Text = displayName;
			FontWeight = weight;
			FontStyle = style;
		}

		public string DisplayName
		{
			get { return Text; }
		}
	}
}
