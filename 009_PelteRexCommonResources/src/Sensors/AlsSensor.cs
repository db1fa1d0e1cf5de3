/*
 * Defines the ambient light sensor as one integer register named Level with register length 2 and
 * type AmbientLight.
 */
using System.Collections.Generic;

namespace PelteRex.CommonResources.Sensors
{
	/// <summary>
	/// Represents Ambient Light sensor.
	/// </summary>
	public class AlsSensor : AbstractSensor
	{
		public AlsSensor()
		{
			Name = "ALS";
			Registers = new List<string> { "Level" };
			DataType = SensorDataType.Integer;
			RegisterLength = 2;
			SensorType = SensorType.AmbientLight;
		}
	}
}
