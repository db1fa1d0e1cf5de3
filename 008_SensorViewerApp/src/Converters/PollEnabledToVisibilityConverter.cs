/*
 * Maps a boolean binding to Visibility: true shows the element, while false, null or any value
 * that is not a bool hides it. Hidden keeps the element's layout space, unlike Collapsed. Only
 * one-way conversion is supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SensorViewer.App.Converters
{
    public class PollEnabledToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility visibility = Visibility.Hidden;
            if (value == null)
            {
                return visibility;
            }
            // A non-bool value makes the unboxing cast throw InvalidCastException, which the catch
            // below turns into Hidden.
            try
            {
                if ((bool)value)
                {
                    visibility = Visibility.Visible;
                }
                else
                {
                    visibility = Visibility.Hidden;
                }
            }
            catch
            {
                return visibility;
            }
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
