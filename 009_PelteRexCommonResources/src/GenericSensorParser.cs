/*
 * XML-serializable model of sensor types: each sensor lists possible header strings and possible
 * axes, and each axis names, by key, a unit set that defines its base units. After
 * deserialization, ParseUnitSets links every axis to its UnitSet object, because the XML holds
 * only the key.
 */
using System;
using System.Xml.Serialization;
using System.Linq;

namespace PelteRex.CommonResources
{
    [XmlRoot("SensorTypes")]
    [Serializable]
    public class GenericSensorHeaderList
    {
        [XmlArray("Units"), XmlArrayItem("UnitSet")]
        public UnitSet[] UnitSets { get; set; }

        [XmlArray("Sensors"), XmlArrayItem("Sensor")]
        public SensorHeader[] SensorHeaders { get; set; }

        /// <summary>
        /// Sets each axis's UnitSet to the first set whose Key equals the axis's UnitSetKey, or to
        /// null when none matches. UnitSets, SensorHeaders and every Axes array must be non-null,
        /// or the enumeration throws.
        /// </summary>
        internal void ParseUnitSets()
        {
            foreach (var axis in SensorHeaders.SelectMany(sensorHeader => sensorHeader.Axes))
            {
                axis.UnitSet = UnitSets.FirstOrDefault(unitSet => unitSet.Key == axis.UnitSetKey);
            }
        }
    }

    [Serializable]
    public class SensorHeader
    {
        [XmlAttribute("Type")]
        public string Type { get; set; }

        [XmlArray("PossibleHeaders"), XmlArrayItem("Header")]
        public string[] Headers { get; set; }

        [XmlArray("PossibleAxes"), XmlArrayItem("Axis")]
        public Axis[] Axes { get; set; }
    }

    [Serializable]
    public class Axis
    {
        private readonly char[] _delimeters = { ';', ',' };

        [XmlText]
        public string Name { get; set; }

        [XmlAttribute("unitSet")]
        public string UnitSetKey { get; set; }

        [XmlAttribute("supportedNames")]
        public string SupportedNamesXml { get; set; }

        public string[] SupportedNames
        {
            // Splits on ';' or ',' and drops empty pieces, so "x;y,,z" gives x, y and z. Pieces
            // are not trimmed, and a new array is built on each read.
            get { return !string.IsNullOrEmpty(SupportedNamesXml) ? SupportedNamesXml.Split(_delimeters, StringSplitOptions.RemoveEmptyEntries) : new string[0]; }
        }

        [XmlAttribute("DPMandatory")]
        public bool DPMandatory { get; set; }
       
        [XmlIgnore]
        public UnitSet UnitSet { get; internal set; }
    }

    [Serializable]
    public class UnitSet
    {
        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlAttribute("BaseUnit")]
        public string BaseUnit { get; set; }

        [XmlAttribute("BaseWindowsUnit")]
        public string BaseWindowsUnit { get; set; }

        [XmlElement("Unit")]
        public Unit[] Units { get; set; }

        /// <summary>
        /// Picks the Windows or the generic base unit name, then returns the first Unit with that
        /// Name, or null.
        /// </summary>
        public Unit GetBaseUnit(bool useWindows)
        {
            var name = useWindows ? BaseWindowsUnit : BaseUnit;
            return Units.FirstOrDefault(u => u.Name == name);
        }
    }

    [Serializable]
    public class Unit
    {
        [XmlAttribute("mapto")]
        public string MapTo { get; set; }

        [XmlText]
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
