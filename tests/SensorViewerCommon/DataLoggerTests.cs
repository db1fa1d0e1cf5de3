/*
 * Feeds readings of two sensors through a fake API into a DataLogger and checks that each sensor's
 * values land in its own CSV file in a fresh temp directory. The files are polled until their
 * content is complete, then checked.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using PelteRex.CommonResources;
using SensorViewer.Common.Utils;
using Xunit;

namespace SensorSuite.Tests.SensorViewerCommon
{
    public class DataLoggerTests
    {
        private static SensorRecord Record(GeneralSensor sensor, double value) => new SensorRecord
        {
            Sensor = sensor,
            TimeStamp = DateTime.Now,
            SystemTimeStamp = DateTime.Now,
            Data = new[] { value },
            Metadata = new[] { new Metadata("Data", "Value") }
        };

        [Fact]
        public void RecordsOfEachSensorReachTheirCsvFileWhileLogging()
        {
            // Invariant culture becomes the default for threads that set none, unless a default is
            // already set, so 11.5 can be written with a point as the checks below expect.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentCulture ?? CultureInfo.InvariantCulture;
            var directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(directory);
            var api = new FakeSensorsApi();
            var light = new GeneralSensor(SensorType.AmbientLight, Guid.NewGuid());
            var gyro = new GeneralSensor(SensorType.Gyro, Guid.NewGuid());
            var logger = new DataLogger(api, directory, TimestampType.None);
            try
            {
                api.RaiseData(light, Record(light, 11.5));
                api.RaiseData(gyro, Record(gyro, 22.5));
                api.RaiseData(light, Record(light, 33.5));

                string[] texts = null;
                // The files may appear after RaiseData returns, so they are read up to 50 times
                // 100 ms apart, about five seconds in all; if they never complete, the last read
                // is asserted anyway.
                for (int i = 0; i < 50; i++)
                {
                    var files = Directory.GetFiles(directory, "*.csv").OrderBy(f => f).ToArray();
                    // FileShare.ReadWrite lets the read go ahead while the logger still holds the
                    // file open for writing.
                    texts = files.Select(f => { using (var s = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) return new StreamReader(s).ReadToEnd(); }).ToArray();
                    // Five non-empty lines match one header line per file plus three records, two
                    // for light and one for the gyro.
                    if (texts.Length == 2 && texts.All(t => t.Contains("Value")) && texts.Sum(t => t.Split('\n').Count(l => l.Trim().Length > 0)) == 5)
                        break;
                    Thread.Sleep(100);
                }
                var lightText = texts.Single(t => t.Contains("11.5"));
                Assert.Contains("33.5", lightText);
                Assert.DoesNotContain("22.5", lightText);
                Assert.Contains(texts, t => t.Contains("22.5"));
            }
            finally
            {
                // Disposing the logger first releases its files so that the directory can be
                // deleted.
                logger.Dispose();
                Directory.Delete(directory, true);
            }
        }
    }
}
