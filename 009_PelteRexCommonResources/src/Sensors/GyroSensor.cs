/*
 * Defines the gyroscope as three integer registers X, Y and Z with register length 1 and type
 * Gyro.
 */
using System.Collections.Generic;

namespace PelteRex.CommonResources.Sensors
{
	/// <summary>
	/// Represents Gyroscope sensor.
	/// </summary>
	public class GyroSensor : AbstractSensor
	{
		public GyroSensor()
		{
			Name = "Gyroscope";
			Registers = new List<string> { "X", "Y", "Z" };
			DataType = SensorDataType.Integer;
			RegisterLength = 1;
			
			SensorType = SensorType.Gyro;
		}
	}
}
