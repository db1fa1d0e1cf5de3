/*
 * Describes the sensor format XML file and loads it once, on first use. XmlSerializer fills
 * PNRSensors from the SensorItem and DataField elements and their attributes. The result is cached
 * in a Lazy until Refresh replaces it, after which the next access reads the file again. A missing
 * file or a parse error yields null instead of an exception.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace PelteRex.CommonResources.PNRHelpers
{
    [Serializable]
    [XmlRoot("PNRSensorFomrat")]
    public class PNRSensors
    {
        [XmlElement("SensorItem")]
        public SensorItem[] Sensors { get; set; }
    }

    public class SensorItem
    {
        [XmlElement("DataField")]
        public DataField[] DataFields { get; set; }
        
        [XmlAttribute("Description")]
        public string Description { get; set; }
        
        [XmlAttribute("SensorName")]
        public string SensorName { get; set; }
        
        [XmlAttribute("ID")]
        public string IdSTr { get; set; }

        private int? _id;
        /// <summary>
        /// The ID attribute text is read as hex after RemoveHexPrefix and cached once parsing
        /// succeeds. An empty or missing attribute gives 0 without caching, and text that is not
        /// hex makes the getter throw FormatException.
        /// </summary>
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

                _id = Int32.Parse(IdSTr.RemoveHexPrefix(), System.Globalization.NumberStyles.AllowHexSpecifier);
                return _id.Value;
            }
        }
    }

    public class DataField
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }
        
        [XmlAttribute("Exponent")]
        public int Exponent { get; set; }
        
        [XmlAttribute("Length")]
        public int Length { get; set; }
        
        [XmlAttribute("Unit")]
        public string Unit { get; set; }
        
        [XmlAttribute("Signedness")]
        public DataFieldSignedness Signedness { get; set; }
    }

    public class PNRSensorFormatXMLParser
    {
        private const string SENSOR_DEFINITION_FILE = "PNRSensorConfig.xml";
        static Lazy<PNRSensors> _lazyWrapper = new Lazy<PNRSensors>(ParsePNRSensors);

        public static PNRSensors PNRSensorDefinitions
        {
            get
            {
                return _lazyWrapper.Value;
            }
        }

        /// <summary>
        /// Because the Lazy is replaced rather than reset, callers that already hold the old
        /// PNRSensors object keep using it.
        /// </summary>
        public static void Refresh()
        {
            _lazyWrapper = new Lazy<PNRSensors>(ParsePNRSensors);
        }

        private static PNRSensors ParsePNRSensors()
        {
            string xmlSensorConfigFilePath = SharedUtils.GetFullLocalPath(SENSOR_DEFINITION_FILE);
            if (!File.Exists(xmlSensorConfigFilePath))
            {
                return null;
            }

            var serializer = new XmlSerializer(typeof(PNRSensors));
            PNRSensors result = null;
            using (var fs = File.Open(xmlSensorConfigFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (XmlReader reader = new XmlTextReader(fs) { XmlResolver = null })
            {
                try
                {
                    result = serializer.Deserialize(reader) as PNRSensors;
                }
                catch (Exception e)
                {
                    // Deserialization errors are only written to the console, so result stays null
                    // and callers get null.
                    Console.WriteLine(string.Format("An error occurred parsing the {0} file: {1}", SENSOR_DEFINITION_FILE, e.ToString()));
                }
            }

            return result;
        }
    }
}
