/*
 * WPF binding converter that turns a bool into a green brush for true and a red brush for false;
 * it works one way only, because ConvertBack throws.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace CalibrationToolGUI
{
	public class BoolToColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null or non-bool value makes this cast throw.
			if ((bool)value)
				return new SolidColorBrush(Colors.Green);
			return new SolidColorBrush(Colors.Red);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
