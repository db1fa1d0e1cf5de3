/*
 * Picks a brush for a SensorState from four configurable brushes. The converter derives from
 * DependencyObject, so OkBrush, ErrorBrush, NoDataBrush and WarningBrush are dependency properties
 * that can be set or bound in markup where the converter is declared. Convert reads them at call
 * time, so a brush changed later affects the next conversion. Only one-way conversion is
 * supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using PelteRex.CommonResources;

namespace SensorViewer.App.Converters
{
    public class SensorStateToBrushConverter : DependencyObject, IValueConverter
    {
        // OkBrush Dependency Property
        public static readonly DependencyProperty OkBrushProperty =
            DependencyProperty.Register("OkBrush", typeof(Brush), typeof(SensorStateToBrushConverter));

        // ErrorBrush Dependency Property
        public static readonly DependencyProperty ErrorBrushProperty =
            DependencyProperty.Register("ErrorBrush", typeof(Brush), typeof(SensorStateToBrushConverter));

        // NoDataBrush Dependency Property
        public static readonly DependencyProperty NoDataBrushProperty =
            DependencyProperty.Register("NoDataBrush", typeof(Brush), typeof(SensorStateToBrushConverter));

        // WarningBrush Dependency Property
        public static readonly DependencyProperty WarningBrushProperty =
            DependencyProperty.Register("WarningBrush", typeof(Brush), typeof(SensorStateToBrushConverter));

        // A .NET property wrapper (optional)
        public Brush OkBrush
        {
            get { return (Brush)GetValue(OkBrushProperty); }
            set { SetValue(OkBrushProperty, value); }
        }

        // A .NET property wrapper (optional)
        public Brush ErrorBrush
        {
            get { return (Brush)GetValue(ErrorBrushProperty); }
            set { SetValue(ErrorBrushProperty, value); }
        }

        // A .NET property wrapper (optional)
        public Brush NoDataBrush
        {
            get { return (Brush)GetValue(NoDataBrushProperty); }
            set { SetValue(NoDataBrushProperty, value); }
        }

        // A .NET property wrapper (optional)
        public Brush WarningBrush
        {
            get { return (Brush)GetValue(WarningBrushProperty); }
            set { SetValue(WarningBrushProperty, value); }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The as-cast to SensorState? yields null both for a null value and for a value of any
            // other type, so such bindings get null instead of an exception.
            SensorState? state = value as SensorState?;
            if(state == null)
                return null;

            switch (state)
            {
                // Ready maps to OkBrush, NoData to NoDataBrush and AccessDenied to WarningBrush. A
                // brush property that was never set returns null.
                case SensorState.Ready:
                    return OkBrush;
                case SensorState.NoData:
                    return NoDataBrush;
                case SensorState.AccessDenied:
                    return WarningBrush;
                case SensorState.Error:
                // Removed, Initializing and NotAvailable share the error brush.
                case SensorState.Removed:
                case SensorState.Initializing:
                case SensorState.NotAvailable:
                    return ErrorBrush;
                default:
                    // Any SensorState value not listed above, such as an integer cast to the enum,
                    // throws instead of falling back to a brush.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
