using System;
using PelteRex.CommonResources;

namespace SensorViewer.Common.EventArgs
{
    /// <summary>
    /// Storing information about error occurred in initializing sensor events
    /// </summary>
    public class SensorInitializationErrorEventArgs : System.EventArgs
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="sensorType"></param>
        /// <param name="ex"></param>
        public SensorInitializationErrorEventArgs(SensorType sensorType, Exception ex)
        {
            // Carries the sensor type rather than an instance, since the failure comes before a
            // sensor event is set up.
            Exception = ex;
            SensorType = sensorType;
        }
        /// <summary>
        /// Exception raised in initialization of sensor event
        /// </summary>
        public Exception Exception { get; private set; }
        /// <summary>
        /// Type of failed sensor
        /// </summary>
        public SensorType SensorType { get; private set; }
    }
}
