using PelteRex.CommonResources;

namespace SensorViewer.Common.EventArgs
{
    /// <summary>
    /// Base class for sensor events
    /// </summary>
    public abstract class SensorViewerEventArgs : System.EventArgs
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="generalSensor"></param>
        protected SensorViewerEventArgs(GeneralSensor generalSensor)
        {
            // Shared by all sensor-specific event args; the sender sensor cannot be changed after
            // construction.
            GeneralSensor = generalSensor;
        }

        /// <summary>
        /// Sensor sent event
        /// </summary>
        public GeneralSensor GeneralSensor { get; private set; }
    }
}
