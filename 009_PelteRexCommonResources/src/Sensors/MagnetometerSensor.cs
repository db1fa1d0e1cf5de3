/*
 * Defines the magnetometer as three integer registers X, Y and Z, register length 2, mapped to
 * SensorType.Magnometer.
 */
using System.Collections.Generic;

namespace PelteRex.CommonResources.Sensors
{
	/// <summary>
	/// Represents Magnetometer sensor.
	/// </summary>
	public class MagnetometerSensor : AbstractSensor
	{
		public MagnetometerSensor()
		{
			Name = "Magnetometer";
			Registers = new List<string> { "X", "Y", "Z" };
			DataType = SensorDataType.Integer;
			RegisterLength = 2;
			SensorType = SensorType.Magnometer;
		}
	}
}
