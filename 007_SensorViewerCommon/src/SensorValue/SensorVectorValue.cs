/*
 * Formats a byte sequence as pairs of 32-bit integers that the code labels pitch and roll. A value
 * that is not enumerable, or whose items are not bytes, falls back to SensorPrimitiveValue's
 * formatting.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;

namespace SensorViewer.Common.SensorValue
{
    /// <summary>
    /// Helper for sensor vector value
    /// </summary>
    public sealed class SensorVectorValue : SensorValue<object>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="value"></param>
        public SensorVectorValue(object value)
            : base(value) { }

        /// <summary>
        /// Converts underlying value into string
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected override string ConvertToFriendlyString(object value)
        {
            var friendlyString = new StringBuilder();
            try
            {
                var val = value as IEnumerable;
                if (val != null)
                {
                    // Cast<byte> throws if any element is not a byte, and the catch turns that
                    // into the primitive fallback.
                    var bytes = val.Cast<byte>().ToArray();
                    var count = bytes.Length;
                    //native sensor device report DATA_FIELD_VECTOR4 values little endian
                    //each PITCH/ROLL value contains four bytes
                    var fourBytesPart = 4;
                    var partCount = count / fourBytesPart;
                    var pitchValue = 0;
                    var rollValue = 0;
                    // Each pair takes 8 bytes, and trailing bytes that do not fill a pair are
                    // ignored. For example, 20 bytes give 5 parts and 2 pairs, leaving bytes 16 to
                    // 19 unused.
                    for (var idx = 0; idx < (partCount / 2); idx++)
                    {
                        // Pair idx reads the offsets 8*idx and 8*idx+4, producing text such as
                        // "[1,-2] " for each pair, with a trailing space.
                        pitchValue = BitConverter.ToInt32(bytes, 2 * idx * fourBytesPart);
                        rollValue = BitConverter.ToInt32(bytes, ((2 * idx) + 1) * fourBytesPart);
                        var str = $"[{pitchValue},{rollValue}] ";
                        friendlyString.Append(str);
                    }
                }
                else
                {
                    throw new FormatException();
                }
                return friendlyString.ToString();
            }
            catch
            {
                var primitive = new SensorPrimitiveValue(value);
                friendlyString = new StringBuilder(primitive.FriendlyString);
                return friendlyString.ToString();
            }
        }
    }
}
