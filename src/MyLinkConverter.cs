/*
 * One-way converter that passes a raw source string to TwitHelper.FormatTwitSource, which strips
 * markup and prefixes " via "; ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MyTwits
{
	[ValueConversion(typeof(string), typeof(string))]
	public class MyLinkConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter,
		  CultureInfo culture)
		{
			return TwitHelper.FormatTwitSource((string)value);
		}

		public object ConvertBack(object value, Type targetType, object parameter,
		  CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
