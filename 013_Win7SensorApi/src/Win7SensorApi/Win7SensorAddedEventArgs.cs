using System.Collections.Generic;

using PelteRex.CommonResources;

using SensorViewer.Common;
using SensorViewer.Common.Interfaces;

namespace Win7SensorApi
{
    public class Win7SensorAddedEventArgs
    {
        //INFO: may not want to pass "SensorValues" as a dictionary.
        //Just makes it much easier to handle and write values to.
        public Win7SensorAddedEventArgs(GeneralSensor generalSensor, IDictionary<ISensorDataField, ISensorValue<object>> propertyList, SensorState? sensorState)
        {
            GeneralSensor = generalSensor;
            PropertyList = propertyList;
            SensorState = sensorState;
        }

        /// <summary>
        /// Only GeneralSensor is fixed at construction, while handlers can replace PropertyList and
        /// SensorState.
        /// </summary>
        public GeneralSensor GeneralSensor { get; private set; }
        public IDictionary<ISensorDataField, ISensorValue<object>> PropertyList { get; set; }
        public SensorState? SensorState { get; set; }
    }
}
