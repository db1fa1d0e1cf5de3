/*
 * XML-serializable record of a calibration session: a Log has a date attribute and Sensor entries,
 * each with type, LUID, success and failure kind as attributes and its result matrices as child
 * elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Brirelin.MathUtils;
using CalibrationAnalysisTool;

namespace CalibrationToolGUI
{
	public class Log
	{
		[XmlAttribute("Date")]
		public string date { get; set; }

		/// <summary>
		/// XmlElement on a list writes each Sensor as a repeated Sensors element directly under
		/// Log, with no wrapping element.
		/// </summary>
		[XmlElement("Sensors")]
		public List<Sensor> sensors { get; set; }
	}

	public class Sensor
	{
		[XmlAttribute("Type")]
		public SensorType Type { get; set; }

		[XmlAttribute("LUID")]
		public string LUID { get; set; }

		[XmlAttribute("Success")]
		public bool Success { get; set; }

		[XmlAttribute("FailureParameter")]
		public FailureType FailureParameter { get; set; }

		public Matrix Averages { get; set; }
		public Matrix ExpectedAverages { get; set; }
		public Matrix CalibratedAverages { get; set; }

		public Matrix AxisMapping { get; set; }
		public Matrix Scaling { get; set; }
		public Matrix Offset { get; set; }

		public Matrix WhiteNoise { get; set; }

		public Matrix OriginalScaling { get; set; }
		public Matrix InvertedScaling { get; set; }
		public Matrix OriginalAxisMapping { get; set; }
		public Matrix InvertedAxisMapping { get; set; }

		public Matrix ReverseMatrix { get; set; }
	}
}
