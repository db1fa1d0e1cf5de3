using System.Collections.Generic;
using PelteRex.CommonResources;
using SensorViewer.Common.PropertiesViewModels;

namespace SensorViewer.Common.EventArgs
{
    /// <summary>
    /// Contains information about new sensor
    /// </summary>
    public class SensorAddedEventArgs : System.EventArgs    
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="generalSensor"></param>
        /// <param name="propertyList"></param>
        /// <param name="sensorState"></param>
        public SensorAddedEventArgs(GeneralSensor generalSensor, IEnumerable<PropertyViewModel> propertyList, SensorState? sensorState)
        {
            // GeneralSensor is fixed, but PropertyList and SensorState have public setters and may
            // be changed by handlers.
            GeneralSensor = generalSensor;
            PropertyList = propertyList;
            // Null means the sensor's state is unknown.
            SensorState = sensorState;
        }
        /// <summary>
        /// New sensor
        /// </summary>
        public GeneralSensor GeneralSensor { get; private set; }
        /// <summary>
        /// List of available new sensor's properties
        /// </summary>
        public IEnumerable<PropertyViewModel> PropertyList { get; set; }
        /// <summary>
        /// New sensor's state
        /// </summary>
        public SensorState? SensorState { get; set; }
    }
}
