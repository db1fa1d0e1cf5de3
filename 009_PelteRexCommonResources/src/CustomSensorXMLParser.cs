using System;
using System.IO;
using System.Xml.Serialization;

namespace PelteRex.CommonResources
{
    /// <summary>
    /// Reads CustomSensorConfig.xml in order to parse it into CustomSensorList
    /// Created: 19/10/2016 10:03:00 AM
    /// </summary>
    public class CustomSensorXMLParser
    {
        private const string SENSOR_DEFINITION_FILE = "CustomSensorConfig.xml";

        /// <summary>
        /// Parsing runs once, on first read of SensorDefinitions, and the result is cached,
        /// including a null result when the file is missing or invalid.
        /// </summary>
        private static Lazy<SensorDefs> _lazyWrapper = new Lazy<SensorDefs>(ParseCustomSensors);

        public static SensorDefs SensorDefinitions 
        {
            get { return _lazyWrapper.Value; }
        }

        /// <summary>
        /// Swaps in a fresh Lazy so the next read of SensorDefinitions parses the file again; an
        /// earlier returned SensorDefs object is not changed.
        /// </summary>
        public static void Refresh()
        {
          _lazyWrapper = new Lazy<SensorDefs>(ParseCustomSensors);   
        }

        /// <summary>
        /// Returns null when the file does not exist or cannot be deserialized, so every caller of
        /// SensorDefinitions must handle null.
        /// </summary>
        private static SensorDefs ParseCustomSensors()
        {
            string customSensorConfigFile = SharedUtils.GetFullLocalPath(SENSOR_DEFINITION_FILE);

            if (!File.Exists(customSensorConfigFile))
            {
                return null;
            }

            XmlSerializer serializer = new XmlSerializer(typeof(SensorDefs));
            SensorDefs sensorDefinitions = null;

            using (FileStream sr = File.Open(customSensorConfigFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var xmlReader = new System.Xml.XmlTextReader(sr))
                {
                    // With no resolver, external entities and DTD references in the file are not
                    // fetched while reading.
                    xmlReader.XmlResolver = null;
                    // A parse error is written to the console and swallowed; sensorDefinitions stays
                    // null and that null is cached by the Lazy.
                    try
                    {
                        sensorDefinitions = (SensorDefs)serializer.Deserialize(xmlReader);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(string.Format("An error occurred parsing the {0} file: {1}", SENSOR_DEFINITION_FILE, ex.ToString()));
                    }
                }
            }

            return sensorDefinitions;
        }
    }
        
	/// <summary>
	/// XML serializable class for the XML Definitions configurable file
	/// </summary>
	[XmlRoot("sensors_def")]
	public class SensorDefs
	{
		/// <summary>
		/// Root XML element
		/// </summary>
		[XmlElement("custom_sensors")]
		public CustomSensors CustomSensors { get; set; }
		
		/// <summary>
		/// No XmlElement attribute, so the XML element name is the property name itself.
		/// </summary>
		public ShorterAxisNameConfig ShorterAxisNameConfig { get; set; }
	}

	/// <summary>
	/// XML serializable class
	/// </summary>
	public class CustomSensors
	{
		/// <summary>
		/// Serialized into N entires of builds
		/// </summary>
		[XmlElement("sensor")]
		public CustomSensorList[] CustomSensorsArray { get; set; }
	}

	public class ShorterAxisNameConfig
	{
		public bool RemoveDefaultStringsFromAxis { get; set; }
		/// <summary>
		/// Each entry of the list is read from a "string" child element inside the
		/// DefaultStringsToRemove element.
		/// </summary>
		[XmlArrayItem("string")]
		public System.Collections.Generic.List<string> DefaultStringsToRemove { get; set; }
	}

	/// <summary>
	/// XML serializable class, one sensor	
	/// </summary>
	public class CustomSensorList
	{
	    public const string ID_UNKNOWM = "0xFFF";
        private string _sensorId;

		[XmlAttribute("name")]
		public string Name { get; set; }
		
		/// <summary>
		/// Hexadecimal uuid of sensor (4 characters)
        /// The _sensorId can be empty for Android Sensors so return 0xFFF in that case
		/// </summary>
		[XmlAttribute("id")]
		public string SensorID
		{
		    // The 0xFFF fallback applies only to Android sensors with a null or empty id; for
		    // other OS types a missing id is returned as null or empty.
		    get { return !string.IsNullOrEmpty(_sensorId) || SupportedSystemType != CustomSensorOsType.Android ? _sensorId : ID_UNKNOWM; }
			set { _sensorId = value; }
		}
		
		[XmlAttribute("osType")]
		public string SupportedSystemTypeXmlString { get; set; }

		[XmlIgnore]
		public CustomSensorOsType SupportedSystemType
		{
			get
			{
				// A missing or unrecognised osType attribute both fall back to Windows, so a
				// misspelled value silently counts as Windows.
				if(string.IsNullOrEmpty(SupportedSystemTypeXmlString)) return CustomSensorOsType.Windows;
				
				CustomSensorOsType parsedEnum;
				// Parsing ignores case, so "android" and "Android" both match.
				if(!Enum.TryParse(SupportedSystemTypeXmlString, true, out parsedEnum)) return CustomSensorOsType.Windows;
				
				return parsedEnum;
			}
		}
		
		/// <summary>
		/// Serialized into N entires of builds
		/// </summary>
		[XmlArray("fields"), XmlArrayItem("field")]
		public Field[] Fields { get; set; }
	}
	
	/// <summary>
	/// XML serializable class, one field tag of above sensor entry	
	/// </summary>
	public class Field
	{
		/// <summary>
		/// Set by attribute name
		/// </summary>	
		[XmlAttribute("friendly_name")]	
		public string FriendlyName { get; set; }
		
		[XmlAttribute("field_raw_name")]	
		public string FieldRawName { get; set; }
		/// <summary>
		/// Set by attribute name
		/// </summary>	
		[XmlAttribute("units")]	
		public string Units { get; set; }
	}
}
