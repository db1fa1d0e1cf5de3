/*
 * Builds paths relative to the running assembly's folder, deserializes one named element taken out
 * of an XML string, and tells whether the platform is not Windows.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace PelteRex.CommonResources
{
    public static class SharedUtils
    {
        public static string GetFullLocalPath(string relativePath)
        {
            // If no directory can be found, the relative path is returned unchanged and resolves
            // against the current directory.
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, relativePath);
        }

        /// <summary>
        /// Parse <paramref name="nodeName"/> in <paramref name="allXml"/> into <typeparamref name="T"/>
        /// </summary>
        public static T GetParsedXmlNode<T>(string allXml, string nodeName, string fileName)
        {
            // Deserialize the required element directly, rather than the full document 
            var serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(nodeName));

            // Prohibiting DTDs and setting no resolver stops external entities from being loaded.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, IgnoreWhitespace = true };
            XDocument document;
            using (var xmlReader = XmlReader.Create(new StringReader(allXml), settings))
            {
                document = XDocument.Load(xmlReader);
            }

            // Only the first matching element in document order is used, and the name is matched
            // with no namespace.
            var nodes = document.Descendants(nodeName).FirstOrDefault();
            if (nodes == null)
            {
                throw new InvalidOperationException(string.Format("Requested XML node {0} not found in sensor definition file {1}", nodeName, fileName));
            }
            using (var nodeReader = new StringReader(nodes.ToString()))
            {
                // The serializer's root is nodeName, which matches the root of the extracted
                // fragment.
                return (T)serializer.Deserialize(nodeReader);
            }
        }

        /// <summary>
        /// For Linux (and Mac?) detection
        /// </summary>
        public static bool IsLinux
        {
            get
            {
                int p = (int)Environment.OSVersion.Platform;
                // Values 4 and 6 are PlatformID.Unix and PlatformID.MacOSX, and 128 is also
                // counted as Unix.
                return (p == 4) || (p == 6) || (p == 128);
            }
        }
    }
}
