/*
 * Settings view model tied to the MainViewModel. It hands new config manager and logging view
 * models to its base and exposes them under their concrete types. It adds change notification for
 * LastMessage, the selected API and the sensor counters. Counters are computed from the main
 * model's Sensors on each read, and UpdateCounters, called when sensors change, raises their
 * notifications so bindings read them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelteRex;
using PelteRex.CommonResources;
using SensorViewer.Common;
using SensorViewer.Common.Enums;
using SensorViewer.Mediator;

namespace SensorViewer.App.ViewModels 
{
    public class SettingsViewModel : SettingsDataModel
    {
        private readonly MainViewModel _mainViewModel;
        private bool _isSettingEnabled;

        public SettingsViewModel(MainViewModel mainViewModel):base(mainViewModel, new ConfigManagerViewModel(mainViewModel), new LoggingSettingsViewModel(mainViewModel))
        {
            _mainViewModel = mainViewModel;
            // Settings start enabled, and MainViewModel.RunActionWithDisabledSettings turns them
            // off during its actions.
            IsSettingEnabled = true;
        }

        public MainViewModel MainViewModel => _mainViewModel;
        public ConfigManagerViewModel ConfigManagerViewModel => ConfigDataModel as ConfigManagerViewModel;
        public LoggingSettingsViewModel LoggingSettingsViewModel => LoggingSettingsDataModel as LoggingSettingsViewModel;

        public bool IsSettingEnabled
        {
            get
            {
                return _isSettingEnabled;
            }
            set
            {
                _isSettingEnabled = value;
                RaisePropertyChanged(nameof(IsSettingEnabled));
            }
        }
        public KeyValuePair<ApiType, bool> SelectedApi
        {
            get
            {
                // Returns the AvailableApis entry whose key is the current API type, or a default
                // pair when none matches.
                return AvailableApis.FirstOrDefault(e => e.Key == GetApiType());
            }
            set
            {
                LastMessage = "Changing Api to:" + value.Key.GetDescriptionOrDefault();

                // The task is not awaited, so the setter returns before the change finishes.
                // SetApiTypeAsync raises SelectedApi once it is done.
                SetApiTypeAsync(value.Key);
            }
        }

        public override async Task<bool> SetApiTypeAsync(ApiType value)
        {
            Task<bool> task = base.SetApiTypeAsync(value);
            
            await task;

            LastMessage = "Api Changed";

            RaisePropertyChanged(nameof(SelectedApi));

            // The task has already completed at the await above, so Result does not block.
            return task.Result;
        }

        public override string LastMessage
        {
            get
            {
                return base.LastMessage;
            }
            set
            {
                base.LastMessage = value;
                RaisePropertyChanged(nameof(LastMessage));
            }
        }

        public int CountOfAllSensors => _mainViewModel.Sensors.Count;
        public int CountOfSelectedSensors => _mainViewModel.Sensors.Count(e => e.IsSelected);
        public int CountOfPollingSensors => _mainViewModel.Sensors.Count(e => e.IsPollingEnabled);
        public int CountOfStreamingSensors => _mainViewModel.Sensors.Count(e => e.IsStreamingEnabled);


        public void UpdateCounters()
        {
            RaisePropertyChanged(nameof(CountOfAllSensors));
            RaisePropertyChanged(nameof(CountOfSelectedSensors));
            RaisePropertyChanged(nameof(CountOfPollingSensors));
            RaisePropertyChanged(nameof(CountOfStreamingSensors));
        }
    }
}
