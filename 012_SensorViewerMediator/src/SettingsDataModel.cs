using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SensorViewer.Common.Enums;
using SensorViewer.Common.Utils;
using WpfResources.Utils;

namespace SensorViewer.Mediator
{
    /// <summary>
    /// This is a base class for all SettingsDataModel.
    /// They are all derived from BaseViewModel.
    /// </summary>
    public abstract class SettingsDataModel : BaseViewModel
    {
        private readonly MainDataModel _mainDataModel;

        /// <summary>
        /// This is the loaded API type.
        /// </summary>
        private ApiType _apiType;

        protected SettingsDataModel(MainDataModel mainDataModel, ConfigDataModel configDataModel, LoggingSettingsDataModel loggingSettingsDataModel)
        {
            _mainDataModel = mainDataModel;

            LoggingSettingsDataModel = loggingSettingsDataModel;
            ConfigDataModel = configDataModel;

            AvailableApis = ApiTypeUtils.GetListOfApi();
        }

        /// <summary>
        /// Gets all of the available apis and their status.  TRUE = Supported on the platform, FALSE= Not supported.
        /// </summary>
        public List<KeyValuePair<ApiType, bool>> AvailableApis { get; private set; }

        public ConfigDataModel ConfigDataModel { get; private set; }

        public LoggingSettingsDataModel LoggingSettingsDataModel { get; private set; }

        // ReSharper disable once MemberCanBePrivate.Global
        public virtual async Task<bool> SetApiTypeAsync(ApiType value)
        {
            // Returns false without touching logging when the requested type is already the
            // current one.
            if (_apiType.Equals(value))
            {
                // Already loaded
                return false;
            }

            // The prior logging state is captured so it can be put back once the reload completes,
            // whether it was on or off.
            var loggingEnable = LoggingSettingsDataModel.IsLoggingEnabled;
            if (LoggingSettingsDataModel.IsLoggingEnabled)
            {
                LoggingSettingsDataModel.IsLoggingEnabled = false;
            }

            // A value missing from AvailableApis yields a default pair whose Value is false, so
            // unknown types are rejected here too.
            if (!AvailableApis.FirstOrDefault(e => e.Key == value).Value)
            {
                throw new NotSupportedException("Loaded Api is not supported.");
            }

            _apiType = value;
            // ConfigureAwait(false) lets the rest of this method, including re-enabling logging,
            // run off the calling context.
            await _mainDataModel.ReloadApi(_apiType).ConfigureAwait(false);

            LoggingSettingsDataModel.IsLoggingEnabled = loggingEnable;
            return true;
        }

        public async Task ResetApiAsync()
        {
            // Reloads the current type even if it equals the default ApiType value, without
            // checking AvailableApis. Logging is switched off and on so the logger follows the new
            // API.
            var loggingEnable = LoggingSettingsDataModel.IsLoggingEnabled;
            LoggingSettingsDataModel.IsLoggingEnabled = false;
            await _mainDataModel.ReloadApi(_apiType).ConfigureAwait(false);
            LoggingSettingsDataModel.IsLoggingEnabled = loggingEnable;
        }

        public ApiType GetApiType()
        {
            return _apiType;
        }

        public virtual string LastMessage { get; set; }
    }
}
