/*
 * Turns a bound value into display text. Its string form is parsed as an ApiType and the
 * description from GetDescriptionOrDefault is returned, or the plain string when parsing fails.
 * Only one-way conversion is supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using PelteRex.CommonResources;
using SensorViewer.Common.Enums;

namespace SensorViewer.App.Converters
{
    public class EnumToDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ApiType val;

            if (!Enum.TryParse(value.ToString(), out val))
            {
                return value.ToString();
            }

            return val.GetDescriptionOrDefault();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
