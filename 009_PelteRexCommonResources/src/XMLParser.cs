/*
 * Loads generic sensor headers, sensor address information and physical sensor settings on first
 * access and keeps them for the process lifetime. Each property reads a Lazy wrapper whose factory
 * deserializes XML, so parsing runs once and later reads return the same object, even a cached
 * null. Missing or malformed header and physical files yield null, and sensor information always
 * starts from an embedded resource.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using PelteRex.CommonResources.Properties;

namespace PelteRex.CommonResources
{
	public static class XMLParser
	{
		private const string SENSOR_DEFINITION_FILE = "GenericSensorHeader.xml";
		private const string PHYSICAL_SENSOR_DEFINITION_FILE = "PhysicalSensorConfig.xml";


		private static readonly Lazy<GenericSensorHeaderList> _sensorHeaderLazyWrapper =
			new Lazy<GenericSensorHeaderList>(ParseGenericSensorHeaders);

		public static GenericSensorHeaderList GenericSensorHeaders
		{
			get { return _sensorHeaderLazyWrapper.Value; }
		}


		private static readonly Lazy<StreamXmlList> _streamXmlListInstanceLazyWrapper =
			new Lazy<StreamXmlList>(ParseSensorsInformation);
		
		public static StreamXmlList SensorInformation
		{
			get { return _streamXmlListInstanceLazyWrapper.Value; }
		}

		private static GenericSensorHeaderList ParseGenericSensorHeaders()
		{
			// Only this file is resolved through SharedUtils; the physical config and
			// GenericSensors.xml are opened by bare name, relative to the current directory.
			var definitionFilePath = SharedUtils.GetFullLocalPath(SENSOR_DEFINITION_FILE);

			if (!File.Exists(definitionFilePath))
			{
				return null;
			}

			var serializer = new XmlSerializer(typeof(GenericSensorHeaderList));
			GenericSensorHeaderList sensorHeaders;
			using (var fileStream = File.Open(definitionFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (var reader = new XmlTextReader(fileStream) { XmlResolver = null })
			{
				try
				{
					sensorHeaders = (GenericSensorHeaderList)serializer.Deserialize(reader);
				}
				catch (Exception ex)
				{
					Console.WriteLine(String.Format("An error occurred parsing the {0} file: {1}", SENSOR_DEFINITION_FILE, ex.ToString()));
					sensorHeaders = null;
				}
			}
			if (sensorHeaders != null)
			{
				// Unit sets are parsed once here, before the list is cached, and are skipped when
				// deserialization failed.
				sensorHeaders.ParseUnitSets();
			}

			return sensorHeaders;
		}

		private static StreamXmlList ParseSensorsInformation()
		{
			var serializer = new XmlSerializer(typeof(StreamXmlList));
			StreamXmlList streamList;
			using (var memoryStream = new MemoryStream())
			using (var writer = new StreamWriter(memoryStream))
			{
				writer.Write(Resource.SensorsAddresses);
				// Flush pushes the buffered text into the stream and rewinding lets the reader
				// start at its first byte; without both the reader sees no XML.
				writer.Flush();
				memoryStream.Position = 0;
				using (var reader = new XmlTextReader(memoryStream))
				{
					// There is no try/catch here: a malformed resource throws out of
					// SensorInformation, and Lazy rethrows that exception on later reads.
					streamList = (StreamXmlList)serializer.Deserialize(reader);
				}
			}

			if (File.Exists("GenericSensors.xml"))
			{
				using (var fileStream = new FileStream("GenericSensors.xml", FileMode.Open, FileAccess.Read))
				using (var reader = new XmlTextReader(fileStream) { XmlResolver = null })
				{
					var customLst = (StreamXmlList)serializer.Deserialize(reader);
					// Custom entries are appended after the built-in ones, and duplicates are
					// kept.
					streamList.SensorsInfo = streamList.SensorsInfo
						.Concat(customLst.SensorsInfo)
						.ToArray();
				}
			}
			return streamList;
		}

		private static readonly Lazy<PhysicalSensors> _physicalSensorLazyWrapper =
			new Lazy<PhysicalSensors>(ParsePhysicalSensors);
		
		public static PhysicalSensors PhysicalSensors
		{
			get { return _physicalSensorLazyWrapper.Value; }
		}

		private static PhysicalSensors ParsePhysicalSensors()
		{
			if (!File.Exists(PHYSICAL_SENSOR_DEFINITION_FILE))
			{
				return null;
			}

			var serializer = new XmlSerializer(typeof(PhysicalSensors));
			PhysicalSensors physicalSensors;
			using (var fileStream = File.Open(PHYSICAL_SENSOR_DEFINITION_FILE, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (var reader = new XmlTextReader(fileStream) { XmlResolver = null })
			{
				try
				{
					physicalSensors = (PhysicalSensors)serializer.Deserialize(reader);
				}
				catch (Exception ex)
				{
					Console.WriteLine(String.Format("An error occurred parsing the {0} file: {1}", PHYSICAL_SENSOR_DEFINITION_FILE, ex.ToString()));
					physicalSensors = null;
				}
			}

			return physicalSensors;
		}
	}
}
