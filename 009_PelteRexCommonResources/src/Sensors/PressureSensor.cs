/*
 * Defines the pressure sensor as one integer register named Pressure with register length 2 and
 * type Pressure.
 */
using System.Collections.Generic;

namespace PelteRex.CommonResources.Sensors
{
	/// <summary>
	/// Represents Pressure sensor.
	/// </summary>
	public class PressureSensor : AbstractSensor
	{
		public PressureSensor()
		{
			Name = "Pressure";
			Registers = new List<string> { "Pressure" };
			DataType = SensorDataType.Integer;
			RegisterLength = 2;
			SensorType = SensorType.Pressure;
		}
	}
}
