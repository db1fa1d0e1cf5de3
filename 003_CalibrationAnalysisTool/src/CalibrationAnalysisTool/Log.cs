/*
 * Maps a calibration log XML document with a Log root, its Date and Type attributes and repeated
 * Sensors or Sensor child elements, each read into its own list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CalibrationAnalysisTool
{
    [XmlRoot("Log")]
    public class Log
    {
        [XmlAttribute("Date")]
        public string date { get; set; }

        [XmlAttribute("Type")]
        public string type { get; set; }

        [XmlElement("Sensors")]
        public List<Sensor> sensors { get; set; } // Sensors Calibration Solution

        [XmlElement("Sensor")]
        public List<Sensor> sensor { get; set; } // Sensors Calibration Solution
    }
}
