using System;

namespace SensorViewer.Common.PropertiesViewModels
{
    /// <summary>
    /// Represents read only sensor property
    /// </summary>
    public class ReadOnlyPropertyViewModel : PropertyViewModel
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <param name="ex"></param>
        public ReadOnlyPropertyViewModel(string name, string value, Exception ex = null)
            : base(name,ex)
        {
            // value must not be null, or Trim throws; the helper passes an empty string when there
            // is no reading.
            Value = value.Trim();
        }

        /// <summary>
        /// Property's value
        /// </summary>
        public string Value { get; private set; }
        /// <summary>
        /// Friendly representation of property
        /// </summary>
        public override string ValueAsString => Value;
    }
}
