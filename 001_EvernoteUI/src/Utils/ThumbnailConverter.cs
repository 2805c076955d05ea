/*
 * Value converter that passes any non-null value through unchanged and substitutes a prebuilt 1x1
 * transparent PNG byte array for null.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using Evernote.Common.Logging;

namespace Evernote.UI.Utils
{
	public class ThumbnailConverter : IValueConverter
	{
		public static byte[] DefaultThumb;

		/// <summary>
		/// Runs once for the type: the pixel is cleared to transparent, the Graphics is disposed
		/// before the PNG is encoded, and the encoded bytes are copied out with ToArray.
		/// </summary>
		static ThumbnailConverter()
		{
			using (var img = new Bitmap(1, 1))
			{
				using (Graphics g = Graphics.FromImage(img))
				{
					g.Clear(Color.Transparent);
				}
				using (var s = new MemoryStream())
				{
					img.Save(s, System.Drawing.Imaging.ImageFormat.Png);
					DefaultThumb = s.ToArray();
				}
			}
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				return value ?? DefaultThumb;
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
