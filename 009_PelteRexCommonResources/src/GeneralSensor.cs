using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using PelteRex.CommonResources.PNRHelpers;

namespace PelteRex.CommonResources
{
    /// <summary>
    /// General Sensor that holds identifying properties.
    /// </summary>
    [Serializable]
    public class GeneralSensor
    {
        /// <summary>
        /// Sensor type as defined in SensorType
        /// </summary>
        [DataMember]
        public SensorType SensorType { get; private set; }

        /// <summary>
        /// SensorID as defined in MAC/Linux
        /// </summary>
        /// <remarks>
        /// it is possible to assign ~0UL on windows, but not on Linux.
        /// so ~0UL static
        /// </remarks>
        [DataMember]
        public UInt32 SensorID { get; set; }

        /// <summary>
        /// The sensor description used when sending a custom sensor
        /// Produced as: 
        /// GenericMEMSSensor + Vendor + Category + SensorName
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// The unique device ID (DeviceInterfacePath in Windows) (non-spoofable)
        /// </summary>
        [DataMember]
        public string DeviceId { get; set; }

        /// <summary>
        /// The unique Sensor GUID in WIndows - Sensor LUID in Mac/Linux; (spoofable)
        /// </summary>
        [DataMember]
        public Guid SensorGuid { get; set; }

        /// <summary>
        /// Type: DEVPROPSTRING,FriendlyName, Linux; None on MAC, as it is not supported.
        /// </summary>
        [DataMember]
        public string FriendlyName { get; set; }

        /// <summary>
        /// Ulmac for Mac/Linux != null; null for Windows
        /// </summary>
        [DataMember]
        public LUID LocalLUID { get; set; }

        /// <summary>
        /// Common: Description
        /// </summary>
        [DataMember]
        public string MinReportInterval { get; set; }

        /// <summary>
        /// Identifier built from sensor type, device id presence and LUID.
        /// </summary>
        public UInt32 UniqueID
        {
            // Starts from 17*23 + SensorType's hash. A non-empty DeviceId multiplies the result by
            // 23 once more, so its presence counts but its text does not. A LUID adds its own
            // hash. Overflow wraps, and the cast keeps the bit pattern of negative values.
            get
            {
                int hash = 17;
                hash = hash * 23 + SensorType.GetHashCode();
                if (!Extensions.IsNullOrEmpty(DeviceId))
                {
                    hash *= 23;
                }
                if (LocalLUID != null)
                {
                    hash = hash * 23 + LocalLUID.GetHashCode();
                }
                return (UInt32)hash;
            }
        }

        public static readonly string SENSOR_CUSTOM_TYPE_PROPERTY = "SENSOR_CUSTOM_TYPE";
        public static readonly string DESCRPTION_PROPERTY = "Description";
        public static readonly string CUSTOM_SENSOR_NAME = "Name";
        private Dictionary<string, object> SensorProperties;

        /// <summary>
        /// UInt32.MaxValue marks an undefined SensorID and acts as a wildcard, matching any id.
        /// </summary>
        private bool CompareIdForEquals(GeneralSensor other)
        {
            // if one of the GUIDs/Sensor ids is not defined, return true, otherwise return equals comparison:
            return (SensorID == UInt32.MaxValue || other.SensorID == UInt32.MaxValue) ||
                (SensorID == other.SensorID);
        }
        /// <summary>
        /// A null DeviceId on either side cannot rule out a match. Otherwise the ids are compared
        /// ignoring case, and then the sensor ids are compared.
        /// </summary>
        private bool CompareDeviceIdForEquals(GeneralSensor other)
        {
            // If either of the DeviceIds are null, return we cannot 'disqualify' this as being equal sensor hence return 'true'
            if (DeviceId == null || other.DeviceId == null)
            {
                return true;
            }
            if (!DeviceId.Equals(other.DeviceId, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            return CompareIdForEquals(other);
        }

        /// <summary>
        /// Defines equality of two GeneralSensor class objects. 
        /// Comparing LUID and SensorGuid.
        /// </summary>
        protected bool Equals(GeneralSensor other)
        {
            // Every later rule assumes both sensors have the same type. GetHashCode depends on
            // this too.
            if (SensorType != other.SensorType)
            {
                return false;
            }
            // on Mac/Linux check whether LUIDs and so device id and sensor id are equal:
            if (LocalLUID != null && other.LocalLUID != null)
            {
                return LocalLUID.Equals(other.LocalLUID) && CompareDeviceIdForEquals(other);
            }
            // on Windows check SensorGuids and instance ids:
            if (SensorGuid != Guid.Empty && other.SensorGuid != Guid.Empty)
            {
                return SensorGuid.Equals(other.SensorGuid) && CompareIdForEquals(other);
            }

            // Is one of them custom sensor (we still want to do comparison even if one of them not custom)
            if (SensorType == SensorType.Custom || other.SensorType == SensorType.Custom)
            {
                // check if Description is valid and same
                if (string.IsNullOrEmpty(Description) || string.IsNullOrEmpty(other.Description))
                {
                    return false;
                }
                if (Description != other.Description)
                {
                    return false;
                }
                return CompareDeviceIdForEquals(other);
            }

            // if Guids and LUIDs are not defined but Sensor Types are equal and Sensor IDs are equal it should be same sensor:
            if (SensorGuid == Guid.Empty && other.SensorGuid == Guid.Empty && LocalLUID == null &&
                other.LocalLUID == null && SensorType.Equals(other.SensorType) && SensorID.Equals(other.SensorID))
            {
                return true;
            }

            // no else
            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires the exact same runtime type, so a subclass never equals a base instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((GeneralSensor)obj);
        }

        /// <summary>
        /// Uses only the type because it is the one thing every equal pair shares. Wildcard ids and
        /// null DeviceIds let sensors with different details compare equal.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)SensorType;
        }

        /// <summary>
        /// Default ctor - With SensorType
        /// </summary>
        public GeneralSensor(SensorType sensorType)
        {
            SensorType = sensorType;
            // Without an explicit id the sensor id is the undefined wildcard.
            SensorID = UInt32.MaxValue;
        }

        /// <summary>
        /// Ctor with sensor type given and SensorID
        /// </summary>
        public GeneralSensor(SensorType sensorType, UInt32 sensorID)
        {
            SensorType = sensorType;
            SensorID = sensorID;
        }

        /// <summary>
        /// Ctor with sensor type given and SensorGuid.
        /// </summary>
        public GeneralSensor(SensorType sensorType, Guid sensorGuid)
        {
            SensorType = sensorType;
            SensorGuid = sensorGuid;
            SensorID = UInt32.MaxValue;
        }
        /// <summary>
        /// Ctor with sensor type given and SensorID
        /// </summary>
        public GeneralSensor(SensorType sensorType, UInt32 sensorID, Guid sensorGuid)
        {
            SensorType = sensorType;
            SensorID = sensorID;
            SensorGuid = sensorGuid;
        }

        /// <summary>
        /// Ctor with sensor type and LUID
        /// </summary>
        public GeneralSensor(SensorType sensorType, LUID luid, UInt32 sensorID = UInt32.MaxValue)
        {
            SensorType = sensorType;
            LocalLUID = luid;
            // An explicit sensorID wins. Otherwise the LUID instance is used, and with no LUID the
            // id stays the wildcard.
            SensorID = sensorID != UInt32.MaxValue ? sensorID :
                luid != null ? luid.instance : sensorID;
        }
        /// <summary>
        /// Ctor with sensor type, LUID, and sensorId (created from DeviceId)
        /// </summary>
        public GeneralSensor(SensorType sensorType, LUID luid, string deviceId)
        {
            // luid must not be null, because its instance is read unconditionally.
            SensorType = sensorType;
            LocalLUID = luid;
            DeviceId = CreateDeviceIdForCompare(deviceId);
            SensorID = luid.instance;
        }

        /// Helper function to create a identifying string 
        /// This contains severl properties that we do not want to print for each message.
        /// It should be printed somewhere.
        public string CreateIdentifyingString()
        {
            return ToString();
        }

        public override string ToString()
        {
            var friendlyName = string.Empty;
            if (DeviceId != null)
            {
                friendlyName = DeviceId;
                // Only DeviceId is shortened, to 25 characters plus "...". It is printed in the
                // DeviceId slot, and the FriendlyName property is printed as it is.
                if (friendlyName.Length > 25)
                {
                    friendlyName = string.Format("{0}...", friendlyName.Substring(0, 25));
                }
            }
            return string.Format("[GeneralSensor: SensorType: {0}; SensorID: {1}; Description: {2}; DeviceId: {3}; SensorGuid: {4}; FriendlyName: {5}; LocalLUID: {6}]",
                SensorType, SensorID, Description, friendlyName, SensorGuid == Guid.Empty ? string.Empty : SensorGuid.ToString(),
                FriendlyName, LocalLUID == null ? string.Empty : LocalLUID.ToString());
        }

        /// <summary>
        /// Creates device id string that do not depend on process used. For comparison.
        /// </summary>
        static string CreateDeviceIdForCompare(string deviceId)
        {
            // Cuts the id at the first '#' after the first "Pid", ignoring case. Example:
            // "USB#VID_1&PID_2#7&x" becomes "USB#VID_1&PID_2". Without "Pid", or without a later
            // '#', the id is returned unchanged.
            if (deviceId == null)
            {
                return null;
            }
            // Get index of first occurrence of 'Pid' in string with ignore case comparison:
            var pidPosition = deviceId.IndexOf("Pid", StringComparison.InvariantCultureIgnoreCase);

            string deviceIdwithoutPid = null;
            // check if Pid is in device id:
            if (pidPosition > -1)
            {
                var hash = deviceId.IndexOf('#', pidPosition);
                // check if # is found:
                if (hash > 0)
                {
                    deviceIdwithoutPid = deviceId.Substring(0, hash);
                }
            }
            return deviceIdwithoutPid ?? deviceId;
        }

        #region still needed

        string CreateStringFromDictionary(Dictionary<string, string> valueAsDictionary)
        {
            StringBuilder valueAsString = new StringBuilder();
            foreach (var item in valueAsDictionary)
            {
                valueAsString.Append(item.Key + " = " + item.Value + "\t");
            }
            return valueAsString.ToString();
        }

        #endregion

        /// <summary>
        /// Adds the property or overwrites it. Returns false instead of throwing when the
        /// dictionary rejects the key, for example a null name.
        /// </summary>
        public bool SetProperty(string propertyName, object value)
        {
            try
            {
                if (SensorProperties == null)
                {
                    SensorProperties = new Dictionary<string, object>();
                }
                if (!SensorProperties.ContainsKey(propertyName))
                {
                    SensorProperties.Add(propertyName, value);
                }
                else
                {
                    SensorProperties[propertyName] = value;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        string ListPropertiesAndValues()
        {
            var propertiesAndValue = GetPropertiesAndValues();
            StringBuilder stringValue = new StringBuilder();
            if (propertiesAndValue == null)
            {
                return stringValue.ToString();
            }
            foreach (var item in propertiesAndValue.Keys)
            {
                string value;
                propertiesAndValue.TryGetValue(item, out value);
                stringValue.Append(item + ": " + value + "\n");
            }
            return stringValue.ToString();
        }

        bool GetAllProperties(out string[] allProperties)
        {
            allProperties = null;
            if (SensorProperties != null)
            {
                allProperties = SensorProperties.Keys.ToArray();
                return true;
            }
            return false;
        }

        public bool GetProperty(string propertyName, out object value)
        {
            value = null;
            if (SensorProperties != null && SensorProperties.ContainsKey(propertyName))
            {
                SensorProperties.TryGetValue(propertyName, out value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns "" both for a missing property and for one stored as null.
        /// </summary>
        public string GetProperty(string propertyName)
        {
            object value;
            if (GetProperty(propertyName, out value))
            {
                if (value != null)
                {
                    return value.ToString();
                }
            }
            return "";
        }

        Dictionary<string, string> GetPropertiesAndValues()
        {
            var propertiesAndValue = new Dictionary<string, string>();
            if (SensorProperties != null)
            {
                foreach (var item in SensorProperties)
                {
                    string valueAsString;
                    // Expects the nested dictionary to hold an entry under the same key as the
                    // property. That inner dictionary is the one that gets printed.
                    if (item.Value.GetType() == typeof(Dictionary<string, Dictionary<string, string>>))
                    {
                        valueAsString = CreateStringFromDictionary(
                            ((Dictionary<string, Dictionary<string, string>>)item.Value)[item.Key]);
                    }
                    else
                    {
                        var item1 = item.Value as System.Collections.IList;
                        if (item1 != null)
                        {
                            var str = new StringBuilder();
                            // List items are joined with no separator, so [1, 2, 3] becomes "123".
                            foreach (var I in item1)
                            {
                                str.Append(I);
                            }
                            valueAsString = str.ToString();
                        }
                        else
                        {
                            valueAsString = item.Value.ToString();
                        }
                    }
                    propertiesAndValue.Add(item.Key, valueAsString);
                }
            }
            return propertiesAndValue;
        }
    }
}
