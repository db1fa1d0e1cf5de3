/*
 * Negates a bool for WPF bindings in both directions. Convert casts directly, so a non-bool value
 * throws, while ConvertBack returns non-bool values unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CalibrationToolGUI
{
    /// <summary>
    /// Converts bool (false to true, true to false).
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InverseBooleanConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
                return !((bool)value);
            return value;
        }

        #endregion
    }
}
