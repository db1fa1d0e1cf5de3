using SensorViewer.Common.Configs;
using SensorViewer.Common.Enums;
using SensorViewer.Common.Interfaces;
using PelteRex.CommonResources;
using System;

namespace SensorViewer.Common.PropertiesViewModels
{
    /// <summary>
    /// Base class for read-write sensor properties
    /// </summary>
    public abstract class ReadWritePropertyViewModel : PropertyViewModel, ISerializable
    {
        private readonly ISensorsApi _sensorApi;
        private readonly GeneralSensor _generalSensor;

        /// <summary>
        /// Method that refreshes property's value
        /// </summary>
        public abstract void Refresh();

        /// <summary>
        /// Serializes object into config
        /// </summary>
        /// <returns></returns>
        public abstract Config Serialize();

        /// <summary>
        /// Deserializes object from config
        /// </summary>
        /// <param name="propertyConfig"></param>
        public abstract void Deserialize(Config propertyConfig);

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="property"></param>
        /// <param name="api"></param>
        /// <param name="sensor"></param>
        /// <param name="ex"></param>
        protected ReadWritePropertyViewModel(ReadWriteSensorProperty property, ISensorsApi api, GeneralSensor sensor, Exception ex = null)
            : base(property.ToString(),ex)
        {
            // The property type also supplies the displayed name, through ToString in the base
            // call.
            PropertyType = property;
            _sensorApi = api;
            _generalSensor = sensor;
        }

        /// <summary>
        /// Type of read-write property
        /// </summary>
        public ReadWriteSensorProperty PropertyType { get; private set; }

        /// <summary>
        /// Attempts to set current property
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected bool TrySetProperty(object value)
        {
            try
            {
                // A missing API or sensor is turned into a false result rather than an exception
                // reaching the caller.
                if (_sensorApi == null || _generalSensor == null)
                {
                    throw new Exception("Sensor api or general sensor is null");
                }
                // Every exception from the API is swallowed, so callers see only the returned
                // flag.
                _sensorApi.SetProperty(_generalSensor, PropertyType, value);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Attempts to get current property
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected bool TryGetProperty(out object value)
        {
            try
            {
                if (_sensorApi == null || _generalSensor == null)
                {
                    throw new Exception("Sensor api or general sensor is null");
                }
                value = _sensorApi.GetProperty(_generalSensor, PropertyType);
                // A null result from the API counts as failure, so callers never receive null on
                // success.
                return value != null;
            }
            catch (Exception)
            {
                // The out parameter is assigned on every path, as the language requires.
                value = null;
                return false;
            }
        }
    }
}
