/*
 * Adapts the shared Win7ApiHelper to the ISensorsApi interface, turning its raw sensor data into
 * view models and events for the viewer. The constructor subscribes five forwarding handlers to
 * the helper, and Dispose removes them, so the helper keeps an undisposed adapter reachable.
 * Records are adjusted before they are forwarded: the CSV sensor name is set, and repeated
 * data-field names get numbered suffixes. Streaming calls and report reads catch failures,
 * announce not-connected errors through SensorLeave and report other errors through SpecialEvents.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PelteRex.CommonResources;
using SensorViewer.Common;
using SensorViewer.Common.Enums;
using SensorViewer.Common.EventArgs;
using SensorViewer.Common.Exceptions;
using SensorViewer.Common.Interfaces;
using SensorViewer.Common.PropertiesViewModels;
using SensorViewer.Common.ViewModels;

namespace Win7SensorApi
{
    /// <summary>
    /// Dispose only detaches the handlers, and the helper itself is not disposed here.
    /// </summary>
    public sealed class SensorApiWin7Adapter : ISensorsApi, IDisposable
    {
        private readonly Win7ApiHelper _win7ApiHelper;

        public SensorApiWin7Adapter()
        {
            // Instance is a static member, so every adapter gets the same helper and its events,
            // and each adapter must unsubscribe separately.
            _win7ApiHelper = Win7ApiHelper.Instance;
            _win7ApiHelper.SensorAdded += InstanceSensorAdded;
            _win7ApiHelper.SensorDataUpdated += InstanceSensorDataUpdated;
            _win7ApiHelper.SensorStateChanged += InstanceSensorStateChanged;
            _win7ApiHelper.SensorEventReceived += InstanceSensorEventReceived;
            _win7ApiHelper.SensorLeave += InstanceSensorLeave;
        }

        private void InstanceSensorLeave(object sender, SensorLeaveEventArgs e)
        {
            SensorLeave?.Invoke(sender, e);
        }

        private void InstanceSensorEventReceived(object sender, SensorEventArgs e)
        {
            // With no subscriber, the record is left untouched and nothing is raised.
            if (SensorEventReceived == null) return;
            // The record's CSV sensor name is set for the Windows OS type before subscribers see
            // it.
            SensorRecordCsvHelper.UpdateCsvSensorName(e.SensorRecord, CustomSensorOsType.Windows);
            SensorEventReceived(sender, e);
        }

        private void InstanceSensorStateChanged(object sender, SensorStateChangedEventArgs e)
        {
            SensorStateChanged?.Invoke(sender, e);
        }

        private void InstanceSensorDataUpdated(object sender, SensorDataEventArgs e)
        {
            // Without a subscriber the record is not modified; otherwise it gets the CSV name and
            // de-duplicated field names before forwarding.
            if (SensorDataUpdated == null) return;
            UpdateSensorRecord(e.SensorRecord);
            SensorDataUpdated(sender, e);
        }

        private void InstanceSensorAdded(object sender, Win7SensorAddedEventArgs e)
        {
            // The helper's raw property list is turned into property view models built with this
            // adapter and the sensor, and the helper's state is passed along unchanged.
            SensorAdded?.Invoke(sender, new SensorAddedEventArgs(
                e.GeneralSensor,
                PropertyViewModelHelper.Win7CreateViewModels(e.PropertyList, this, e.GeneralSensor),
                e.SensorState
                ));
        }

        /// <summary>
        /// Builds one sensor view model from helper init data and is used by both the synchronous
        /// and the asynchronous listing.
        /// </summary>
        private ISensorViewModel CreateViewModel(SensorInitData sensorInitData)
        {
            // An empty or null name is replaced in the init data itself before the view model is
            // built.
            if (string.IsNullOrEmpty(sensorInitData.GeneralSensor.FriendlyName))
            {
                sensorInitData.GeneralSensor.FriendlyName = "Unknown sensor";
            }

            var state = default(SensorState);
            var isStateAvailable = false;

            var sensorStateProperty =
                          sensorInitData.SensorProperties.FirstOrDefault(
                              e => e.Key.DisplayName.Equals("SENSOR_PROPERTY_STATE"));

            // FirstOrDefault yields a default pair with a null key and value when no property
            // matches, so comparing against default detects that the state property is absent.
            if (!sensorStateProperty.Equals(default(KeyValuePair<ISensorDataField, ISensorValue<object>>)))
            {
                // FriendlyString must parse as a SensorState member name or number. If it does
                // not, the state is treated as unavailable and the view model gets null.
                isStateAvailable = Enum.TryParse(sensorStateProperty.Value.FriendlyString,
                                                 out state);
            }

            return new SensorViewModel(this, sensorInitData.GeneralSensor,
                                        PropertyViewModelHelper.Win7CreateViewModels(sensorInitData.SensorProperties, this, sensorInitData.GeneralSensor),
                                        isStateAvailable ? (SensorState?)state : null);
        }

        public IEnumerable<ISensorViewModel> GetAllSensors()
        {
            // ToList converts every sensor now instead of each time the result is enumerated.
            return _win7ApiHelper.GetAllSensors().Select(CreateViewModel).ToList();
        }

        public async Task<int> GetAsyncAllSensors(Action<ISensorsApi, SensorViewModelAsyncInitResult> sensorCreated,
                    Action initCompleted,
                    CancellationToken cancellationToken)
        {
            // Stays null when the caller gave no callback, so the helper receives null as well.
            Action<Win7AsyncSensorInitResult> win7AsyncSensorInitResult = null;
            if (sensorCreated != null)
            {
                // A failed sensor may come without init data, giving a result with no view model
                // but the error; a good one always carries its init data.
                win7AsyncSensorInitResult = result => sensorCreated(this,
                           result.InitStatus == AsyncSensorInitStatus.Error
                               ? new SensorViewModelAsyncInitResult(
                                     result.SensorInitData == null ? null : CreateViewModel(result.SensorInitData), result.Error, true)
                               : new SensorViewModelAsyncInitResult(CreateViewModel(result.SensorInitData), true));
            }
            // The integer result is the helper's, passed back unchanged.
            return await _win7ApiHelper.GetAllSensorsAsync(
                win7AsyncSensorInitResult, initCompleted, cancellationToken);
        }

        public object GetProperty(GeneralSensor generalSensor, ReadWriteSensorProperty propertyType)
        {
            switch (propertyType)
            {
                case ReadWriteSensorProperty.ReportInterval:
                    // Returned as the helper gives it, without conversion.
                    return _win7ApiHelper.GetReportInterval(generalSensor);

                case ReadWriteSensorProperty.Sensitivity:
                    // A sensitivity value that is not a field-to-value dictionary yields null
                    // instead of a view model.
                    var sensitivityValues = _win7ApiHelper.GetSensitivity(generalSensor).Value as Dictionary<ISensorDataField, ISensorValue<object>>;
                    if (sensitivityValues == null) return null;
                    return PropertyViewModelHelper.Win7CreateSensitivityPropertyViewModel(sensitivityValues);
            }
            throw new InvalidOperationException("No such property");
        }

        public void SetProperty(GeneralSensor generalSensor, ReadWriteSensorProperty propertyType, object newValue)
        {
            try
            {
                switch (propertyType)
                {
                    case ReadWriteSensorProperty.ReportInterval:
                        // The value goes through ToString, so a boxed number and a numeric string
                        // both work, for example 100 or "100". Negative or non-numeric text
                        // throws, and the general catch below reports it.
                        _win7ApiHelper.SetReportInterval(generalSensor, uint.Parse(newValue.ToString()));
                        break;

                    case ReadWriteSensorProperty.Sensitivity:
                        // This ArgumentException is not an ArgumentOutOfRangeException, so it
                        // reaches the general catch and is reported as an exception event.
                        if (!(newValue is IEnumerable<ObservableSensitivityProperty>))
                        {
                            throw new ArgumentException("Value of Sensitivity property should be IEnumerable", "newValue");
                        }
                        // An array is used as it is, while any other sequence is copied once so it
                        // is not enumerated again for every key.
                        var sensitivityProperties = ((newValue as ObservableSensitivityProperty[]) ??
                                                    ((IEnumerable<ObservableSensitivityProperty>)newValue).ToArray());

                        var sensitivityValues = _win7ApiHelper.GetSensitivity(generalSensor).Value as Dictionary<ISensorDataField, ISensorValue<object>>;
                        if (sensitivityValues != null)
                        {
                            // The new map has one entry for each field the sensor currently
                            // reports. Each entry takes the Value of the property whose Name
                            // equals that field's DisplayName.
                            var allSensitivityValues =
                                sensitivityValues.Keys.ToDictionary(
                                    sensitivityValue => sensitivityValue,
                                    sensitivityValue =>
                                    (object)
                                        sensitivityProperties.FirstOrDefault(
                                            e => e.Name.Equals(sensitivityValue.DisplayName))
                                            .Value);

                            _win7ApiHelper.SetSensitivity(generalSensor, allSensitivityValues);
                            break;
                        }
                        // If the sensor's current sensitivity is not a dictionary, nothing is
                        // written and no error is raised.
                        break;

                    default: 
                        throw new ArgumentException("Property with this name cannot be set.");
                }
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // A SpecialEvents subscriber is warned first; the exception is rethrown either way.
                if (SpecialEvents != null)
                {
                    // Out-of-range values are reported as a warning naming the parameter, not as
                    // an exception event.
                    SpecialEvents(this,
                        new SensorLoggingEventArgs(MessageType.Warning,
                            "Setting " + propertyType + " Warning for: " + generalSensor.FriendlyName + ex.ParamName));
                }
                throw;
            }
            catch (Exception ex)
            {
                // Every other failure, including the ArgumentExceptions thrown above, goes out as
                // ExceptionEventArgs before being thrown again.
                if (SpecialEvents != null)
                {
                    SpecialEvents(this,
                        new ExceptionEventArgs(ex, generalSensor, "Property setting"));
                }
                throw ex;
            }
        }

        public void StartSensorStreaming(GeneralSensor generalSensor)
        {
            try
            {
                _win7ApiHelper.StartSensorStreaming(generalSensor);
            }
            catch (Exception ex)
            {
                // A disconnected sensor is announced through SensorLeave and the exception is
                // swallowed, so the caller sees no error.
                if (SensorExceptionsHelper.CheckIfSensorNotConnectedError(ex))
                {
                    if (SensorLeave != null)
                    {
                        SensorLeave(this, new SensorLeaveEventArgs(generalSensor));
                    }
                }
                else
                {
                    // Any other failure is reported when someone listens, and it is rethrown in
                    // every case.
                    if (SpecialEvents != null)
                    {
                        SpecialEvents(this, new ExceptionEventArgs(ex, generalSensor, "Start streaming"));
                    }
                    throw;
                }
            }
        }

        public void StopSensorStreaming(GeneralSensor generalSensor)
        {
            try
            {
                _win7ApiHelper.StopSensorStreaming(generalSensor);
            }
            catch (Exception ex)
            {
                // Handled the same way as in StartSensorStreaming: disconnection becomes
                // SensorLeave, while other errors are reported and rethrown.
                if (SensorExceptionsHelper.CheckIfSensorNotConnectedError(ex))
                {
                    if (SensorLeave != null)
                    {
                        SensorLeave(this, new SensorLeaveEventArgs(generalSensor));
                    }
                }
                else
                {
                    if (SpecialEvents != null)
                    {
                        SpecialEvents(this, new ExceptionEventArgs(ex, generalSensor, " Stop streaming"));
                    }
                    throw;
                }
            }
        }

        public void UpdateSensorData(GeneralSensor generalSensor)
        {
            // Nothing is read from the sensor when no one listens for data.
            if (SensorDataUpdated == null) return;
            try
            {
                var sensorRecord = _win7ApiHelper.ReadReport(generalSensor);
                // A null report means there is nothing to publish, so no event is raised.
                if (sensorRecord == null) return;
                // Applies the same adjustments as records that arrive through the helper's own
                // data event.
                UpdateSensorRecord(sensorRecord);
                SensorDataUpdated(this, new SensorDataEventArgs(generalSensor, sensorRecord));
            }
            catch (Exception ex)
            {
                if (SensorExceptionsHelper.CheckIfSensorNotConnectedError(ex))
                {
                    if (SensorLeave != null)
                    {
                        SensorLeave(this, new SensorLeaveEventArgs(generalSensor));
                    }
                }
                else
                    if (SpecialEvents != null)
                    {
                        SpecialEvents(this,
                            new SensorLoggingEventArgs(MessageType.Warning,
                                "Update Sensor Data Warning for: " + generalSensor.FriendlyName + ex.Message));
                    }
                    else
                    {
                        throw;
                    }
            }
        }

        private void UpdateSensorRecord(SensorRecord record)
        {
            SensorRecordCsvHelper.UpdateCsvSensorName(record, CustomSensorOsType.Windows);
            UpdateDuplicatedAxes(record);
        }

        /// <summary>
        /// Makes the names in the first metadata entry's DataFields unique. The first occurrence
        /// keeps its name, and later ones get _1, _2 and so on, while unique holds the repeat count
        /// seen so far for each name. For X, Y, X, X: X and Y store 0, the second X raises the
        /// count to 1 and outputs X_1, and the third raises it to 2 and outputs X_2, giving X, Y,
        /// X_1, X_2.
        /// </summary>
        private void UpdateDuplicatedAxes(SensorRecord sensorRecord)
        {
            // Only the first metadata entry is examined, so Metadata must hold at least one entry.
            if (sensorRecord.Metadata == null) return;
            var unique = new Dictionary<string, int>();
            var outputList = new List<string>();

            bool anyDuplicates = false;

            foreach (string item in sensorRecord.Metadata[0].DataFields)
            {
                int index;
                string outputItem;

                if (!unique.TryGetValue(item, out index))
                {
                    outputItem = item;
                }
                else
                {
                    anyDuplicates = true;
                    index++;
                    outputItem = String.Format("{0}_{1}", item, index);
                    // Removing and then adding replaces the stored count, because Add throws on a
                    // key that already exists.
                    unique.Remove(item);
                }
                unique.Add(item, index);
                outputList.Add(outputItem);
            }
            // The array is replaced only when a rename happened, so records without repeats stay
            // untouched.
            if (anyDuplicates)
            {
                sensorRecord.Metadata[0].DataFields = outputList.ToArray();
            }
        }

        public SensorState? GetSensorStatus(GeneralSensor generalSensor)
        {
            // The helper's state is matched to SensorState through its string form, and a name
            // that SensorState lacks makes Enum.Parse throw. This path never returns null.
            return (SensorState?)Enum.Parse(typeof(SensorState), _win7ApiHelper.GetState(generalSensor).ToString());
        }

        public event EventHandler<SensorDataEventArgs> SensorDataUpdated;
        public event EventHandler<SensorAddedEventArgs> SensorAdded;
        public event EventHandler<SensorEventArgs> SensorEventReceived;
        public event EventHandler<SensorStateChangedEventArgs> SensorStateChanged;
        public event EventHandler<SensorLeaveEventArgs> SensorLeave;
        /// <summary>
        /// This event carries either SensorLoggingEventArgs warnings or ExceptionEventArgs, so
        /// handlers tell them apart by argument type.
        /// </summary>
        public event EventHandler SpecialEvents;
        public void Dispose()
        {
            // Removes exactly the handlers added in the constructor. Calling Dispose twice does no
            // harm, because removing a handler that is not attached does nothing.
            _win7ApiHelper.SensorAdded -= InstanceSensorAdded;
            _win7ApiHelper.SensorDataUpdated -= InstanceSensorDataUpdated;
            _win7ApiHelper.SensorStateChanged -= InstanceSensorStateChanged;
            _win7ApiHelper.SensorEventReceived -= InstanceSensorEventReceived;
            _win7ApiHelper.SensorLeave -= InstanceSensorLeave;
        }
    }
}
