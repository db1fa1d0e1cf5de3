using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;
using System.Windows.Media;
using OxyPlot.Wpf;
using SensorViewer.Common.ViewModels;
using LineStyle = OxyPlot.LineStyle;
using MarkerType = OxyPlot.MarkerType;

namespace SensorViewer.App.Behaviors
{
    /// <summary>
    /// Behavior for adding collections of <see cref="LineViewModel"/>s to a <see cref="Plot"/>.
    /// </summary>
    public class AddListPointsBehavior : Behavior<Plot>
    {
        /// <summary>
        /// Data dependency property.
        /// </summary>
        public static readonly DependencyProperty ListOfLinesProperty = DependencyProperty.Register("ListOfLines",
            typeof (IEnumerable<LineViewModel>), typeof (AddListPointsBehavior),
            new FrameworkPropertyMetadata(null, OnSeriesChanged));

        /// <summary>
        /// Constant maximum length of string for Title Property for line
        /// </summary>
        private const int MAX_LENGHT_OF_TITLE = 15;

        /// <summary>
        /// variable to determine which color to get from list of colors
        /// </summary>
        private int _color;

        /// <summary>
        ///     Gets or sets the data.
        /// </summary>
        public IEnumerable<LineViewModel> ListOfLines
        {
            get => (IEnumerable<LineViewModel>) GetValue(ListOfLinesProperty);
            set => SetValue(ListOfLinesProperty, value);
        }
        /// <summary>
        /// Handler for IEnumerable which is passed in VisualModel. Each <see cref="LineViewModel"/> is converted
        /// into <see cref="LineSeries"/> and if this data is correct(it is not null), all series are cleared.
        /// Finally, for each <see cref="LineSeries"/> is created new <see cref="Binding"/> which converts boolean to
        /// <see cref="System.Windows.Visibility"/>.  Each which is created here is added in list of series.
        /// </summary>
        private static void OnSeriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var plot = ((AddListPointsBehavior) d).AssociatedObject;
            var newSeries = (IEnumerable<LineViewModel>) e.NewValue;
            // A null set leaves the current lines on the plot untouched, so clearing only happens
            // once a real set has arrived.
            if (newSeries == null)
            {
                return;
            }
            // Old series are removed first so each new set replaces, rather than adds to, the
            // lines already drawn.
            plot.Series.Clear();
            foreach (var item in newSeries)
            {
                var lineSeries = new LineSeries
                {
                    ItemsSource = item.VisibleData,
                    LineStyle = LineStyle.Automatic,
                    Title = item.LineName.Substring(0,
                        item.LineName.Length > MAX_LENGHT_OF_TITLE ? MAX_LENGHT_OF_TITLE : item.LineName.Length),
                    MarkerType = MarkerType.None,
                    Color = GetNextColor(plot, (AddListPointsBehavior) d)
                };
                //Visibility for toggling on and off the line in legend
                var visibilityBinding = new Binding("IsVisible")
                {
                    Converter = new BooleanToVisibilityConverter(),
                    Source = item,
                    Mode = BindingMode.TwoWay
                };
                // The binding is two-way so hiding a line from the legend writes back to IsVisible
                // on the view model.
                lineSeries.SetBinding(UIElement.VisibilityProperty, visibilityBinding);
                plot.Series.Add(lineSeries);
            }
            // Passing true makes the plot reread the data as well as redraw it, since the series
            // were just replaced.
            plot.InvalidatePlot(true);
        }
        /// <summary>
        /// Return color from list of default colors which is dedicated for plot. 
        /// </summary>
        /// <param name="plot">passed <see cref="Plot"/> from which is gotten color</param>
        /// <param name="d">context of call <see cref="AddListPointsBehavior"/></param>
        /// <returns><see cref="Color"/> for line on <see cref="Plot"/></returns>
        private static Color GetNextColor(Plot plot, AddListPointsBehavior d)
        {
            var defaultColors = plot.DefaultColors;
            // The counter lives on the behavior instance and is never reset, so colours keep
            // cycling across redraws instead of restarting at the first palette entry; with 4
            // palette colours, a second set of 3 lines after a first set of 3 starts at index 6 %
            // 4 = 2.
            return defaultColors[d._color++ % defaultColors.Count];
        }
    }
}
