using System.Collections.Generic;

namespace SensorViewer.Common.Configs
{
    /// <summary>
    /// Config for subscribed activities
    /// </summary>
    [System.Serializable]
    public class ActivityConfig : PropertyConfig
    {
        public List<SingleActivityConfig> SingleActivity { get; set; }
    }
}
