/*
 * Builds the CLI settings model, wiring in CLI config and logging models that share the same main
 * model.
 */
using SensorViewer.Common;
using SensorViewer.Mediator;

namespace SensorViewer.CLI.DataModels
{
	public class SettingsCliDataModel : SettingsDataModel
	{
		public SettingsCliDataModel(MainDataModel mainDataModel) : base(mainDataModel, new ConfigCliDataModel(mainDataModel), new LoggingsSettingsCliDataModel(mainDataModel))
		{
		}
	}
}
