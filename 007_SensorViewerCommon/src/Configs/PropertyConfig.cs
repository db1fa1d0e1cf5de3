using SensorViewer.Common.Enums;

namespace SensorViewer.Common.Configs
{
    /// <summary>
    /// Represents config of one read-write property
    /// </summary>
    [System.Serializable]
    public class PropertyConfig : Config
    {
        /// <summary>
        /// Property the config restores
        /// </summary>
        public ReadWriteSensorProperty PropertyType { get; set; }
    }
}
