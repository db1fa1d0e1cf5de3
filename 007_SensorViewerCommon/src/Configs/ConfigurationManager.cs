using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace SensorViewer.Common.Configs
{
    /// <summary>
    /// Reads and writes the application's configuration as XML.
    /// </summary>
    public class ConfigurationManager
    {
        private const string DEFAULT_FILE_NAME = "SensorViewerConfig.xml";

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(MainConfig));

        /// <summary>
        /// Default places, the user's first: the user's application data folder and the program's folder.
        /// </summary>
        public static readonly string[] DefaultPaths =
        {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SensorViewer", DEFAULT_FILE_NAME),
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DEFAULT_FILE_NAME)
        };

        public MainConfig LoadFromFile(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (MainConfig)Serializer.Deserialize(stream);
            }
        }

        public void SaveToFile(string path, MainConfig config)
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(directory);
            using (var stream = File.Create(path))
            {
                Serializer.Serialize(stream, config);
            }
        }

        /// <summary>
        /// Writes the config to each default place it can, and returns the places written.
        /// </summary>
        public IEnumerable<string> SaveDefault(MainConfig config)
        {
            var written = new List<string>();
            foreach (var path in DefaultPaths)
            {
                try
                {
                    SaveToFile(path, config);
                    written.Add(path);
                }
                catch (Exception)
                {
                    // An unwritable place (e.g. a protected program folder) is skipped.
                }
            }
            return written;
        }
    }
}
