using System;
using Evernote.Common.Logging;
using System.Threading;
using System.Globalization;

namespace Evernote.UI.Utils
{
	public static class CustomConverter
	{
		public static double ToDouble(this object o, double defVal)
		{
			try
			{
				if (o == null) return defVal;
				string value = o.ToString();
				string oldSeparator = Culture.NumberFormat.NumberDecimalSeparator;
				// Both '.' and ',' become the culture's decimal separator, so in a comma culture
				// "3.5" turns into "3,5" and parses as 3.5.
				value = value.Replace(".", oldSeparator).Replace(",", oldSeparator);
				double result;
				if (double.TryParse(value, out result))
					return result;
				return defVal;
			}
			catch (Exception ex)
			{ Logger.Instance.Error(ex); }
			return defVal;
		}
		private static CultureInfo Culture { get { return Thread.CurrentThread.CurrentCulture; } }
		public static bool IsNanOrInfinity(double d)
		{
			return double.IsNaN(d) || double.IsInfinity(d);
		}
	}
}
