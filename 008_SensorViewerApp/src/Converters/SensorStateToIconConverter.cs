/*
 * Maps each SensorState to a one-character string built from a fixed code point, for display as an
 * icon glyph. Each of the seven listed states has its own code point. A null or non-SensorState
 * value yields null, and any other enum value throws ArgumentOutOfRangeException. Only one-way
 * conversion is supported.
 */
using System;
using System.Windows.Data;
using PelteRex.CommonResources;

namespace SensorViewer.App.Converters
{
    public class SensorStateToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            SensorState? state = value as SensorState?;
            if (state == null)
                return null;

            switch (state)
            {
                case SensorState.Ready:
                    // Char.ConvertFromUtf32 returns a string, and for these code points, all below
                    // 0x10000, it holds a single UTF-16 char.
                    return Char.ConvertFromUtf32(0xE914);
                case SensorState.Error:
                    return Char.ConvertFromUtf32(0xE911);
                case SensorState.AccessDenied:
                    return Char.ConvertFromUtf32(0xE94D);
                case SensorState.NoData:
                    return Char.ConvertFromUtf32(0xE950);
                case SensorState.NotAvailable:
                    return Char.ConvertFromUtf32(0xE9FA);
                case SensorState.Removed:
                    return Char.ConvertFromUtf32(0xE908);
                case SensorState.Initializing:
                    return Char.ConvertFromUtf32(0xE913);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
