/*
 * Console-side main data model. Each constructor creates the CLI settings models, then loads a
 * configuration and blocks until loading finishes. Log messages are written straight to standard
 * output.
 */
using System.IO;
using SensorViewer.Common;
using SensorViewer.Common.Enums;
using SensorViewer.Common.Utils;
using SensorViewer.Mediator;

namespace SensorViewer.CLI.DataModels
{
	public class MainCliDataModel : MainDataModel
	{
		#region Constructors
		public MainCliDataModel(string inputConfigFilePath)
		{
			SettingsDataModel = new SettingsCliDataModel(this);

			// A missing or empty path only logs an error and returns, leaving the model with no
			// configuration loaded.
			if (string.IsNullOrEmpty(inputConfigFilePath))
			{
				PrintLog("No config file", MessageType.Error);
				return;
			}

			if (!File.Exists(inputConfigFilePath))
			{
				PrintLog("File was not found", MessageType.Error);
				return;
			}

			PrintLog(string.Format("Loading configuration from file {0}", inputConfigFilePath), MessageType.Normal);
			SettingsDataModel.ConfigDataModel.LoadConfigFromFile(inputConfigFilePath).Wait();
			// The log path is printed only when loading has left a data logger set.
			if (CsvLogger.DataLogger != null)
			{
				PrintLog("Logs will be written to " + SettingsDataModel.LoggingSettingsDataModel.LogPath, MessageType.Normal);
			}
		}

		public MainCliDataModel(string inputConfigFilePath, ApiType apiType)
		{
			SettingsDataModel = new SettingsCliDataModel(this);
			// Falls back to default settings for apiType whenever no existing input file is given.
			if (!string.IsNullOrEmpty(inputConfigFilePath) && File.Exists(inputConfigFilePath))
			{
				SettingsDataModel.ConfigDataModel.LoadConfigFromFile(inputConfigFilePath).Wait();
			}
			else
			{
				SettingsDataModel.ConfigDataModel.LoadDefaultEmptyConfig(apiType).Wait();
			}
		}
		#endregion

		protected sealed override void SaveLog(string message, MessageType messageType)
		{
			// Every message type, errors included, goes to standard output unchanged.
			System.Console.WriteLine(message);
		}

		protected override bool IfAsyncGettingSensors { get { return false; } }
	}
}
