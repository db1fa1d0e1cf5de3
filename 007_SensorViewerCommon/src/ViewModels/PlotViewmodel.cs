/*
 * Drives a time-series chart of sensor records: the latest record from SensorDataUpdated is
 * sampled every 100 ms into a pending list, and every 2 seconds the pending records become one
 * DataPoint list per data field handed to the lines. Every 45 to 74 seconds old points are
 * trimmed. The lines are rebuilt whenever the field count changes, named from the first metadata
 * entry, and a set of lower-cased hidden line names survives rebuilds and is saved and restored
 * through Serialize and Deserialize.
 */
using PelteRex.CommonResources;
using OxyPlot;
using OxyPlot.Axes;
using SensorViewer.Common.Configs;
using SensorViewer.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using WpfResources.Utils;

namespace SensorViewer.Common.ViewModels
{
    public class PlotViewModel : BaseViewModel, IDisposable, ISerializable
    {
        private static readonly Random _randDelta = new Random((int)DateTime.Now.Ticks);
        private const int UPDATE_INTERVAL_IN_MS = 2000;
        private const int DEFAULT_TIMESPAN_FOR_CHART = 20;

        /// <summary>
        /// Records sampled by the 100 ms timer and waiting for the 2 s timer; guarded by
        /// _newDataLock.
        /// </summary>
        private readonly List<SensorRecord> _dataToAdd = new List<SensorRecord>();
        private readonly object _newDataLock = new object();

        private ObservableCollection<LineViewModel> _listOfData;
        private readonly Timer _updateTimer;

        private double _minimum;
        private int _timeSpan = DEFAULT_TIMESPAN_FOR_CHART;
        private readonly Timer _removeChartDataTimer;
        private readonly Timer _updateRecordTimer = new Timer(100);
        /// <summary>
        /// Only the newest record since the last 100 ms tick is kept; records set in between are
        /// overwritten and never plotted.
        /// </summary>
        private SensorRecord _sensorRecordToUpdate;
        private readonly ISet<string> _knownDisabledAxesInChart = new SortedSet<string>();

        public event EventHandler<System.EventArgs> ResetChartEvaluation;

        public PlotViewModel()
        {
            ListOfData = new ObservableCollection<LineViewModel>();
            IsChartVisible = false;

            _updateTimer = new Timer { Interval = UPDATE_INTERVAL_IN_MS };
            _updateTimer.Elapsed += TimerElapsed;
            _updateTimer.Start();

            var randomAggregationMargin = _randDelta.Next(0, 30);

            // Next(0, 30) returns 0 to 29, giving a trim interval between 45 and 74 seconds.
            _removeChartDataTimer = new Timer(new TimeSpan(0, 0, 45 + randomAggregationMargin).TotalMilliseconds);
            _removeChartDataTimer.Elapsed += RemoveChartDataTimerOnElapsed;
            _removeChartDataTimer.Enabled = true;
            _removeChartDataTimer.Start();

            _updateRecordTimer.Elapsed += UpdateRecordTimerElapsed;
            _updateRecordTimer.Start();

            // Lines start with the default hidden axes until a config is deserialized.
            DisableDefalutAxis(); 
        }

        private void UpdateRecordTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (_sensorRecordToUpdate == null)
                return;

            var latestRecord = _sensorRecordToUpdate;

            _sensorRecordToUpdate = null;

            lock (_newDataLock)
                _dataToAdd.Add(latestRecord);
        }

        private void RemoveChartDataTimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            RemoveOldValues();
        }

        public ObservableCollection<LineViewModel> ListOfData
        {
            get { return _listOfData; }
            set
            {
                _listOfData = value;
                RaisePropertyChanged("ListOfData");
            }
        }

        public double Minimum
        {
            get { return _minimum; }
            set
            {
                _minimum = value;
                RaisePropertyChanged("Minimum");
            }
        }

        public bool IsChartVisible { get; set; }

        public int TimeSpan
        {
            get { return _timeSpan; }
            set
            {
                _timeSpan = value;
                RaisePropertyChanged("TimeSpan");
                RaisePropertyChanged("TimeSpanString");
                OnResetChartEvaluation();
            }
        }

        public string TimeSpanString
        {
            get
            {
                // Formats seconds as minutes:seconds, e.g. 125 gives "2:05".
                return string.Format("{0:0}:{1:00}", _timeSpan / 60, _timeSpan % 60);
            }
        }

        public void SensorDataUpdated(SensorRecord sensorRecord)
        {
            _sensorRecordToUpdate = sensorRecord;
        }

        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Records added after this unlocked check are picked up on a later tick.
            if (_dataToAdd.Count == 0)
                return;

            List<SensorRecord> tempList;

            lock (_newDataLock)
            {
                tempList = new List<SensorRecord>(_dataToAdd);
                _dataToAdd.Clear();
            }

            // Only the first record is checked, yet every record is indexed up to
            // ListOfData.Count, so each one in the batch needs at least as many values as the
            // first.
            if (tempList.First().Data == null)
                return;

            // Replacing the lines discards all their points; hidden names are reapplied from
            // _knownDisabledAxesInChart.
            if (ListOfData.Count != tempList.First().Data.Length)
            {
                CreateNewListOfData(tempList);
            }

            AddRangeOfDataToPlot(tempList);
        }

        private void RemoveOldValues()
        {
            foreach (var element in ListOfData)
                element.RemoveOldValues(IsChartVisible);
        }

        private void AddRangeOfDataToPlot(List<SensorRecord> tempList)
        {
            var tempPointList = new List<DataPoint>[ListOfData.Count];
            for (var i = 0; i < tempPointList.Length; i++)
                tempPointList[i] = new List<DataPoint>();

            // If the newest record has a device timestamp, every record in the batch uses device
            // time, otherwise system time. Minimum is that time minus TimeSpan seconds, 20 seconds
            // by default.
            var dateTimeToPull = !tempList.Last().TimeStamp.Equals(DateTime.MinValue) ?
                                 tempList.Last().TimeStamp : tempList.Last().SystemTimeStamp;

            Minimum = DateTimeAxis.ToDouble(dateTimeToPull - System.TimeSpan.FromSeconds(TimeSpan));

            foreach (var sensorRecord in tempList)
            {
                for (var i = 0; i < ListOfData.Count; i++)
                    tempPointList[i].Add(new DataPoint(DateTimeAxis.ToDouble(!tempList.Last().TimeStamp.Equals(DateTime.MinValue) ?
                                                                            sensorRecord.TimeStamp : sensorRecord.SystemTimeStamp), sensorRecord.Data[i]));
            }

            for (var i = 0; i < ListOfData.Count; i++)
                            ListOfData[i].AddRange(tempPointList[i], IsChartVisible);
        }

        private void CreateNewListOfData(List<SensorRecord> tempList)
        {
            var list = new ObservableCollection<LineViewModel>();

            for (var i = 0; i < tempList.First().Data.Length; i++)
            {
                // Names come by field position from the first metadata entry of the first record.
                var line = new LineViewModel { LineName = tempList.First().Metadata.First().DataFields[i] };

                // Names are compared in lower case, which is why the defaults are stored in lower
                // case.
                if (_knownDisabledAxesInChart.Contains(line.LineName.ToLower()))
                    line.IsVisible = false;

                line.PropertyChanged += LinevmPropertyChanged;
                list.Add(line);
            }

            ListOfData = list;           
        }

        private void LinevmPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsVisible")
            {
                OnResetChartEvaluation();
                var linevm = (LineViewModel)sender;
                if (linevm.IsVisible)
                    _knownDisabledAxesInChart.Remove(linevm.LineName.ToLower());
                else
                    _knownDisabledAxesInChart.Add(linevm.LineName.ToLower());
            }

            // Any property change of a line flushes pending records at once on the raising thread
            // instead of waiting for the 2 s timer.
            TimerElapsed(null, null);
        }

        public void Dispose()
        {
            _updateTimer.Dispose();
            _removeChartDataTimer.Dispose();
            _updateRecordTimer.Dispose();
        }

        private void OnResetChartEvaluation()
        {
            var handler = ResetChartEvaluation;
            if (handler != null)
                handler(this, System.EventArgs.Empty);
        }

        private void DisableDefalutAxis()
        {
            _knownDisabledAxesInChart.Add("usage");
            _knownDisabledAxesInChart.Add("value27");
            _knownDisabledAxesInChart.Add("value28");
        }

        public Config Serialize()
        {
            // Saves only the hidden line names, in the set's sorted order.
            return new PlotConfig { DisabledAxesInChart = _knownDisabledAxesInChart.ToList() };
        }

        public void Deserialize(Config config)
        {
            var plotConfig = config as PlotConfig;
            if (plotConfig == null)
                return;

            // Each IsVisible assignment raises ResetChartEvaluation and flushes pending records
            // through LinevmPropertyChanged.
            foreach (var vm in ListOfData)
                vm.IsVisible = true;

            _knownDisabledAxesInChart.Clear();
            // An empty saved list restores the default hidden axes instead of showing every line.
            if (plotConfig.DisabledAxesInChart.Count == 0)
                DisableDefalutAxis();
            else
                _knownDisabledAxesInChart.UnionWith(plotConfig.DisabledAxesInChart);

            foreach (var vm in ListOfData)
                vm.IsVisible = !_knownDisabledAxesInChart.Contains(vm.LineName.ToLower());
        }
    }
}
