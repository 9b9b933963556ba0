/*
 * One-way converter that hands twit text to TwitHelper.FormatTwit and returns its TextBlock with
 * clickable URLs, mentions and hashtags; ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace MyTwits
{
	[ValueConversion(typeof(string), typeof(TextBlock))]
	public class MyTwitConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter,
		  CultureInfo culture)
		{
			return TwitHelper.FormatTwit((string)value);
		}

		public object ConvertBack(object value, Type targetType, object parameter,
		  CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
