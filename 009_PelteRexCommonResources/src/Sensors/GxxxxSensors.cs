/*
 * Defines four sensor types that differ only in the values their constructors give the inherited
 * fields: accelerometer has three integer registers X, Y and Z, while humidity, temperature and UV
 * each have one integer register named after the quantity. Accelerometer, humidity and temperature
 * use register length 2, and UV uses 1.
 */
using System.Collections.Generic;

namespace PelteRex.CommonResources.Sensors
{
	/// <summary>
	/// Represents accelerometer sensor.
	/// </summary>
	public class AccelerometerSensor : AbstractSensor
	{
		public AccelerometerSensor()
		{
			Name = "Accelerometer";
			Registers = new List<string> { "X", "Y", "Z" };
			DataType = SensorDataType.Integer;
			RegisterLength = 2;
			SensorType = SensorType.Accelerometer;
		}
	}

	/// <summary>
	/// Represents Humidity sensor.
	/// </summary>
	public class HumiditySensor : AbstractSensor
	{
		public HumiditySensor()
		{
			Name = "Humidity";
			Registers = new List<string> { "Humidity" };
			DataType = SensorDataType.Integer;
			RegisterLength = 2;
			SensorType = SensorType.Humidity;
		}
	}

	/// <summary>
	/// Represents Temperature sensor.
	/// </summary>
	public class TemperatureSensor : AbstractSensor
	{
		public TemperatureSensor()
		{
			Name = "Temperature";
			Registers = new List<string> { "Temperature" };
			DataType = SensorDataType.Integer;
			RegisterLength = 2;
			SensorType = SensorType.Temperature;
		}
	}

	/// <summary>
	/// Represents UV sensor.
	/// </summary>
	public class UVSensor : AbstractSensor
	{
		public UVSensor()
		{
			Name = "UV";
			Registers = new List<string> { "UV" };
			DataType = SensorDataType.Integer;
			// UV is the only type in this file with register length 1.
			RegisterLength = 1;
			SensorType = SensorType.UV;
		}
	}
}
