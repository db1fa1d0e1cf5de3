using SensorViewer.Common.Enums;
using SensorViewer.Common.Interfaces;
using PelteRex.CommonResources;
using System;

namespace SensorViewer.Common.PropertiesViewModels
{
    /// <summary>
    /// Represents unsigned integer property
    /// </summary>
    public class UintPropertyViewModel : PrimitiveReadWriteProperty<uint>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="property"></param>
        /// <param name="value"></param>
        /// <param name="api"></param>
        /// <param name="sensor"></param>
        /// <param name="ex"></param>
        public UintPropertyViewModel(ReadWriteSensorProperty property, uint value, ISensorsApi api, GeneralSensor sensor, Exception ex = null) 
            : base(property,value,api,sensor, ex) { }

    }
}
