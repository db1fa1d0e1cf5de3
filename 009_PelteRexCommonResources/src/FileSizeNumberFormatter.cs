/*
 * Formats a numeric argument as a byte size by dividing it by 1024 once for each step up the unit
 * list.
 */
using System;

namespace PelteRex.CommonResources
{
    public class FileSizeNumberFormatter : ICustomFormatter, IFormatProvider
    {
        private static readonly string[] SizeUnits = new string[] { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB" };

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            double value = double.Parse(arg.ToString());
            int suffixIndex = 0;

            // The test is strictly greater than 1024, so 1536 gives "1.5 KB" but exactly 1024
            // stays "1024 B".
            while (value > 1024)
            {
                value /= 1024;
                suffixIndex++;
            }
            return String.Format("{0:0.##} {1}", value, SizeUnits[suffixIndex]);
        }

        public object GetFormat(Type formatType)
        {
            return formatType == typeof(ICustomFormatter) ? this : (object) null;
        }
    }
}
