/*
 * Keeps one SensorDataFile per target path in a directory and sends each appended SensorRecord to
 * the file derived from its sensor's type, name and LUID. A file is created on the first record
 * for that path and stays open until Dispose, which flushes and disposes every cached file.
 * AppendData and Dispose share one lock, so file creation and writes happen one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelteRex.CommonResources.PNRHelpers;

namespace PelteRex.CommonResources.CSVDataFiles
{
    /// <summary>
    /// Pool of SensorDataFiles.
    /// </summary>
    public class SensorDataFilePool : IDisposable
    {
        private readonly string _directoryPath;
        private readonly TimestampType _timestampType;
        /// <summary>
        /// Keyed by full path, so sensors that reduce to the same cleaned-up file name share one
        /// file.
        /// </summary>
        private readonly Dictionary<string, SensorDataFile> _dataFiles = new Dictionary<string, SensorDataFile>();
        private readonly object lockWriting = new object();
        private bool _disposed;

        public SensorDataFilePool(string directoryPath, TimestampType timestampType)
        {
            _directoryPath = directoryPath;
            _timestampType = timestampType;
        }

        public static string GetSensorFileName(SensorType sensorType, string friendlyName, string description, LUID luid)
        {
            string name;
            // Non-custom sensors use the enum name. Custom sensors prefer the friendly name, then
            // a name derived from the description, then the enum name.
            if (!sensorType.Equals(SensorType.Custom))
                name = sensorType.ToString();
            else if (!friendlyName.IsNullOrEmpty()) name = friendlyName;
            else
            {
                name = CustomSensorXMLParserHelper.ConvertDescriptionToName(description, CustomSensorOsType.Windows);
                if (name.IsNullOrEmpty())
                    name = sensorType.ToString();
            }
            return GetFileNameBaseOn(name, sensorType, luid);
        }

        private static string GetSensorFileName(GeneralSensor generalSensor)
        {
            return GetSensorFileName(generalSensor.SensorType, generalSensor.FriendlyName, generalSensor.Description,
                generalSensor.LocalLUID);
        }

        private static string GetFileNameBaseOn(string sensorName, SensorType sensorType, LUID sensorLuid)
        {
            string resultFileName = sensorType == SensorType.Custom || !string.IsNullOrEmpty(sensorName)
                ? sensorName
                : sensorType.GetDescriptionOrDefault();
            if (sensorLuid != null)
                resultFileName += "-" + sensorLuid;
            // Only letters, digits and hyphens survive, so the name "My Sensor!" with no LUID
            // gives "SensorData-MySensor.csv".
            return "SensorData-" + string.Join(string.Empty, resultFileName.Where(ch => char.IsLetterOrDigit(ch) || ch == '-')) + ".csv";
        }

        public void AppendData(SensorRecord record)
        {
            lock (lockWriting)
            {
                SensorDataFile dataFile;
                var path = Path.Combine(_directoryPath, GetSensorFileName(record.Sensor));
                if (!_dataFiles.TryGetValue(path, out dataFile))
                {
                    // The new file is cached so later records for the same path reuse it.
                    _dataFiles.Add(path, dataFile = new SensorDataFile(path, true, false));
                }
                dataFile.AppendSensorRecords(record, _timestampType);
            }
        }

        public void Dispose()
        {
            if (_disposed) return;
            lock (lockWriting)
            {
                _disposed = true;
                foreach (var kv in _dataFiles)
                {
                    kv.Value.Flush();
                    kv.Value.Dispose();
                }
                _dataFiles.Clear();
            }
        }
    }
}
