/*
 * Value type holding the options for one run: input and output paths, a step count, the sensors to
 * handle, and flags that pick the calibrate, test and related modes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalibrationToolGUI
{
	public struct CLIParam
	{
		public string LoadDumpPath { get; set; }
		public string LoadDumpBase { get; set; }
		public string OutputPath { get; set; }
		public string ImportPath { get; set; }
		public string BeforePath { get; set; }
		public string AlsConfigPath { get; set; }
		public int NumSteps { get; set; }
		/// <summary>
		/// Copies of this struct share one list instance, so adding to one copy's Sensors changes
		/// every copy.
		/// </summary>
		public List<SensorsType> Sensors { get; set; }
		public bool FlushFW { get; set; }
		public bool InertialCal { get; set; }
		public bool InertialTest { get; set; }
		public bool Calibrate { get; set; }
		public bool Test { get; set; }
		public bool MagAccuracyTest { get; set; }
		public bool Offline { get; set; }
		public bool CheckAxisMapping { get; set; }
		public bool PrimaryOnly { get; set; }
		public bool NoGyroRotation { get; set; }
		public bool SecondaryOnly { get; set; }
		/// <summary>
		/// True when Sensors contains ACC, GYR or MAG; default(CLIParam) leaves Sensors null, so
		/// reading this before Sensors is set throws.
		/// </summary>
		public Boolean isInertial => Sensors.Contains(SensorsType.ACC) || Sensors.Contains(SensorsType.GYR) || Sensors.Contains(SensorsType.MAG);
	}
}
