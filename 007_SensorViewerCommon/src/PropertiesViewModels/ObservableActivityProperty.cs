using SensorViewer.Common.Configs;
using SensorViewer.Common.Interfaces;
using WpfResources.Utils;

namespace SensorViewer.Common.PropertiesViewModels
{
    /// <summary>
    /// View model for single activity
    /// </summary>
    public class ObservableActivityProperty : BaseViewModel, ISerializable
    {
        private bool _value;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="value"></param>
        public ObservableActivityProperty(string displayName, bool value)
        {
            // Assigning the field directly keeps construction from raising PropertyChanged.
            Name = displayName;
            _value = value;
        }

        /// <summary>
        /// Current value of activity
        /// </summary>
        public bool Value
        {
            get { return _value; }
            set
            {
                // Notifies on every assignment, even when the value is unchanged.
                _value = value;
                RaisePropertyChanged("Value");
            }
        }

        /// <summary>
        /// Activity's name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Serializes object into config
        /// </summary>
        /// <returns></returns>
        public Config Serialize()
        {
            return new SingleActivityConfig
            {
                Name = Name,
                Value = Value
            };
        }

        /// <summary>
        /// Deserializes object from config
        /// </summary>
        /// <param name="propertyConfig"></param>
        public void Deserialize(Config propertyConfig)
        {
            // A config of any other type, or null, is ignored and leaves this object untouched.
            var config = propertyConfig as SingleActivityConfig;
            if (config==null)
            {
                return;
            }
            // Name is taken from the config before the value check, so it updates even when the
            // value matches.
            Name = config.Name;
            // Skipping equal values avoids a redundant PropertyChanged.
            if (Value.Equals(config.Value))
            {
                return;
            }
            Value = config.Value;
        }
    }
}
