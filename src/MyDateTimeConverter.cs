/*
 * One-way converter that shows a DateTime as relative-time text through a TweetSharp extension;
 * ConvertBack throws, so only source-to-target bindings work.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TweetSharp.Extensions;

namespace MyTwits
{
	[ValueConversion(typeof(DateTime), typeof(string))]
	public class MyDateTimeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter,
		  System.Globalization.CultureInfo culture)
		{
			// Any bound value that is not a DateTime throws on this cast.
			DateTime dateval = (DateTime)value;
			return dateval.ToRelativeTime();
		}

		public object ConvertBack(object value, Type targetType, object parameter,
		  System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
