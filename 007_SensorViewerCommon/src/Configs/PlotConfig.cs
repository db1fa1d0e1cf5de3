using System.Collections.Generic;
using System.Xml.Serialization;

namespace SensorViewer.Common.Configs
{
    /// <summary>
    /// Represents plot window config
    /// </summary>
    public class PlotConfig : Config
    {
        /// <summary>
        /// List of disabled axes
        /// </summary>
        [XmlArray()]
        [XmlArrayItem(ElementName = "Axis")]
        public List<string> DisabledAxesInChart { get; set; }
    }
}
