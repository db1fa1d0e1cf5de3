/*
 * Buffers records for one CSV file and writes them from a background task. The first AppendRecord
 * opens the file and starts a loop that drains the queue into the file and flushes it every 500
 * ms. StopRecording ends the loop, waits for it, writes what is left and disposes the file. The
 * queue is only touched under _locker.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PelteRex.CommonResources;
using PelteRex.CommonResources.CSVDataFiles;

namespace SensorViewer.Common.Utils
{
    internal class SensorDataLogger
    {
        private SensorDataFile _sensorDataFile;
        private readonly object _locker = new object();
        private readonly Queue<SensorRecord> _queue = new Queue<SensorRecord>();
        private readonly string _fileName;
        private readonly TimestampType _timeStampType;
        private Task _updateQueueTask;
        /// <summary>
        /// Volatile so the background loop sees the stop request without taking the lock.
        /// </summary>
        private volatile bool _isCollecting;

        public SensorDataLogger(string fileName, TimestampType timeStampType)
        {
            _fileName = fileName;
            _timeStampType = timeStampType;
        }

        public void AppendRecord(SensorRecord sensorRecord)
        {
            lock (_locker)
            {
                if (_sensorDataFile == null)
                {
                    // The file is opened lazily, so a logger that never gets a record creates no
                    // file. The timestamp pattern comes from
                    // CultureInfo.DefaultThreadCurrentCulture, which is null unless something has
                    // set it.
                    _sensorDataFile = new SensorDataFile(_fileName, false, false) { TimestampFormat = "{0:" + CultureInfo.DefaultThreadCurrentCulture.DateTimeFormat.FullDateTimePattern + "}" };
                    _isCollecting = true;
                    _updateQueueTask = Task.Factory.StartNew(() =>
                                                            {
                                                                // Records wait up to about half a second before
                                                                // being written, and a stop request is noticed on
                                                                // the next pass.
                                                                while (_isCollecting)
                                                                {
                                                                    ParseRecords();
                                                                    _sensorDataFile.Flush();
                                                                    Thread.Sleep(500);
                                                                }
                                                            }, TaskCreationOptions.LongRunning);
                }
                _queue.Enqueue(sensorRecord);
            }
        }

        public void StopRecording()
        {
            lock (_locker)
            {
                if (_sensorDataFile == null)
                {
                    return;
                }
                _isCollecting = false;
            }
            // Waited outside the lock, which the background loop takes to write.
            _updateQueueTask.Wait();
            lock (_locker)
            {
                // Drains the records queued after the loop's last pass.
                ParseRecords();
                _sensorDataFile.Flush();
                _sensorDataFile.Dispose();
            }
        }

        private void ParseRecords()
        {
            // Monitor locks are reentrant, so StopRecording can call this while already holding
            // _locker.
            lock (_locker)
            {
                SensorRecord sensorRecord;
                while ((sensorRecord = QueueTakeFirst()) != null)
                {
                    _sensorDataFile.AppendSensorRecords(sensorRecord, _timeStampType);
                }
            }
        }

        private SensorRecord QueueTakeFirst()
        {
            if (!_queue.Any())
            {
                return null;
            }
            return _queue.Dequeue();
        }
    }
}
