using System.Xml.Serialization;

namespace PelteRex.CommonResources
{
	/// <summary>
	/// Represents register object which is contained in /Resources/SensorAddress.xml file.
	/// </summary>
	[System.Serializable]
	public class Register
	{
		/// <summary>
		/// Gets or sets address which contains information about value.
		/// </summary>
		[XmlAttribute("registerAddress")]
		public string Address
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets if current sensor is excluded.
		/// It means it is not acting as part of sensor, has not any votes in conclusion.
		/// </summary>
		[XmlAttribute("Excluded")]
		public bool Excluded
		{
			// SensorInfo.Update counts these flags across ReadRegisters, and the count becomes
			// FirstReadOffset.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets default register value.
		/// </summary>
		[XmlAttribute("defaultValue")]
		public string DefaultValue
		{
			// Kept as the raw attribute text; nothing in this class converts it.
			get;
			set;
		}
	}
}
