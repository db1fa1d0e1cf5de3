using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SensorViewer.Common.Enums;
using Win10ActionProvider;
using PelteRex.CommonResources;
using SensorViewer.Common;
using SensorViewer.Common.PropertiesViewModels;
using SensorViewer.Common.Utils;
using WinRTActionProvider;
using WinRTActionProvider.Abstract;
using Windows.Devices.Enumeration;
using Windows.Devices.Sensors;
using Windows.Foundation;


namespace ActionManager.Win10ActionProvider.Sensors
{
    /// <summary>
    /// Wraps the platform activity sensor, keeping a checkbox list of activity types that mirrors
    /// the sensor's subscription list and turning readings into records.
    /// </summary>
    public class Win10ActivitySensor : WinRTSensor
    {
       ///<summary>
       /// Indicates a sensor type.This field is read-only.
       ///</summary> 
        private const SensorType SENSOR_TYPE = SensorType.Activity;

        ///<summary>
        /// Represents the physical activity sensor of the device.
        ///</summary>
        private  ActivitySensor _sensor;
        /// <summary>
        /// Event handler for when new sensor data is received.
        /// </summary>
        private NewSensorDataReceived _dataReceived;

       

        /// <summary>
        /// Holds one entry per ActivityType in enum order; SetProperty relies on index i matching
        /// enum value i.
        /// </summary>
        public List<ObservableActivityProperty> activityItems = new List<ObservableActivityProperty>();

        /// <summary>
        /// Shown when the sensor supports no activities, so the property never displays an empty
        /// string.
        /// </summary>
        private const string NONE = "None";

        /// <summary>
        /// Method that initializes a new instance of the Win10ActivitySensor class with default settings.
        /// </summary>
        /// <param name="timeout">Specifies the time to wait for the sensor</param>
        /// <param name="newSensorDataHandler">Delegate that will handle when new data arrives from the sensor.</param>
        /// <exception cref="WinRTApiException">
        /// Thrown when there are no sensors of this type connected.
        /// Thrown when the sensor
        /// doesn't exist or busy.
        /// </exception>
        public override async Task InitDefault(uint timeout, NewSensorDataReceived newSensorDataHandler)
        {
            _dataReceived = newSensorDataHandler;
            // Whatever GetSensorWithTimeout yields on a timed-out request is checked for null on
            // the next line.
            _sensor = await GetSensorWithTimeout(ActivitySensor.GetDefaultAsync(), timeout).ConfigureAwait(false);
            if (_sensor == null)
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            // Subscribes to every activity type and marks each as checked, so the list starts in
            // step with the sensor. Calling init twice would append a second set of entries.
            foreach (ActivityType type in Enum.GetValues(typeof(ActivityType)))
            {
                _sensor.SubscribedActivities.Add(type);
                ObservableActivityProperty prop = new ObservableActivityProperty(type.ToString(), true);
                activityItems.Add(prop);
            }
        }

        /// <summary>
        /// Method that initializes a new instance of the Win10ActivitySensor class with default devices info.
        /// </summary>
        /// <param name="timeout">Specifies the time to wait for the sensor info retrieval.</param>
        /// <param name="sensorDevice">xpecifies sensor device of this type that was retrieved.</param>
        /// <param name="newSensorDataHandler">newSensorDataHandler Delegate that will handle when new data arrives from the sensor.</param>
        /// <returns>a bool to specify the intialization is finished</returns>
        /// <exception cref="WinRTApiException">
        /// Thrown when there are no sensors of this type connected.
        /// Thrown when the sensor doesn't exist or busy.
        /// </exception>
        public override bool InitDefault(uint timeout, DeviceInformation sensorDevice, NewSensorDataReceived newSensorDataHandler)
        {
            _dataReceived = newSensorDataHandler;
            // Set before the lookup, so it stays true even when the lookup fails and an exception
            // is thrown.
            SupportMultipleInstance = true;
            try
            {
                // Blocks on the async lookup; any failure, including an AggregateException from
                // Result, is rethrown as SensorNotExists.
                _sensor = GetSensorWithTimeout(ActivitySensor.FromIdAsync(sensorDevice.Id), timeout).Result;
            }
            catch (Exception)
            {
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            }
            if (_sensor == null)
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            // Same subscription and list setup as the async overload, kept identical so both paths
            // give the same index order.
            foreach (ActivityType type in Enum.GetValues(typeof(ActivityType)))
            {
                _sensor.SubscribedActivities.Add(type);
                ObservableActivityProperty prop = new ObservableActivityProperty(type.ToString(), true);
                activityItems.Add(prop);
            }
            return true;
        }

        /// <summary>
        /// Base data fields are Activity then Confidence, matching the first two values added in
        /// GetSensorRecord.
        /// </summary>
        private readonly Metadata _metadata = new Metadata(SensorType.Activity.ToString(), "Activity", "Confidence");

        /// <summary>
        /// Represents the Win10 activity sensor type.
        /// </summary>
        public override SensorType SensorType
        {
            get { return SENSOR_TYPE; }
        }

        /// <summary>
        /// Method that gets all properties of the current sensor.
        /// </summary>
        /// <param name="api">Specifies the sensor data provider.</param>
        /// <param name="general">Contains identification info of this sensor.</param>
        /// <returns>all properties of the current sensor.</returns>
        public override IEnumerable<PropertyViewModel> GetAllProperties(WinRTSensorDataProvider api, GeneralSensor general)
        {
            if (_sensor == null)
                throw new NotSupportedException();
            // Read once outside the lambdas; an empty list shows NONE, otherwise one activity per
            // line.
            IReadOnlyList<ActivityType> supported = _sensor.SupportedActivities;
            var subscribe = _sensor.SubscribedActivities;
            var list = new List<PropertyViewModel>
			{
				GetSafelyReadOnlyProperty(ReadOnlySensorProperty.DeviceId, () => _sensor.DeviceId),
				GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MinimumReportInterval,
					() => _sensor.MinimumReportInterval.ToString(CultureInfo.InvariantCulture)),
				GetSafelyReadOnlyProperty(ReadOnlySensorProperty.PowerInMilliwatts,
					() => _sensor.PowerInMilliwatts.ToString(CultureInfo.InvariantCulture)),
				GetSafelyReadOnlyProperty(ReadOnlySensorProperty.SupportedActivities,
					() => supported.Count == 0 ? NONE : string.Join("\n", supported)),
                GetSafelyReadWriteProperty(ReadWriteSensorProperty.SubscribedActivities,
				() => this.activityItems, api, general)
			};

            // Base read-only properties are appended after the sensor-specific ones, so those
            // appear first.
            if (SensorReadOnlyProperties != null)
                list.AddRange(SensorReadOnlyProperties);
            return list;
        }

        /// <summary>
        /// Method that gets a read/write property value for the current sensor.
        /// </summary>
        /// <param name="property">Specifies read/write sensor property to get.</param>
        /// <exception cref="WinRTApiException">Thrown when the property doesn't exist.</exception>
        public override object GetProperty(ReadWriteSensorProperty property)
        {
            if (_sensor == null)
                throw new NotSupportedException();

            if (property == ReadWriteSensorProperty.SubscribedActivities)
                return this.activityItems;         
            throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED, PropertyNotExistsErrorMessage(property.ToString()));
        }

        /// <summary>
        /// Method that sets a read/write property value for the current sensor.
        /// </summary>
        /// <param name="property">Specifies read/write sensor property to set.</param>
        /// <param name="value">the value to set.</param>
        /// <exception cref="WinRTApiException">Thrown when the property doesn't exist or invalid value was specified.</exception>
        public override void SetProperty(ReadWriteSensorProperty property, object value)
        {
            if (_sensor == null)
                throw new NotSupportedException();

            try
            {
                if (property == ReadWriteSensorProperty.SubscribedActivities)
                {
                   
                    // Values are taken by position: entry i is treated as ActivityType i. A null
                    // or non-matching value throws inside the try and is reported as
                    // InvalidPropertyValue.
                    var array = (value as IEnumerable<ObservableActivityProperty>).Select(v => v.Value).ToArray();
                    // Clearing first then re-adding only the checked types makes the sensor's
                    // subscriptions match the incoming list exactly.
                    _sensor.SubscribedActivities.Clear();
                    for (int i = 0; i < array.Length; i++)
                    {
                        // Assigns only on change, so observers are notified only for entries that
                        // actually flipped.
                        if (this.activityItems[i].Value != array[i])
                            this.activityItems[i].Value = array[i];
                        // The cast assumes ActivityType values run 0,1,2,... in the same order as
                        // activityItems.
                        ActivityType activityType = (ActivityType)i;
                        if (array[i])
                        {
                            _sensor.SubscribedActivities.Add(activityType);
                        }
                    }

                 
                   
                }
                else
                {
                    throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value));
                }
            }
            catch (WinRTApiException)
            {
                // Rethrown unchanged so the specific failure reason is not replaced by the generic
                // wrapper below.
                throw;
            }
            catch (Exception e)
            {
                throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value), e);
            }
        }

        /// <summary>
        /// Requests the current reading for this sensor; the reading is delivered through the data handler.
        /// </summary>
        /// <param name="timeout">Specifies the time to wait for the sensor value.</param>
        /// <returns>Always null.</returns>
        protected override SensorRecord Poll(uint timeout)
        {
            // The reading arrives through the completion callback, not the return value, so
            // callers always get null.
            var asyncInfo = _sensor.GetCurrentReadingAsync();
            asyncInfo.Completed += delegate(IAsyncOperation<ActivitySensorReading> info, AsyncStatus status)
            {
                // Only a completed operation is read; the handler is read once and null-checked,
                // like ReadingChanged.
                var handler = _dataReceived;
                if (status != AsyncStatus.Completed || handler == null)
                    return;
                handler(GetSensorRecord(info.GetResults()), null, SensorEventType.Data);
            };
            return null;
        }

        /// <summary>
        /// Starts listening for events on this sensor.
        /// </summary>
        /// <returns>bool indicates whether start event or not</returns>
        public override bool StartEvent()
        {
            _sensor.ReadingChanged += ReadingChanged;
            return true;
        }

        /// <summary>
        /// Abort resources for the current sensor.
        /// </summary>
        protected override void Clear()
        {
            _sensor.ReadingChanged -= ReadingChanged;
        }

        /// <summary>
        /// Handles the reading changed event.
        /// </summary>
        private void ReadingChanged(object sender, ActivitySensorReadingChangedEventArgs e)
        {
            if (_dataReceived != null)
                _dataReceived(this.GetSensorRecord(e.Reading), null, SensorEventType.Data);
        }

        /// <summary>
        /// Converts the specified ActivitySensorReading to a SensorRecord.
        /// </summary>
        /// <param name="reading">the ActivitySensorReading to convert</param>
        /// <returns>converted sensor record</returns>
        private SensorRecord GetSensorRecord(ActivitySensorReading reading)
        {
            // A null reading still yields a record naming the sensor, with no data values or
            // timestamps.
            if (reading == null)
                return new SensorRecord { Sensor = new GeneralSensor(SensorType, SensorId) { Description = SensorType.Activity.ToString(), FriendlyName = SensorType.Activity.ToString() } };

            ActivityType type = reading.Activity;
            ActivitySensorReadingConfidence confidence = reading.Confidence;
            var record = new SensorRecord
            {
                DataString = new[] { type.ToString(), confidence.ToString() },
                Sensor = new GeneralSensor(SensorType, SensorId, PersistentUniqueId) { Description = SensorType.Activity.ToString() },
                TimeStamp = reading.Timestamp.LocalDateTime,
                SystemTimeStamp = SensorViewerCommonUtils.GetHighPrecisionLocalTime()
            };
            // fields and values are kept in step: the Nth field names the Nth value.
            var fields = new List<string>();
            var values = new List<string>();
            values.Add(reading.Activity.ToString());
            values.Add(reading.Confidence.ToString());
            fields.AddRange(_metadata.DataFields);
            if (this.SupportCustomProperties)
            {
                // Looked up by reflection because the property may not exist on every platform
                // version of the reading type.
                PropertyInfo perfCountInfo = reading.GetType().GetProperty("PerformanceCount", BindingFlags.Public | BindingFlags.Instance);
                if (perfCountInfo != null)
                {
                    // Added only when present and non-null, so fields and values stay the same
                    // length.
                    TimeSpan? perfCount = (TimeSpan?)perfCountInfo.GetValue(reading, null);

                    if (perfCount != null)
                    {
                        fields.Add("PerformanceCount");
                        values.Add(perfCount.Value.ToString());
                    }

                }
                PropertyInfo propertiesInfo = reading.GetType().GetProperty("Properties");
                if (propertiesInfo != null)
                {
                    // Each key is renamed via the table when known, e.g.
                    // "{C458F8A7-4AE8-4777-9607-2E9BDD65110A} 131" becomes
                    // CurrentActivityStateConfidence.
                    IReadOnlyDictionary<string, object> properties = (IReadOnlyDictionary<string, object>)propertiesInfo.GetValue(reading, null);


                    foreach (var pair in properties)
                    {
                        fields.Add(CustomeProperty.CustomValueDictionary.ContainsKey(pair.Key) ?CustomeProperty.CustomValueDictionary[pair.Key]:pair.Key);
                        // A null value here would throw.
                        values.Add(pair.Value.ToString());
                    }
                }

            }
            // Replaces the two-element DataString set above with the full value list.
            record.DataString = values.ToArray();
            // Units array has one null slot per field, giving the same length as DataFields.
            record.Metadata = new[] { new Metadata(this.SensorType.ToString()) { DataFields = fields.ToArray(), DataFieldUnits = new string[fields.Count] } };
            return record;
        }

       
    }
}
