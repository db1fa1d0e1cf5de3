/*
 * CLI logging-settings model that passes the main model straight to its base.
 */
using SensorViewer.Common;
using SensorViewer.Mediator;

namespace SensorViewer.CLI.DataModels
{
	public class LoggingsSettingsCliDataModel : LoggingSettingsDataModel
	{
		public LoggingsSettingsCliDataModel(MainDataModel mainDataModel)
			: base(mainDataModel)
		{
		}
	}
}
