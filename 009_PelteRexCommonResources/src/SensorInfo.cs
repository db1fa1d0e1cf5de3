using System;
using System.Xml.Serialization;

namespace PelteRex.CommonResources
{
	/// <summary>
	/// Represents sensor object which is contained in /Resources/SensorAddresses.xml file.
	/// </summary>
	[Serializable]
	[XmlType("Sensor")]
	public class SensorInfo
	{
		/// <summary>
		/// Set by Update on the first read of IsValid, FirstReadOffset or IsNoRegisters and never
		/// recomputed, so later changes to the register arrays are ignored.
		/// </summary>
		private bool _isUpdated;
		private bool _valid = true;
		private int _offset;
		private bool _isNoRegisters;

		/// <summary>
		/// Gets or sets sensor type.
		/// </summary>
		[XmlAttribute("type")]
		public SensorType Type
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets sensor address where sensor registers are located.
		/// </summary>
		[XmlAttribute("sensorAddress")]
		public string Address
		{
			get;
			set;
		}

		[XmlAttribute("model")]
		public string Name
		{
			get;
			set;
		}

		[XmlArray("ReadRegisters")]
		[XmlArrayItem("Register")]
		public Register[] ReadRegisters
		{
			get;
			set;
		}

		[XmlArray("ValueRegisters")]
		[XmlArrayItem("Register")]
		public Register[] ValueRegisters
		{
			get;
			set;
		}

		/// <summary>
		/// Consulted only when ReadRegisters is null or empty.
		/// </summary>
		[XmlArray("MultiReadNoRegisterAddresses")]
		[XmlArrayItem("Address")]
		public String[] MultiReadNoRegisterAddresses
		{
			get;
			set;
		}

		[XmlAttribute("clearMsb")]
		public bool ClearMsb
		{
			get;
			set;
		}

		/// <summary>
		/// Getter use lazy loaded private variable to avoid performance hit during every calling.
		/// </summary>
		[XmlIgnore]
		public bool IsValid
		{
			get
			{
				Update();
				return _valid;
			}
		}

		/// <summary>
		/// Getter use lazy loaded private variable to avoid performance hit during every calling.
		/// </summary>
		[XmlIgnore]
		public int FirstReadOffset
		{
			get
			{
				Update();
				return _offset;
			}
		}

		[XmlIgnore]
		public bool IsNoRegisters
		{
			get
			{
				Update();
				return _isNoRegisters;
			}
		}

		/// <summary>
		/// Due to all getters execute same code, details are written first getter - IsValid
		/// Method implements lazy loading principe. 
		/// It is parsing values only once at time first getter is requested.
		/// </summary>
		private void Update()
		{
			if (!_isUpdated)
			{
				if (ReadRegisters == null || ReadRegisters.Length == 0)
				{
					// With no read registers and no addresses the sensor is invalid, IsNoRegisters
					// stays false and the offset stays 0.
					if (MultiReadNoRegisterAddresses == null || MultiReadNoRegisterAddresses.Length == 0)
					{
						_valid = false;
						_isUpdated = true;
						return;
					}
					_isNoRegisters = _valid = true;
					_offset = 0;
					_isUpdated = true;
					return;
				}

				var count = 0;
				// Reset first so that an excluded-register pattern rejected below still reports
				// offset 0.
				_offset = 0;
				for (var i = 0; i < ReadRegisters.Length; i++)
				{
					if (ReadRegisters[i].Excluded)
					{
						//only first register could be excluded
						//if second register is excluded register array contains two different frames
						if (i != 0 && count != i - 1)
						{
							_valid = false;
							_isUpdated = true;
							return;
						}
						count++;
					}
				}

				// The offset is the number of excluded registers; for example, only the first of
				// three excluded gives 1.
				_valid = true;
				_offset = count;
				_isUpdated = true;
			}
		}
	}

	[Serializable]
	[XmlRoot("SensorsInformation", Namespace = "", IsNullable = true)]
	public class StreamXmlList
	{
		[XmlElement("Sensor")]
		public SensorInfo[] SensorsInfo
		{
			get;
			set;
		}
	}
}
