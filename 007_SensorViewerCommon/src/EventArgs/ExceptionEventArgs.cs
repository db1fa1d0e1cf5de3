using System;
using PelteRex.CommonResources;

namespace SensorViewer.Common.EventArgs
{
    /// <summary>
    /// Storing information about error event
    /// </summary>
    public class ExceptionEventArgs : System.EventArgs
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="sensor"></param>
        /// <param name="action"></param>
        public ExceptionEventArgs(Exception exception, GeneralSensor sensor, string action)
        {
            // Exception is the only member with a public setter, so handlers may replace it after
            // construction.
            Exception = exception;
            GeneralSensor = sensor;
            // Free text naming what was being attempted when the error happened.
            Action = action;
        }

        /// <summary>
        /// Exception that happened
        /// </summary>
        public Exception Exception { get; set; }
        /// <summary>
        /// Sensors whom the exception is related to
        /// </summary>
        public GeneralSensor GeneralSensor { get; private set; }
        /// <summary>
        /// Action sensor was performing
        /// </summary>
        public string Action { get; private set; }
    }
}
