/*
 * Parses numbers with the invariant culture and any number style. On failure the output is NaN and
 * the result is false, so callers can test either one.
 */
using System.Globalization;

namespace PelteRex.CommonResources
{
    /// <summary>
    /// Helper functions to parse numbers from strings using the invariant culture.
    /// </summary>
    public static class SafeParsing
    {
        public static bool GetDouble(string value, out double defaultValue)
        {
            double result;

            // NumberStyles.Any allows thousands separators, so "1,234.5" parses to 1234.5. A null
            // string returns false.
            if (!double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
            {
                defaultValue = double.NaN;
                return false;
            }
            defaultValue = result;
            return true;          
        }

        public static bool GetFloat(string value, out float defaultValue)
        {
            float result;

            if (!float.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
            {
                defaultValue = float.NaN;
                return false;
            }
            defaultValue = result;
            return true;
        }
    }
}
