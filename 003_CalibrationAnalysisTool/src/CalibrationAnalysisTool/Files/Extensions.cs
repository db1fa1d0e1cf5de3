using System;
using System.Windows;

namespace CalibrationAnalysisTool.Files
{
    /// <summary>
    /// Class for defining extension methods for types
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Convert double to string, using a default value if it is not defined
        /// </summary>
        /// <param name="value">Value to convert to string</param>
        /// <param name="defaultVal">Returned value in case of undefined value</param>
        public static string ToString(this double value, double defaultVal)
        {
            // NaN is the only value replaced; infinities and zero are formatted as they are, and
            // the result uses the invariant culture, as the report's number cells need.
            return (double.IsNaN(value) ? defaultVal : value).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Convert string to string, using a default value if it is null or empty string
        /// </summary>
        /// <param name="value">Value to convert to string</param>
        /// <param name="defaultVal">Returned value in case of empty value</param>
        public static string ToString(this string value, string defaultVal)
        {
            // A string that is only whitespace counts as defined and is returned unchanged; a null
            // default gives back null.
            return (string.IsNullOrEmpty(value) ? defaultVal : value).ToString();
        }
    }
}
