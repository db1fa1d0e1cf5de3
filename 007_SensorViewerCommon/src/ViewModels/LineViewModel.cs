/*
 * Holds the points of one chart line, buffering them in a hidden list while the chart is not
 * visible and moving them to the bound VisibleData when it is. AddRange and RemoveOldValues take a
 * shared lock and post every change to VisibleData through the WPF dispatcher; both lists are
 * trimmed to five minutes of history.
 */
using OxyPlot;
using OxyPlot.Axes;
using SensorViewer.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using WpfResources.Utils;

namespace SensorViewer.Common.ViewModels
{
    public class LineViewModel : BaseViewModel
    {
        /// <summary>
        /// Points older than the current local time minus five minutes are trimmed.
        /// </summary>
        private readonly TimeSpan _historyTime = new TimeSpan(0, 5, 0);
        private bool _isVisible;
        private readonly ObservableRangeCollection<DataPoint> _hiddenData;
        private readonly object _dataLock = new object();

        public string LineName { get; set; }

        public LineViewModel()
        {
            _hiddenData = new ObservableRangeCollection<DataPoint>();

            VisibleData = new ObservableRangeCollection<DataPoint>();
            IsVisible = true;
        }

        public ObservableRangeCollection<DataPoint> VisibleData { get; set; }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                RaisePropertyChanged("IsVisible");
            }
        }

        public void AddRange(List<DataPoint> dataPoint, bool isChartVisible)
        {
            lock (_dataLock)
            {
                if (dataPoint == null || dataPoint.Count == 0)
                    return;

                if (!isChartVisible)
                {
                    _hiddenData.AddRange(dataPoint);
                    return;
                }

                // Snapshots and clears the buffer under the lock so the posted action owns its own
                // copy; buffered points go in before the new ones to keep time order.
                var tempData = new List<DataPoint>(_hiddenData);
                _hiddenData.Clear();

                // Without a running WPF application nothing is posted, so both the buffered and
                // the new points are dropped.
                if (Application.Current != null)
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        if (tempData.Count > 0)
                            VisibleData.AddRange(tempData);
  
                        VisibleData.AddRange(dataPoint);
                    }));
            }
        }

        public void RemoveOldValues(bool isChartVisible)
        {
            lock (_dataLock)
            {
                RemoveOldElements(_hiddenData);
                if (!isChartVisible || VisibleData == null || VisibleData.Count == 0)
                    return;
                
                if (Application.Current != null)
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => RemoveOldElements(VisibleData)));
            }
        }

        private void RemoveOldElements(ObservableRangeCollection<DataPoint> list)
        {
            // Finds the first point newer than the cutoff and removes everything before it: if
            // points 0 to 2 are older, index is 3 and three are removed. If none is newer,
            // FindIndex gives -1 and nothing is removed.
            var index = Array.FindIndex(list.ToArray(), e => e.X > DateTimeAxis.ToDouble(SensorViewerCommonUtils.GetHighPrecisionLocalTime() - _historyTime));

            if (index > 0)
                list.RemoveFirstElements(index);
        }
    }
}
