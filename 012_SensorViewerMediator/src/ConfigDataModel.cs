/*
 * Keeps a current configuration and moves it between files, the settings models and the sensor
 * view models. Loading, from a file or from defaults, goes through UpdateConfiguration. It stores
 * the config, sets the API type, restores the logging settings and, when needed, applies the
 * stored sensor configs to the existing sensors. The stored config is read again by
 * UpdateSensorViewModel, which MainDataModel calls as each sensor view model is created, so
 * sensors that appear after a load still get their saved settings. Saving builds a fresh config
 * from the current API type, the logging settings and the serialized sensors.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SensorViewer.Common.Configs;
using SensorViewer.Common.Enums;
using SensorViewer.Common.Interfaces;
using SensorViewer.Common.Utils;

namespace SensorViewer.Mediator
{
    public abstract class ConfigDataModel
    {
        private const string SETTINGS_SAVED = "Settings saved to file: {0}";

        /// <summary>
        /// Set by every load and by SaveCurrentConfiguration, but not by SaveToFile. It is null at
        /// first and again after ClearConfiguration; while it is null, UpdateSensorViewModel leaves
        /// sensors unchanged.
        /// </summary>
        private MainConfig _currentDefaultConfiguration;

        protected ConfigDataModel(MainDataModel mainDataModel)
        {
            Manager = new ConfigurationManager();
            MainDataModel = mainDataModel;
            
        }

        protected MainDataModel MainDataModel
        {
            get; private set;
        }

        protected ConfigurationManager Manager { get; private set; }


        public async Task LoadConfigFromFile(string fileName)
        {
            MainConfig mainConfig = Manager.LoadFromFile(fileName);
            // This method has no catch, so an exception from Manager.LoadFromFile reaches the
            // caller and the stored config stays as it was.
            await UpdateConfiguration(mainConfig);
        }

        public async Task LoadDefaultEmptyConfig(ApiType apiType)
        {
            MainConfig mainConfig = GetDefaultConfig();
            // Only the API type differs from the defaults and the sensor list is empty. Existing
            // sensors therefore keep their settings, and new sensors find no stored config to
            // apply.
            mainConfig.ApiType = apiType;
            await UpdateConfiguration(mainConfig);
        }

        /// <summary>
        /// Builds the same config as SaveToFile but only keeps it in memory, so sensors created
        /// afterwards pick it up through UpdateSensorViewModel. Any exception, such as a Serialize
        /// result that is not a SensorConfig, is logged and leaves the stored config unchanged,
        /// because the assignment comes after the loop.
        /// </summary>
        public void SaveCurrentConfiguration()
        {
            try
            {
                MainConfig config = GetDefaultConfig();
                config.ApiType = MainDataModel.SettingsDataModel.GetApiType();
                foreach (ISensorViewModel sensor in MainDataModel.Sensors)
                {
                    config.Sensors.Add((SensorConfig)sensor.Serialize());
                }
                _currentDefaultConfiguration = config;
            }
            catch (Exception exception)
            {
                MainDataModel.PrintLog(exception.Message, MessageType.Error);
            }
        }

        public void SaveToFile(string path)
        {
            try
            {
                MainConfig config = GetDefaultConfig();
                config.ApiType = MainDataModel.SettingsDataModel.GetApiType();
                foreach (ISensorViewModel sensor in MainDataModel.Sensors)
                {
                    config.Sensors.Add((SensorConfig)sensor.Serialize());
                }
                // A null path lets Manager pick the default locations. Each returned path is
                // logged, while LastMessage shows only the first; if none is returned, First
                // throws and the catch logs the error.
                if(path==null)
                {
                    var pathes = Manager.SaveDefault(config).ToList();
                    MainDataModel.SettingsDataModel.LastMessage = string.Format(SETTINGS_SAVED, pathes.First());
                    foreach(var save in pathes)
                    {
                        MainDataModel.PrintLog(string.Format(SETTINGS_SAVED, save), MessageType.Success);
                    }
                }
                else
                {
                    Manager.SaveToFile(path, config);
                    MainDataModel.SettingsDataModel.LastMessage = string.Format(SETTINGS_SAVED, path);
                    MainDataModel.PrintLog(string.Format(SETTINGS_SAVED, path), MessageType.Success);
                }
                
            }
            catch (Exception exception)
            {
                MainDataModel.PrintLog(exception.Message, MessageType.Error);
            }
        }

        protected async Task UpdateConfiguration(MainConfig mainConfig)
        {
            // Stored before the API is switched, so sensors created while the API reloads already
            // find this config in UpdateSensorViewModel.
            _currentDefaultConfiguration = mainConfig;
            // Logging is switched off before SetApiTypeAsync. A logger turned on later by
            // Deserialize is therefore created by MainDataModel.CreateDataLogger with the API
            // current at that point.
            MainDataModel.SettingsDataModel.LoggingSettingsDataModel.IsLoggingEnabled = false;
            bool wasApiReloaded = await MainDataModel.SettingsDataModel.SetApiTypeAsync(mainConfig.ApiType).ConfigureAwait(false);
            MainDataModel.SettingsDataModel.LoggingSettingsDataModel.Deserialize(mainConfig.LoggingConfig);
            // The existing Sensors collection is updated only when SetApiTypeAsync returns false,
            // that is when the API was already loaded. A reloaded API's new sensors take the stored
            // config as they are created.
            if (!wasApiReloaded)
            {
                await UpdateSensorsConfiguration(MainDataModel.Sensors, mainConfig.Sensors).ConfigureAwait(false);
            }
            MainDataModel.SettingsDataModel.LoggingSettingsDataModel.IsLoggingEnabled = mainConfig.LoggingConfig.IsLoggingEnabled;
        }

        /// <summary>
        /// A new config with no sensors, the default API type and a snapshot of the current logging
        /// settings. Callers then overwrite ApiType and fill Sensors.
        /// </summary>
        protected MainConfig GetDefaultConfig()
        {
            return new MainConfig
            {
                Sensors = new System.Collections.Generic.List<SensorConfig>(),
                ApiType = ApiTypeUtils.GetDefaultApiType(),
                LoggingConfig = (LoggingConfig)this.MainDataModel.SettingsDataModel.LoggingSettingsDataModel.Serialize()
            };
        }

        /// <summary>
        /// Runs on a thread-pool thread over an array copy of the sensors. Each config is matched
        /// by UniqueId; a config with no matching sensor is skipped, and when two configs share an
        /// id, both are applied in list order, so the later one wins.
        /// </summary>
        protected virtual async Task UpdateSensorsConfiguration(System.Collections.Generic.IEnumerable<ISensorViewModel> sensors, System.Collections.Generic.List<SensorConfig> sensorConfigs)
        {
            await Task.Run(() =>
            {
                ISensorViewModel[] sensorsArray = sensors.ToArray();

                foreach (var config in sensorConfigs)
                {
                    ISensorViewModel sensor = sensorsArray.FirstOrDefault(s => s.GeneralSensor.UniqueID == config.UniqueId);
                    if (sensor != null)
                        sensor.Deserialize(config);
                }
            });
        }


        /// <summary>
        /// Applies the first stored config with the same unique id. It does nothing when no config
        /// is stored or none matches.
        /// </summary>
        public virtual void UpdateSensorViewModel(ISensorViewModel sensor)
        {
            if (_currentDefaultConfiguration == null)
                return;
            var config = _currentDefaultConfiguration.Sensors.FirstOrDefault(s => s.UniqueId == sensor.GeneralSensor.UniqueID);
            if (config == null)
                return;
            sensor.Deserialize(config);
        }

        /// <summary>
        /// After this, new sensor view models keep their own defaults until another configuration
        /// is loaded or saved in memory.
        /// </summary>
        public void ClearConfiguration()
        {
            _currentDefaultConfiguration = null;
        }
    }



}
