using SensorViewer.Mediator;

namespace SensorViewer.App.ViewModels
{
    /// <summary>
    /// CSV logging switch and folder for the main window.
    /// </summary>
    public class LoggingSettingsViewModel : LoggingSettingsDataModel
    {
        public LoggingSettingsViewModel(MainViewModel mainViewModel) : base(mainViewModel)
        {
        }
    }
}
