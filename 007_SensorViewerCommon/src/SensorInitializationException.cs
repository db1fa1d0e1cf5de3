/*
 * Exception for a failed sensor initialization that carries the affected sensor, if one is given.
 */
using PelteRex.CommonResources;
using System;
using System.Runtime.Serialization;

namespace SensorViewer.Common
{
    [Serializable]
    public class SensorInitializationException : Exception
    {
        public GeneralSensor GeneralSensor { get; private set; }

        /// <summary>
        /// With no message, the text comes from the inner exception, so at least one must be given:
        /// message null and inner message "Timeout" gives "Sensor initialization failed. with
        /// error:Timeout".
        /// </summary>
        public SensorInitializationException(GeneralSensor generalSensor = null, string message = null, Exception innerException = null)
            : base(!string.IsNullOrEmpty(message) ? message : string.Format("Sensor initialization failed. with error:{0}", innerException.Message), innerException)  
        {
            GeneralSensor = generalSensor;
        }

        protected SensorInitializationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
