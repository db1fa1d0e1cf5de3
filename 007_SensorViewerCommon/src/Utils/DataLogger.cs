/*
 * Records sensor readings to CSV files, one file per sensor. The constructor subscribes to the
 * API's data event. Under one lock, each event is counted for its sensor, that sensor's
 * SensorDataLogger is created on first sight with a name from NameGenerator, and the record is
 * appended, with device orientation records converted to their flat CSV form first. Dispose
 * unsubscribes, traces per-sensor totals, then stops every recorder in parallel and waits for all
 * of them.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PelteRex.CommonResources;
using SensorViewer.Common.EventArgs;
using SensorViewer.Common.Interfaces;

namespace SensorViewer.Common.Utils
{
    public class DataLogger : IDisposable
    {
        /// <summary>
        /// Serializes the event handler with the body of Dispose, so the two never touch counters,
        /// recorders or the start time at once.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Timestamp of the first record received. Dispose measures elapsed time from it to
        /// DateTime.Now.
        /// </summary>
        private DateTime? _recordingStartTime;
        private readonly ISensorsApi _api;
        private readonly string _filesDirectory;
        private readonly TimestampType _timeStampType;
        private readonly NameGenerator _nameGenerator;
        private readonly Dictionary<GeneralSensor, SensorDataLogger> _recorders;
        /// <summary>
        /// Counts are held in a reference type so the value stored in the dictionary can be
        /// incremented in place.
        /// </summary>
        private readonly Dictionary<GeneralSensor, Counter> _totalEvents = new Dictionary<GeneralSensor, Counter>();
        private bool _disposed;

        public DataLogger(ISensorsApi api, string filesDirectory, TimestampType timeStampType)
        {
            _filesDirectory = filesDirectory;
            _timeStampType = timeStampType;

            _api = api;
            _nameGenerator = new NameGenerator();
            _recorders = new Dictionary<GeneralSensor, SensorDataLogger>();

            _api.SensorDataUpdated += ApiOnSensorDataUpdated;

            Trace.WriteLine("Creating a new instance of DataLogger");
        }

        private void ApiOnSensorDataUpdated(object sender, SensorDataEventArgs sensorDataEventArgs)
        {
            lock (_lock)
            {
                _recordingStartTime = _recordingStartTime ?? sensorDataEventArgs.SensorRecord.TimeStamp;
                var generalSensor = sensorDataEventArgs.GeneralSensor;


                Counter counter;
                if (_totalEvents.TryGetValue(generalSensor, out counter))
                {
                    // A new Counter starts at 1, so the entry created on the first event already
                    // counts that event. After three events the count is 3.
                    counter.Count++;
                }
                else
                {
                    _totalEvents.Add(generalSensor, new Counter());
                }

                SensorDataLogger dataRecorder;
                if (!_recorders.TryGetValue(generalSensor, out dataRecorder))
                {
                    var name = _nameGenerator.GetName(generalSensor);
                    dataRecorder = new SensorDataLogger(Path.Combine(_filesDirectory, name), _timeStampType);
                    _recorders.Add(sensorDataEventArgs.GeneralSensor, dataRecorder);
                }
                // Orientation records are logged through their flattened copy, with the quaternion
                // and matrix as numeric columns. Any other record is logged as received.
                var extendedRecord = sensorDataEventArgs.SensorRecord as DeviceOrientationSensorRecord;
                var recordToLog = extendedRecord == null ? sensorDataEventArgs.SensorRecord : extendedRecord.GetCsvFormatDeviceOrientationRecord();
                dataRecorder.AppendRecord(recordToLog);
            }
        }

        private class Counter
        {
            public int Count = 1;
        }

        public void Dispose()
        {
            // A repeated Dispose returns here without taking the lock.
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            lock (_lock)
            {
                _api.SensorDataUpdated -= ApiOnSensorDataUpdated;

                TimeSpan timeSpan = TimeSpan.Zero;
                if (_recordingStartTime.HasValue)
                {
                    // Stays zero when no event ever arrived.
                    timeSpan = DateTime.Now - _recordingStartTime.Value;
                }

                foreach (KeyValuePair<GeneralSensor, Counter> pair in _totalEvents)
                {
                    Trace.WriteLine(String.Format("Total events for sensor {0} is {1} in {2} ms", pair.Key.FriendlyName, pair.Value.Count, timeSpan.TotalMilliseconds));
                }
                _totalEvents.Clear();

                var tasksList = new List<Task>();
                foreach (var recorder in _recorders)
                {
                    var recorder1 = recorder;
                    // Each recorder's final drain, flush and close runs on its own task, so
                    // several files finish concurrently. WaitAll then blocks until all are done
                    // and rethrows any failure as an AggregateException.
                    var stopRecordingTask = Task.Factory.StartNew(() =>
                    {
                        recorder1.Value.StopRecording();
                    });
                    tasksList.Add(stopRecordingTask);
                }
                Task.WaitAll(tasksList.ToArray());
                _nameGenerator.Clear();
            }
        }
    }
}
