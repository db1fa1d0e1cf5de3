using System;

namespace SensorViewer.Common.SensorValue
{
    /// <summary>
    /// Common sensor value helper
    /// </summary>
    public abstract class SensorValue<T> : Interfaces.ISensorValue<T>
        where T : class
    {
        /// <summary>
        /// Set once in the constructor and never replaced, so Value and FriendlyString always
        /// describe the same object.
        /// </summary>
        private readonly T _value;

        /// <summary>
        /// Converts underlying value into string
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected abstract string ConvertToFriendlyString(T value);

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="value"></param>
        internal SensorValue(T value)
        {
            // A null value is stored as given; whether FriendlyString copes with it depends on the
            // subclass's conversion.
            _value = value;
        }

        /// <summary>
        /// Underlying value status
        /// </summary>
        public Enums.SensorFieldValueStatus FieldValueStatus 
            => Enums.SensorFieldValueStatus.Success;

        /// <summary>
        /// Exception occxured during reading sensor's value
        /// </summary>
        public Exception FieldReadException
            => null;

        /// <summary>
        /// Underlying values
        /// </summary>
        public T Value => _value;

        /// <summary>
        /// Converted value
        /// </summary>
        public string FriendlyString => ConvertToFriendlyString(_value);

        /// <summary>
        /// Converted to string value
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // ToString delegates to FriendlyString, so anything that formats this object shows the
            // converted text rather than the raw value.
            return FriendlyString;
        }
    }
}
