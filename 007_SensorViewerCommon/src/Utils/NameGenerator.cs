/*
 * Builds CSV file names for sensors. GetName joins the prefix, a sensor name, a hyphen, the first
 * 16 hex digits of the sensor GUID and the .csv extension, with spaces removed.
 * GetSensorAdvancedFileName caches, per sensor, a name extended with LUID and device id parts.
 * Clear empties both dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PelteRex.CommonResources;
using SensorViewer.Common.Interfaces;

namespace SensorViewer.Common.Utils
{
    internal class NameGenerator
    {
        private const string Extension = ".csv";
        private const string Prefix = "SensorData-";

        private readonly Dictionary<string, int?> _namesDictionary = new Dictionary<string, int?>();
        private readonly Dictionary<GeneralSensor, string> _advNames = new Dictionary<GeneralSensor, string>();

        public void Clear()
        {
            _namesDictionary.Clear();
            _advNames.Clear();
        }

        public string GetName(GeneralSensor generalSensor)
        {
            var defaultName = GetSensorFileName(generalSensor);
            // Only spaces are removed, and other characters of a friendly name are kept. A
            // Position sensor named "GPS Unit" with GUID 12345678-9abc-def0-… gives
            // SensorData-GPSUnit-123456789abcdef0.csv.
            defaultName = defaultName.Replace(" ", String.Empty);
            return string.Format("{0}{1}{2}", Prefix, defaultName, Extension);
        }

        private static string GetSensorFileName(GeneralSensor generalSensor)
        {
            string name;
            // Only environmental and position sensors use their friendly name. An empty name falls
            // back to the type name plus " Sensor".
            if (generalSensor.SensorType.Equals(SensorType.EnvironmentalSensor) || generalSensor.SensorType.Equals(SensorType.Position))
            {
                name = !string.IsNullOrEmpty(generalSensor.FriendlyName) ? generalSensor.FriendlyName : (generalSensor.SensorType + " Sensor");
            }
            else
            {
                name = generalSensor.SensorType + " Sensor";
            }

            var guid = generalSensor.SensorGuid.ToString();
            // Guid.ToString gives 32 hex digits in 8-4-4-4-12 groups. With the hyphens removed,
            // the first 16 digits are the first three groups.
            guid = guid.Replace("-", string.Empty).Substring(0,16);
            return String.Format("{0}-{1}", name, guid);
        }

        private string GetSensorAdvancedFileName(GeneralSensor generalSensor, string defaultName)
        {
            string advancedName;
            // The first result for a sensor is cached, so later calls return it even if
            // defaultName differs.
            if (!_advNames.TryGetValue(generalSensor, out advancedName))
            {
                var linkUid = generalSensor.LocalLUID == null ? string.Empty : string.Format("_LUID_{0}_", generalSensor.LocalLUID);

                string pid = null;
                if (generalSensor.DeviceId != null)
                {
                    // The match is case-insensitive and the first match is used. A DeviceId
                    // containing "x&PID_0A1B&y" adds "_DEV_ID_PID_0A1B_".
                    var reg = new Regex("pid_[0-9A-F]+", RegexOptions.IgnoreCase);
                    if (reg.Match(generalSensor.DeviceId).Success)
                    {
                        pid = reg.Match(generalSensor.DeviceId).Value;
                    }
                }

                var deviceId = pid == null ? string.Empty : string.Format("_DEV_ID_{0}_", pid);

                advancedName = string.Format("{0}{1}{2}", defaultName, linkUid, deviceId);
                _advNames.Add(generalSensor, advancedName);
            }
            return advancedName;
        }
    }
}
