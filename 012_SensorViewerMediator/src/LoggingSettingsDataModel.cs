/*
 * Turns CSV event logging on and off and reads its options from the application's appSettings.
 * Logging counts as enabled exactly when CsvLogger.DataLogger is set. Enabling builds a logger
 * through MainDataModel.CreateDataLogger with a newly built log path, and disabling clears it.
 * Changing LogPath while logging is on replaces the logger. Serialize and Deserialize carry only
 * the enabled flag, which ConfigDataModel saves and restores with each configuration.
 */
using System;
using System.Configuration;
using System.IO;
using PelteRex;
using PelteRex.CommonResources;
using SensorViewer.Common.Configs;
using SensorViewer.Common.Interfaces;
using SensorViewer.Common.Utils;
using WpfResources.Utils;
using ConfigurationManager = System.Configuration.ConfigurationManager;

namespace SensorViewer.Mediator
{
    public abstract class LoggingSettingsDataModel : BaseViewModel, ISerializable
    {
        private string _logPath;
        private readonly MainDataModel _mainDataModel;

        protected LoggingSettingsDataModel(MainDataModel mainDataModel) 
        {
            _mainDataModel = mainDataModel;
            // MainDataModel keeps its own copy of this setting, read once here, and pushes it to
            // sensor view models as data arrives.
            _mainDataModel.IsConsoleLogWithSensorEvents = IsConsoleLogWithSensorEvents;
        }

        public bool IsLoggingEnabled
        {
            get { return CsvLogger.DataLogger != null; }
            set
            {
                // Setting the current value again returns here, so no logger is built and no
                // message or change notification is raised.
                if (IsLoggingEnabled == value)
                    return;
                // While enabling, CsvLogger.DataLogger is still null when
                // CreateConfiguredDataLogger assigns LogPath. LogPathChanged therefore does not
                // build a second logger, and the message below shows the new path.
                CsvLogger.DataLogger = value ? CreateConfiguredDataLogger() : null;
                _mainDataModel.SettingsDataModel.LastMessage = 
                    value 
                        ? string.Format("Started logging events to csv files in folder: {0}", LogPath)
                        : "Stopped logging events to csv files.";
                RaisePropertyChanged("IsLoggingEnabled");
            }
        }

        protected TimestampType LoggingTimestampType
        {
            get
            {
                TimestampType loggingTimestampType;
                // A missing or unparsable LoggingTimeStampType falls back to Received.
                if (!Enum.TryParse(ConfigurationManager.AppSettings["LoggingTimeStampType"], out loggingTimestampType))
                {
                    loggingTimestampType = TimestampType.Received;
                }
                return loggingTimestampType;
            }
        }

        /// <summary>
        /// The LogRootPath appSetting when it is set and non-empty; otherwise the current directory
        /// at the time of the call.
        /// </summary>
        public string LogRootPath
        {
            get
            {
                if (!ConfigurationManager.AppSettings["LogRootPath"].IsNullOrEmpty())
                {
                    return ConfigurationManager.AppSettings["LogRootPath"];
                }
                else
                {
                    return Directory.GetCurrentDirectory();
                }
            }
        }

        public string LogPath
        {
            get
            {
                // Before logging is first enabled, no path has been built, so the root path is
                // returned.
                return _logPath ?? LogRootPath;
            }
            private set
            {
                if (_logPath == value)
                    return;
                _logPath = value;
                RaisePropertyChanged("LogPath");
                LogPathChanged();
            }
        }

        public bool IsConsoleLogWithSensorEvents
        {
            get
            {
                // A missing key gives false. A value other than true or false, in any letter case,
                // makes Convert.ToBoolean throw a FormatException; the same holds for
                // IsLogFilenamesWithTimestamp.
                return Convert.ToBoolean(ConfigurationManager.AppSettings["IsConsoleLogWithSensorEvents"]);
            }
        }

        private bool IsLogFilenamesWithTimestamp
        {
            get
            {
                return Convert.ToBoolean(ConfigurationManager.AppSettings["IsLogFilenamesWithTimestamp"]);
            }
        }

        private string LogRecordName
        {
            get
            {
                if (!ConfigurationManager.AppSettings["LogRecordName"].IsNullOrEmpty())
                {
                    return ConfigurationManager.AppSettings["LogRecordName"];
                }
                return "log";
            }
        }

        private DataLogger CreateConfiguredDataLogger()
        {
            // Assigning LogPath raises the change notification and, if a logger already exists,
            // replaces it through LogPathChanged.
            LogPath = LogPathBuilder.BuildPath(LogRootPath, LogRecordName, IsLogFilenamesWithTimestamp, true);
            // ReceivedAndSystem is passed to the logger as System. Every other type is passed
            // through unchanged.
            return _mainDataModel.CreateDataLogger(LogPath, LoggingTimestampType.Equals(TimestampType.ReceivedAndSystem) ? TimestampType.System : LoggingTimestampType);
        }

        private void LogPathChanged()
        {
            // With logging off there is no logger to replace; the next enable builds its own path
            // anyway.
            if (CsvLogger.DataLogger == null)
                return;
            CsvLogger.DataLogger = CreateConfiguredDataLogger();
        }

        public Config Serialize()
        {
            return new LoggingConfig
            {
                IsLoggingEnabled = IsLoggingEnabled
            };
        }

        public void Deserialize(Config propertyConfig)
        {
            // Input that is not a LoggingConfig, including null, is ignored and leaves logging as
            // it is.
            LoggingConfig loggingConfig = propertyConfig as LoggingConfig;
            if (loggingConfig != null)
                IsLoggingEnabled = loggingConfig.IsLoggingEnabled;
        }
    }
}
