/*
 * Holds one shared DataLogger behind a lock. Assigning a new one swaps it in and disposes the
 * previous instance, so assigning null closes the current logger.
 */
namespace SensorViewer.Common.Utils
{
    public static class CsvLogger
    {
        private static readonly object _lock = new object();
        private static DataLogger _dataLogger;

        public static DataLogger DataLogger
        {
            get { lock (_lock) { return _dataLogger; } }
            set
            {
                lock (_lock)
                {
                    DataLogger logToDispose = _dataLogger;
                    _dataLogger = value;

                    if (logToDispose != null)
                        logToDispose.Dispose();
                }
            }
        }
    }
}
