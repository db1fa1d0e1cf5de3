using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PelteRex.CommonResources.CSVDataFiles
{
    internal static class ExtensionMethods
    {
        private const char DELIMITER = ',';
        /// <summary>
        /// Commas inside values are stored as this entity on write and turned back on read. A value
        /// that literally contains the entity text therefore comes back as a comma.
        /// </summary>
        private const string DELIMITER_ESCAPE = "&#44;";

        internal static string ToLine(this IEnumerable<string> record)
        {
            return string.Join(DELIMITER.ToString(CultureInfo.InvariantCulture), record.Select(s => s.Escape()));
        }

        internal static string[] ToRecord(this string line)
        {
            // This is a plain split with no quoting. "a,,b" gives three fields, with an empty one
            // in the middle.
            return (line.IsNullOrEmpty() ? new string[] { } : line.Split(DELIMITER).Select(s => s.Unescape()).ToArray());
        }

        /// <summary>
        /// Changes size of a list to newSize, if required appends string.empty to the end
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="newSize">The new size.</param>
        internal static void Resize(this List<string> list, int newSize)
        {
            // Growing pads with empty strings and shrinking drops items from the end. For example,
            // a 2-item list resized to 4 gains two empty strings.
            if (newSize > list.Count)
            {
                list.AddRange(Enumerable.Repeat(string.Empty, newSize - list.Count));
            }
            else if (list.Count > newSize)
            {
                list.RemoveRange(newSize, list.Count - newSize);
            }
        }

        /// <summary>
        /// Escapes the specified escape the particular char/string combination
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns></returns>
        private static string Escape(this string s)
        {
            return s.Replace(DELIMITER.ToString(), DELIMITER_ESCAPE);
        }

        /// <summary>
        /// Unescapes the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns></returns>
        private static string Unescape(this string s)
        {
            return s.Replace(DELIMITER_ESCAPE, DELIMITER.ToString());
        }

        internal static string SafeToString(this object obj, string defaultValue)
        {
            return obj == null ? defaultValue : obj.ToString();
        }
    }
}
