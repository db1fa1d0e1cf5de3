using System.Collections.Generic;
using System.Linq;

namespace PelteRex.CommonResources
{
    /// <summary>
    /// Helper class for managing description - name dictionary and caching
    /// </summary>
    public static class CustomSensorXMLParserHelper
    {
        private static Dictionary<string, CustomSensorList> _nameToDescription;

        private static readonly object _nameListLock = new object();

        private static string[] _customNameList;

        /// <summary>
        /// Custom name list, with the custom sensor names surrounded with quotes.
        /// Used for populating listbox for existing next to sensors
        /// </summary>
        public static string[] CustomNameList
        {
            // Built once and not under the lock. Building it adds quotes around every Name in the
            // shared definitions in place, so later readers of Name see the quotes. This is why
            // the lookups trim '"'.
            get
            {
                if (_customNameList == null)
                {
                    var allCustomSensors = CustomSensorXMLParser.SensorDefinitions.CustomSensors.CustomSensorsArray;
                    foreach (var customSensor in allCustomSensors)
                    {
                        customSensor.Name = "\"" + customSensor.Name + "\"";
                    }
                    _customNameList = allCustomSensors.Where(customSensorList => customSensorList.Name != null).Select(customSensorList => customSensorList.Name).ToArray();
                }
                return _customNameList;
            }
        }

        /// <summary>
        /// Any match by name or id counts.
        /// </summary>
        public static bool CheckIfOnCustomList(string description, CustomSensorOsType customSensorOsType)
        {
            return GetSensorsByIdOrName(description, customSensorOsType) != null;
        }

        /// <summary>
        /// Converts custom sensor name to description stored in sensor.xml
        /// </summary>
        /// <param name="sensorName">descr</param>
        /// <param name="customSensorOsType"></param>
        /// <returns></returns>
        public static string ConvertNameToDescription(string sensorName, CustomSensorOsType customSensorOsType)
        {
            var sensor = GetSensorsByIdOrName(sensorName, customSensorOsType);
            if (sensor != null)
            {
                return sensor.SensorID;
            }

            return sensorName;
        }

        /// <summary>
        /// Returns the name without quotes, or the input unchanged when nothing matches.
        /// </summary>
        public static string ConvertDescriptionToName(string description,  CustomSensorOsType customSensorOsType)
        {
            var sensor = GetSensorsByIdOrName(description, customSensorOsType);
            if (sensor != null)
            {
                return sensor.Name.Trim(new[] { '\"' });
            }

            return description;
        }

        /// <summary>
        /// Gets the sensors by id or name.
        /// </summary>
        /// <param name="descriptionOrName">Name or id (description) of the sensor</param>
        /// <param name="customSensorOsType">OS type</param>
        /// <returns></returns>
        public static CustomSensorList GetSensorsByIdOrName(string descriptionOrName, CustomSensorOsType customSensorOsType)
        {
            // Null never matches and is not cached.
            if (descriptionOrName == null) return null;
            lock (_nameListLock)
            {
                // Only hits are cached, so an unknown name is searched again on every call. The
                // cache key is the OS type together with the exact string, so a cached result is
                // returned only for the same OS type.
                var cacheKey = customSensorOsType + "|" + descriptionOrName;
                if (_nameToDescription == null)
                {
                    _nameToDescription = new Dictionary<string, CustomSensorList>();
                }
                else if (_nameToDescription.ContainsKey(cacheKey))
                {
                    return _nameToDescription[cacheKey];
                }
                var relatedCustomSensors = CustomSensorXMLParser.SensorDefinitions.CustomSensors.CustomSensorsArray.
                    Where(customSensor => CheckIfRequested(descriptionOrName, customSensor)).ToArray();
                
                // A single match is used whatever its OS type. With several matches, only one for
                // the requested OS qualifies, and if none does the result is null.
                var sensor = relatedCustomSensors.Length == 1 ? relatedCustomSensors[0] :
                    relatedCustomSensors.FirstOrDefault(customSensor => customSensor.SupportedSystemType == customSensorOsType);

                if (sensor != null)
                {
                    _nameToDescription.Add(cacheKey, sensor);
                }
                return sensor;

            }
        }

        /// <summary>
        /// Name matching ignores surrounding quotes and case. The id comparison also ignores case.
        /// </summary>
        static bool CheckIfRequested(string id, CustomSensorList sensor)
        {
            // First try to match with the name:
            if (sensor.Name != null && sensor.Name.Trim(new[] { '\"' }).Equals(id, System.StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            // Secondly, try to match with ID (description):
            if (sensor.SensorID != null && sensor.SensorID.Equals(id, System.StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return false;
        }
    }
}
