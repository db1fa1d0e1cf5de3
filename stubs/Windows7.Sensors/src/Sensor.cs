// Stand-in for the Windows 7 sensor API interop library (Windows7.Sensors): Sensor, its data reports and
// SensorManager over a fixed set of simulated sensors whose readings are computed from the clock. A sensor raises
// DataUpdated every report interval while an event sink is set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Windows7.Sensors.Internal;
using Windows7.Sensors.Sensors.Orientation;

namespace Windows7.Sensors
{
    /// <summary>
    /// Imitates the Windows7.Sensors interop library with four simulated sensors (accelerometer,
    /// ambient light, device orientation and a custom heart-rate sensor), built once in a static
    /// array. Each Sensor keeps its properties in a locked dictionary and computes a reading by
    /// passing the UTC time of day, in seconds, to its own function, so values move smoothly with
    /// the clock. A device-orientation sensor wraps its reading in a DeviceOrientationReport, which
    /// reads float arrays back from the byte fields. SensorConnection runs a timer that raises
    /// DataUpdated at the current report interval while a sink is set, and setting ReportInterval
    /// retimes that timer.
    /// </summary>
    public static class SensorManager
    {
        private static readonly Sensor[] _sensors =
        {
            new Sensor(SensorTypes.SensorTypeAccelerometer3D, SensorCategories.SensorCategoryMotion, "0073000100010000", "Accelerometer",
                new Dictionary<PropertyKey, object>
                {
                    { SensorDataTypes.SENSOR_DATA_TYPE_ACCELERATION_X_G, 0.01 },
                    { SensorDataTypes.SENSOR_DATA_TYPE_ACCELERATION_Y_G, 0.01 },
                    { SensorDataTypes.SENSOR_DATA_TYPE_ACCELERATION_Z_G, 0.01 }
                },
                t => new Dictionary<PropertyKey, object>
                {
                    { SensorDataTypes.SENSOR_DATA_TYPE_ACCELERATION_X_G, 0.5 * Math.Sin(t) },
                    { SensorDataTypes.SENSOR_DATA_TYPE_ACCELERATION_Y_G, 0.5 * Math.Cos(t) },
                    { SensorDataTypes.SENSOR_DATA_TYPE_ACCELERATION_Z_G, -Math.Sqrt(0.75) }
                }),
            new Sensor(SensorTypes.SensorTypeAmbientLight, SensorCategories.SensorCategoryLight, "0041000100010000", "Ambient Light",
                new Dictionary<PropertyKey, object> { { SensorDataTypes.SENSOR_DATA_TYPE_LIGHT_LEVEL_LUX, 5f } },
                t => new Dictionary<PropertyKey, object> { { SensorDataTypes.SENSOR_DATA_TYPE_LIGHT_LEVEL_LUX, (float)(300 + 200 * Math.Sin(t / 10)) } }),
            new Sensor(SensorTypes.SensorTypeDeviceOrientation, SensorCategories.SensorCategoryOrientation, "008A000100010000", "Device Orientation", null,
                t =>
                {
                    // Turning about the z axis by t / 4 radians.
                    float cos = (float)Math.Cos(t / 4), sin = (float)Math.Sin(t / 4);
                    return new Dictionary<PropertyKey, object>
                    {
                        { SensorDataTypes.SENSOR_DATA_TYPE_QUATERNION, ToBytes(0, 0, (float)Math.Sin(t / 8), (float)Math.Cos(t / 8)) },
                        { SensorDataTypes.SENSOR_DATA_TYPE_ROTATION_MATRIX, ToBytes(cos, -sin, 0, sin, cos, 0, 0, 0, 1) }
                    };
                }),
            new Sensor(SensorTypes.SensorTypeCustom, SensorCategories.SensorCategoryBiometric, "0016000100010000", "Heart Rate Sensor", null,
                t => new Dictionary<PropertyKey, object>
                {
                    { SensorDataTypes.SENSOR_DATA_TYPE_CUSTOM_VALUE1, (uint)(70 + 10 * Math.Sin(t / 5)) },
                    { SensorDataTypes.SENSOR_DATA_TYPE_CUSTOM_VALUE2, (uint)(15 + 3 * Math.Sin(t / 7)) },
                    { SensorDataTypes.SENSOR_DATA_TYPE_CUSTOM_VALUE3, (uint)((long)t % 256) }
                })
        };

        /// <summary>
        /// Nothing in this stub raises this event, whereas the real manager raises it when a sensor
        /// connects.
        /// </summary>
        public static event Action<Sensor, SensorState> SensorEnter;

        public static Sensor[] GetAllSensors()
        {
            return (Sensor[])_sensors.Clone();
        }

        private static byte[] ToBytes(params float[] values)
        {
            var bytes = new byte[values.Length * sizeof(float)];
            Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            return bytes;
        }
    }

    public class Sensor : IDisposable
    {
        private const int E_ELEMENT_NOT_FOUND = unchecked((int)0x80070490);

        private readonly SensorConnection _iSensor;
        private readonly SensorGuid _type;
        private readonly Dictionary<PropertyKey, object> _properties;
        private readonly Func<double, Dictionary<PropertyKey, object>> _readData;
        private readonly List<SensorGuid> _guids = new List<SensorGuid>();

        internal Sensor(SensorGuid type, SensorGuid category, string luid, string name,
            Dictionary<PropertyKey, object> sensitivity, Func<double, Dictionary<PropertyKey, object>> readData)
        {
            _iSensor = new SensorConnection(this);
            _type = type;
            _readData = readData;
            _properties = new Dictionary<PropertyKey, object>
            {
                { SensorPropertyKeys.SENSOR_PROPERTY_TYPE, type.Guid },
                { SensorPropertyKeys.SENSOR_PROPERTY_STATE, (uint)SensorState.Ready },
                { SensorPropertyKeys.SENSOR_PROPERTY_PERSISTENT_UNIQUE_ID, new Guid("00000000-0000-0000-" + luid.Substring(0, 4) + "-" + luid.Substring(4)) },
                { SensorPropertyKeys.SENSOR_PROPERTY_MANUFACTURER, "Simulated Sensors" },
                { SensorPropertyKeys.SENSOR_PROPERTY_MODEL, name },
                { SensorPropertyKeys.SENSOR_PROPERTY_SERIAL_NUMBER, "LUID:" + luid },
                { SensorPropertyKeys.SENSOR_PROPERTY_FRIENDLY_NAME, name },
                { SensorPropertyKeys.SENSOR_PROPERTY_DESCRIPTION, "Simulated " + name },
                { SensorPropertyKeys.SENSOR_PROPERTY_CONNECTION_TYPE, (uint)SensorConnectionTypes.Integrated },
                { SensorPropertyKeys.SENSOR_PROPERTY_MIN_REPORT_INTERVAL, 10u },
                { SensorPropertyKeys.SENSOR_PROPERTY_CURRENT_REPORT_INTERVAL, 100u },
                { SensorPropertyKeys.SENSOR_PROPERTY_DEVICE_ID, @"\\?\SIMULATED#SENSOR#" + luid },
                { SensorPropertyKeys.WPD_FUNCTIONAL_OBJECT_CATEGORY, category.Guid }
            };
            if (sensitivity != null)
            {
                _properties.Add(SensorPropertyKeys.SENSOR_PROPERTY_CHANGE_SENSITIVITY, new PortableDeviceValues(sensitivity));
            }
        }

        public event Action<Sensor, SensorDataReport> DataUpdated;
        /// <summary>
        /// EventReceived, StateChanged and SensorLeave are never raised in this stub; the real
        /// sensor raises them on sensor events, on state changes and when it disconnects.
        /// </summary>
        public event Action<Sensor, Guid, SensorDataReport> EventReceived;
        public event Action<Sensor, SensorState> StateChanged;
        public event Action<Sensor, Guid> SensorLeave;

        public Guid TypeID => _type.Guid;
        public SensorState State => (SensorState)(uint)GetProperty(SensorPropertyKeys.SENSOR_PROPERTY_STATE);
        public string FriendlyName => (string)GetProperty(SensorPropertyKeys.SENSOR_PROPERTY_FRIENDLY_NAME);
        public string SensorSerialNumber => (string)GetProperty(SensorPropertyKeys.SENSOR_PROPERTY_SERIAL_NUMBER);
        public string SensorManufacturer => (string)GetProperty(SensorPropertyKeys.SENSOR_PROPERTY_MANUFACTURER);
        public string SensorModel => (string)GetProperty(SensorPropertyKeys.SENSOR_PROPERTY_MODEL);

        public uint ReportInterval
        {
            get { return (uint)GetProperty(SensorPropertyKeys.SENSOR_PROPERTY_CURRENT_REPORT_INTERVAL); }
            set
            {
                lock (_properties)
                {
                    _properties[SensorPropertyKeys.SENSOR_PROPERTY_CURRENT_REPORT_INTERVAL] = value;
                }
                _iSensor.ChangeInterval(value);
            }
        }

        public IEnumerable<SensorPropertyKey> PropertyKeys
        {
            get
            {
                return GetAllPropertiesAsIDictionary().Select(property =>
                {
                    PROPVARIANT prop = PROPVARIANT.FromObject(property.Value);
                    VarEnum varType = prop.VarType;
                    prop.Clear();
                    return new SensorPropertyKey(_type, property.Key, property.Key.ToFriendlyString(this), varType);
                }).ToList();
            }
        }

        /// <summary>
        /// The names of the GUIDs a sensor reports (types, categories, data types); Guids is empty until it is called.
        /// </summary>
        public IEnumerable<SensorGuid> Guids => _guids;

        public void InitializeGuidMap(Sensor sensor)
        {
            lock (sensor._guids)
            {
                if (sensor._guids.Count == 0)
                {
                    sensor._guids.AddRange(PropertyKey.StaticFields<SensorGuid>(typeof(SensorTypes), typeof(SensorCategories), typeof(SensorGuids))
                        .Select(f => (SensorGuid)f.GetValue(null)));
                }
            }
        }

        /// <summary>
        /// Throws a COMException (element not found) for a property the sensor lacks. A collection value comes as a
        /// fresh IPortableDeviceValues copy.
        /// </summary>
        public object GetProperty(PropertyKey propertyKey)
        {
            object value;
            lock (_properties)
            {
                if (!_properties.TryGetValue(propertyKey, out value))
                {
                    throw new COMException("Element not found.", E_ELEMENT_NOT_FOUND);
                }
            }
            var values = value as PortableDeviceValues;
            return values != null ? new PortableDeviceValues(values.Values).GetTransparentProxy() : value;
        }

        public void GetPropertyAsPropVariant(PropertyKey propertyKey, out PROPVARIANT value)
        {
            value = PROPVARIANT.FromObject(GetProperty(propertyKey));
        }

        /// <summary>
        /// A property the sensor lacks reads as VT_ERROR.
        /// </summary>
        public SensorPropertyValues GetProperties(PropertyKey[] propertyKeys)
        {
            return new SensorPropertyValues(propertyKeys.Select(key =>
            {
                object value;
                lock (_properties)
                {
                    if (!_properties.TryGetValue(key, out value))
                    {
                        return new KeyValuePair<PropertyKey, PROPVARIANT>(key, PROPVARIANT.FromError(E_ELEMENT_NOT_FOUND));
                    }
                }
                return new KeyValuePair<PropertyKey, PROPVARIANT>(key, PROPVARIANT.FromObject(GetProperty(key)));
            }).ToList());
        }

        public IDictionary<PropertyKey, object> GetAllPropertiesAsIDictionary()
        {
            lock (_properties)
            {
                return _properties.Keys.ToList().ToDictionary(key => key, GetProperty);
            }
        }

        public void SetPropertiesAsIDictionary(DataFieldInfo[] dataFieldInfos)
        {
            foreach (DataFieldInfo info in dataFieldInfos)
            {
                if (info.PropertyKey == SensorPropertyKeys.SENSOR_PROPERTY_CURRENT_REPORT_INTERVAL)
                {
                    ReportInterval = Convert.ToUInt32(info.Value);
                    continue;
                }
                var values = System.Runtime.Remoting.RemotingServices.GetRealProxy(info.Value) as PortableDeviceValues;
                lock (_properties)
                {
                    _properties[info.PropertyKey] = values != null ? new PortableDeviceValues(values.Values) : info.Value;
                }
            }
        }

        public IEnumerable<PropertyKey> GetSupportedDataFields()
        {
            return _readData(0).Keys;
        }

        public SensorDataReport GetDataReport()
        {
            DateTime now = DateTime.UtcNow;
            Dictionary<PropertyKey, object> values = _readData(now.TimeOfDay.TotalSeconds);
            return TypeID == SensorTypes.SENSOR_TYPE_DEVICE_ORIENTATION ? new DeviceOrientationReport(now, values) : new SensorDataReport(now, values);
        }

        public void Dispose()
        {
            _iSensor.SetEventSink(null);
        }

        internal void RaiseDataUpdated()
        {
            DataUpdated?.Invoke(this, GetDataReport());
        }
    }

    /// <summary>
    /// The link to the simulated device: while a sink is set, it raises the sink's DataUpdated every report interval.
    /// </summary>
    internal sealed class SensorConnection
    {
        private readonly Sensor _sensor;
        private Timer _timer;

        internal SensorConnection(Sensor sensor)
        {
            _sensor = sensor;
        }

        public void SetEventSink(Sensor sink)
        {
            lock (this)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
                if (sink != null)
                {
                    uint interval = _sensor.ReportInterval;
                    _timer = new Timer(_ => sink.RaiseDataUpdated(), null, interval, interval);
                }
            }
        }

        internal void ChangeInterval(uint interval)
        {
            lock (this)
            {
                _timer?.Change(interval, interval);
            }
        }
    }

    public class SensorPropertyValues
    {
        private readonly List<KeyValuePair<PropertyKey, PROPVARIANT>> _values;

        internal SensorPropertyValues(List<KeyValuePair<PropertyKey, PROPVARIANT>> values)
        {
            _values = values;
        }

        public KeyValuePair<PropertyKey, PROPVARIANT> GetAt(uint index)
        {
            return _values[(int)index];
        }
    }

    public class SensorDataReport
    {
        private readonly Dictionary<PropertyKey, object> _values;

        internal SensorDataReport(DateTime timestamp, Dictionary<PropertyKey, object> values)
        {
            Timestamp = timestamp;
            _values = values;
        }

        /// <summary>
        /// When the reading was taken, in UTC.
        /// </summary>
        public DateTime Timestamp { get; private set; }

        public IDictionary<PropertyKey, object> GetDataFieldsAsIDictionary()
        {
            return new Dictionary<PropertyKey, object>(_values);
        }
    }
}

namespace Windows7.Sensors.Sensors.Orientation
{
    public class DeviceOrientationReport : SensorDataReport
    {
        internal DeviceOrientationReport(DateTime timestamp, Dictionary<PropertyKey, object> values) : base(timestamp, values)
        {
        }

        public IReadOnlyList<float> QuaternionAsArray => ToFloats(SensorDataTypes.SENSOR_DATA_TYPE_QUATERNION);
        public IReadOnlyList<float> RotationMatrixAsArray => ToFloats(SensorDataTypes.SENSOR_DATA_TYPE_ROTATION_MATRIX);

        private float[] ToFloats(PropertyKey field)
        {
            var bytes = (byte[])GetDataFieldsAsIDictionary()[field];
            var values = new float[bytes.Length / sizeof(float)];
            Buffer.BlockCopy(bytes, 0, values, 0, bytes.Length);
            return values;
        }
    }
}
