using PelteRex.CommonResources;

namespace SensorViewer.Common.EventArgs
{
    /// <summary>
    /// Storing information about sensor state change event
    /// </summary>
    public class SensorStateChangedEventArgs : SensorViewerEventArgs
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="generalSensor"></param>
        /// <param name="sensorState"></param>
        public SensorStateChangedEventArgs(GeneralSensor generalSensor, SensorState sensorState)
            : base(generalSensor)
        {
            // The state is required here, unlike the nullable state in SensorAddedEventArgs.
            SensorState = sensorState;
        }
        /// <summary>
        /// New state
        /// </summary>
        public SensorState SensorState { get; private set; }
    }
}
