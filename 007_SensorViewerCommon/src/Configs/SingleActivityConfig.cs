namespace SensorViewer.Common.Configs
{
    /// <summary>
    /// Subscription to one activity
    /// </summary>
    [System.Serializable]
    public class SingleActivityConfig : Config
    {
        public string Name { get; set; }
        public bool Value { get; set; }
    }
}
