using SensorViewer.Common.Enums;
using SensorViewer.Common.Interfaces;
using PelteRex.CommonResources;
using System;

namespace SensorViewer.Common.PropertiesViewModels
{
    /// <summary>
    /// Represents double sensor property
    /// </summary>
    public class DoublePropertyViewModel : PrimitiveReadWriteProperty<double>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="property"></param>
        /// <param name="value"></param>
        /// <param name="api"></param>
        /// <param name="sensor"></param>
        /// <param name="ex"></param>
        public DoublePropertyViewModel(ReadWriteSensorProperty property, double value, ISensorsApi api, GeneralSensor sensor, Exception ex = null)
            : base(property, value, api, sensor, ex)
        {
        }
    }
}
