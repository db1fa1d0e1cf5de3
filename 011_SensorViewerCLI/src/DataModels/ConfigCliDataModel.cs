/*
 * CLI configuration model that passes the main model straight to its base.
 */
using SensorViewer.Mediator;
using SensorViewer.Common;

namespace SensorViewer.CLI.DataModels
{
	public class ConfigCliDataModel : ConfigDataModel
	{
		public ConfigCliDataModel(MainDataModel mainDataModel)
			: base(mainDataModel)
		{
		}
	}
}
