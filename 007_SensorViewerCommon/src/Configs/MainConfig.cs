using SensorViewer.Common.Enums;
using System.Collections.Generic;

namespace SensorViewer.Common.Configs
{
    /// <summary>
    /// Represents main application config
    /// </summary>
    [System.Serializable]
    public class MainConfig : Config
    {
        /// <summary>
        /// Api type of application - IRefreshableSensorsApi/ISensorsApi
        /// </summary>
        public ApiType ApiType { get; set; }
        /// <summary>
        /// List of sensor's config
        /// </summary>
        public List<SensorConfig> Sensors { get; set; }
        /// <summary>
        /// Log window config
        /// </summary>
        public LoggingConfig LoggingConfig { get; set; }
    }
}
