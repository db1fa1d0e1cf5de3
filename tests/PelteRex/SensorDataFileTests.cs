/*
 * Round-trips sensor records through CSV sensor data files and checks how those files are read,
 * appended to and watched. Each test instance uses its own temporary CSV path, which Dispose
 * deletes. Record builds a record at a fixed base time plus a millisecond offset. WriteTwoSensors
 * uses it to put one accelerometer and one ambient light record into the file. Other tests write
 * raw header and row text to check the header forms the reader accepts. The watcher tests append
 * to a file while a watching instance raises events and poll until the records arrive. The pool
 * test checks that records are split into one file per sensor type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using PelteRex.CommonResources;
using PelteRex.CommonResources.CSVDataFiles;
using Xunit;

namespace SensorSuite.Tests.PelteRexCommonResources
{
    public class SensorDataFileTests : IDisposable
    {
        /// <summary>
        /// Field-name sets shared with other tests through internal access.
        /// </summary>
        internal static readonly string[] Xyz = { "X", "Y", "Z" };
        internal static readonly string[] Level = { "Level" };
        private readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");

        public void Dispose()
        {
            File.Delete(_path);
        }

        internal static SensorRecord Record(SensorType type, double milliSeconds, string[] fields, params double[] values)
        {
            // The timestamp is a fixed base time plus the offset. The system timestamp is one
            // second later, so the two time columns can be told apart on read-back.
            var time = new DateTime(2024, 5, 6, 7, 8, 9).AddMilliseconds(milliSeconds);
            return new SensorRecord
            {
                Sensor = new GeneralSensor(type, 1),
                TimeStamp = time,
                SystemTimeStamp = time.AddSeconds(1),
                MilliSeconds = milliSeconds,
                Metadata = new[] { new Metadata(type.ToString(), fields) },
                Data = values
            };
        }

        private void WriteTwoSensors()
        {
            // Disposing the writer at the end of the block makes the records visible to the
            // readers that open the file afterwards.
            using (var file = new SensorDataFile(_path, true))
            {
                file.AppendSensorRecords(Record(SensorType.Accelerometer, 5, Xyz, 0.1, -0.2, 0.98));
                file.AppendSensorRecords(Record(SensorType.AmbientLight, 15, Level, 250));
            }
        }

        [Fact]
        public void RecordsOfTwoSensorsComeBackFromTheFile()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as the decimal separator, which would clash with the CSV
            // delimiter. Writing and reading under it checks that values such as 0.98 survive.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            string log;
            List<SensorRecord> read;
            try
            {
                WriteTwoSensors();
                using (var file = new SensorDataFile(_path))
                {
                    read = file.ReadSensorRecords(out log);
                }
            }
            finally
            {
                // The culture is restored before the asserts, so a failure cannot leak de-DE into
                // other tests.
                Thread.CurrentThread.CurrentCulture = culture;
            }

            // Fresh records are built for comparison. SensorRecord instances are compared field by
            // field rather than as whole objects.
            var expected = new[] { Record(SensorType.Accelerometer, 5, Xyz, 0.1, -0.2, 0.98), Record(SensorType.AmbientLight, 15, Level, 250) };
            Assert.Equal(expected.Select(r => r.Sensor.SensorType), read.Select(r => r.Sensor.SensorType));
            Assert.Equal(expected.Select(r => r.MilliSeconds), read.Select(r => r.MilliSeconds));
            Assert.Equal(expected.Select(r => r.TimeStamp), read.Select(r => r.TimeStamp));
            Assert.Equal(expected.Select(r => r.SystemTimeStamp), read.Select(r => r.SystemTimeStamp));
            Assert.Equal(expected.SelectMany(r => r.Data), read.SelectMany(r => r.Data));
            Assert.Equal(expected.SelectMany(r => r.Metadata[0].DataFields), read.SelectMany(r => r.Metadata[0].DataFields));
        }

        [Theory]
        [InlineData("Time [sec],Accelerometer.X{3}[g0],Accelerometer.Y{3}[g0]", "1.5,0.25,-1", "g0")]
        [InlineData("Timestamp [ms],Accelerometer-X-g,Accelerometer-Y-g", "1500,0.25,-1", "g")]
        [InlineData("Time,Acc.X,Acc.Y", "1500,0.25,-1", null)]
        public void EachHeaderFormIsRead(string header, string row, string unit)
        {
            // One header and one data row. Each case encodes the same 1500 ms time and the values
            // 0.25 and -1 in a different header style.
            File.WriteAllText(_path, header + "\n" + row + "\n");
            using (var file = new SensorDataFile(_path))
            {
                var record = file.ReadSensorRecords(SensorType.Accelerometer).Single();
                // In the first form the time is given in seconds, so 1.5 s becomes 1500 ms. The
                // other forms give milliseconds directly.
                Assert.Equal(1500, record.MilliSeconds);
                Assert.Equal(new[] { "X", "Y" }, record.Metadata[0].DataFields);
                // The unit comes from "[g0]" or a "-g" suffix. A plain header has no unit, which
                // is read as null.
                Assert.Equal(new[] { unit, unit }, record.Metadata[0].DataFieldUnits);
                Assert.Equal(new[] { 0.25, -1 }, record.Data);
            }
        }

        [Fact]
        public void ReceivedAndSystemColumnsAreRead()
        {
            File.WriteAllText(_path, "TimeStamp-Received,TimeStamp-System,Gyroscope.X{1}[deg__sec]\n06-May-24 07:08:09.010,06-May-24 07:08:10.123456,2.5\n");
            using (var file = new SensorDataFile(_path))
            {
                var record = file.ReadSensorRecords(SensorType.Gyro).Single();
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9, 10), record.TimeStamp);
                // The fraction .123456 s equals 1,234,560 ticks of 100 ns, so the system column
                // keeps sub-millisecond precision.
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 10).AddTicks(1234560), record.SystemTimeStamp);
                Assert.Equal(new[] { 2.5 }, record.Data);
            }
        }

        [Fact]
        public void AppendingKeepsTheFilesOwnTimeColumn()
        {
            const string header = "Timestamp [ms],Accelerometer.X,Accelerometer.Y,Accelerometer.Z";
            // The file starts with a header written beforehand, before the SensorDataFile is
            // opened on it.
            File.WriteAllText(_path, header + "\n");
            using (var file = new SensorDataFile(_path))
            {
                file.AppendSensorRecords(Record(SensorType.Accelerometer, 42, Xyz, 1, 2, 3), TimestampType.Relative);
            }

            // Appending with a relative time type must not rewrite the existing header line.
            Assert.Equal(header, File.ReadLines(_path).First());
            using (var file = new SensorDataFile(_path))
            {
                Assert.Equal(42, file.ReadSensorRecords(SensorType.Accelerometer).Single().MilliSeconds);
            }
        }

        [Fact]
        public void WatcherRaisesTheRecordsAppendedToTheFile()
        {
            WriteTwoSensors();
            var raised = new List<SensorRecord>();
            // A watching instance and a separate writing instance share the same path.
            using (var watched = new SensorDataFile(new CsvFileWatcher(10, _path)))
            using (var file = new SensorDataFile(_path))
            {
                watched.SensorRecordTransmitted += (s, e) => { lock (raised) raised.Add(e.SensorRecord); };
                // A second, empty handler checks that several subscribers can coexist without
                // disturbing delivery.
                watched.SensorRecordTransmitted += (s, e) => { };
                file.AppendSensorRecords(Record(SensorType.Accelerometer, 25, Xyz, 4, 5, 6));
                file.AppendSensorRecords(Record(SensorType.AmbientLight, 35, Level, 7));
                // The appended rows are flushed to disk so the watcher can see them.
                file.Flush();
                // Polls for up to about 10 seconds (1000 × 10 ms) until both records have arrived.
                for (var i = 0; i < 1000 && raised.Count < 2; i++)
                {
                    Thread.Sleep(10);
                }
            }

            // Only the two records appended after watching began are expected. The two written
            // earlier by WriteTwoSensors are not raised again.
            Assert.Equal(new[] { SensorType.Accelerometer, SensorType.AmbientLight }, raised.Select(r => r.Sensor.SensorType).ToArray());
            Assert.Equal(new[] { 25.0, 35.0 }, raised.Select(r => r.MilliSeconds));
            Assert.Equal(new[] { 4.0, 5, 6, 7 }, raised.SelectMany(r => r.Data));
        }

        [Fact]
        public void WatcherReadsLinesWithFewerFieldsThanHeaders()
        {
            File.WriteAllText(_path, "Timestamp [ms],Accelerometer.X,Accelerometer.Y,Accelerometer.Z\n");
            var raised = new List<SensorRecord>();
            using (var watched = new SensorDataFile(new CsvFileWatcher(10, _path)))
            {
                watched.SensorRecordTransmitted += (s, e) => { lock (raised) raised.Add(e.SensorRecord); };
                // The first row has two values for three data columns, the empty line carries
                // nothing, and the last row is complete.
                File.AppendAllText(_path, "25,4,5\n\n35,7,8,9\n");
                for (var i = 0; i < 1000 && raised.Count < 2; i++)
                {
                    Thread.Sleep(10);
                }
            }

            // A short row yields only the values it has, and the blank line yields no values.
            Assert.Equal(new[] { 4.0, 5, 7, 8, 9 }, raised.SelectMany(r => r.Data));
        }

        [Fact]
        public void ReadingByNameGivesOnlyThatSensorAsTheRequestedType()
        {
            File.WriteAllText(_path, "Timestamp [ms],Accelerometer.X,Accelerometer.Y,Accelerometer.Z,MyCustom.A\n10,1,2,3,4\n");
            using (var file = new SensorDataFile(_path))
            {
                // MyCustom matches no known sensor type, so it comes back as Custom. Reading by
                // name returns only that column's value.
                var record = file.ReadSensorRecords("MyCustom").Single();
                Assert.Equal(SensorType.Custom, record.Sensor.SensorType);
                Assert.Equal(new[] { 4.0 }, record.Data);
            }
        }

        [Fact]
        public void PoolWritesOneFilePerSensor()
        {
            // A separate temporary directory, because the pool chooses its own file names inside
            // it.
            var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            try
            {
                using (var pool = new SensorDataFilePool(directory, TimestampType.Relative))
                {
                    pool.AppendData(Record(SensorType.Accelerometer, 1, Xyz, 1, 2, 3));
                    pool.AppendData(Record(SensorType.AmbientLight, 2, Level, 4));
                    pool.AppendData(Record(SensorType.Accelerometer, 3, Xyz, 5, 6, 7));
                }

                var files = Directory.GetFiles(directory).Select(Path.GetFileName).OrderBy(n => n);
                // One file per sensor type, named after the type. The two accelerometer records
                // share a file.
                Assert.Equal(new[] { "SensorData-Accelerometer.csv", "SensorData-AmbientLight.csv" }, files);
                using (var file = new SensorDataFile(Path.Combine(directory, "SensorData-Accelerometer.csv")))
                {
                    // The pool keeps the accelerometer records in append order in their shared
                    // file.
                    Assert.Equal(new[] { 1.0, 2, 3, 5, 6, 7 }, file.ReadSensorRecords(SensorType.Accelerometer).SelectMany(r => r.Data));
                }
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }
    }
}
