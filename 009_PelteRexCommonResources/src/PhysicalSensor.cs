/*
 * Maps the physical sensor configuration XML onto objects: a root holds an array of Sensor
 * elements, each carrying type, ID, exponent, axis count and signedness as attributes, with
 * signedness defaulting to Signed when the attribute is absent.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace PelteRex.CommonResources
{
	[Serializable]
	[XmlRoot("PhysicalSensors")]
	public class PhysicalSensors
	{
		[XmlElement("Sensor")]
		public PhysicalSensor[] Sensors
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Represents sensor object which is contained in PhysicalSensorConfig.xml file.
	/// </summary>
	[Serializable]
	public class PhysicalSensor
	{
		private int? _id;

		public PhysicalSensor()
		{
			Signedness = AxesSignedness.Signed;
		}

		/// <summary>
		/// Gets or sets sensor type.
		/// </summary>
		[XmlAttribute("Type")]
		public SensorType Type
		{
			get;
			set;
		}

		[XmlAttribute("ID")]
		public string IdSTr
		{
			get;
			set;
		}

		public int ID
		{
			get
			{
				if (_id.HasValue)
				{
					return _id.Value;
				}
				if (string.IsNullOrEmpty(IdSTr))
				{
					return 0;
				}
				// The ID is parsed once and cached, so later IdSTr changes are ignored; hex
				// parsing of "FFFFFFFF" yields -1, and non-hex text throws.
				_id = Int32.Parse(IdSTr.RemoveHexPrefix(), NumberStyles.AllowHexSpecifier);
				return _id.Value;
			}
		}

		[XmlAttribute("Exponent")]
		public int Exponent
		{
			get;
			set;
		}

		[XmlAttribute("AxisCount")]
		public int AxisCount
		{
			get;
			set;
		}

		[XmlAttribute("Signedness")]
		public AxesSignedness Signedness
		{
			get;
			set;
		}
	}
}
