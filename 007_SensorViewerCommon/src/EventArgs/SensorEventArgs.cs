using System;
using PelteRex.CommonResources;

namespace SensorViewer.Common.EventArgs
{
    /// <summary>
    /// Storing information about sensor event
    /// </summary>
    public class SensorEventArgs : SensorViewerEventArgs
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="generalSensor"></param>
        /// <param name="eventFriendlyName"></param>
        /// <param name="sensorRecord"></param>
        /// <param name="eventGuid"></param>
        public SensorEventArgs(GeneralSensor generalSensor, string eventFriendlyName, SensorRecord sensorRecord, Guid eventGuid)
            : base(generalSensor)
        {
            // The GUID identifies the event; EventFriendlyName is only its display text.
            EventGuid = eventGuid;
            SensorRecord = sensorRecord;
            EventFriendlyName = eventFriendlyName;
        }

        /// <summary>
        /// User friendly name
        /// </summary>
        public string EventFriendlyName { get; private set; }
        /// <summary>
        /// Data of event
        /// </summary>
        public SensorRecord SensorRecord { get; private set; }
        /// <summary>
        /// Event's GUID
        /// </summary>
        public Guid EventGuid { get; private set; }
    }
}
