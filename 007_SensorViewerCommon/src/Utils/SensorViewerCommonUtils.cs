/*
 * Returns the current local time. It prefers the Windows GetSystemTimePreciseAsFileTime call and
 * switches for good to DateTime.Now after that call fails once.
 */
using System;
using System.Runtime.InteropServices;

namespace SensorViewer.Common.Utils
{
    public class SensorViewerCommonUtils
    {

        /// <summary>
        /// Process-wide, and once cleared it stays false.
        /// </summary>
        private static bool _isPreciseAvailable = true;

        [DllImport("Kernel32.dll")]
        private static extern void GetSystemTimePreciseAsFileTime(out long filetime);

        public static DateTime GetHighPrecisionLocalTime()
        {
            DateTime localDateTime;
            if (_isPreciseAvailable)
            {
                try
                {
                    long preciseTime;
                    GetSystemTimePreciseAsFileTime(out preciseTime);
                    // A FILETIME counts 100-nanosecond intervals since 1601 in UTC, so it is read
                    // as UTC and then converted to local time.
                    localDateTime = DateTime.FromFileTimeUtc(preciseTime).ToLocalTime();
                }
                catch (Exception)
                {
                    _isPreciseAvailable = false;                    
                    localDateTime = DateTime.Now;
                }
            }
            else
            {
                localDateTime = DateTime.Now;
            }

            return localDateTime;
        }
    }
}
