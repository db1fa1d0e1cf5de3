using System.IO;
using System.Linq;
using System.Windows.Input;
using Microsoft.Win32;
using SensorViewer.Common.Configs;
using SensorViewer.Common.Utils;
using SensorViewer.Mediator;
using WpfResources;

namespace SensorViewer.App.ViewModels
{
    /// <summary>
    /// Loads and saves the configuration from the main window; settings stay disabled while a
    /// configuration loads.
    /// </summary>
    public class ConfigManagerViewModel : ConfigDataModel
    {
        private const string FILE_FILTER = "Configuration (*.xml)|*.xml";

        private readonly MainViewModel _mainViewModel;

        private ICommand _loadConfigCommand;
        private ICommand _saveConfigCommand;
        private ICommand _saveDefaultConfigCommand;

        public ConfigManagerViewModel(MainViewModel mainViewModel) : base(mainViewModel)
        {
            _mainViewModel = mainViewModel;
        }

        /// <summary>
        /// Loads the first default place that holds a configuration, or an empty one for the
        /// default API when none does.
        /// </summary>
        public void LoadDefault()
        {
            var path = ConfigurationManager.DefaultPaths.FirstOrDefault(File.Exists);
            _mainViewModel.RunActionWithDisabledSettings(() => path != null
                ? LoadConfigFromFile(path)
                : LoadDefaultEmptyConfig(ApiTypeUtils.GetDefaultApiType()));
        }

        public ICommand LoadConfigCommand => _loadConfigCommand ?? (_loadConfigCommand = new RelayCommand(o =>
        {
            var fileDialog = new OpenFileDialog { Filter = FILE_FILTER, RestoreDirectory = true };
            if (fileDialog.ShowDialog() == true)
                _mainViewModel.RunActionWithDisabledSettings(() => LoadConfigFromFile(fileDialog.FileName));
        }));

        public ICommand SaveConfigCommand => _saveConfigCommand ?? (_saveConfigCommand = new RelayCommand(o =>
        {
            var fileDialog = new SaveFileDialog { Filter = FILE_FILTER, DefaultExt = "xml", RestoreDirectory = true };
            if (fileDialog.ShowDialog() == true)
                SaveToFile(fileDialog.FileName);
        }));

        /// <summary>
        /// Saves to the default places LoadDefault reads at the next start.
        /// </summary>
        public ICommand SaveDefaultConfigCommand => _saveDefaultConfigCommand ?? (_saveDefaultConfigCommand = new RelayCommand(o => SaveToFile(null)));
    }
}
