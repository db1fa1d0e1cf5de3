using System.Collections.Generic;

namespace SensorViewer.Common.Configs
{
    /// <summary>
    /// Config for sensitivity
    /// </summary>
    [System.Serializable]
    public class SensitivityConfig : PropertyConfig
    {
        /// <summary>
        /// Sensitivity configs
        /// </summary>
        public List<SingleSensitivityConfig> SingleSensitivities { get; set; }
    }
}
