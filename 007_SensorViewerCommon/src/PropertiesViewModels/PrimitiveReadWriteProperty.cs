/*
 * Holds one typed sensor property value and keeps it in step with the sensor through the base
 * class's TrySetProperty and TryGetProperty. Setting Value writes to the sensor first and keeps
 * the new value only if that write succeeded. Refresh reads the value back from the sensor, and
 * Serialize and Deserialize carry it through a PrimitivePropertyConfig<T>.
 */
using SensorViewer.Common.Configs;
using SensorViewer.Common.Enums;
using SensorViewer.Common.Interfaces;
using PelteRex.CommonResources;
using System;
using System.Threading;
using System.Globalization;

namespace SensorViewer.Common.PropertiesViewModels
{
    /// <summary>
    /// Base class for primitive generic type viewmodels
    /// </summary>
    public abstract class PrimitiveReadWriteProperty<T> : ReadWritePropertyViewModel
    {
        private T _value;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="property"></param>
        /// <param name="value"></param>
        /// <param name="api"></param>
        /// <param name="sensor"></param>
        /// <param name="ex"></param>
        protected PrimitiveReadWriteProperty(ReadWriteSensorProperty property, T value, ISensorsApi api, GeneralSensor sensor, Exception ex = null)
            : base(property, api, sensor, ex)
        {
            _value = value;
        }

        /// <summary>
        /// Current property's value
        /// </summary>
        public virtual T Value
        {
            get { return _value; }
            set
            {
                // A failed write keeps the old value. Both change notifications still fire, so a
                // bound view re-reads and shows the value actually held.
                if (TrySetProperty(value))
                {
                    _value = value;
                }
                RaisePropertyChanged("Value");
                RaisePropertyChanged("ValueAsString");
            }
        }
        
        /// <summary>
        /// Current property's value in string representation
        /// </summary>
        public override string ValueAsString
        {
            get
            {
                // Numbers are formatted under the invariant culture, so 0.5 prints as "0.5" and
                // not "0,5". The thread's own culture is restored before returning, and a null
                // string value shows as UNKNOWN.
                var oldCulture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                var friendlyString = _value != null ? Value.ToString() : "UNKNOWN";
                Thread.CurrentThread.CurrentCulture = oldCulture;
                return friendlyString;
            }
        }

        /// <summary>
        /// Serializes object into config
        /// </summary>
        /// <returns></returns>
        public override Config Serialize()
        {
            return new PrimitivePropertyConfig<T>
            {
                PropertyType = PropertyType,
                Value = Value,
            };
        }

        /// <summary>
        /// Deserializes object from config
        /// </summary>
        /// <param name="config"></param>
        public override void Deserialize(Config config)
        {
            var myConfig = config as PrimitivePropertyConfig<T>;
            if (myConfig == null)
            {
                return;
            }
            // An equal value returns early, so loading a config that already matches the current
            // value sends no write to the sensor.
            if (Value.Equals(myConfig.Value))
            {
                return;
            }
            Value = myConfig.Value;
        }

        /// <summary>
        /// Refreshes value
        /// </summary>
        public override void Refresh()
        {
            object value;
            if (!TryGetProperty(out value))
            {
                return;
            }
            // The field is assigned directly instead of through the setter, so a value just read
            // from the sensor is not written back to it. The cast needs the API to return exactly
            // T, for example a boxed uint for a uint property.
            _value = (T)value;
            RaisePropertyChanged("Value");
            RaisePropertyChanged("ValueAsString");
        }
    }
}
