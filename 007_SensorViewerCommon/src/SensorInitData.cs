/*
 * Pairs a general sensor with its properties keyed by data field; both references are stored as
 * given in the constructor and cannot be replaced afterwards.
 */
using System.Collections.Generic;
using PelteRex.CommonResources;
using SensorViewer.Common.Interfaces;

namespace SensorViewer.Common
{
    public class SensorInitData
    {
        public SensorInitData(GeneralSensor generalSensor, IDictionary<ISensorDataField, ISensorValue<object>> sensorProperties)
        {
            SensorProperties = sensorProperties;
            GeneralSensor = generalSensor;
        }

        public GeneralSensor GeneralSensor { get; private set; }

        public IDictionary<ISensorDataField, ISensorValue<object>> SensorProperties { get; private set; }  
    }
}
