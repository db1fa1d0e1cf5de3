/*
 * Turns one value into display text, checking the cases in order. Null gives "NULL", a string is
 * returned unchanged, and an IFormattable uses the invariant culture, so 1.5 stays "1.5". Any
 * other enumerable is rendered element by element, recursively, inside braces, so int[] {1, 2}
 * gives "{1, 2}".
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;

namespace SensorViewer.Common.SensorValue
{
    public sealed class SensorPrimitiveValue : SensorValue<object>
    {
        public SensorPrimitiveValue(object value) : base(value)
        {
        }

        protected override string ConvertToFriendlyString(object value)
        {
            var ifmt = value as IFormattable;
            var ie = value as IEnumerable;
            var str = value as string;
            if (value == null)
                return "NULL";

            // This is checked before the enumerable case because a string is also an IEnumerable
            // of chars.
            if (str != null)
                return str;

            if (ifmt != null)
                return ifmt.ToString(null, CultureInfo.InvariantCulture);

            if (ie != null)
                return "{" + string.Join(", ", ie.Cast<object>().Select(ConvertToFriendlyString)) + "}";

            return value.ToString();
        }
    }
}
