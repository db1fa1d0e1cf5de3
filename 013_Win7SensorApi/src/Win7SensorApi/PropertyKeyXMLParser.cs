/*
 * Loads a table of sensor GUIDs and property keys from an XML file whose path comes from
 * SharedUtils.GetFullLocalPath. The table is built once and shared across the process. Reading the
 * static property runs ParseGuidAndPropertyKey on first use. XmlSerializer then maps the root
 * element and its SensorGuid and PropertyKey children onto the plain classes below, whose
 * attributes supply the XML element and attribute names.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using PelteRex.CommonResources;

namespace Win7SensorApi
{
    public class PropertyKeyXMLParser
    {
        private const string PROPERTYKEY_DEFINITION_FILE = "GuidAndPropertyKeyConfig.xml";
        /// <summary>
        /// Lazy in its default thread-safe mode runs the parser at most once. Whatever it produces
        /// is cached for every later read, including null for a missing file and any thrown
        /// exception.
        /// </summary>
        static Lazy<ListDefinition> _lazyWrapper = new Lazy<ListDefinition>(ParseGuidAndPropertyKey);
        public static ListDefinition GuidAndPropertyDefinition { get { return _lazyWrapper.Value; } }

        private static ListDefinition ParseGuidAndPropertyKey()
        {
            string xmlPath = SharedUtils.GetFullLocalPath(PROPERTYKEY_DEFINITION_FILE);
            // A missing file is not treated as an error, and callers get null rather than an empty
            // list.
            if (!File.Exists(xmlPath)) return null;

            XmlSerializer serializer = new XmlSerializer(typeof(ListDefinition));

            ListDefinition guidPropertyKeyList = null;

            using (FileStream fileStream = File.Open(xmlPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (XmlReader xmlReader = new XmlTextReader(fileStream) { XmlResolver = null })
            {
                try
                {
                    guidPropertyKeyList = (ListDefinition)serializer.Deserialize(xmlReader);
                }
                catch (Exception e)
                {
                    throw new ArgumentException("PropertyKet parsing error:{0}", e.ToString());
                }
            }
            return guidPropertyKeyList;
        }
    }

    [XmlRoot("GuidAndPropertyKeyDefinitions")]
    public class ListDefinition
    {
        [XmlElement("SensorGuid")]
        public SensorGuidList SensorGuidList { get; set; }
        [XmlElement("PropertyKey")]
        public PropertyKeyList PropertyKeyList { get; set; }
    }
    public class SensorGuidList
    {
        [XmlElement("GuidItem")]
        public GuidItem[] GuidItemList { get; set; }
    }
    public class GuidItem
    {
        [XmlAttribute("guidString")]
        public string GuidDef { get; set; }

        [XmlAttribute("guidName")]
        public string GuidName { get; set; }
    }
    public class PropertyKeyList
    {
        [XmlElement("SensorPropertyKey")]
        public SensorPropertyKeyItem[] SensorPropertyKeyItemList { get; set; }
    }
    public class SensorPropertyKeyItem
    {
        [XmlAttribute("guidString")]
        public string GuidDef { get; set; }

        [XmlAttribute("sensorName")]
        public string SensorName { get; set; }

        /// <summary>
        /// pid must be an integer attribute, and a non-numeric value makes deserialization fail.
        /// </summary>
        [XmlAttribute("pid")]
        public int PropertyKeyID { get; set; }

        [XmlAttribute("propertyName")]
        public string PropertyName { get; set; }

        /// <summary>
        /// XmlSerializer matches enum attributes by member name, so the file holds names such as
        /// VT_R8 rather than numbers.
        /// </summary>
        [XmlAttribute("varEnum")]
        public System.Runtime.InteropServices.VarEnum VarEnum { get; set; }
    }
}
