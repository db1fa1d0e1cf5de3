using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelteRex.CommonResources;
using PelteRex.CommonResources.PNRHelpers;
using SensorViewer.Common.Enums;
using SensorViewer.Common.PropertiesViewModels;
using Windows.Devices.Enumeration;
using Windows.Foundation;

namespace WinRTActionProvider.Abstract
{
    /// <summary>
    /// One sensor of the Windows Runtime sensor API, as the WinRT providers drive it.
    /// </summary>
    public abstract class WinRTSensor
    {
        public abstract SensorType SensorType { get; }

        public uint SensorId { get; set; }
        public Guid PersistentUniqueId { get; set; }
        public Guid SensorGUID { get; set; }
        public LUID SensorLUID { get; set; }
        public string FriendlyName { get; set; }

        /// <summary>
        /// Whether readings' PerformanceCount and vendor Properties are added to the records.
        /// </summary>
        public bool SupportCustomProperties { get; set; }

        /// <summary>
        /// Set when the sensor was opened from a specific device rather than as the default one.
        /// </summary>
        public bool SupportMultipleInstance { get; protected set; }

        /// <summary>
        /// The device's PnP properties, read by InitSensorReadOnlyPnpProperty.
        /// </summary>
        public List<PropertyViewModel> SensorReadOnlyProperties { get; private set; }

        public virtual bool IsPollingEnable
        {
            get { return true; }
        }

        /// <summary>
        /// Opens the default sensor of this type; throws WinRTApiException when there is none.
        /// </summary>
        public abstract Task InitDefault(uint timeout, NewSensorDataReceived newSensorDataHandler);

        /// <summary>
        /// Opens the sensor of the given device; false when this sensor cannot be opened from a device.
        /// </summary>
        public virtual bool InitDefault(uint timeout, DeviceInformation sensorDevice, NewSensorDataReceived newSensorDataHandler)
        {
            return false;
        }

        public abstract IEnumerable<PropertyViewModel> GetAllProperties(WinRTSensorDataProvider api, GeneralSensor generalSensor);
        public abstract object GetProperty(ReadWriteSensorProperty property);
        public abstract void SetProperty(ReadWriteSensorProperty property, object value);
        public abstract bool StartEvent();

        public virtual bool StopEvent()
        {
            Clear();
            return true;
        }

        protected abstract SensorRecord Poll(uint timeout);

        /// <summary>
        /// Stops the sensor's events.
        /// </summary>
        protected abstract void Clear();

        internal SensorRecord PollSensor(uint timeout)
        {
            return Poll(timeout);
        }

        /// <summary>
        /// Lists the device's PnP properties (SensorProperty.PnpPropertyDictionary names them; type and category
        /// GUIDs are shown by their names).
        /// </summary>
        public void InitSensorReadOnlyPnpProperty(DeviceInformation sensorDevice)
        {
            SensorReadOnlyProperties = sensorDevice.Properties
                .Where(property => property.Value != null && SensorProperty.PnpPropertyDictionary.ContainsKey(property.Key))
                .Select(property =>
                {
                    string value = property.Value.ToString();
                    string typeName;
                    if (SensorProperty.TypeCategoryDictionary.TryGetValue(value.Trim('{', '}').ToUpperInvariant(), out typeName))
                    {
                        value = typeName;
                    }
                    return (PropertyViewModel)new ReadOnlyPropertyViewModel(SensorProperty.PnpPropertyDictionary[property.Key], value);
                })
                .ToList();
        }

        protected PropertyViewModel GetSafelyReadOnlyProperty(ReadOnlySensorProperty property, Func<string> getValue)
        {
            try
            {
                return new ReadOnlyPropertyViewModel(property.ToString(), getValue());
            }
            catch (Exception ex)
            {
                return new ReadOnlyPropertyViewModel(property.ToString(), string.Empty, ex);
            }
        }

        protected PropertyViewModel GetSafelyReadWriteProperty(ReadWriteSensorProperty property, Func<object> getValue, WinRTSensorDataProvider api, GeneralSensor generalSensor)
        {
            try
            {
                return api.GetCorrespondingReadWriteProperty(property, getValue(), generalSensor);
            }
            catch (Exception ex)
            {
                return new ReadOnlyPropertyViewModel(property.ToString(), string.Empty, ex);
            }
        }

        /// <summary>
        /// Waits for the operation at most timeout milliseconds; TimeoutException after that.
        /// </summary>
        protected async Task<T> GetSensorWithTimeout<T>(IAsyncOperation<T> operation, uint timeout)
        {
            Task<T> task = operation.AsTask();
            if (await Task.WhenAny(task, Task.Delay((int)timeout)).ConfigureAwait(false) != task)
            {
                throw new TimeoutException(string.Format("{0} was not opened within {1} ms.", SensorType, timeout));
            }
            return await task.ConfigureAwait(false);
        }

        protected string SensorInitFailedError()
        {
            return string.Format("{0} sensor initialization failed.", SensorType);
        }

        protected string GetReadingNullError()
        {
            return string.Format("{0} sensor returned no reading.", SensorType);
        }

        protected string GetReadingEmptyError()
        {
            return string.Format("{0} sensor returned an empty reading.", SensorType);
        }

        protected string PropertyNotExistsErrorMessage(string property)
        {
            return string.Format("{0} sensor has no property {1}.", SensorType, property);
        }

        protected string PropertyNotExistsErrorMessage(ReadWriteSensorProperty property)
        {
            return PropertyNotExistsErrorMessage(property.ToString());
        }

        protected string InvalidPropertyValueErrorMessage(ReadWriteSensorProperty property, object value)
        {
            return string.Format("Invalid value '{0}' for property {1} of {2} sensor.", value, property, SensorType);
        }
    }
}
