/*
 * Wraps one sensor from the Windows 7 sensor API, reads all its properties into a cache of display
 * values keyed by data field, and derives a GeneralSensor summary from a few identity properties.
 * UpdateAllSensorProperties clears the cache and passes each property through
 * ConvertSensorProperty. That method chooses a primitive, byte-vector, error or nested-collection
 * value from the property's variant type, and ReadPerDataFieldProperties unpacks the nested
 * IPortableDeviceValues sets. The state, connection type, sensor type and category fields are then
 * rewritten into readable forms, and six identity fields feed CreateGeneralSensor. Writes go the
 * other way: SetSensitivity patches nested values through SetProperty and rereads them, while
 * ReportInterval and SetSensorState replace single cached entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using PelteRex.CommonResources;
using PelteRex.CommonResources.PNRHelpers;
using PortableDeviceApiLib;
using SensorViewer.Common;
using SensorViewer.Common.Interfaces;
using SensorViewer.Common.SensorValue;
using Windows7.Sensors;
using Windows7.Sensors.Internal;
using VariantEnum = System.Runtime.InteropServices.VarEnum;
using KeyValMap = System.Collections.Generic.IDictionary<Win7SensorApi.Win7SensorDataField, object>;

namespace Win7SensorApi
{
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complexity will be decreased later")]
    internal class InternalSensorWrapper
    {
        /// <summary>
        /// Maps each SensorType member that has a case in InitializeWellKnowTypes to its sensor
        /// type Guid. GetSensorTypeByGuid reads it in reverse, from value to key.
        /// </summary>
        private static readonly Dictionary<SensorType, Guid> _wellKnownSensorTypes;
        /// <summary>
        /// Cache of converted values keyed by data field. ConvertSensorProperty returns an entry
        /// found here without asking the device again, so any code that wants a fresh read or a
        /// replacement removes the entry first.
        /// </summary>
        private readonly IDictionary<Win7SensorDataField, global::SensorViewer.Common.Interfaces.ISensorValue<object>> _sensorFields;
        /// <summary>
        /// Set by UpdateAllSensorProperties, either through CreateGeneralSensor or, when no
        /// identity property was found, as a bare GeneralSensor of the detected type.
        /// </summary>
        private GeneralSensor _generalSensor;

        /// <summary>
        /// The dictionary has to exist before InitializeWellKnowTypes adds to it. The static
        /// constructor runs once, before the first instance is created or any static member is
        /// used.
        /// </summary>
        static InternalSensorWrapper()
        {
            _wellKnownSensorTypes = new Dictionary<SensorType, Guid>();
            InitializeWellKnowTypes();
        }

        /// <summary>
        /// The cache dictionary must be created before UpdateAllSensorProperties, which fills it
        /// from the device and sets GeneralSensor, so both are populated when the constructor
        /// returns.
        /// </summary>
        public InternalSensorWrapper(Sensor win7ApiSensor)
        {
            this.SensorLock = new object();
            this.Win7ApiSensor = win7ApiSensor;
            this._sensorFields = new Dictionary<Win7SensorDataField, global::SensorViewer.Common.Interfaces.ISensorValue<object>>();
            this.UpdateAllSensorProperties();
        }

        [SuppressMessage("Microsoft.Naming", "CA1720", MessageId = "object", Justification = "This is a lock for working with sensor properties, reflects its purpose.")]
        public object SensorLock { get; private set; }

        public Sensor Win7ApiSensor { get; private set; }
        public GeneralSensor GeneralSensor => this._generalSensor;
        /// <summary>
        /// Hands out the live cache rather than a copy, so callers see later updates and can also
        /// change it.
        /// </summary>
        public IDictionary<Win7SensorDataField, global::SensorViewer.Common.Interfaces.ISensorValue<object>> SensorFields => this._sensorFields;

        /// <summary>
        /// Both accessors go to the device and then copy the value into the cached
        /// current-report-interval field, so SensorFields shows the last value read or written.
        /// </summary>
        public uint ReportInterval
        {
            get
            {
                uint value = this.Win7ApiSensor.ReportInterval;
                this.UpdatePrimitiveField(SensorPropertyKeys.SensorPropertyCurrentReportInterval, value);
                return value;
            }

            set
            {
                this.Win7ApiSensor.ReportInterval = value;
                this.UpdatePrimitiveField(SensorPropertyKeys.SensorPropertyCurrentReportInterval, value);
            }
        }

        /// <summary>
        /// Only the cached state field changes and nothing is sent to the device. The PelteRex
        /// SensorState is stored as given, replacing the entry under that key.
        /// </summary>
        internal void SetSensorState(PelteRex.CommonResources.SensorState sensorState)
        {
            SensorPropertyKey sensorStatePropKey = SensorPropertyKeys.SensorPropertyState;
            this.UpdatePrimitiveField(sensorStatePropKey, sensorState);
        }

        /// <summary>
        /// Turns one raw property into a cached display value. The property is read again as a
        /// PROPVARIANT only to learn its variant type. Outside the VT_UNKNOWN case, the value that
        /// gets wrapped comes from propertyValue.
        /// </summary>
        private global::SensorViewer.Common.Interfaces.ISensorValue<object> ConvertSensorProperty(Win7SensorDataField win7SensorDataField, PropertyKey propertyKey, object propertyValue)
        {
            Sensor sensor = this.Win7ApiSensor;

            global::SensorViewer.Common.Interfaces.ISensorValue<object> sensorValue;
            // A cached entry returns at once, so a second call for the same field does not reach
            // the device. GetUpdatedSensitivity removes the entry beforehand to force a reread.
            if (this._sensorFields.TryGetValue(win7SensorDataField, out sensorValue))
            {
                return sensorValue;
            }

            PROPVARIANT prop = new PROPVARIANT();
            bool isPropVariantFilled = false;

            try
            {
                sensor.GetPropertyAsPropVariant(propertyKey, out prop);
                isPropVariantFilled = true;

                if (prop.VarType == VariantEnum.VT_UNKNOWN)
                {
                    // COM - inner structure, additional properties are provided
                    var nestedProperties = prop.Value as IPortableDeviceValues;

                    if (nestedProperties != null)
                    {
                        // A nested set with zero entries makes ReadPerDataFieldProperties return
                        // null, and that null is cached and returned as the field's value.
                        // ReadPerDataFieldProperties also releases the COM object it is given.
                        sensorValue = ReadPerDataFieldProperties(sensor, win7SensorDataField, nestedProperties);
                    }
                    else
                    {
                        sensorValue = new SensorErrorValue(new NotSupportedException(String.Format("Cannot parse the value field {0}", win7SensorDataField)));
                    }
                }
                else if (prop.VarType == VariantEnum.VT_EMPTY)
                {
                    // no GET_VALUES API, additional properties are already stored as a SUB-PARAMETER
                    var nestedProperties = propertyValue as IPortableDeviceValues;

                    if (nestedProperties != null)
                    {
                        // Here the nested set is the propertyValue passed in by the caller, so it
                        // is the caller's object that ReadPerDataFieldProperties releases.
                        sensorValue = ReadPerDataFieldProperties(sensor, win7SensorDataField, nestedProperties);
                    }
                    else
                    {
                        sensorValue = new SensorErrorValue(new NotSupportedException(String.Format("Cannot parse the value field {0}", win7SensorDataField)));
                    }
                }
                else if (prop.VarType == (VariantEnum.VT_VECTOR | VariantEnum.VT_UI1))
                {
                    // A VT_VECTOR | VT_UI1 variant is a byte array. The value wrapped is the
                    // caller's propertyValue, not the variant's contents.
                    sensorValue = new SensorVectorValue(propertyValue);
                }
                else
                {
                    // We don't have any complex struct/value, therefore simple value
                    sensorValue = new SensorPrimitiveValue(propertyValue);
                }

                // Every path that gets here is cached, including the SensorErrorValue built for an
                // unreadable nested field. An exception skips this line, so that field stays
                // uncached and a later call tries it again.
                this._sensorFields.Add(win7SensorDataField, sensorValue);
                return sensorValue;
            }
            catch (Exception error)
            {
                // Any failure, including one from GetPropertyAsPropVariant itself, comes back as a
                // SensorErrorValue. UpdateAllSensorProperties skips such values.
                return new SensorErrorValue(error);
            }
            finally
            {
                // The flag is set only after GetPropertyAsPropVariant returns, so a variant that
                // was never filled is not cleared.
                if (isPropVariantFilled)
                {
                    // Memory leak prevention
                    prop.Clear();
                }
            }
        }

        /// <summary>
        /// Forces a fresh read of the change-sensitivity property. The cached entry is dropped, the
        /// raw value fetched, and ConvertSensorProperty rebuilds the value and caches it again.
        /// </summary>
        public global::SensorViewer.Common.Interfaces.ISensorValue<object> GetUpdatedSensitivity()
        {
            SensorPropertyKey sensitivityPropKey = SensorPropertyKeys.SensorPropertyChangeSensitivity;
            Win7SensorDataField tempDataField = new Win7SensorDataField(SensorPropertyKeys.SENSOR_PROPERTY_CHANGE_SENSITIVITY, SensorPropertyKeys.SensorPropertyChangeSensitivity.Name);
            // Without this removal, ConvertSensorProperty would find the old entry and return it
            // unchanged.
            this._sensorFields.Remove(tempDataField);

            object rawValue = this.Win7ApiSensor.GetProperty(sensitivityPropKey.PropertyKey);

            return this.ConvertSensorProperty(tempDataField, sensitivityPropKey.PropertyKey, rawValue);
        }

        [SuppressMessage("Microsoft.Naming", "CA1720", MessageId = "object", Justification = "We need this type for Win7SensorBackend.SetDeviceProperty")]
        public void SetSensitivity(IDictionary<Win7SensorDataField, object> valuesMap)
        {
            // SetProperty writes the matching entries of valuesMap into the device's nested
            // sensitivity set. The reread that follows refreshes the cache; its return value is
            // not needed here.
            this.SetProperty(SensorPropertyKeys.SENSOR_PROPERTY_CHANGE_SENSITIVITY, valuesMap);
            this.GetUpdatedSensitivity();
        }

        /// <summary>
        /// Rebuilds the field cache and GeneralSensor from all device properties. Each property is
        /// converted and error values are skipped. Four fields are each rewritten once into
        /// readable forms, and six identity values are collected for CreateGeneralSensor.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Will be reorganized a bit later")]
        public void UpdateAllSensorProperties()
        {
            // Clearing first makes every field go through a fresh device read in
            // ConvertSensorProperty instead of returning an entry left from a previous call.
            this._sensorFields.Clear();
            IDictionary<PropertyKey, object> sensorProperties = this.Win7ApiSensor.GetAllPropertiesAsIDictionary();

            string luidStr = null;
            string description = null;
            string friendlyName = null;
            string devicePath = null;
            Guid sensorUniqueId = default(Guid);
            string minReportInterval = null;
            // Counts down from 5 as identity values are found. Six keys are checked below, so a
            // sensor that reports all of them ends at -1. After the loop, any value other than 5
            // means at least one identity field was matched.
            int sensorProperties2Find = 5;
            // GetSensorTypeByGuid gives SensorType.Unknown for a type Guid that is not in the
            // static table.
            SensorType sensorType = GetSensorTypeByGuid(this.Win7ApiSensor.TypeID);

            // Each flag stops its field from being tested again once it has been rewritten, so
            // only the first matching entry is transformed.
            bool isState = false;
            bool isConnection = false;
            bool isCategory = false;
            bool isType = false;

            foreach (KeyValuePair<PropertyKey, object> propertyKeyValue in sensorProperties)
            {
                Win7SensorDataField win7SensorDataField = new Win7SensorDataField(propertyKeyValue.Key, propertyKeyValue.Key.ToFriendlyString(this.Win7ApiSensor));

                global::SensorViewer.Common.Interfaces.ISensorValue<object> sensorValue = this.ConvertSensorProperty(win7SensorDataField, propertyKeyValue.Key, propertyKeyValue.Value);

                // Error values take no part in the rewriting or the identity search below. Whether
                // they stay in the cache depends on where ConvertSensorProperty produced them.
                if (sensorValue is SensorErrorValue)
                {
                    continue;
                }

                // When the counter reaches zero, CreateGeneralSensor runs with the values gathered
                // so far, before the current entry is examined.
                if (sensorProperties2Find == 0)
                {
                    if (this._generalSensor != null)
                    {
                        continue;
                    }

                    this.CreateGeneralSensor(sensorType, luidStr, description, friendlyName, devicePath, sensorUniqueId, minReportInterval);
                }

                if (!isState)
                {
                    // The state arrives as a number or a string. For example, "1" parses to 1, and
                    // if 1 is a defined Windows7.Sensors.SensorState member it is mapped through
                    // ConvertSensorState. Values that do not parse, or are not defined members,
                    // are stored unchanged.
                    isState = this.SensorValueUpdate<object>(
                        SensorPropertyKeys.SENSOR_PROPERTY_STATE,
                        win7SensorDataField,
                        sensorValue,
                        value =>
                        {
                            if (value == null)
                            {
                                return null;
                            }

                            int intValue;
                            return Int32.TryParse(value.ToString(), out intValue)
                                ? (Enum.IsDefined(typeof(Windows7.Sensors.SensorState), intValue) ? Win7SensorApiUtils.ConvertSensorState((Windows7.Sensors.SensorState)intValue) : value)
                                : value;
                        });
                }

                if (!isConnection)
                {
                    // Same pattern for the connection type: a number that is a defined
                    // SensorConnectionTypes member becomes that enum value, and anything else
                    // stays as read.
                    isConnection = this.SensorValueUpdate<object>(
                        SensorPropertyKeys.SENSOR_PROPERTY_CONNECTION_TYPE,
                        win7SensorDataField,
                        sensorValue,
                        value =>
                        {
                            if (value == null)
                            {
                                return null;
                            }

                            int intValue;
                            return Int32.TryParse(value.ToString(), out intValue)
                                ? (Enum.IsDefined(typeof(SensorConnectionTypes), intValue) ? (SensorConnectionTypes)intValue : value)
                                : value;
                        });
                }

                if (!isType)
                {
                    // With T as string, CheckForSensorValue supplies the value's FriendlyString. A
                    // Guid string found in SensorValuesStorage.SensorTypes is replaced by that
                    // entry's Name; otherwise the string is kept.
                    isType = this.SensorValueUpdate<string>(
                        SensorPropertyKeys.SENSOR_PROPERTY_TYPE,
                        win7SensorDataField,
                        sensorValue,
                        s =>
                        {
                            Guid typeGuid;

                            if (s == null)
                            {
                                return null;
                            }

                            if (Win7SensorApiUtils.TryGetGuidFromString(s, out typeGuid))
                            {
                                SensorGuid sensorType2 = SensorValuesStorage.SensorTypes.FirstOrDefault(sg => sg.Guid == typeGuid);
                                if (sensorType2 != null)
                                {
                                    return sensorType2.Name;
                                }
                            }

                            return s;
                        });
                }

                if (!isCategory)
                {
                    // Same lookup as for the type field, but against
                    // SensorValuesStorage.SensorCategories.
                    isCategory = this.SensorValueUpdate<string>(
                        SensorPropertyKeys.WPD_FUNCTIONAL_OBJECT_CATEGORY,
                        win7SensorDataField,
                        sensorValue,
                        s =>
                        {
                            Guid typeGuid;

                            if (s == null)
                            {
                                return null;
                            }

                            if (Win7SensorApiUtils.TryGetGuidFromString(s, out typeGuid))
                            {
                                SensorGuid sensorCategory = SensorValuesStorage.SensorCategories.FirstOrDefault(sg => sg.Guid == typeGuid);
                                if (sensorCategory != null)
                                {
                                    return sensorCategory.Name;
                                }
                            }

                            return s;
                        });
                }

                // At most one identity value is taken per entry, and the null or default tests
                // stop a later entry from overwriting a variable already filled. The serial number
                // string is kept as luidStr, which CreateGeneralSensor parses into a LUID. A
                // matched key whose value is null still decrements the counter.
                if (luidStr == null && this.CheckForSensorValue(SensorPropertyKeys.SENSOR_PROPERTY_SERIAL_NUMBER, win7SensorDataField, sensorValue, out luidStr))
                {
                    sensorProperties2Find--;
                }
                else if (sensorUniqueId == default(Guid) && this.CheckForSensorValue(SensorPropertyKeys.SENSOR_PROPERTY_PERSISTENT_UNIQUE_ID, win7SensorDataField, sensorValue, out sensorUniqueId))
                {
                    sensorProperties2Find--;
                }
                else if (description == null && this.CheckForSensorValue(SensorPropertyKeys.SENSOR_PROPERTY_DESCRIPTION, win7SensorDataField, sensorValue, out description))
                {
                    sensorProperties2Find--;
                }
                else if (friendlyName == null && this.CheckForSensorValue(SensorPropertyKeys.SENSOR_PROPERTY_FRIENDLY_NAME, win7SensorDataField, sensorValue, out friendlyName))
                {
                    sensorProperties2Find--;
                }
                else if (devicePath == null && this.CheckForSensorValue(SensorPropertyKeys.SENSOR_PROPERTY_DEVICE_ID, win7SensorDataField, sensorValue, out devicePath))
                {
                    sensorProperties2Find--;
                }
                else if (minReportInterval == null && this.CheckForSensorValue(SensorPropertyKeys.SENSOR_PROPERTY_MIN_REPORT_INTERVAL, win7SensorDataField, sensorValue, out minReportInterval))
                {
                    sensorProperties2Find--;
                }

                // The instance made when the counter hit zero is dropped here, so the
                // GeneralSensor that remains is the one built after the loop from the final
                // values.
                this._generalSensor = null;
            }

            // For example, a sensor that reports only a description and a friendly name leaves the
            // counter at 3, so CreateGeneralSensor fills those in. A counter still at 5 means
            // nothing was found, and a bare GeneralSensor of the detected type is used.
            if (sensorProperties2Find != 5)
            {
                this.CreateGeneralSensor(sensorType, luidStr, description, friendlyName, devicePath, sensorUniqueId, minReportInterval);
                return;
            }

            this._generalSensor = new GeneralSensor(sensorType);
        }

        /// <summary>
        /// Rewrites one cached field when dataField matches expectedPropertyKey. The value from
        /// CheckForSensorValue goes through updateAction, and the result replaces the entry as a
        /// SensorPrimitiveValue. Returns false and changes nothing when the key differs or the
        /// value is not primitive.
        /// </summary>
        private bool SensorValueUpdate<T>(PropertyKey expectedPropertyKey, Win7SensorDataField dataField, global::SensorViewer.Common.Interfaces.ISensorValue<object> propValue, Func<T, object> updateAction)
        {
            T sensorValue;
            if (!this.CheckForSensorValue(expectedPropertyKey, dataField, propValue, out sensorValue))
            {
                return false;
            }

            object updatedValue = updateAction.Invoke(sensorValue);

            // Remove followed by Add replaces the entry. Add alone would throw, because
            // ConvertSensorProperty has already cached this primitive field.
            this._sensorFields.Remove(dataField);
            this._sensorFields.Add(dataField, new SensorPrimitiveValue(updatedValue));
            return true;
        }

        /// <summary>
        /// Matches on the property key's Guid and pid. A match returns true even when the stored
        /// value is null, leaving foundValue at default(T). For T = string the primitive's
        /// FriendlyString is used; any other T takes the raw Value cast to T, which throws
        /// InvalidCastException when the boxed type differs.
        /// </summary>
        private bool CheckForSensorValue<T>(PropertyKey expectedPropertyKey, Win7SensorDataField dataField, global::SensorViewer.Common.Interfaces.ISensorValue<object> propValue, out T foundValue)
        {
            foundValue = default(T);

            if (dataField.DataFieldGuid == expectedPropertyKey.m_guid && dataField.DataFieldId == expectedPropertyKey.m_pid)
            {
                // A matching key whose value was converted as a vector, a collection or an error
                // does not count as found.
                var primitiveValue = propValue as SensorPrimitiveValue;
                if (primitiveValue == null)
                {
                    return false;
                }

                if (primitiveValue.Value == null)
                {
                    return true;
                }

                object value = typeof(T) == typeof(String) ? primitiveValue.FriendlyString : primitiveValue.Value;

                foundValue = (T)value;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Fills the static Guid table. The early return stops a second call from adding keys
        /// again, which Dictionary.Add would reject as duplicates.
        /// </summary>
        private static void InitializeWellKnowTypes()
        {
            if (_wellKnownSensorTypes.Count > 0)
            {
                return;
            }

            // Enum members with no case, such as SensorType.Unknown, reach the default branch and
            // are skipped, so they never appear in the table.
            foreach (SensorType type in Enum.GetValues(typeof(SensorType)).Cast<SensorType>())
            {
                Guid assocType;

                switch (type)
                {
                    case SensorType.Accelerometer:
                        assocType = SensorTypes.SENSOR_TYPE_ACCELEROMETER_3D;
                        break;
                    case SensorType.AmbientLight:
                        assocType = SensorTypes.SENSOR_TYPE_AMBIENT_LIGHT;
                        break;
                    case SensorType.Gyro:
                        assocType = SensorTypes.SENSOR_TYPE_GYROMETER_3D;
                        break;
                    case SensorType.Humidity:
                        assocType = SensorTypes.SENSOR_TYPE_ENVIRONMENTAL_HUMIDITY;
                        break;
                    case SensorType.Compass:
                        assocType = SensorTypes.SENSOR_TYPE_COMPASS_3D;
                        break;
                    case SensorType.Barometer:
                        assocType = SensorTypes.SENSOR_TYPE_ENVIRONMENTAL_ATMOSPHERIC_PRESSURE;
                        break;
                    case SensorType.Proximity:
                        assocType = SensorTypes.SENSOR_TYPE_HUMAN_PRESENCE;
                        break;
                    case SensorType.Inclinometer:
                        assocType = SensorTypes.SENSOR_TYPE_INCLINOMETER_3D;
                        break;
                    case SensorType.DeviceOrientation:
                        assocType = SensorTypes.SENSOR_TYPE_DEVICE_ORIENTATION;
                        break;
                    case SensorType.Compass2D:
                        assocType = SensorTypes.SENSOR_TYPE_COMPASS_2D;
                        break;
                    case SensorType.Temperature:
                        assocType = SensorTypes.SENSOR_TYPE_ENVIRONMENTAL_TEMPERATURE;
                        break;
                    case SensorType.SimpleOrientation:
                        assocType = SensorValuesStorage.SENSOR_TYPE_AGGREGATED_SIMPLE_DEVICE_ORIENTATION.Guid;
                        break;
                    case SensorType.Activity:
                        assocType = SensorValuesStorage.SENSOR_TYPE_ACTIVITY.Guid;
                        break;
                    case SensorType.Pedometer:
                        assocType = SensorValuesStorage.SENSOR_TYPE_PEDOMETER.Guid;
                        break;
                    case SensorType.Gravity:
                        assocType = SensorValuesStorage.SENSOR_TYPE_GRAVITY.Guid;
                        break;
                    case SensorType.LinearAccelerometer:
                        assocType = SensorValuesStorage.SENSOR_TYPE_LINEAR_ACCELEROMETER.Guid;
                        break;
                    case SensorType.RelativeOrientation:
                        assocType = SensorValuesStorage.SENSOR_TYPE_RELATIVE_ORIENTATION.Guid;
                        break;
                    case SensorType.GeomagneticOrientation:
                        assocType = SensorValuesStorage.SENSOR_TYPE_GEOMAGNETIC_ORIENTATION.Guid;
                        break;
                    case SensorType.Magnometer:
                        assocType = SensorValuesStorage.SENSOR_TYPE_MAGNETOMETER.Guid;
                        break;
                    case SensorType.Custom:
                        assocType = SensorTypes.SENSOR_TYPE_CUSTOM;
                        break;
                    default:
                        continue;
                }

                _wellKnownSensorTypes.Add(type, assocType);
            }
        }

        /// <summary>
        /// Reverse lookup by value. FirstOrDefault returns a default pair when nothing matches, and
        /// its Value is Guid.Empty, so that case becomes SensorType.Unknown rather than the enum's
        /// default member.
        /// </summary>
        private static SensorType GetSensorTypeByGuid(Guid guid)
        {
            KeyValuePair<SensorType, Guid> kvPair = _wellKnownSensorTypes.FirstOrDefault(el => el.Value.Equals(guid));

            return kvPair.Value.Equals(Guid.Empty) ? SensorType.Unknown : kvPair.Key;
        }

        /// <summary>
        /// Builds or updates GeneralSensor from the collected identity values. With a LUID string
        /// that parses, a new instance is created, using the device path when there is one and
        /// UInt32.MaxValue otherwise. Without one, an existing instance is reused and its
        /// properties overwritten, or a bare one is created.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void CreateGeneralSensor(SensorType sensorType, string luidStr, string description, string friendlyName, string devicePath, Guid sensorUniqueId, string minReportInterval)
        {
            string friendlyName2;

            if (luidStr != null)
            {
                try
                {
                    LUID luid = new LUID(luidStr);

                    this._generalSensor = devicePath != null
                        ? new GeneralSensor(sensorType, luid, devicePath)
                        : new GeneralSensor(sensorType, luid, UInt32.MaxValue);
                }
                catch (Exception)
                {
                    // A LUID string that fails to parse is only traced. _generalSensor is left as
                    // it was, and the fallback below supplies an instance if it is null.
                    Trace.WriteLine(String.Format("Failed to parse luid=\"{0}\" for sensor {1}.", luidStr, friendlyName));
                }
            }

            if (this._generalSensor == null)
            {
                this._generalSensor = new GeneralSensor(sensorType);
            }

            this._generalSensor.Description = description;
            // Known types are named after their enum member, so an Accelerometer becomes
            // "Accelerometer Sensor". Only Custom and Unknown sensors keep the device's friendly
            // name: "Widget" becomes "Widget Sensor", while "Light Sensor" is left as is.
            friendlyName2 = sensorType.ToString() == "Custom" || sensorType.ToString() == "Unknown" ? friendlyName : sensorType.ToString();

            if (!friendlyName2.Contains(" Sensor"))
            {
                this._generalSensor.FriendlyName = friendlyName2 + " Sensor";
            }
            else
            {
                this._generalSensor.FriendlyName = friendlyName2;
            }

            // An all-zero Guid means no unique id was collected, so the instance keeps whatever
            // SensorGuid its constructor gave it.
            if (sensorUniqueId != default(Guid))
            {
                this._generalSensor.SensorGuid = sensorUniqueId;
            }

            // The device id and minimum report interval are assigned even when null, which clears
            // earlier values on a reused instance.
            this._generalSensor.DeviceId = devicePath;
            this._generalSensor.MinReportInterval = minReportInterval;
        }

        /// <summary>
        /// Unpacks a nested IPortableDeviceValues set into a SensorComplexValuesCollection keyed by
        /// per-entry data fields. The method takes ownership of portableDeviceValue and releases it
        /// before returning, so callers must not use it afterwards. Returns null for an empty set,
        /// and a SensorErrorValue when the set itself cannot be read.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "We are using switch with several options in here")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static global::SensorViewer.Common.Interfaces.ISensorValue<object> ReadPerDataFieldProperties(Sensor sensor, Win7SensorDataField sourceDataField, IPortableDeviceValues portableDeviceValue)
        {
            PROPVARIANT prop = new PROPVARIANT();
            tag_inner_PROPVARIANT nestedPropRow = new tag_inner_PROPVARIANT();
            IntPtr propVariantPtrInner = IntPtr.Zero;

            uint valuesCount = 0;
            uint currentValue = 0;
            var resultComplex = new Dictionary<global::SensorViewer.Common.Interfaces.ISensorDataField, global::SensorViewer.Common.Interfaces.ISensorValue<object>>();

            try
            {
                portableDeviceValue.GetCount(ref valuesCount);

                // valuesCount is unsigned, so this branch is taken only for an empty set; the
                // finally block still releases the COM object.
                if (valuesCount <= 0)
                {
                    return null;
                }

                while (currentValue < valuesCount)
                {
                    // Reset on each pass so the catch block can tell whether this entry's key was
                    // resolved before the failure.
                    global::SensorViewer.Common.Interfaces.ISensorDataField complexKey = null;

                    try
                    {
                        // The variant and buffer from the previous entry are released when the
                        // next entry starts, and the last entry's in the finally block. The error
                        // path below releases them too when an entry throws.
                        if (currentValue > 0)
                        {
                            prop.Clear();
                            Marshal.FreeHGlobal(propVariantPtrInner);
                            propVariantPtrInner = IntPtr.Zero;
                        }

                        // The index advances inside the GetAt call below, before the entry is
                        // processed, so the continue in the default case and any exception still
                        // move on to the next entry instead of repeating this one.
                        var key = new _tagpropertykey();

                        // Current PropertyKey's value
                        portableDeviceValue.GetAt(currentValue++, ref key, ref nestedPropRow);

                        string friendlyKeyName;
                        PropertyKey pkGuid;

                        // Friendly names are looked up in order: the shared SensorValuesStorage
                        // key list, the sensor's supported data fields, then the sensor's own
                        // PropertyKeys. If all three fail, the name is the Guid followed by the
                        // pid in hex, so pid 10 shows as ", A" after the Guid.
                        SensorPropertyKey sensorFriendlyKey = SensorValuesStorage.SensorKeys.FirstOrDefault(
                            spk => spk.PropertyKey.m_guid == key.fmtid && spk.PropertyKey.m_pid == key.pid);

                        if (sensorFriendlyKey == null)
                        {
                            pkGuid = sensor.GetSupportedDataFields().FirstOrDefault(
                                pk => pk.m_guid == key.fmtid && pk.m_pid == key.pid);

                            friendlyKeyName = String.Format("{0}, {1:X}", key.fmtid, key.pid);

                            if (pkGuid != default(PropertyKey))
                            {
                                friendlyKeyName = pkGuid.ToFriendlyString(sensor);
                            }
                            else
                            {
                                SensorPropertyKey sensorInnerFriendlyKey = sensor.PropertyKeys.FirstOrDefault(
                                    spk => spk.PropertyKey.m_guid == key.fmtid && spk.PropertyKey.m_pid == key.pid);

                                if (sensorInnerFriendlyKey != null)
                                {
                                    pkGuid = sensorInnerFriendlyKey.PropertyKey;
                                    friendlyKeyName = sensorInnerFriendlyKey.Name;
                                }
                            }
                        }
                        else
                        {
                            friendlyKeyName = sensorFriendlyKey.Name;
                            pkGuid = sensorFriendlyKey.PropertyKey;
                        }

                        // If property key is not found, it's most probably custom key
                        complexKey = pkGuid != default(PropertyKey)
                            ? new Win7SensorDataField(pkGuid, friendlyKeyName)
                            : new Win7SensorDataField(key.fmtid, (int)key.pid, friendlyKeyName);

                        // The inner variant is copied into unmanaged memory and read back as a
                        // PROPVARIANT so its VarType and Value accessors can be used. The buffer
                        // stays allocated until the next entry, the catch block or the finally
                        // block frees it.
                        propVariantPtrInner = Marshal.AllocHGlobal(Marshal.SizeOf(nestedPropRow));
                        Marshal.StructureToPtr(nestedPropRow, propVariantPtrInner, false);
                        prop = (PROPVARIANT)Marshal.PtrToStructure(propVariantPtrInner, typeof(PROPVARIANT));

                        object value;

                        // Only these scalar variant types become values. Other types give a
                        // SensorErrorValue for the key, or just a trace line if the key already
                        // has a value, and the entry is skipped.
                        switch (prop.VarType)
                        {
                            case VariantEnum.VT_I4:
                            case VariantEnum.VT_R4:
                            case VariantEnum.VT_R8:
                            case VariantEnum.VT_BOOL:
                            case VariantEnum.VT_UI2:
                            case VariantEnum.VT_UI4:
                            case VariantEnum.VT_LPWSTR:
                                value = prop.Value;
                                break;

                            default:
                                string message = String.Format("Unknown field type \"{2}\" when reading field {0} in source {1}", sourceDataField, currentValue, prop.VarType);

                                if (resultComplex.ContainsKey(complexKey))
                                {
                                    Trace.WriteLine(message);
                                }
                                else
                                {
                                    resultComplex.Add(complexKey, new SensorErrorValue(new NotSupportedException(message)));
                                }

                                continue;
                        }

                        global::SensorViewer.Common.Interfaces.ISensorValue<object> sensorValue;

                        // Repeated keys collect into a list. For entries A=1, A=2, A=3 the value
                        // goes from primitive 1 to an enumerable [1, 2] to [1, 2, 3]. The list is
                        // changed in place, so only the first promotion replaces the dictionary
                        // entry.
                        if (resultComplex.TryGetValue(complexKey, out sensorValue))
                        {
                            var existingArray = sensorValue as SensorPrimitiveEnumerableValue;

                            if (existingArray != null)
                            {
                                existingArray.ValuesList.Add(value);
                            }
                            else
                            {
                                var existingPrimitive = sensorValue as SensorPrimitiveValue;

                                if (existingPrimitive != null)
                                {
                                    object oldValue = existingPrimitive.Value;
                                    sensorValue = new SensorPrimitiveEnumerableValue(new List<object> { oldValue, value });
                                }
                                else
                                {
                                    // An error recorded earlier for this key is replaced by the
                                    // new value.
                                    sensorValue = new SensorPrimitiveValue(value);
                                }

                                resultComplex.Remove(complexKey);
                                resultComplex.Add(complexKey, sensorValue);
                            }
                        }
                        else
                        {
                            resultComplex.Add(complexKey, new SensorPrimitiveValue(value));
                        }
                    }
                    catch (Exception error)
                    {
                        // Zeroing the pointer after freeing it keeps the next pass and the finally
                        // block from freeing the same buffer again.
                        prop.Clear();
                        Marshal.FreeHGlobal(propVariantPtrInner);
                        propVariantPtrInner = IntPtr.Zero;

                        // An error after the key was resolved is stored as that key's value,
                        // unless the key already holds one. Otherwise it is only traced, and the
                        // loop goes on with the next entry.
                        if (complexKey != null)
                        {
                            string message = String.Format("Unknown field type \"{2}\" when reading field {0} in source {1}", sourceDataField, currentValue, complexKey);

                            if (resultComplex.ContainsKey(complexKey))
                            {
                                Trace.WriteLine(String.Format("Error when reading additional value for field {0} in source {1}. Error message is {2}", sourceDataField, complexKey, error.Message));
                                Trace.WriteLine(message);
                            }
                            else
                            {
                                resultComplex.Add(complexKey, new SensorErrorValue(error));
                            }
                        }
                        else
                        {
                            Trace.WriteLine(String.Format("Error when reading additional value for field {0} in source {1}. Error message is {2}", "unknown", complexKey, error.Message));
                        }
                    }
                }

                // Reached after every entry has been visited, whether or not each one succeeded;
                // failures of single entries are stored inside the collection.
                return new SensorComplexValuesCollection(resultComplex);
            }
            catch (Exception unknownError)
            {
                // Failures outside the per-entry handling, such as GetCount throwing, turn the
                // whole field into a SensorErrorValue.
                Trace.WriteLine(String.Format("Unknown error when reading field {0} in source {1}:{2}", sourceDataField, currentValue, unknownError.Message));
                return new SensorErrorValue(unknownError);
            }
            finally
            {
                // The last entry's variant and buffer are released here.
                if (propVariantPtrInner != IntPtr.Zero)
                {
                    prop.Clear();
                    Marshal.FreeHGlobal(propVariantPtrInner);
                }
                // The IsComObject test keeps ReleaseComObject from throwing on a managed
                // implementation of the interface.
                if (portableDeviceValue != null && Marshal.IsComObject(portableDeviceValue))
                {
                    Marshal.ReleaseComObject(portableDeviceValue);
                }
            }
        }

        /// <summary>
        /// Writes values into a nested IPortableDeviceValues property. The current set is read from
        /// the device, and each entry whose Guid and pid appear in valuesMap is converted to the
        /// entry's existing variant type and set again. The whole set is then sent with
        /// SetPropertiesAsIDictionary; entries missing from valuesMap keep their current values.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Will be removed later")]
        private void SetProperty(PropertyKey propertykey, KeyValMap valuesMap)
        {
            Sensor internalSensor = this.Win7ApiSensor;
            PROPVARIANT prop = new PROPVARIANT();
            IPortableDeviceValues properties = null;
            tag_inner_PROPVARIANT nestedPropRow = new tag_inner_PROPVARIANT();
            IntPtr propVariantPtrInner = IntPtr.Zero;
            IntPtr propVariantPtr = IntPtr.Zero;

            try
            {
                uint valuesCount = 0;

                object propValue = internalSensor.GetProperty(propertykey);
                var sensorProperties = propValue as IPortableDeviceValues;

                // A property that is not a nested value set is left untouched, and nothing is
                // written.
                if (sensorProperties == null)
                {
                    return;
                }

                // Held in a separate variable so the finally block can release the COM object even
                // if a later step throws.
                properties = sensorProperties;
                sensorProperties.GetCount(ref valuesCount);

                uint newValuesCount = valuesCount;

                for (var i = 0; i < newValuesCount; i++)
                {
                    var propKey = new _tagpropertykey();

                    // Current PropertyKey's value
                    sensorProperties.GetAt((uint)i, ref propKey, ref nestedPropRow);

                    propVariantPtrInner = Marshal.AllocHGlobal(Marshal.SizeOf(nestedPropRow));
                    Marshal.StructureToPtr(nestedPropRow, propVariantPtrInner, false);
                    prop = (PROPVARIANT)Marshal.PtrToStructure(propVariantPtrInner, typeof(PROPVARIANT));

                    // FirstOrDefault returns a default pair with a null Key when no map entry
                    // matches, which is how an entry to leave alone is detected.
                    KeyValuePair<Win7SensorDataField, object> propValueToSet = valuesMap.FirstOrDefault(
                        keyVal => keyVal.Key.DataFieldGuid == propKey.fmtid && keyVal.Key.DataFieldId == (int)propKey.pid);

                    if (propValueToSet.Key == null)
                    {
                        // Unmatched entries are not set again. Their buffer is freed and zeroed so
                        // the finally block does not free it a second time.
                        Marshal.FreeHGlobal(propVariantPtrInner);
                        propVariantPtrInner = IntPtr.Zero;
                        continue;
                    }

                    // The new value is coerced to the type the device already uses for this entry:
                    // a double 2.0 for a VT_UI4 entry becomes 2u. Convert throws for values out of
                    // range, such as -1 for VT_UI4, and the exception leaves the method after the
                    // finally cleanup. Other variant types are written back with their existing
                    // value.
                    switch (prop.VarType)
                    {
                        case VariantEnum.VT_I4:
                            int propIntValue = Convert.ToInt32(propValueToSet.Value);
                            prop.SetValue(propIntValue);
                            break;
                        case VariantEnum.VT_R4:
                            float propFloatValue = Convert.ToSingle(propValueToSet.Value);
                            prop.SetValue(propFloatValue);
                            break;
                        case VariantEnum.VT_R8:
                            double propDoubleValue = Convert.ToDouble(propValueToSet.Value);
                            prop.SetValue(propDoubleValue);
                            break;
                        case VariantEnum.VT_UI4:
                            uint propUintValue = Convert.ToUInt32(propValueToSet.Value);
                            prop.SetValue(propUintValue);
                            break;
                    }

                    // The edited PROPVARIANT goes back into the interop tag_inner_PROPVARIANT
                    // layout through a second buffer, because SetValue takes that type.
                    IPortableDeviceValues pdvValues = sensorProperties;
                    _tagpropertykey tag = propKey;
                    propVariantPtr = Marshal.AllocHGlobal(Marshal.SizeOf(prop));
                    Marshal.StructureToPtr(prop, propVariantPtr, false);
                    tag_inner_PROPVARIANT tagProp = (tag_inner_PROPVARIANT)Marshal.PtrToStructure(propVariantPtr, typeof(tag_inner_PROPVARIANT));
                    pdvValues.SetValue(ref tag, ref tagProp);

                    // Per-entry cleanup: both buffers are freed and zeroed, so the finally block
                    // handles only what an exception left behind.
                    prop.Clear();
                    Marshal.FreeHGlobal(propVariantPtr);
                    propVariantPtr = IntPtr.Zero;

                    Marshal.FreeHGlobal(propVariantPtrInner);
                    propVariantPtrInner = IntPtr.Zero;
                }

                // The edited set is sent back as a single DataFieldInfo under the original
                // property key.
                var dataFieldInfos = new[]
                {
                    new DataFieldInfo(propertykey, sensorProperties)
                };

                internalSensor.SetPropertiesAsIDictionary(dataFieldInfos);
            }
            finally
            {
                // Clearing un-finished operations
                prop.Clear();

                if (propVariantPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(propVariantPtr);
                }

                if (propVariantPtrInner != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(propVariantPtrInner);
                }

                // ReleaseComObject is called only for COM objects because it throws for managed
                // ones.
                if (properties != null && Marshal.IsComObject(properties))
                {
                    Marshal.ReleaseComObject(properties);
                }
            }
        }

        /// <summary>
        /// Replaces or inserts one cached field. Remove does nothing when the key is absent, so Add
        /// never meets a duplicate.
        /// </summary>
        private void UpdatePrimitiveField(SensorPropertyKey sensorPropertyKey, object value)
        {
            var dataField = new Win7SensorDataField(sensorPropertyKey.PropertyKey, sensorPropertyKey.Name);
            this._sensorFields.Remove(dataField);
            this._sensorFields.Add(dataField, new SensorPrimitiveValue(value));
        }
    }
}
