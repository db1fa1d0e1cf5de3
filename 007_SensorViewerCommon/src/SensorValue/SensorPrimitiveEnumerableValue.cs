/*
 * Holds a list of values and renders them as one comma-separated string, with each element
 * formatted by its own ToString.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SensorViewer.Common.SensorValue
{
    public sealed class SensorPrimitiveEnumerableValue : SensorValue<IEnumerable<object>>
    {
        private const char Separator = ',';
        private string _convertedString;
        private readonly List<object> _valuesList;

        /// <summary>
        /// The list is kept by reference, so later changes the caller makes to it show through
        /// ValuesList.
        /// </summary>
        public SensorPrimitiveEnumerableValue(List<object> valuesList) : base(valuesList) {
            _valuesList = valuesList;
        }

        public List<object> ValuesList
        {
            get
            {
                return _valuesList;
            }
        }

        protected override string ConvertToFriendlyString(IEnumerable<object> value)
        {
            var sb = new StringBuilder(20);
            foreach (var ob in value)
            {
                sb.Append(string.Format("{0}{1}", ob, Separator));
            }
            _convertedString = sb.ToString();
            // Every element is followed by a comma, and then all trailing commas are trimmed. So
            // [1, 2, 3] gives "1,2,3", while [1, null] gives "1,," and ends as "1".
            _convertedString = _convertedString.TrimEnd(Separator);
            return _convertedString;
        }
    }
}
