using System.Xml.Serialization;

namespace SensorViewer.Common.Configs
{
    /// <summary>
    /// Base of every saved configuration; the includes let XmlSerializer write and read its kinds.
    /// </summary>
    [System.Serializable]
    [XmlInclude(typeof(PrimitivePropertyConfig<uint>))]
    [XmlInclude(typeof(PrimitivePropertyConfig<double>))]
    [XmlInclude(typeof(PrimitivePropertyConfig<string>))]
    [XmlInclude(typeof(SensitivityConfig))]
    [XmlInclude(typeof(ActivityConfig))]
    public abstract class Config
    {
    }
}
