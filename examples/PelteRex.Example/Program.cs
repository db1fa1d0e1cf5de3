/*
 * Works on one temporary CSV file in three using blocks, so each file is closed before the next
 * opens it: two records are appended and flushed, the file is read back, then a watcher reports
 * records that a second instance appends. Finally an accelerometer record is packed into a PNR
 * frame together with a LUID and parsed back into records.
 */
using System;
using System.IO;
using System.Threading;
using PelteRex.CommonResources;
using PelteRex.CommonResources.CSVDataFiles;
using PelteRex.CommonResources.PNRHelpers;

namespace PelteRex.Example
{
    /// <summary>
    /// Writes records of two sensors to a sensor data file, reads them back, watches the file grow
    /// and parses a PNR frame.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Builds a record whose metadata names the sensor type and its fields; the values are
        /// given in the fields' order, three for the accelerometer and one for the light sensor.
        /// </summary>
        private static SensorRecord Record(GeneralSensor sensor, double milliSeconds, string[] fields, params double[] values)
        {
            return new SensorRecord
            {
                Sensor = sensor,
                TimeStamp = DateTime.Now,
                SystemTimeStamp = DateTime.Now,
                MilliSeconds = milliSeconds,
                Metadata = new[] { new Metadata(sensor.SensorType.ToString(), fields) },
                Data = values
            };
        }

        private static void Main()
        {
            var path = Path.Combine(Path.GetTempPath(), "PelteRex.Example.csv");
            var accelerometer = new GeneralSensor(SensorType.Accelerometer, 1);
            var light = new GeneralSensor(SensorType.AmbientLight, 2);
            string log;

            using (var file = new SensorDataFile(path, true))
            {
                file.AppendSensorRecords(Record(accelerometer, 0, new[] { "X", "Y", "Z" }, 0.01, -0.02, 0.98));
                file.AppendSensorRecords(Record(light, 10, new[] { "Level" }, 250));
                file.Flush();
            }

            Console.WriteLine("Read back from " + path + ":");
            using (var file = new SensorDataFile(path))
            {
                foreach (var record in file.ReadSensorRecords(out log))
                {
                    Console.WriteLine("{0} ms {1}", record.MilliSeconds, record);
                }
            }

            Console.WriteLine("Watched while appending:");
            // Two instances on the same path: the one over a CsvFileWatcher raises
            // SensorRecordTransmitted for records it sees, the other appends them.
            using (var watched = new SensorDataFile(new CsvFileWatcher(20, path)))
            using (var file = new SensorDataFile(path))
            {
                watched.SensorRecordTransmitted += (s, e) => Console.WriteLine("{0} ms {1}", e.SensorRecord.MilliSeconds, e.SensorRecord);
                file.AppendSensorRecords(Record(accelerometer, 20, new[] { "X", "Y", "Z" }, 0.02, -0.01, 0.99));
                file.AppendSensorRecords(Record(light, 30, new[] { "Level" }, 260));
                file.Flush();
                // The 500 ms sleep leaves the watcher time to report the two flushed records
                // before both files are disposed.
                Thread.Sleep(500);
            }

            var luid = new LUID("LUID:0073000100010002");
            // The frame is built from the record and the LUID parsed from its string form, then
            // printed as hyphenated hex by BitConverter.ToString.
            var frame = new PNRMessage(Record(accelerometer, 40, new[] { "X", "Y", "Z" }, 0.5, -0.25, 1), luid).ConvertToByteArray();
            Console.WriteLine("PNR frame {0} of sensor {1}:", BitConverter.ToString(frame), luid);
            foreach (var record in PNRFormatParsing.ParsePNRData(frame, out log))
            {
                Console.WriteLine("{0} ms {1}", record.MilliSeconds, record);
            }
        }
    }
}
