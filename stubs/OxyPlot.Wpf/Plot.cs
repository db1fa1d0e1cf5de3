// Stand-in for OxyPlot.Wpf's Plot control (OxyPlot.Wpf is not served here): draws its visible LineSeries
// as polylines from Minimum (the time window's start) to the newest point, redrawing when their points change.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    public class Plot : FrameworkElement
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum",
            typeof(double), typeof(Plot), new FrameworkPropertyMetadata(double.MinValue, FrameworkPropertyMetadataOptions.AffectsRender));

        public Plot()
        {
            Series.CollectionChanged += (s, e) =>
            {
                foreach (var series in e.NewItems?.OfType<LineSeries>() ?? Enumerable.Empty<LineSeries>())
                {
                    if (series.ItemsSource is INotifyCollectionChanged points)
                        points.CollectionChanged += (o, a) => Dispatcher.BeginInvoke((System.Action)InvalidateVisual);
                    DependencyPropertyDescriptor.FromProperty(VisibilityProperty, typeof(LineSeries)).AddValueChanged(series, (o, a) => InvalidateVisual());
                }
                InvalidateVisual();
            };
        }

        public ObservableCollection<LineSeries> Series { get; } = new ObservableCollection<LineSeries>();

        public IList<Color> DefaultColors { get; set; } = new List<Color> { Colors.RoyalBlue, Colors.OrangeRed, Colors.ForestGreen, Colors.Goldenrod };

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        /// <summary>
        /// updateData is ignored and this only redraws, since OnRender reads every ItemsSource
        /// afresh; in OxyPlot, true makes the plot reload its data.
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Draws only a frame and one polyline per visible series in that series' own Color, with
        /// no axes, legend or markers, and leaves LineStyle, MarkerType, Title and DefaultColors
        /// unused, whereas OxyPlot draws axes and a legend and colours unset series from
        /// DefaultColors.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.White, new Pen(Brushes.Gray, 1), new Rect(RenderSize));
            var lines = Series.Where(s => s.Visibility == Visibility.Visible && s.ItemsSource != null)
                .Select(s => new { s.Color, Points = s.ItemsSource.OfType<DataPoint>().Where(p => p.X >= Minimum).ToList() })
                .Where(l => l.Points.Count > 1).ToList();
            if (lines.Count == 0)
                return;
            var all = lines.SelectMany(l => l.Points).ToList();
            double minX = all.Min(p => p.X), maxX = all.Max(p => p.X), minY = all.Min(p => p.Y), maxY = all.Max(p => p.Y);
            double w = maxX > minX ? RenderSize.Width / (maxX - minX) : 0, h = maxY > minY ? RenderSize.Height / (maxY - minY) : 0;
            foreach (var line in lines)
            {
                var geometry = new StreamGeometry();
                using (var ctx = geometry.Open())
                {
                    var points = line.Points.Select(p => new Point((p.X - minX) * w, RenderSize.Height - (p.Y - minY) * h)).ToList();
                    ctx.BeginFigure(points[0], false, false);
                    ctx.PolyLineTo(points.Skip(1).ToList(), true, false);
                }
                dc.DrawGeometry(null, new Pen(new SolidColorBrush(line.Color), 1.5), geometry);
            }
        }
    }
}
