/*
 * One-way converter that builds a BitmapImage from a URI string, decoding it at a width given by
 * the binding parameter; ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace MyTwits
{
	[ValueConversion(typeof(string), typeof(BitmapImage),
	ParameterType = typeof(int))]
	public class MyImageConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter,
		  System.Globalization.CultureInfo culture)
		{
			BitmapImage img = new BitmapImage();
			img.BeginInit();
			// The parameter must be integer text, e.g. "48" decodes 48 pixels wide with the aspect
			// ratio kept; other text makes int.Parse throw.
			img.DecodePixelWidth = int.Parse(parameter.ToString());
			img.CacheOption = BitmapCacheOption.OnLoad;
			img.UriSource = new Uri(value.ToString(), UriKind.RelativeOrAbsolute);
			img.EndInit();
			return img;
		}

		public object ConvertBack(object value, Type targetType, object parameter,
		  System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
