/*
 * Defines a generic sensor with one integer Data register of length 2; Address reads the attached
 * SensorInfo, or is empty without one.
 */
using System.Collections.Generic;

namespace PelteRex.CommonResources.Sensors
{
	public class GenericSensor : AbstractSensor
	{
		public GenericSensor()
		{
			Name = "Generic";
			Registers = new List<string> { "Data" };
			DataType = SensorDataType.Integer;
			RegisterLength = 2;
			SensorType = SensorType.Generic;
		}
		public string Address
		{
			get
			{
				if (SensorInfo != null)
				{
					return SensorInfo.Address;
				}
				return string.Empty;
			}

		}

		public SensorInfo SensorInfo { get; set; }
	}
}
