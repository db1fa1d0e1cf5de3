using SensorViewer.Common.Configs;
using SensorViewer.Common.Interfaces;
using WpfResources.Utils;

namespace SensorViewer.Common.PropertiesViewModels
{
    /// <summary>
    /// View model for single sensitivity changed
    /// </summary>
    public class ObservableSensitivityProperty : BaseViewModel, ISerializable
    {
        private double _value;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="value"></param>
        public ObservableSensitivityProperty(string displayName, double value)
        {
            // Set directly so construction raises no PropertyChanged.
            Name = displayName;
            _value = value;
        }

        /// <summary>
        /// Current value of sensitivity
        /// </summary>
        public double Value
        {
            get { return _value; }
            set
            {
                // Notifies on every assignment, including equal values.
                _value = value;
                RaisePropertyChanged("Value");
            }
        }

        /// <summary>
        /// Sensitivity's name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Serializes object into config
        /// </summary>
        /// <returns></returns>
        public Config Serialize()
        {
            return new SingleSensitivityConfig
            {
                Name=Name,
                Value=Value
            };
        }

        /// <summary>
        /// Deserializes object from config
        /// </summary>
        /// <param name="propertyConfig"></param>
        public void Deserialize(Config propertyConfig)
        {
            // Other config types or null are ignored without changing anything.
            var config = propertyConfig as SingleSensitivityConfig;
            if (config == null)
            {
                return;
            }
            // Name is always taken from the config, even when the value below matches.
            Name = config.Name;
            // Exact double equality; only a bit-identical value skips the update and its
            // notification.
            if (Value.Equals(config.Value))
            {
                return;
            }
            Value = config.Value;
        }
    }
}
