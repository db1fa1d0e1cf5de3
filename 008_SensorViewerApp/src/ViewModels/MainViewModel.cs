/*
 * Main view model of the sensor viewer. It owns the settings view model and exposes two live views
 * over the shared Sensors collection: a name-sorted list filtered by text, and a list of selected
 * sensors. It keeps tri-state "all" flags and the settings counters current by listening to each
 * sensor's PropertyChanged. Commands save, clear and fill the event log, open the help document
 * and refresh the API. Log entries and view refreshes are posted to the interface synchronization
 * context because changes can arrive from other threads.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using PelteRex;
using Microsoft.Win32;
using SensorViewer.Common;
using SensorViewer.Common.Enums;
using SensorViewer.Common.Interfaces;
using SensorViewer.Common.Utils;
using SensorViewer.Common.ViewModels;
using SensorViewer.Mediator;
using WpfResources;

namespace SensorViewer.App.ViewModels
{
    public class MainViewModel : MainDataModel
    {
        private const string DOCUMENATION_FILE_NAME = "SensorViewer Manual.pdf";

        private ICommand _showHelpCommand;
        private ICommand _saveLogsCommand;
        private ICommand _clearLogsCommand;

        private ICommand _refreshViewCommand;

        /// <summary>
        /// Both views wrap the same Sensors collection, but each CollectionViewSource has its own
        /// filter, so refreshing one does not re-filter the other.
        /// </summary>
        readonly CollectionViewSource _filteredSensorsViewSource;
        readonly CollectionViewSource _selectedSensorsViewSource;

        private bool _isFilterOn;
        private bool _isPollEnabled;

        public MainViewModel()
        {
            // SettingsDataModel is set to a SettingsViewModel so the SettingsViewModel property
            // used for counters and messages is non-null. The default configuration is then loaded
            // through its config manager.
            SettingsDataModel = new SettingsViewModel(this);

            ((SettingsViewModel)SettingsDataModel).ConfigManagerViewModel.LoadDefault();

            _filteredSensorsViewSource = new CollectionViewSource
            {
                Source = Sensors,
                SortDescriptions =
                {
                    new SortDescription("SensorName", ListSortDirection.Ascending),
                }
            };
            // A CollectionViewSource re-runs this filter on collection changes and on Refresh, but
            // not when a sensor's properties change.
            _filteredSensorsViewSource.Filter += (sender, args) => args.Accepted = Filter(args.Item);

            _selectedSensorsViewSource = new CollectionViewSource
            {
                Source = Sensors
            };
            // Toggling IsSelected does not re-filter this view by itself, so SensorPropertyChanged
            // refreshes it.
            _selectedSensorsViewSource.Filter += (sender, args) => args.Accepted = ((SensorViewModel)args.Item).IsSelected;

            AboutWindowViewModel = new AboutWindowViewModel();

            // Keeps each sensor's PropertyChanged subscription in step with membership. Removed
            // items are unsubscribed and added ones subscribed, so the aggregate flags react only
            // to sensors still in the list.
            Sensors.CollectionChanged += (sender, args) =>
            {
                if (args.OldItems != null)
                {
                    foreach (SensorViewModel sensorModel in args.OldItems)
                    {
                        sensorModel.PropertyChanged -= SensorPropertyChanged;
                        SettingsViewModel.UpdateCounters();
                    }
                }

                if (args.NewItems != null)
                {
                    foreach (SensorViewModel sensorModel in args.NewItems)
                    {
                        sensorModel.PropertyChanged += SensorPropertyChanged;
                        SettingsViewModel.UpdateCounters();
                    }
                }

                RaisePropertyChanged("IsAnySensorSelected");
                RaisePropertyChanged(nameof(AreSensorsAvailable));
            };
        }

        /// <summary>
        /// Accepts every item while Filters has no text. Otherwise it accepts a SensorViewModel
        /// whose SensorName contains the text, ignoring case, and rejects any other object. For
        /// example, filter "temp" accepts "CpuTemperature" but not "FanSpeed".
        /// </summary>
        private bool Filter(object objectSensor)
        {
            if (Filters.IsNullOrEmpty())
                return true;

            var sensorModel = objectSensor as SensorViewModel;
            return sensorModel != null && sensorModel.SensorName.Contains(_filters, StringComparison.OrdinalIgnoreCase);
        }

        string _filters = string.Empty;

        /// <summary>
        /// Block list of the log console, assigned from outside. While it is null, SaveLog drops
        /// messages, saving writes an empty file and clearing only sets the status message.
        /// </summary>
        internal BlockCollection LogParagraphs { get; set; }

        /// <summary>
        /// Turns one sensor's property change into notifications for the aggregate properties that
        /// depend on it. Other property names are ignored.
        /// </summary>
        private void SensorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsSelected":
                    RaisePropertyChanged("IsAnySensorSelected");
                    RaisePropertyChanged("AreAllSensorsSelected");
                    SettingsViewModel.UpdateCounters();
                    // The refresh is posted to the interface context because the change can be
                    // raised from any thread.
                    GlobalSynchronizationContext.InterfaceSynchronizationContext.Post(o => SelectedList.Refresh(), null);
                    break;
                case "IsPollingEnabled":
                    RaisePropertyChanged("AreAllSensorPollingEnabled");
                    SettingsViewModel.UpdateCounters();
                    break;
                case "IsStreamingEnabled":
                // AreAllSensorEventsEnabled also depends on whether streaming can be changed,
                // because that getter ignores sensors that cannot change.
                case "IsStreamingCanBeChanged":
                    RaisePropertyChanged("AreAllSensorEventsEnabled");
                    SettingsViewModel.UpdateCounters();
                    break;
            }
        }

        public ICollectionView FilterList => _filteredSensorsViewSource.View;
        public ICollectionView SelectedList => _selectedSensorsViewSource.View;

        public string Filters
        {
            get
            {
                return _filters;
            }
            set
            {
                _filters = value;
                RaisePropertyChanged("Filters");
                // The view is refreshed before the three flags are raised, because their getters
                // read FilterList and must see the new membership.
                FilterList.Refresh();
                RaisePropertyChanged(nameof(AreAllSensorsSelected));
                RaisePropertyChanged(nameof(AreAllSensorEventsEnabled));
                RaisePropertyChanged(nameof(AreAllSensorPollingEnabled));
            }
        }

        public ICommand SaveLogsCommand => _saveLogsCommand ?? (_saveLogsCommand = new RelayCommand(SaveLogsActionHandler));

        const string SAVE_ACTION_TITLE = "Save event";
        const string FILE_NAME_DEFAULT = "EventLogs";
        const string FILE_DEFAULT_EXT = "txt";

        private void SaveLogsActionHandler(object obj)
        {
            SaveFileDialog fileDialog = new SaveFileDialog
            {
                InitialDirectory = Directory.GetCurrentDirectory(),
                RestoreDirectory = true,
                DefaultExt = FILE_DEFAULT_EXT,
                FileName = FILE_NAME_DEFAULT,
                Title = SAVE_ACTION_TITLE,
            };

            if(fileDialog.ShowDialog() != true) return;

            SettingsViewModel.LastMessage = "Saving logs to file: " + fileDialog.FileName;

            try
            {
                using (var sw = File.CreateText(fileDialog.FileName))
                {
                    if (LogParagraphs != null) {
                        // For each Paragraph, this writes the text of its first inline when that
                        // inline is a Run. Other blocks, and paragraphs that start with a
                        // different inline, are skipped.
                        foreach (Run line in LogParagraphs.OfType<Paragraph>().Select(k => k.Inlines.FirstInline).OfType<Run>()) {
               
                            sw.WriteLine(line.Text);

                        }
                    }
                }

                SettingsViewModel.LastMessage = "Logs saved to: " + fileDialog.FileName;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // Only IO and access errors are shown here. Any other exception propagates out of
                // the command.
                MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand ClearLogsCommand => _clearLogsCommand ?? (_clearLogsCommand = new RelayCommand(ClearLogsActionHandler));

        private void ClearLogsActionHandler(object obj)
        {
            if (LogParagraphs != null)
                LogParagraphs.Clear();
            SettingsViewModel.LastMessage = "Events console cleared.";
        }

        public SettingsViewModel SettingsViewModel => SettingsDataModel as SettingsViewModel;

        public ICommand HelpCommand => _showHelpCommand ?? (_showHelpCommand = new RelayCommand(ShowHelpActionHandler, CanShowHelp));
        
        private void ShowHelpActionHandler(object val)
        {

            // The file is checked again because it may have been removed after CanExecute last
            // ran.
            if(!CanShowHelp(null))
            {
                MessageBox.Show($"Documentation file {DOCUMENATION_FILE_NAME} not found.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                SettingsDataModel.LastMessage = "Opening documentation file.";
                Process.Start(DOCUMENATION_FILE_NAME);
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                // A Win32Exception from starting the process is shown to the user instead of
                // propagating.
                MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private static bool CanShowHelp(object val)
        {
            return File.Exists(DOCUMENATION_FILE_NAME);
        }

        public ICommand RefreshCommand => _refreshViewCommand ?? (_refreshViewCommand = new AsyncRelayCommand(o => Refresh()));

        /// <summary>
        /// Saves the current configuration before awaiting ResetApiAsync. It does nothing when
        /// SettingsViewModel is null.
        /// </summary>
        private async Task Refresh()
        {
            var settings = SettingsViewModel;
            if (settings != null)
            {
                settings.ConfigManagerViewModel.SaveCurrentConfiguration();
                await settings.ResetApiAsync();
            }
        }

        /// <summary>
        /// Tri-state over the filtered sensors only. It is true when the list is non-empty and
        /// every sensor is selected, null when some are, and false when none are or the list is
        /// empty. For example, three visible sensors with one selected give null.
        /// </summary>
        public bool? AreAllSensorsSelected
        {
            get
            {
                var sensors = FilterList.Cast<SensorViewModel>().ToArray();
                if (sensors.Any())
                {
                    if (sensors.All(sensor => sensor.IsSelected))
                        return true;
                }

                if (sensors.Any(sensor => sensor.IsSelected))
                    return null;

                return false;
            }
            set
            {
                if (!value.HasValue) return;

                // Only sensors passing the current filter are changed, and hidden ones keep their
                // selection.
                foreach (SensorViewModel item in FilterList)
                {
                    item.IsSelected = value.Value;
                }

                SettingsDataModel.LastMessage = value.Value ? "All sensors added to view." : "All sensors removed from view.";

                RaisePropertyChanged(nameof(AreAllSensorsSelected));
            }
        }

        public bool? AreAllSensorEventsEnabled
        {
            // Sensors whose streaming cannot be changed are ignored in the "all" test. The result
            // is false when every visible sensor is fixed, true when every changeable one streams,
            // null when some stream, and false otherwise. For example, A streaming with B fixed
            // gives true, and A stopped, B fixed, C streaming gives null.
            get
            {
                var sensors = FilterList.Cast<SensorViewModel>().ToArray();

                if (sensors.Any() && sensors.All(sensor => !sensor.IsStreamingCanBeChanged))
                {
                    return false;
                }
                
                if (sensors.Any() && sensors.All(sensor => sensor.IsStreamingEnabled || !sensor.IsStreamingCanBeChanged))
                {
                    return true;
                }

                if (sensors.Any(sensor => sensor.IsStreamingEnabled))
                {
                    return null;
                }

                return false;
            }
            set
            {
                if (!value.HasValue) return;

                // The sensors are set concurrently on several threads, so their PropertyChanged
                // handlers can run off the UI thread.
                Parallel.ForEach(FilterList.Cast<SensorViewModel>(), sensor => { sensor.IsStreamingEnabled = value.Value; });

                SettingsDataModel.LastMessage = value.Value ? "Streaming for all sensors started." : "Streaming for all sensors stopped.";

                RaisePropertyChanged(nameof(AreAllSensorEventsEnabled));
            }
        }

        public bool? AreAllSensorPollingEnabled
        {
            // Uses the same tri-state rule as AreAllSensorsSelected, applied to IsPollingEnabled.
            get
            {
                var sensors = FilterList.Cast<SensorViewModel>().ToArray();
                if (sensors.Any() && sensors.All(sensor => sensor.IsPollingEnabled))
                {
                    return true;
                }

                if (sensors.Any(sensor => sensor.IsPollingEnabled))
                {
                    return null;
                }

                return false;
            }
            set
            {
                if (!value.HasValue) return;

                foreach (SensorViewModel item in FilterList)
                {
                    item.IsPollingEnabled = value.Value;
                }

                SettingsDataModel.LastMessage = value.Value ? "Polling for all sensors started." : "Polling for all sensors stopped.";

                RaisePropertyChanged(nameof(AreAllSensorPollingEnabled));
            }
        }

        /// <summary>
        /// Convert.ToBoolean gives false for a missing key and accepts "true" or "false" in any
        /// case, but throws FormatException for other text. It never yields null.
        /// </summary>
        public bool? IsPollingFunctionEnabled => Convert.ToBoolean(ConfigurationManager.AppSettings["IsEnablePoll"]);

        protected override void SaveLog(string message, MessageType messageType)
        {
            if (LogParagraphs == null) return;

            // Paragraphs and brushes are created and added on the interface context, so the
            // timestamp is taken when the posted callback runs.
            GlobalSynchronizationContext.InterfaceSynchronizationContext.Post(o =>
            {
                var color = MessageTypeHelper.GetMessageColor(messageType);
                var colorBrush = new SolidColorBrush(color);
                
                LogParagraphs.Add(new Paragraph(new Run(DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss] ") + message))
                {
                    Foreground = colorBrush
                });
            }, null);
        }

        protected override bool IfAsyncGettingSensors => true;

        /// <summary>
        /// Disables the settings while the action runs and re-enables them even if it fails. An
        /// exception is logged by its message through PrintLog and not rethrown.
        /// </summary>
        public async Task RunActionWithDisabledSettings(Func<Task> action)
        {
            try
            {
                SettingsViewModel.IsSettingEnabled = false;

                // ConfigureAwait(false) lets the remaining code, including the finally block,
                // resume off the UI context.
                await action.Invoke().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                PrintLog(e.Message, MessageType.Error);
            }
            finally
            {
                SettingsViewModel.IsSettingEnabled = true;
                // AreSensorsAvailable depends on IsSettingEnabled, so it is raised again once the
                // settings are back on.
                RaisePropertyChanged(nameof(AreSensorsAvailable));
            }
        }

        /// <summary>
        /// Checks all sensors, not only those that pass the filter.
        /// </summary>
        public bool IsAnySensorSelected => Sensors.Any(s => s.IsSelected);
        
        public bool AreSensorsAvailable => Sensors.Any() && (SettingsViewModel?.IsSettingEnabled ?? false);

        public AboutWindowViewModel AboutWindowViewModel { get; private set; }

        public bool IsFilterOn
        {
            get { return _isFilterOn; }
            set
            {
                _isFilterOn = value;
                if (!_isFilterOn)
                {
                    // Going through the Filters setter refreshes the view and the aggregate flags.
                    Filters = string.Empty;
                }
                RaisePropertyChanged(nameof(IsFilterOn));
            }
        }

    }
}
