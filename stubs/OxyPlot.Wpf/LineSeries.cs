// Stand-in for OxyPlot.Wpf's LineSeries (OxyPlot.Wpf is not served here): one line of DataPoints drawn by Plot.
using System.Collections;
using System.Windows;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    public class LineSeries : FrameworkElement
    {
        public IEnumerable ItemsSource { get; set; }
        public LineStyle LineStyle { get; set; }
        public string Title { get; set; }
        public MarkerType MarkerType { get; set; }
        public Color Color { get; set; }
    }
}
