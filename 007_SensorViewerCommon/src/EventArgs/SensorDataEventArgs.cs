using PelteRex.CommonResources;

namespace SensorViewer.Common.EventArgs
{
    /// <summary>
    /// Storing information about sensor data event
    /// </summary>
    public class SensorDataEventArgs : SensorViewerEventArgs
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="generalSensor"></param>
        /// <param name="sensorRecord"></param>
        public SensorDataEventArgs(GeneralSensor generalSensor, SensorRecord sensorRecord)
            : base(generalSensor)
        {
            // Kept alongside the sensor that sent it; set once and read-only afterwards.
            SensorRecord = sensorRecord;
        }
        /// <summary>
        /// Data sent by sensor
        /// </summary>
        public SensorRecord SensorRecord { get; private set; }
    }
}
