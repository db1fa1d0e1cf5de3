/*
 * Maps a bound value to true when it equals the converter parameter, and maps true back to that
 * parameter; any other value leaves the source unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ISHDiagnosticTool.App.Common
{
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.Equals(true) ? parameter : Binding.DoNothing;
        }
    }
}
