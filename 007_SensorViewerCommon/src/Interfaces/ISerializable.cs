using SensorViewer.Common.Configs;

namespace SensorViewer.Common.Interfaces
{
    /// <summary>
    /// Saves and restores a state as a configuration.
    /// </summary>
    public interface ISerializable
    {
        Config Serialize();
        void Deserialize(Config config);
    }
}
