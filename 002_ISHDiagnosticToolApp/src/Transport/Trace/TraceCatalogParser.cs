/*
 * Formats trace log messages as text lines, taking component names from an XML catalog that the
 * first GetInstance call loads. Each child element of the root supplies one name, by its position,
 * from its string attribute.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using ISHDiagnosticTool.Transport.Trace.Model;

namespace ISHDiagnosticTool.Transport.Trace
{
    /// <summary>
    /// Turns trace log messages into text lines, naming their component from the components catalog.
    /// </summary>
    public class TraceCatalogParser
    {
        private static TraceCatalogParser instance;

        private readonly string[] components;

        private TraceCatalogParser()
        {
            this.components = XDocument.Load(@".\Resource\TraceComponents.xml").Root.Elements()
                .Select(e => (string)e.Attribute("string")).ToArray();
        }

        public static TraceCatalogParser GetInstance()
        {
            return instance ?? (instance = new TraceCatalogParser());
        }

        public string GetMessage(TraceLogMessage message)
        {
            // A component number past the end of the catalog falls back to the number itself, so
            // with a 20-name catalog component 25 prints as 25.
            string component = message.Component < this.components.Length ? this.components[message.Component] : message.Component.ToString();
            return string.Format("[{0}] {1} {2}: {3}{4}", message.Timestamp, component, message.Priority, message.Text, Environment.NewLine);
        }
    }
}
