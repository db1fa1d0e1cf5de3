// Stand-in for the Windows 7 sensor API interop library (Windows7.Sensors): property keys, the sensor type,
// category and data type GUIDs under their SDK constant names, sensor states and DataFieldInfo.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Windows7.Sensors
{
    [StructLayout(LayoutKind.Sequential)]
    public struct PropertyKey : IEquatable<PropertyKey>
    {
        private static Dictionary<PropertyKey, string> _names;

        public Guid m_guid;
        public int m_pid;

        public static PropertyKey Create(Guid guid, int pid)
        {
            return new PropertyKey { m_guid = guid, m_pid = pid };
        }

        /// <summary>
        /// The SDK constant name the key is declared under (SensorPropertyKeys, SensorDataTypes), else "guid pid".
        /// </summary>
        public string ToFriendlyString(Sensor sensor)
        {
            if (_names == null)
            {
                _names = StaticFields<PropertyKey>(typeof(SensorPropertyKeys), typeof(SensorDataTypes))
                    .GroupBy(f => (PropertyKey)f.GetValue(null)).ToDictionary(g => g.Key, g => g.First().Name);
            }
            string name;
            return _names.TryGetValue(this, out name) ? name : string.Format("{0} {1}", m_guid, m_pid);
        }

        internal static IEnumerable<FieldInfo> StaticFields<T>(params Type[] types)
        {
            return types.SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                .Where(f => f.FieldType == typeof(T));
        }

        public bool Equals(PropertyKey other)
        {
            return m_guid == other.m_guid && m_pid == other.m_pid;
        }

        public override bool Equals(object obj)
        {
            return obj is PropertyKey && Equals((PropertyKey)obj);
        }

        public override int GetHashCode()
        {
            return m_guid.GetHashCode() ^ m_pid;
        }

        public static bool operator ==(PropertyKey left, PropertyKey right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(PropertyKey left, PropertyKey right)
        {
            return !left.Equals(right);
        }
    }

    public class SensorGuid
    {
        public SensorGuid(Guid guid, string name)
        {
            Guid = guid;
            Name = name;
        }

        public Guid Guid { get; private set; }
        public string Name { get; private set; }
    }

    public class SensorPropertyKey
    {
        public SensorPropertyKey(SensorGuid sensorGuid, PropertyKey propertyKey, string name, VarEnum vartype)
        {
            SensorGuid = sensorGuid;
            PropertyKey = propertyKey;
            Name = name;
            Vartype = vartype;
        }

        public SensorGuid SensorGuid { get; private set; }
        public PropertyKey PropertyKey { get; private set; }
        public string Name { get; private set; }
        public VarEnum Vartype { get; private set; }
    }

    public static class SensorPropertyKeys
    {
        private static readonly SensorGuid SensorPropertyCommon = new SensorGuid(new Guid("7F8383EC-D3EC-495C-A8CF-B8BBE85C2920"), "SENSOR_PROPERTY_COMMON_GUID");

        public static readonly PropertyKey SENSOR_PROPERTY_TYPE = PropertyKey.Create(SensorPropertyCommon.Guid, 2);
        public static readonly PropertyKey SENSOR_PROPERTY_STATE = PropertyKey.Create(SensorPropertyCommon.Guid, 3);
        public static readonly PropertyKey SENSOR_PROPERTY_PERSISTENT_UNIQUE_ID = PropertyKey.Create(SensorPropertyCommon.Guid, 5);
        public static readonly PropertyKey SENSOR_PROPERTY_MANUFACTURER = PropertyKey.Create(SensorPropertyCommon.Guid, 6);
        public static readonly PropertyKey SENSOR_PROPERTY_MODEL = PropertyKey.Create(SensorPropertyCommon.Guid, 7);
        public static readonly PropertyKey SENSOR_PROPERTY_SERIAL_NUMBER = PropertyKey.Create(SensorPropertyCommon.Guid, 8);
        public static readonly PropertyKey SENSOR_PROPERTY_FRIENDLY_NAME = PropertyKey.Create(SensorPropertyCommon.Guid, 9);
        public static readonly PropertyKey SENSOR_PROPERTY_DESCRIPTION = PropertyKey.Create(SensorPropertyCommon.Guid, 10);
        public static readonly PropertyKey SENSOR_PROPERTY_CONNECTION_TYPE = PropertyKey.Create(SensorPropertyCommon.Guid, 11);
        public static readonly PropertyKey SENSOR_PROPERTY_MIN_REPORT_INTERVAL = PropertyKey.Create(SensorPropertyCommon.Guid, 12);
        public static readonly PropertyKey SENSOR_PROPERTY_CURRENT_REPORT_INTERVAL = PropertyKey.Create(SensorPropertyCommon.Guid, 13);
        public static readonly PropertyKey SENSOR_PROPERTY_CHANGE_SENSITIVITY = PropertyKey.Create(SensorPropertyCommon.Guid, 14);
        public static readonly PropertyKey SENSOR_PROPERTY_DEVICE_ID = PropertyKey.Create(SensorPropertyCommon.Guid, 15);
        public static readonly PropertyKey WPD_FUNCTIONAL_OBJECT_CATEGORY = PropertyKey.Create(new Guid("8F052D93-ABCA-4FC5-A5AC-B01DF4DBE598"), 2);

        public static readonly SensorPropertyKey SensorPropertyState = new SensorPropertyKey(
            SensorPropertyCommon, SENSOR_PROPERTY_STATE, nameof(SENSOR_PROPERTY_STATE), VarEnum.VT_UI4);
        public static readonly SensorPropertyKey SensorPropertyCurrentReportInterval = new SensorPropertyKey(
            SensorPropertyCommon, SENSOR_PROPERTY_CURRENT_REPORT_INTERVAL, nameof(SENSOR_PROPERTY_CURRENT_REPORT_INTERVAL), VarEnum.VT_UI4);
        public static readonly SensorPropertyKey SensorPropertyChangeSensitivity = new SensorPropertyKey(
            SensorPropertyCommon, SENSOR_PROPERTY_CHANGE_SENSITIVITY, nameof(SENSOR_PROPERTY_CHANGE_SENSITIVITY), VarEnum.VT_UNKNOWN);
    }

    /// <summary>
    /// Keys of the data fields the simulated sensors report.
    /// </summary>
    internal static class SensorDataTypes
    {
        private static readonly Guid Motion = new Guid("3F8A69A2-07C5-4E48-A965-CD797AAB56D5");
        private static readonly Guid Orientation = new Guid("1637D8A2-4248-4275-865D-558DE84AEDFD");

        public static readonly PropertyKey SENSOR_DATA_TYPE_ACCELERATION_X_G = PropertyKey.Create(Motion, 2);
        public static readonly PropertyKey SENSOR_DATA_TYPE_ACCELERATION_Y_G = PropertyKey.Create(Motion, 3);
        public static readonly PropertyKey SENSOR_DATA_TYPE_ACCELERATION_Z_G = PropertyKey.Create(Motion, 4);
        public static readonly PropertyKey SENSOR_DATA_TYPE_LIGHT_LEVEL_LUX = PropertyKey.Create(new Guid("E4C77CE2-DCB7-46E9-8439-4FEC548833A6"), 2);
        public static readonly PropertyKey SENSOR_DATA_TYPE_ROTATION_MATRIX = PropertyKey.Create(Orientation, 16);
        public static readonly PropertyKey SENSOR_DATA_TYPE_QUATERNION = PropertyKey.Create(Orientation, 17);
        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE1 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 7);
        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE2 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 8);
        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE3 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 9);
    }

    public static class SensorGuids
    {
        public static readonly Guid SENSOR_DATA_TYPE_CUSTOM_GUID = new Guid("B14C764F-07CF-41E8-9D82-EBE3D0776A6F");
        public static readonly SensorGuid SensorDataTypeCustomGuid = new SensorGuid(SENSOR_DATA_TYPE_CUSTOM_GUID, nameof(SENSOR_DATA_TYPE_CUSTOM_GUID));
    }

    public static class SensorTypes
    {
        public static readonly Guid SENSOR_TYPE_ACCELEROMETER_3D = new Guid("C2FB0F5F-E2D2-4C78-BCD0-352A9582819D");
        public static readonly Guid SENSOR_TYPE_AMBIENT_LIGHT = new Guid("97F115C8-599A-4153-8894-D2D12899918A");
        public static readonly Guid SENSOR_TYPE_GYROMETER_3D = new Guid("09485F5A-759E-42C2-BD4B-A349B75C8643");
        public static readonly Guid SENSOR_TYPE_ENVIRONMENTAL_HUMIDITY = new Guid("5C72BF67-BD7E-4257-990B-98A3BA3B400A");
        public static readonly Guid SENSOR_TYPE_COMPASS_3D = new Guid("76B5CE0D-17DD-414D-93A1-E127F40BDF6E");
        public static readonly Guid SENSOR_TYPE_ENVIRONMENTAL_ATMOSPHERIC_PRESSURE = new Guid("0E903829-FF8A-4A93-97DF-3DCBDE402288");
        public static readonly Guid SENSOR_TYPE_HUMAN_PRESENCE = new Guid("C138C12B-AD52-451C-9375-87F518FF10C6");
        public static readonly Guid SENSOR_TYPE_INCLINOMETER_3D = new Guid("B84919FB-EA85-4976-8444-6F6F5C6D31DB");
        public static readonly Guid SENSOR_TYPE_DEVICE_ORIENTATION = new Guid("CDB5D8F7-3CFD-41C8-8542-CCE622CF5D6E");
        public static readonly Guid SENSOR_TYPE_COMPASS_2D = new Guid("A415F6C5-CB50-49D0-8E62-A8270BD7A26C");
        public static readonly Guid SENSOR_TYPE_ENVIRONMENTAL_TEMPERATURE = new Guid("04FD0EC4-D5DA-45FA-95A9-5DB38EE19306");
        public static readonly Guid SENSOR_TYPE_CUSTOM = new Guid("E83AF229-8640-4D18-A213-E22675EBB2C3");

        // Named types: the ones the simulated sensors report.
        public static readonly SensorGuid SensorTypeAccelerometer3D = new SensorGuid(SENSOR_TYPE_ACCELEROMETER_3D, nameof(SENSOR_TYPE_ACCELEROMETER_3D));
        public static readonly SensorGuid SensorTypeAmbientLight = new SensorGuid(SENSOR_TYPE_AMBIENT_LIGHT, nameof(SENSOR_TYPE_AMBIENT_LIGHT));
        public static readonly SensorGuid SensorTypeDeviceOrientation = new SensorGuid(SENSOR_TYPE_DEVICE_ORIENTATION, nameof(SENSOR_TYPE_DEVICE_ORIENTATION));
        public static readonly SensorGuid SensorTypeCustom = new SensorGuid(SENSOR_TYPE_CUSTOM, nameof(SENSOR_TYPE_CUSTOM));
    }

    public static class SensorCategories
    {
        public static readonly SensorGuid SensorCategoryMotion = new SensorGuid(new Guid("CD09DAF1-3B2E-4C3D-B598-B5E5FF93FD46"), "SENSOR_CATEGORY_MOTION");
        public static readonly SensorGuid SensorCategoryLight = new SensorGuid(new Guid("17A665C0-9063-4216-B202-5C7A255E18CE"), "SENSOR_CATEGORY_LIGHT");
        public static readonly SensorGuid SensorCategoryOrientation = new SensorGuid(new Guid("9E6C04B6-96FE-4954-B726-68682A473F69"), "SENSOR_CATEGORY_ORIENTATION");
        public static readonly SensorGuid SensorCategoryBiometric = new SensorGuid(new Guid("CA19690F-A2C7-477D-A99E-99EC6E2B5648"), "SENSOR_CATEGORY_BIOMETRIC");
    }

    public enum SensorState
    {
        Ready = 0,
        NotAvailable = 1,
        NoData = 2,
        Initializing = 3,
        AccessDenied = 4,
        Error = 5
    }

    public enum SensorConnectionTypes
    {
        Integrated = 0,
        Attached = 1,
        External = 2
    }

    /// <summary>
    /// One value to write; the value may be an IPortableDeviceValues collection.
    /// </summary>
    public class DataFieldInfo
    {
        public DataFieldInfo(PropertyKey propertyKey, object value)
        {
            PropertyKey = propertyKey;
            Value = value;
        }

        public PropertyKey PropertyKey { get; private set; }
        public object Value { get; private set; }
    }
}
