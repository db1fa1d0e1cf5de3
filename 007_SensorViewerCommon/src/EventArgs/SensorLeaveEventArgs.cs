using PelteRex.CommonResources;

namespace SensorViewer.Common.EventArgs
{
    /// <summary>
    /// Storing information about sensor leave event
    /// </summary>
    public class SensorLeaveEventArgs : SensorViewerEventArgs
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="generalSensor"></param>
        public SensorLeaveEventArgs(GeneralSensor generalSensor)
            : base(generalSensor) { }
    }
}
