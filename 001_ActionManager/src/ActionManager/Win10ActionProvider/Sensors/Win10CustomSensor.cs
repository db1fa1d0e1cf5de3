/*
 * Opens one Windows custom sensor from a DeviceInformation and turns each of its readings into a
 * SensorRecord of named columns for display. Readings reach GetSensorRecord in one of two ways:
 * through Poll, which asks the sensor for its current reading, or through the ReadingChanged
 * handler, which StartEvent attaches and Clear detaches and which forwards each record to the
 * callback stored by InitDefault. GetSensorRecord picks a column layout by searching the sensor's
 * DeviceId for fixed digit groups. It unpacks 32-bit values into byte and 16-bit fields and shows
 * fields at or above a sign threshold as negative numbers. GetAllProperties, GetProperty,
 * SetProperty and Poll throw NotSupportedException until InitDefault has stored a sensor, so
 * InitDefault must succeed before anything else is used.
 */
using PelteRex.CommonResources;
using SensorViewer.Common.Enums;
using SensorViewer.Common.PropertiesViewModels;
using SensorViewer.Common.Utils;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Win10ActionProvider;
using WinRTActionProvider;
using WinRTActionProvider.Abstract;
using Windows.Devices.Enumeration;
using Windows.Devices.Sensors;
using Windows.Devices.Sensors.Custom;
using Windows.Foundation;

namespace ActionManager.Win10ActionProvider.Sensors
{

    /// <summary>
    /// Adapter between the inherited WinRTSensor contract and a CustomSensor. All device state
    /// lives in the private fields below, and InitDefault fills them.
    /// </summary>
    public class Win10CustomSensor : WinRTSensor
    {
        #region Member
        /// <summary>
        /// Null until InitDefault opens a sensor. The property methods and Poll check it first,
        /// while StartEvent and Clear use it directly.
        /// </summary>
        private CustomSensor _sensor;
        /// <summary>
        /// Set by InitDefault before the open attempt, so it holds the latest handler even when
        /// that call failed. ReadingChanged forwards nothing while it is null.
        /// </summary>
        private NewSensorDataReceived _dataReceived;
        /// <summary>
        /// Overwritten by every GetSensorRecord call with the column names of the latest reading,
        /// then placed in that reading's record.
        /// </summary>
        private Metadata _metadata;
        /// <summary>
        /// Leading-zero-trimmed segment parsed from the device Id by GetDeviceIDFromGUID. It is
        /// null before InitDefault and when the Id does not fit the pattern, and
        /// GetDescriptionProperty then returns an empty string.
        /// </summary>
        private string _customSensorId;
        /// <summary>
        /// Device display name from DeviceInformation.Name, used as the Metadata name of every
        /// record.
        /// </summary>
        private string _customName;
        /// <summary>
        /// Pattern for device Ids: two backslashes, a later backslash, two '#' separators, a
        /// brace-enclosed value with four hyphens, and then a backslash part running to the end of
        /// the string. Group 1 is the text between the opening brace and the fourth hyphen from the
        /// end, which for a value with exactly four hyphens is its first segment. Built once and
        /// shared by all instances.
        /// </summary>
        private static readonly Regex _deviceIdRegex = new Regex(@"\\\\.*\\.*#.*#\{(.*)-.*-.*-.*-.*\}\\.*$", RegexOptions.IgnoreCase);
        #endregion

        #region C'tor
        /// <summary>
        /// C'tor
        /// </summary>
        public Win10CustomSensor()
        {
        }
        #endregion

        #region WinRTSensor members

        /// <summary>
        /// Constant Custom; also stamped into the GeneralSensor of every record built by
        /// GetSensorRecord.
        /// </summary>
        public override SensorType SensorType
        {
            get
            {
                return SensorType.Custom;
            }
        }

        /// <summary>
        /// Queried through WinRTApiInformation on every read rather than cached, naming the
        /// CustomSensor type and its ReportLatency property. GetAllProperties lists the latency and
        /// batch-size entries only when this returns true.
        /// </summary>
        public bool SupportBatchMode { 
            get
            {
                return
                  WinRTApiInformation.IsPropertyPresent("Windows.Devices.Sensors.Custom.CustomSensor", "ReportLatency");
            } 
        }

        /// <summary>
        /// Builds the property list for the sensor. Device Id, minimum report interval and report
        /// interval always come first, in that order, and the batch-related entries follow only in
        /// batch mode. Each value is passed as a lambda to a GetSafely helper, with api and
        /// generalSensor also passed for the writable ones. Numbers are formatted with the
        /// invariant culture, so an interval shows the same digits whatever the user's locale.
        /// </summary>
        public override IEnumerable<PropertyViewModel> GetAllProperties(WinRTSensorDataProvider api, GeneralSensor generalSensor)
        {
            // Uninitialized sensors are rejected up front, before any lambda that reads _sensor is
            // created.
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            // ReportInterval is the only read-write entry outside batch mode; it is one of the two
            // properties that GetProperty and SetProperty handle.
            List<PropertyViewModel> viewModels = new List<PropertyViewModel>()
                {
                    GetSafelyReadOnlyProperty(ReadOnlySensorProperty.DeviceId, () => _sensor.DeviceId),
                    GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MinimumReportInterval, () => _sensor.MinimumReportInterval.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                    GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReportInterval, () => _sensor.ReportInterval, api, generalSensor),
                };
            // In batch mode the list grows from three entries to six, plus whatever
            // SensorReadOnlyProperties holds.
            if (this.SupportBatchMode)
            {
                // A null SensorReadOnlyProperties is skipped rather than passed to AddRange, so
                // batch mode then adds exactly three entries.
                if (SensorReadOnlyProperties != null)
                {
                    viewModels.AddRange(SensorReadOnlyProperties);
                }
                // The path entry shows the inherited SensorId as text.
                viewModels.Add(GetSafelyReadOnlyProperty(ReadOnlySensorProperty.SensorPath, () => this.SensorId.ToString()));
                // ReportLatency is read directly only after SupportBatchMode has reported the
                // property present.
                viewModels.Add(GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReportLatency, () => _sensor.ReportLatency, api, generalSensor));
                // Formatted with the invariant culture like the minimum interval. Together with
                // ReportInterval, this value bounds the latency that SetProperty accepts.
                viewModels.Add(GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MaxBatchSize, () => _sensor.MaxBatchSize.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            }
            return viewModels;
        }

        /// <summary>
        /// Returns the current value as a boxed uint for the two writable properties. Any other
        /// enum value throws WinRTApiException with PROPERTY_NOT_SUPPORTED, which is distinct from
        /// the NotSupportedException thrown when no sensor is open.
        /// </summary>
        public override object GetProperty(ReadWriteSensorProperty property)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            switch (property)
            {
                case ReadWriteSensorProperty.ReportInterval:
                    return _sensor.ReportInterval;
                case ReadWriteSensorProperty.ReportLatency:
                    return _sensor.ReportLatency;
                default:
                    // The message is built from the enum member's name. For example, asking for
                    // MinimumReportInterval here is reported as a missing property even though
                    // GetAllProperties displays it.
                    throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED, PropertyNotExistsErrorMessage(property.ToString()));
            }
        }

        /// <summary>
        /// Validates and writes ReportInterval or ReportLatency; value must be a boxed uint. Every
        /// rejection reaches the caller as WinRTApiException, whether it is a cast failure, an
        /// out-of-range number or an unsupported property. The range checks run before the write,
        /// so a rejected value is not applied.
        /// </summary>
        public override void SetProperty(ReadWriteSensorProperty property, object value)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            try
            {
                uint longValue;
                // Only the two writable properties have cases, and each case either writes once or
                // throws before writing.
                switch (property)
                {
                    case ReadWriteSensorProperty.ReportInterval:
                        // Unboxing needs the exact type: a boxed uint 50 is accepted, while a
                        // boxed int 50 throws InvalidCastException, which the outer catch wraps.
                        longValue = (uint)value;
                        // Intervals below the device minimum are refused. With
                        // MinimumReportInterval 16, a request of 10 throws and a request of 16 is
                        // written.
                        if (longValue < _sensor.MinimumReportInterval)
                        {
                            // A bare Exception is enough here because the outer catch replaces it
                            // with a WinRTApiException carrying the property and value.
                            throw new Exception();
                        }
                        else
                        {
                            _sensor.ReportInterval = longValue;
                        }
                        break;

                    case ReadWriteSensorProperty.ReportLatency:
                        // ReportLatency and MaxBatchSize are located by name through reflection on
                        // the runtime type, with Instance and Public flags. If either lookup
                        // returns null, the else branch below rejects the request.
                        PropertyInfo reportLatencyProperty = _sensor.GetType().GetProperty(nameof(_sensor.ReportLatency), BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty);
                        PropertyInfo maxBatchSizeProperty = _sensor.GetType().GetProperty(nameof(_sensor.MaxBatchSize), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
                        if (reportLatencyProperty != null && maxBatchSizeProperty != null)
                        {
                            longValue = (uint)value;
                            // MaxBatchSize is read as an object and unboxed to uint in the
                            // comparison, so the limit uses the device's value at the time of the
                            // call.
                            object tempMaxBatchSize = maxBatchSizeProperty.GetValue(_sensor, null);
                            // Latency may be at most ReportInterval times MaxBatchSize. With
                            // interval 20 and batch size 50 the limit is 1000, so 1000 is written
                            // and 1001 is refused. Because the current interval is used, changing
                            // ReportInterval first changes which latencies pass.
                            if (longValue > _sensor.ReportInterval * (uint)tempMaxBatchSize)
                            {
                                throw new Exception();
                            }
                            // Written through reflection, and only after the bound check has
                            // passed.
                            reportLatencyProperty.SetValue(_sensor, longValue);
                        }
                        else
                        {
                            // Reached when the runtime type has no ReportLatency or MaxBatchSize
                            // property; reported with the same reason as an out-of-range value.
                            throw new Exception();
                        }
                        break;

                    default:
                        // Properties other than the two intervals throw here with
                        // PROPERTY_NOT_SUPPORTED_VALUE_TYPE, and the first catch below lets this
                        // exception through unchanged.
                        throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value));
                }
            }
            catch (WinRTApiException)
            {
                // Rethrowing unchanged keeps a reason chosen inside the try from being replaced by
                // the generic wrapping below.
                throw;
            }
            catch (Exception e)
            {
                // Casts, range refusals, missing members and errors from the platform setters all
                // end here with the same reason and message. The original exception is kept as the
                // inner one.
                throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value), e);
            }
        }

        /// <summary>
        /// Poll for current sensor reading.
        /// </summary>
        /// <param name="timeout">Not relevant.</param>
        /// <returns>Sensor reading object.</returns>
        protected override SensorRecord Poll(uint timeout)
        {
            // Throws NotSupportedException, like the property methods, when InitDefault has not
            // opened a sensor.
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            // A null reading becomes a READING_NULL WinRTApiException, so callers never receive a
            // record without a reading behind it.
            CustomSensorReading reading = _sensor.GetCurrentReading();
            if (reading == null)
            {
                throw new WinRTApiException(WinRTFailureReason.READING_NULL, GetReadingNullError());
            }

            // Polled and event-driven readings share this conversion, so both give the same
            // columns for the same properties.
            return GetSensorRecord(reading);
        }
        #endregion

        #region WinRTSensor Members

        /// <summary>
        /// Subscribes ReadingChanged without checking _sensor, so it needs a sensor opened by
        /// InitDefault. Each call adds one more subscription, so two calls without a Clear in
        /// between deliver every reading twice. It always returns true.
        /// </summary>
        public override bool StartEvent()
        {

            _sensor.ReadingChanged += ReadingChanged;
            return true;
        }

        /// <summary>
        /// Detaches ReadingChanged, so no more records are forwarded.
        /// </summary>
        protected override void Clear()
        {
            // Removing one handler undoes one StartEvent call; like StartEvent, this needs _sensor
            // to be set.
            _sensor.ReadingChanged -= ReadingChanged;
        }

        public override Task InitDefault(uint timeout, NewSensorDataReceived newSensorDataHandler)
        {
            // This overload always throws, because opening a custom sensor here needs the device
            // Id that only the DeviceInformation overload receives; the message names that
            // overload.
            throw new NotSupportedException("Use InitDefault(uint timeout, DeviceInformation customSensorDevice, NewSensorDataReceived newSensorDataHandler)");
        }

        /// <summary>
        /// Opens the sensor named by customSensorDevice.Id and returns whether one was obtained.
        /// The display name and the Id segment for GetDescriptionProperty are updated only on
        /// success; on failure they keep any earlier values.
        /// </summary>
        public override bool InitDefault(uint timeout, DeviceInformation customSensorDevice, NewSensorDataReceived newSensorDataHandler)
        {
            // Stored before the open attempt, so the handler is replaced even when this call
            // returns false.
            _dataReceived = newSensorDataHandler;
            try
            {
                // The FromIdAsync operation is passed with the timeout to GetSensorWithTimeout,
                // and .Result blocks the calling thread until that task completes. If it throws,
                // _sensor keeps its previous value.
                _sensor = GetSensorWithTimeout(CustomSensor.FromIdAsync(customSensorDevice.Id), timeout).Result;
            }
            catch (TimeoutException)
            {
                // A timeout and any other exception both produce false with no detail passed on,
                // so callers see the same result for either.
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            // An open that completes without a sensor is also reported as false. _sensor is then
            // null, so the guarded methods throw NotSupportedException.
            if (_sensor == null)
            {
                return false;
            }
            // The device name becomes the Metadata name of every record built afterwards.
            _customName = customSensorDevice.Name;
            // Parsed after the open succeeded. A null result, from an Id that does not fit the
            // pattern, does not make InitDefault fail.
            _customSensorId = GetDeviceIDFromGUID(customSensorDevice);
            return true;
        }

        /// <summary>
        /// Formats the stored Id segment with a 0x prefix and pads a single character: "5" gives
        /// "0x05", "A1" gives "0xA1" and "1B2C" gives "0x1B2C". Called for every record to fill
        /// GeneralSensor.Description.
        /// </summary>
        public string GetDescriptionProperty()
        {
            // Before InitDefault, or when the Id did not match, there is no segment and an empty
            // string is returned.
            if (_customSensorId == null) return "";
            string id;
            // Only a length of exactly one is padded; longer segments are never shortened or
            // padded.
            if (_customSensorId.Length == 1) id = "0x0" + _customSensorId;
            else id = "0x" + _customSensorId;
            return id;
        }
        
        /// <summary>
        /// Applies _deviceIdRegex to the device Id and returns group 1 with leading zeros removed.
        /// For an Id of the form \\?\A#B#{0000ABCD-1111-2222-3333-444455556666}\C the group is
        /// 0000ABCD and the result is ABCD.
        /// </summary>
        private string GetDeviceIDFromGUID(DeviceInformation customSensorDevice)
        {
            Match match = _deviceIdRegex.Match(customSensorDevice.Id);
            if (match.Success)
            {
                // TrimStart removes only leading '0' characters, so 00A0 becomes A0 and inner or
                // trailing zeros stay.
                return match.Groups[1].Value.TrimStart(new char[] { '0' });
            }
            // A non-matching Id returns null rather than throwing, and InitDefault stores that
            // null as is.
            return null;
        }
        #endregion

        #region Private
        /// <summary>
        /// Handler attached by StartEvent. Because it and Poll both call GetSensorRecord, both
        /// overwrite _metadata with the columns of the reading they convert.
        /// </summary>
        private void ReadingChanged(CustomSensor sender, CustomSensorReadingChangedEventArgs e)
        {
            // Readings are dropped silently when InitDefault received no callback.
            if (_dataReceived != null)
            {
                // Each event reading is converted immediately and passed on with a null second
                // argument and SensorEventType.Data.
                _dataReceived.Invoke(GetSensorRecord(e.Reading), null, SensorEventType.Data);
            }
        }

        /// <summary>
        /// Builds a SensorRecord from one reading. Numeric values from a sensor whose DeviceId
        /// matches none of the digit groups checked below go to the metadata and dataList pair,
        /// which becomes the numeric Data array. Everything else goes to the headerList and
        /// dataStringList pair as text, and every branch adds a header together with its value so
        /// the two stay aligned. The final column names are the numeric names followed by the text
        /// headers, the same order as Data followed by DataString.
        /// </summary>
        private SensorRecord GetSensorRecord(CustomSensorReading reading)
        {
            // headerList pairs with dataStringList, and metadata pairs with dataList: the entry at
            // index i of one list names or holds the entry at index i of its partner.
            List<string> headerList = new List<string>();
            List<string> metadata = new List<string>();
            List<double> dataList = new List<double>();
            List<string> dataStringList = new List<string>();

            //Adds the property field "PerformanceCount" to the column data display of UI
            if (SupportCustomProperties == true)
            {
                // Looked up by reflection on the reading's runtime type, so a reading without a
                // public PerformanceCount simply gets no such column. This step runs only when the
                // inherited SupportCustomProperties flag is true.
                PropertyInfo propertyInfo = reading.GetType().GetProperty("PerformanceCount",
                    BindingFlags.Public | BindingFlags.Instance);
                if (propertyInfo != null)
                {
                    // Cast to a nullable TimeSpan, so a null value adds nothing. Otherwise it
                    // becomes the first text column, formatted by TimeSpan.ToString, for example
                    // 00:00:01.5000000.
                    TimeSpan? performance = (TimeSpan?)propertyInfo.GetValue(reading, null);
                    if (performance != null)
                    {
                        headerList.Add("PerformanceCount");
                        dataStringList.Add(performance.Value.ToString());
                    }
                }
            }

            // Each property has its own try, so a value that fails to convert adds an error column
            // and the loop goes on with the rest.
            foreach (var property in reading.Properties)
            {
                try
                {
                    // Raw keys are renamed through CustomeProperty.CustomValueDictionary when an
                    // entry exists and kept otherwise. The device branches below compare this
                    // renamed key against names such as "Value1", so they match only when the
                    // renamed key takes that form.
                    string tempKey = CustomeProperty.CustomValueDictionary.ContainsKey(property.Key) ? CustomeProperty.CustomValueDictionary[property.Key] : property.Key;
                    double tempResult;
                    // Computed up front but used only when the value did not parse as a number.
                    byte[] tempBytes = property.Value as byte[];
                    // The numeric test is textual: the value's ToString must parse as a double
                    // under the current culture, so boxed numbers of any type and numeric strings
                    // both take this branch. A null value skips both this branch and the
                    // byte-array branch.
                    if (property.Value != null && double.TryParse(property.Value.ToString(), out tempResult))
                    {
                        // The device branch is chosen by substring search on DeviceId in the order
                        // written here, and the first match wins. A DeviceId containing two of the
                        // digit groups therefore uses the earlier branch. Within every branch, an
                        // unrecognized key falls back to its own name and parsed value.
                        if (_sensor.DeviceId.Contains("0016"))//human presence
                        {
                            if (tempKey == "Value1")
                            {
                                headerList.Add("heart_rate");
                                dataStringList.Add(tempResult.ToString());
                            }
                            else if (tempKey == "Value2")
                            {
                                headerList.Add("respiration_rate");
                                dataStringList.Add(tempResult.ToString());
                            }
                            else if (tempKey == "Value3")
                            {
                                headerList.Add("flag");
                                string result = "";
                                // The value is read as an 8-bit two's-complement number. 0 to 127
                                // show as they are, while 128 to 255 show as negative: 200 becomes
                                // "-" + (255 - 200 + 1), that is -56, and 255 becomes -1. The sign
                                // is added as text, so the result is a string column and never
                                // enters the numeric Data array.
                                if (tempResult >= 128)
                                {
                                    result = "-" + (255 - tempResult + 1).ToString();
                                }
                                else
                                {
                                    result = tempResult.ToString();
                                }
                                dataStringList.Add(result);
                            }
                            else
                            {
                                // Keys other than Value1 to Value3 in this layout keep their name
                                // and parsed value.
                                headerList.Add(tempKey);
                                dataStringList.Add(tempResult.ToString());
                            }
                        }
                        else if (_sensor.DeviceId.Contains("0308"))//Face detection
                        {
                            // In this layout every key holds one whole field, unlike the packed
                            // layouts further down; Value1 through Value14 map one to one onto
                            // named columns.
                            if (tempKey == "Value1")
                            {
                                headerList.Add("mode");
                                dataStringList.Add(tempResult.ToString());
                            }
                            else if (tempKey == "Value2")
                            {
                                headerList.Add("validity_flag");
                                string result = "";
                                // Same 8-bit signed display as the flag above: 130 shows as -126
                                // and 127 as 127.
                                if (tempResult >= 128)
                                {
                                    result = "-" + (255 - tempResult + 1).ToString();
                                }
                                else
                                {
                                    result = tempResult.ToString();
                                }
                                dataStringList.Add(result);
                            }
                            else if (tempKey == "Value3")
                            {
                                headerList.Add("capability");
                                dataStringList.Add(tempResult.ToString());
                            }
                            else if (tempKey == "Value4")
                            {
                                headerList.Add("scene_illum");
                                dataStringList.Add(tempResult.ToString());
                            }
                            else if (tempKey == "Value5")
                            {
                                headerList.Add("face_num");
                                dataStringList.Add(tempResult.ToString());
                            }
                            else if (tempKey == "Value6")
                            {
                                headerList.Add("face_id");
                                dataStringList.Add(tempResult.ToString());
                            }
                            else if (tempKey == "Value7")
                            {
                                headerList.Add("face_detection_confidence");
                                dataStringList.Add(tempResult.ToString());
                            }
                            else if (tempKey == "Value8")
                            {
                                headerList.Add("bb_x");
                                dataStringList.Add(tempResult.ToString());
                            }
                            else if (tempKey == "Value9")
                            {
                                headerList.Add("bb_y");
                                dataStringList.Add(tempResult.ToString());
                            }
                            else if (tempKey == "Value10")
                            {
                                headerList.Add("bb_w");
                                dataStringList.Add(tempResult.ToString());
                            }
                            else if (tempKey == "Value11")
                            {
                                headerList.Add("bb_h");
                                dataStringList.Add(tempResult.ToString());
                            }
                            else if (tempKey == "Value12")
                            {
                                headerList.Add("face_angle_yaw");
                                string result = "";
                                // The yaw is read as a 16-bit two's-complement number. 32768 and
                                // above become negative, so 65000 shows as -(65535 - 65000 + 1),
                                // that is -536, while 32767 stays 32767.
                                if (tempResult >= 32768)
                                {
                                    result = "-" + (65535 - tempResult + 1).ToString();
                                }
                                else
                                {
                                    result = tempResult.ToString();
                                }
                                dataStringList.Add(result);
                            }
                            else if (tempKey == "Value13")
                            {
                                headerList.Add("face_angle_yaw_confidence");
                                dataStringList.Add(tempResult.ToString());
                            }
                            else if (tempKey == "Value14")
                            {
                                headerList.Add("face_distance");
                                dataStringList.Add(tempResult.ToString());
                            }
                            else
                            {
                                // Unlisted keys keep their name and parsed value.
                                headerList.Add(tempKey);
                                dataStringList.Add(tempResult.ToString());
                            }
                        }
                        else if (_sensor.DeviceId.Contains("0227"))//aihuman detection
                        {
                            // From here each key packs several fields into one 32-bit value.
                            // Value1 is the summary word, and Value2 to Value21 repeat a group of
                            // four keys (id, confidence and distance; box position; box size;
                            // angles) for five entries suffixed _1st to _5th.
                            if (tempKey == "Value1")
                            {
                                // The double is cast to uint before masking. 0x03A4FF02 (61144834)
                                // splits into Capability 2, a validity byte of 0xFF shown as -1,
                                // mode 0xA4 = 164 and face_num 3.
                                uint test = (uint)tempResult;
                                headerList.Add("Capability");
                                dataStringList.Add((test & 0xFF).ToString());

                                headerList.Add("validity_flag_test");
                                // Only bits 8 to 15 go through the 8-bit signed display; the other
                                // three bytes of Value1 are shown unsigned.
                                uint validity_flag_test = (test & 0xFF00) >> 8;
                                string result = "";
                                if (validity_flag_test >= 128)
                                {
                                    result = "-" + (255 - validity_flag_test + 1).ToString();
                                }
                                else
                                {
                                    result = validity_flag_test.ToString();
                                }
                                dataStringList.Add(result);

                                headerList.Add("mode");
                                dataStringList.Add(((test & 0xFF0000) >> 16).ToString());

                                headerList.Add("face_num");
                                dataStringList.Add(((test & 0xFF000000) >> 24).ToString());

                            }
                            else if (tempKey == "Value2")
                            {
                                // The low byte is the id, the next byte the confidence, and the
                                // high 16 bits an unsigned distance: 0x00C85A07 gives id 7,
                                // confidence 90 and distance 200.
                                uint test = (uint)tempResult;
                                headerList.Add("face_id_1st");
                                dataStringList.Add((test & 0xFF).ToString());

                                headerList.Add("face_detection_confidence_1st");
                                dataStringList.Add(((test & 0xFF00) >> 8).ToString());
                                headerList.Add("face_distance_1st");
                                dataStringList.Add(((test & 0xFFFF0000) >> 16).ToString());

                            }
                            else if (tempKey == "Value3")
                            {
                                // The low and high 16-bit halves are shown unsigned, unlike the
                                // angle keys: 0x00F00140 gives x 320 and y 240.
                                uint test = (uint)tempResult;
                                headerList.Add("bb_x_1st");
                                dataStringList.Add((test & 0xFFFF).ToString());
                                headerList.Add("bb_y_1st");
                                dataStringList.Add(((test & 0xFFFF0000) >> 16).ToString());

                            }

                            else if (tempKey == "Value4")
                            {
                                // Width and height use the same unsigned low/high split as the
                                // position key before them.
                                uint test = (uint)tempResult;
                                headerList.Add("bb_w_1st");
                                dataStringList.Add((test & 0xFFFF).ToString());
                                headerList.Add("bb_h_1st");
                                dataStringList.Add(((test & 0xFFFF0000) >> 16).ToString());

                            }

                            else if (tempKey == "Value5")
                            {
                                // The low 16 bits are a signed yaw, bits 16 to 23 a signed pitch
                                // byte, and bits 24 to 31 a signed roll byte: 0xFE05FFF6 gives yaw
                                // -10, pitch 5 and roll -2.
                                uint test = (uint)tempResult;

                                headerList.Add("face_angle_yaw_1st");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);

                                headerList.Add("face_angle_pitch_1st");
                                // Stored in a UInt16 although only one byte is masked in, so the
                                // 128 threshold applies to that byte.
                                UInt16 test2 = (ushort)((test & 0xFF0000) >> 16);
                                string result1 = "";
                                if (test2 >= 128)
                                {
                                    result1 = "-" + (255 - test2 + 1).ToString();
                                }
                                else
                                {
                                    result1 = test2.ToString();
                                }
                                dataStringList.Add(result1);

                                headerList.Add("face_angle_roll_1st");
                                UInt16 test3 = (ushort)((test & 0xFF000000) >> 24);
                                string result2 = "";
                                if (test3 >= 128)
                                {
                                    result2 = "-" + (255 - test3 + 1).ToString();
                                }
                                else
                                {
                                    result2 = test3.ToString();
                                }
                                dataStringList.Add(result2);

                            }

                            else if (tempKey == "Value6")
                            {
                                // Value6 to Value9 repeat the Value2 to Value5 packing for the
                                // _2nd entry.
                                uint test = (uint)tempResult;
                                headerList.Add("face_id_2nd");
                                dataStringList.Add((test & 0xFF).ToString());

                                headerList.Add("face_detection_confidence_2nd");
                                dataStringList.Add(((test & 0xFF00) >> 8).ToString());
                                headerList.Add("face_distance_2nd");
                                dataStringList.Add(((test & 0xFFFF0000) >> 16).ToString());

                            }

                            else if (tempKey == "Value7")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("bb_x_2nd");
                                dataStringList.Add((test & 0xFFFF).ToString());
                                headerList.Add("bb_y_2nd");
                                dataStringList.Add(((test & 0xFFFF0000) >> 16).ToString());

                            }

                            else if (tempKey == "Value8")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("bb_w_2nd");
                                dataStringList.Add((test & 0xFFFF).ToString());
                                headerList.Add("bb_h_2nd");
                                dataStringList.Add(((test & 0xFFFF0000) >> 16).ToString());

                            }

                            else if (tempKey == "Value9")
                            {
                                // Same signed yaw, pitch and roll unpacking as Value5, written to
                                // the _2nd columns.
                                uint test = (uint)tempResult;

                                headerList.Add("face_angle_yaw_2nd");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);

                                headerList.Add("face_angle_pitch_2nd");
                                UInt16 test2 = (ushort)((test & 0xFF0000) >> 16);
                                string result1 = "";
                                if (test2 >= 128)
                                {
                                    result1 = "-" + (255 - test2 + 1).ToString();
                                }
                                else
                                {
                                    result1 = test2.ToString();
                                }
                                dataStringList.Add(result1);

                                headerList.Add("face_angle_roll_2nd");
                                UInt16 test3 = (ushort)((test & 0xFF000000) >> 24);
                                string result2 = "";
                                if (test3 >= 128)
                                {
                                    result2 = "-" + (255 - test3 + 1).ToString();
                                }
                                else
                                {
                                    result2 = test3.ToString();
                                }
                                dataStringList.Add(result2);

                            }
                            else if (tempKey == "Value10")
                            {
                                // Value10 to Value13 repeat the packing for the _3rd entry.
                                uint test = (uint)tempResult;

                                headerList.Add("face_id_3rd");
                                dataStringList.Add((test & 0xFF).ToString());

                                headerList.Add("face_detection_confidence_3rd");
                                dataStringList.Add(((test & 0xFF00) >> 8).ToString());
                                headerList.Add("face_distance_3rd");
                                dataStringList.Add(((test & 0xFFFF0000) >> 16).ToString());


                            }
                            else if (tempKey == "Value11")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("bb_x_3rd");
                                dataStringList.Add((test & 0xFFFF).ToString());
                                headerList.Add("bb_y_3rd");
                                dataStringList.Add(((test & 0xFFFF0000) >> 16).ToString());


                            }

                            else if (tempKey == "Value12")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("bb_w_3rd");
                                dataStringList.Add((test & 0xFFFF).ToString());
                                headerList.Add("bb_h_3rd");
                                dataStringList.Add(((test & 0xFFFF0000) >> 16).ToString());


                            }

                            else if (tempKey == "Value13")
                            {
                                // Same angle unpacking again; 0x0180_8000 would give yaw -32768,
                                // pitch -128 and roll 1.
                                uint test = (uint)tempResult;

                                headerList.Add("face_angle_yaw_3rd");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);

                                headerList.Add("face_angle_pitch_3rd");
                                UInt16 test2 = (ushort)((test & 0xFF0000) >> 16);
                                string result1 = "";
                                if (test2 >= 128)
                                {
                                    result1 = "-" + (255 - test2 + 1).ToString();
                                }
                                else
                                {
                                    result1 = test2.ToString();
                                }
                                dataStringList.Add(result1);

                                headerList.Add("face_angle_roll_3rd");
                                UInt16 test3 = (ushort)((test & 0xFF000000) >> 24);
                                string result2 = "";
                                if (test3 >= 128)
                                {
                                    result2 = "-" + (255 - test3 + 1).ToString();
                                }
                                else
                                {
                                    result2 = test3.ToString();
                                }
                                dataStringList.Add(result2);

                            }

                            else if (tempKey == "Value14")
                            {
                                // Value14 to Value17 cover the _4th entry.
                                uint test = (uint)tempResult;
                                headerList.Add("face_id_4th");
                                dataStringList.Add((test & 0xFF).ToString());

                                headerList.Add("face_detection_confidence_4th");
                                dataStringList.Add(((test & 0xFF00) >> 8).ToString());
                                headerList.Add("face_distance_4th");
                                dataStringList.Add(((test & 0xFFFF0000) >> 16).ToString());

                            }

                            else if (tempKey == "Value15")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("bb_x_4th");
                                dataStringList.Add((test & 0xFFFF).ToString());
                                headerList.Add("bb_y_4th");
                                dataStringList.Add(((test & 0xFFFF0000) >> 16).ToString());

                            }

                            else if (tempKey == "Value16")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("bb_w_4th");
                                dataStringList.Add((test & 0xFFFF).ToString());
                                headerList.Add("bb_h_4th");
                                dataStringList.Add(((test & 0xFFFF0000) >> 16).ToString());

                            }

                            else if (tempKey == "Value17")
                            {
                                uint test = (uint)tempResult;

                                headerList.Add("face_angle_yaw_4th");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);

                                headerList.Add("face_angle_pitch_4th");
                                UInt16 test2 = (ushort)((test & 0xFF0000) >> 16);
                                string result1 = "";
                                if (test2 >= 128)
                                {
                                    result1 = "-" + (255 - test2 + 1).ToString();
                                }
                                else
                                {
                                    result1 = test2.ToString();
                                }
                                dataStringList.Add(result1);

                                headerList.Add("face_angle_roll_4th");
                                UInt16 test3 = (ushort)((test & 0xFF000000) >> 24);
                                string result2 = "";
                                if (test3 >= 128)
                                {
                                    result2 = "-" + (255 - test3 + 1).ToString();
                                }
                                else
                                {
                                    result2 = test3.ToString();
                                }
                                dataStringList.Add(result2);

                            }
                            else if (tempKey == "Value18")
                            {
                                // Value18 to Value21 cover the _5th entry, the last one this
                                // layout names.
                                uint test = (uint)tempResult;

                                headerList.Add("face_id_5th");
                                dataStringList.Add((test & 0xFF).ToString());

                                headerList.Add("face_detection_confidence_5th");
                                dataStringList.Add(((test & 0xFF00) >> 8).ToString());
                                headerList.Add("face_distance_5th");
                                dataStringList.Add(((test & 0xFFFF0000) >> 16).ToString());

                            }

                            else if (tempKey == "Value19")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("bb_x_5th");
                                dataStringList.Add((test & 0xFFFF).ToString());
                                headerList.Add("bb_y_5th");
                                dataStringList.Add(((test & 0xFFFF0000) >> 16).ToString());

                            }

                            else if (tempKey == "Value20")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("bb_w_5th");
                                dataStringList.Add((test & 0xFFFF).ToString());
                                headerList.Add("bb_h_5th");
                                dataStringList.Add(((test & 0xFFFF0000) >> 16).ToString());

                            }

                            else if (tempKey == "Value21")
                            {
                                uint test = (uint)tempResult;

                                headerList.Add("face_angle_yaw_5th");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);

                                headerList.Add("face_angle_pitch_5th");
                                UInt16 test2 = (ushort)((test & 0xFF0000) >> 16);
                                string result1 = "";
                                if (test2 >= 128)
                                {
                                    result1 = "-" + (255 - test2 + 1).ToString();
                                }
                                else
                                {
                                    result1 = test2.ToString();
                                }
                                dataStringList.Add(result1);

                                headerList.Add("face_angle_roll_5th");
                                UInt16 test3 = (ushort)((test & 0xFF000000) >> 24);
                                string result2 = "";
                                if (test3 >= 128)
                                {
                                    result2 = "-" + (255 - test3 + 1).ToString();
                                }
                                else
                                {
                                    result2 = test3.ToString();
                                }
                                dataStringList.Add(result2);

                            }
                            else
                            {
                                // Keys past Value21 keep their name and parsed value.
                                headerList.Add(tempKey);
                                dataStringList.Add(tempResult.ToString());
                            }

                        }
                        else if (_sensor.DeviceId.Contains("0228"))//aihuman gaze
                        {
                            // Value1 here holds mode, a signed valid flag, capability and count
                            // from low byte to high byte, which is a different order from the
                            // previous layout's Value1.
                            if (tempKey == "Value1")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("mode");
                                dataStringList.Add((test & 0xFF).ToString());

                                headerList.Add("valid_flag");
                                uint valid_flagtest = (test & 0xFF00) >> 8;
                                string result = "";
                                if (valid_flagtest >= 128)
                                {
                                    result = "-" + (255 - valid_flagtest + 1).ToString();
                                }
                                else
                                {
                                    result = valid_flagtest.ToString();
                                }
                                dataStringList.Add(result);

                                headerList.Add("capability");
                                dataStringList.Add(((test & 0xFF0000) >> 16).ToString());

                                headerList.Add("human_face_num");
                                dataStringList.Add(((test & 0xFF000000) >> 24).ToString());

                            }
                            else if (tempKey == "Value2")
                            {
                                // The whole 32-bit value is shown as one unsigned number, with no
                                // masking.
                                uint test = (uint)tempResult;
                                headerList.Add("reserved");
                                dataStringList.Add(test.ToString());
                            }
                            else if (tempKey == "Value3")
                            {
                                // Three one-byte ids followed by the first confidence byte. The
                                // other two confidences open Value4, so fields of one kind carry
                                // across keys.
                                uint test = (uint)tempResult;
                                headerList.Add("human_face_id_1st");
                                dataStringList.Add((test & 0xFF).ToString());

                                headerList.Add("human_face_id_2nd");
                                dataStringList.Add(((test & 0xFF00) >> 8).ToString());
                                headerList.Add("human_face_id_3rd");
                                dataStringList.Add(((test & 0xFF0000) >> 16).ToString());
                                headerList.Add("human_face_id_confidence_1st");
                                dataStringList.Add(((test & 0xFF000000) >> 24).ToString());

                            }

                            else if (tempKey == "Value4")
                            {
                                // The upper half starts the signed 16-bit human_face_bbx values;
                                // for example, 0xFFFF in the upper half shows -1.
                                uint test = (uint)tempResult;
                                headerList.Add("human_face_id_confidence_2nd");
                                dataStringList.Add((test & 0xFF).ToString());
                                headerList.Add("human_face_id_confidence_3rd");
                                dataStringList.Add(((test & 0xFF00) >> 8).ToString());

                                headerList.Add("human_face_bbx_1st");
                                UInt16 test1 = (ushort)((test & 0xFFFF0000) >> 16);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);

                            }

                            else if (tempKey == "Value5")
                            {
                                // Two signed halves, low half first: 0x0010FFF0 gives -16 for the
                                // _2nd value and 16 for the _3rd.
                                uint test = (uint)tempResult;

                                headerList.Add("human_face_bbx_2nd");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);

                                headerList.Add("human_face_bbx_3rd");
                                UInt16 test2 = (ushort)((test & 0xFFFF0000) >> 16);
                                string result1 = "";
                                if (test2 >= 32768)
                                {
                                    result1 = "-" + (65535 - test2 + 1).ToString();
                                }
                                else
                                {
                                    result1 = test2.ToString();
                                }
                                dataStringList.Add(result1);

                            }

                            else if (tempKey == "Value6")
                            {
                                // Value6 to Value9 keep pairing two consecutive signed halves per
                                // key, so the human_face_bby, bbw and bbh runs cross key
                                // boundaries.
                                uint test = (uint)tempResult;
                                headerList.Add("human_face_bby_1st");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);

                                headerList.Add("human_face_bby_2nd");
                                UInt16 test2 = (ushort)((test & 0xFFFF0000) >> 16);
                                string result1 = "";
                                if (test2 >= 32768)
                                {
                                    result1 = "-" + (65535 - test2 + 1).ToString();
                                }
                                else
                                {
                                    result1 = test2.ToString();
                                }
                                dataStringList.Add(result1);

                            }

                            else if (tempKey == "Value7")
                            {
                                // This key ends one run and starts the next: its low half is the
                                // last bby value and its high half the first bbw value.
                                uint test = (uint)tempResult;

                                headerList.Add("human_face_bby_3rd");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);

                                headerList.Add("human_face_bbw_1st");
                                UInt16 test2 = (ushort)((test & 0xFFFF0000) >> 16);
                                string result1 = "";
                                if (test2 >= 32768)
                                {
                                    result1 = "-" + (65535 - test2 + 1).ToString();
                                }
                                else
                                {
                                    result1 = test2.ToString();
                                }
                                dataStringList.Add(result1);

                            }

                            else if (tempKey == "Value8")
                            {
                                uint test = (uint)tempResult;

                                headerList.Add("human_face_bbw_2nd");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);

                                headerList.Add("human_face_bbw_3rd");
                                UInt16 test2 = (ushort)((test & 0xFFFF0000) >> 16);
                                string result1 = "";
                                if (test2 >= 32768)
                                {
                                    result1 = "-" + (65535 - test2 + 1).ToString();
                                }
                                else
                                {
                                    result1 = test2.ToString();
                                }
                                dataStringList.Add(result1);

                            }

                            else if (tempKey == "Value9")
                            {
                                uint test = (uint)tempResult;

                                headerList.Add("human_face_bbh_1st");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);

                                headerList.Add("human_face_bbh_2nd");
                                UInt16 test2 = (ushort)((test & 0xFFFF0000) >> 16);
                                string result1 = "";
                                if (test2 >= 32768)
                                {
                                    result1 = "-" + (65535 - test2 + 1).ToString();
                                }
                                else
                                {
                                    result1 = test2.ToString();
                                }
                                dataStringList.Add(result1);

                            }
                            else if (tempKey == "Value10")
                            {
                                // Only the low half is sign-converted. The high half is shown
                                // unsigned, so 0x8000 there shows 32768 rather than -32768.
                                uint test = (uint)tempResult;

                                headerList.Add("face_bbh_3rd");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);
                                // A record from this layout can hold two columns named reserved,
                                // one from Value2 and one from here, so header names are not
                                // unique within it.
                                headerList.Add("reserved");
                                dataStringList.Add(((test & 0xFFFF0000) >> 16).ToString());
                            }

                            else
                            {
                                headerList.Add(tempKey);
                                dataStringList.Add(tempResult.ToString());
                            }

                        }
                        else if (_sensor.DeviceId.Contains("0229"))//aihuman enroll/delete
                        {
                            // Each key here is one whole signed byte: 255 shows as -1 and 1 shows
                            // as 1.
                            if (tempKey == "Value1")
                            {
                                headerList.Add("enroll_flag");
                                string result = "";
                                if (tempResult >= 128)
                                {
                                    result = "-" + (255 - tempResult + 1).ToString();
                                }
                                else
                                {
                                    result = tempResult.ToString();
                                }
                                dataStringList.Add(result);
                            }
                            else if (tempKey == "Value2")
                            {
                                headerList.Add("delete_flag");
                                string result = "";
                                if (tempResult >= 128)
                                {
                                    result = "-" + (255 - tempResult + 1).ToString();
                                }
                                else
                                {
                                    result = tempResult.ToString();
                                }
                                dataStringList.Add(result);
                            }

                            else
                            {
                                headerList.Add(tempKey);
                                dataStringList.Add(tempResult.ToString());
                            }
                        }
                        else if (_sensor.DeviceId.Contains("0277"))//human attention
                        {
                            // Value1 holds capability, a signed flag, a reserved byte and a count
                            // from low byte to high byte; the next layout's Value1 uses the same
                            // packing.
                            if (tempKey == "Value1")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("capability");
                                dataStringList.Add((test & 0xFF).ToString());

                                headerList.Add("flag");
                                // Bits 8 to 15 use the 8-bit signed display: 0x8000 gives a flag
                                // of -128 and 0x7F00 gives 127.
                                uint flagtest = (test & 0xFF00) >> 8;
                                string result = "";
                                if (flagtest >= 128)
                                {
                                    result = "-" + (255 - flagtest + 1).ToString();
                                }
                                else
                                {
                                    result = flagtest.ToString();
                                }
                                dataStringList.Add(result);

                                headerList.Add("reserved");
                                dataStringList.Add(((test & 0xFF0000) >> 16).ToString());

                                headerList.Add("human_num");
                                dataStringList.Add(((test & 0xFF000000) >> 24).ToString());

                            }
                            else if (tempKey == "Value2")
                            {
                                // Groups of six keys follow, with Value2 to Value7 filling the
                                // _1st columns, Value8 to Value13 the _2nd and Value14 to Value19
                                // the _3rd. This key holds presence and confidence bytes and an
                                // unsigned 16-bit distance.
                                uint test = (uint)tempResult;
                                headerList.Add("presence_1st");
                                dataStringList.Add((test & 0xFF).ToString());

                                headerList.Add("presence_confidence_1st");
                                dataStringList.Add(((test & 0xFF00) >> 8).ToString());
                                headerList.Add("distance_1st");
                                dataStringList.Add(((test & 0xFFFF0000) >> 16).ToString());

                            }
                            else if (tempKey == "Value3")
                            {
                                // A signed 16-bit low half followed by two unsigned bytes:
                                // 0x4B02FFD8 gives angle -40, orientation 2 and confidence 75.
                                uint test = (uint)tempResult;

                                headerList.Add("angle_1st");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);

                                headerList.Add("face_orientation_1st");
                                dataStringList.Add(((test & 0xFF0000) >> 16).ToString());
                                headerList.Add("face_orientation_confidence_1st");
                                dataStringList.Add(((test & 0xFF000000) >> 24).ToString());

                            }
                            else if (tempKey == "Value4")
                            {
                                // Both halves are signed 16-bit numbers here, unlike the unsigned
                                // halves of the packed distance.
                                uint test = (uint)tempResult;
                                headerList.Add("face_bbx_1st");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);
                                headerList.Add("face_bby_1st");
                                UInt16 test2 = (ushort)((test & 0xFFFF0000) >> 16);
                                string result1 = "";
                                if (test2 >= 32768)
                                {
                                    result1 = "-" + (65535 - test2 + 1).ToString();
                                }
                                else
                                {
                                    result1 = test2.ToString();
                                }
                                dataStringList.Add(result1);

                            }

                            else if (tempKey == "Value5")
                            {
                                // Same signed split for the width and height pair.
                                uint test = (uint)tempResult;
                                headerList.Add("face_bbw_1st");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);
                                headerList.Add("face_bbh_1st");
                                UInt16 test2 = (ushort)((test & 0xFFFF0000) >> 16);
                                string result1 = "";
                                if (test2 >= 32768)
                                {
                                    result1 = "-" + (65535 - test2 + 1).ToString();
                                }
                                else
                                {
                                    result1 = test2.ToString();
                                }
                                dataStringList.Add(result1);

                            }

                            else if (tempKey == "Value6")
                            {
                                // Four unsigned bytes from low to high: id, its confidence, gaze
                                // and gaze confidence. 0x50036404 gives 4, 100, 3 and 80.
                                uint test = (uint)tempResult;

                                headerList.Add("face_id_1st");
                                dataStringList.Add((test & 0xFF).ToString());

                                headerList.Add("face_id_confidence_1st");
                                dataStringList.Add(((test & 0xFF00) >> 8).ToString());

                                headerList.Add("gaze_1st");
                                dataStringList.Add(((test & 0xFF0000) >> 16).ToString());

                                headerList.Add("gaze_confidence_1st");
                                dataStringList.Add(((test & 0xFF000000) >> 24).ToString());

                            }

                            else if (tempKey == "Value7")
                            {
                                // The whole value is shown unsigned; this key closes the _1st
                                // group of six.
                                uint test = (uint)tempResult;
                                headerList.Add("reserved_1st");
                                dataStringList.Add((test).ToString());

                            }

                            else if (tempKey == "Value8")
                            {
                                // Value8 to Value13 repeat the Value2 to Value7 layout for the
                                // _2nd columns.
                                uint test = (uint)tempResult;
                                headerList.Add("presence_2nd");
                                dataStringList.Add((test & 0xFF).ToString());

                                headerList.Add("presence_confidence_2nd");
                                dataStringList.Add(((test & 0xFF00) >> 8).ToString());
                                headerList.Add("distance_2nd");
                                dataStringList.Add(((test & 0xFFFF0000) >> 16).ToString());

                            }
                            else if (tempKey == "Value9")
                            {
                                uint test = (uint)tempResult;

                                headerList.Add("angle_2nd");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);

                                headerList.Add("face_orientation_2nd");
                                dataStringList.Add(((test & 0xFF0000) >> 16).ToString());
                                headerList.Add("face_orientation_confidence_2nd");
                                dataStringList.Add(((test & 0xFF000000) >> 24).ToString());

                            }

                            else if (tempKey == "Value10")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("face_bbx_2nd");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);
                                headerList.Add("face_bby_2nd");
                                UInt16 test2 = (ushort)((test & 0xFFFF0000) >> 16);
                                string result1 = "";
                                if (test2 >= 32768)
                                {
                                    result1 = "-" + (65535 - test2 + 1).ToString();
                                }
                                else
                                {
                                    result1 = test2.ToString();
                                }
                                dataStringList.Add(result1);

                            }
                            else if (tempKey == "Value11")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("face_bbw_2nd");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);
                                headerList.Add("face_bbh_2nd");
                                UInt16 test2 = (ushort)((test & 0xFFFF0000) >> 16);
                                string result1 = "";
                                if (test2 >= 32768)
                                {
                                    result1 = "-" + (65535 - test2 + 1).ToString();
                                }
                                else
                                {
                                    result1 = test2.ToString();
                                }
                                dataStringList.Add(result1);

                            }

                            else if (tempKey == "Value12")
                            {
                                uint test = (uint)tempResult;

                                headerList.Add("face_id_2nd");
                                dataStringList.Add((test & 0xFF).ToString());

                                headerList.Add("face_id_confidence_2nd");
                                dataStringList.Add(((test & 0xFF00) >> 8).ToString());

                                headerList.Add("gaze_2nd");
                                dataStringList.Add(((test & 0xFF0000) >> 16).ToString());

                                headerList.Add("gaze_confidence_2nd");
                                dataStringList.Add(((test & 0xFF000000) >> 24).ToString());

                            }

                            else if (tempKey == "Value13")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("reserved_2nd");
                                dataStringList.Add((test).ToString());

                            }

                            else if (tempKey == "Value14")
                            {
                                // Value14 to Value19 repeat the layout for the _3rd columns, the
                                // last ones this branch names.
                                uint test = (uint)tempResult;
                                headerList.Add("presence_3rd");
                                dataStringList.Add((test & 0xFF).ToString());

                                headerList.Add("presence_confidence_3rd");
                                dataStringList.Add(((test & 0xFF00) >> 8).ToString());
                                headerList.Add("distance_3rd");
                                dataStringList.Add(((test & 0xFFFF0000) >> 16).ToString());

                            }
                            else if (tempKey == "Value15")
                            {
                                uint test = (uint)tempResult;

                                headerList.Add("angle_3rd");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);

                                headerList.Add("face_orientation_3rd");
                                dataStringList.Add(((test & 0xFF0000) >> 16).ToString());
                                headerList.Add("face_orientation_confidence_3rd");
                                dataStringList.Add(((test & 0xFF000000) >> 24).ToString());

                            }

                            else if (tempKey == "Value16")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("face_bbx_3rd");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);
                                headerList.Add("face_bby_3rd");
                                UInt16 test2 = (ushort)((test & 0xFFFF0000) >> 16);
                                string result1 = "";
                                if (test2 >= 32768)
                                {
                                    result1 = "-" + (65535 - test2 + 1).ToString();
                                }
                                else
                                {
                                    result1 = test2.ToString();
                                }
                                dataStringList.Add(result1);

                            }

                            else if (tempKey == "Value17")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("face_bbw_3rd");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);
                                headerList.Add("face_bbh_3rd");
                                UInt16 test2 = (ushort)((test & 0xFFFF0000) >> 16);
                                string result1 = "";
                                if (test2 >= 32768)
                                {
                                    result1 = "-" + (65535 - test2 + 1).ToString();
                                }
                                else
                                {
                                    result1 = test2.ToString();
                                }
                                dataStringList.Add(result1);

                            }

                            else if (tempKey == "Value18")
                            {
                                uint test = (uint)tempResult;

                                headerList.Add("face_id_3rd");
                                dataStringList.Add((test & 0xFF).ToString());

                                headerList.Add("face_id_confidence_3rd");
                                dataStringList.Add(((test & 0xFF00) >> 8).ToString());

                                headerList.Add("gaze_3rd");
                                dataStringList.Add(((test & 0xFF0000) >> 16).ToString());

                                headerList.Add("gaze_confidence_3rd");
                                dataStringList.Add(((test & 0xFF000000) >> 24).ToString());

                            }

                            else if (tempKey == "Value19")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("reserved_3rd");
                                dataStringList.Add((test).ToString());
                            }

                            else
                            {
                                // Keys past Value19 keep their name and parsed value.
                                headerList.Add(tempKey);
                                dataStringList.Add(tempResult.ToString());
                            }
                        }
                        else if (_sensor.DeviceId.Contains("0278"))//human wakeup
                        {
                            // Groups of three keys follow Value1: Value2 to Value4 fill the _1st
                            // columns, then Value5 to Value7, Value8 to Value10, Value11 to
                            // Value13 and Value14 to Value16 fill _2nd through _5th.
                            if (tempKey == "Value1")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("capability");
                                dataStringList.Add((test & 0xFF).ToString());

                                headerList.Add("flag");
                                uint flagtest = (test & 0xFF00) >> 8;
                                string result = "";
                                if (flagtest >= 128)
                                {
                                    result = "-" + (255 - flagtest + 1).ToString();
                                }
                                else
                                {
                                    result = flagtest.ToString();
                                }
                                dataStringList.Add(result);

                                headerList.Add("reserved");
                                dataStringList.Add(((test & 0xFF0000) >> 16).ToString());

                                headerList.Add("human_num");
                                dataStringList.Add(((test & 0xFF000000) >> 24).ToString());

                            }
                            else if (tempKey == "Value2")
                            {
                                // The distance is the 16 bits between the id byte and the
                                // direction byte. 0x12345678 gives id 120, distance 0x3456 = 13398
                                // and direction 18.
                                uint test = (uint)tempResult;
                                headerList.Add("id_1st");
                                dataStringList.Add((test & 0xFF).ToString());

                                headerList.Add("distance_1st");
                                dataStringList.Add(((test & 0xFFFF00) >> 8).ToString());
                                headerList.Add("direction_1st");
                                dataStringList.Add(((test & 0xFF000000) >> 24).ToString());
                            }
                            else if (tempKey == "Value3")
                            {
                                uint test = (uint)tempResult;

                                // Azimuth and velocity are both signed halves: 0xFFFE0064 gives
                                // azimuth 100 and velocity -2.
                                headerList.Add("azimuth_1st");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);
                                headerList.Add("velocity_1st");
                                UInt16 test2 = (ushort)((test & 0xFFFF0000) >> 16);
                                string result1 = "";
                                if (test2 >= 32768)
                                {
                                    result1 = "-" + (65535 - test2 + 1).ToString();
                                }
                                else
                                {
                                    result1 = test2.ToString();
                                }
                                dataStringList.Add(result1);

                            }

                            else if (tempKey == "Value4")
                            {
                                // The whole value is shown unsigned; this key ends each group of
                                // three.
                                uint test = (uint)tempResult;
                                headerList.Add("reserved_1st");
                                dataStringList.Add(test.ToString());

                            }

                            else if (tempKey == "Value5")
                            {
                                uint test = (uint)tempResult;

                                headerList.Add("id_2nd");
                                dataStringList.Add((test & 0xFF).ToString());
                                headerList.Add("distance_2nd");
                                dataStringList.Add(((test & 0xFFFF00) >> 8).ToString());
                                headerList.Add("direction_2nd");
                                dataStringList.Add(((test & 0xFF000000) >> 24).ToString());

                            }

                            else if (tempKey == "Value6")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("azimuth_2nd");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);
                                headerList.Add("velocity_2nd");
                                UInt16 test2 = (ushort)((test & 0xFFFF0000) >> 16);
                                string result1 = "";
                                if (test2 >= 32768)
                                {
                                    result1 = "-" + (65535 - test2 + 1).ToString();
                                }
                                else
                                {
                                    result1 = test2.ToString();
                                }
                                dataStringList.Add(result1);

                            }

                            else if (tempKey == "Value7")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("reserved_2nd");
                                dataStringList.Add(test.ToString());

                            }

                            else if (tempKey == "Value8")
                            {
                                uint test = (uint)tempResult;

                                headerList.Add("id_3rd");
                                dataStringList.Add((test & 0xFF).ToString());
                                headerList.Add("distance_3rd");
                                dataStringList.Add(((test & 0xFFFF00) >> 8).ToString());
                                headerList.Add("direction_3rd");
                                dataStringList.Add(((test & 0xFF000000) >> 24).ToString());

                            }
                            else if (tempKey == "Value9")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("azimuth_3rd");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);
                                headerList.Add("velocity_3rd");
                                UInt16 test2 = (ushort)((test & 0xFFFF0000) >> 16);
                                string result1 = "";
                                if (test2 >= 32768)
                                {
                                    result1 = "-" + (65535 - test2 + 1).ToString();
                                }
                                else
                                {
                                    result1 = test2.ToString();
                                }
                                dataStringList.Add(result1);

                            }
                            else if (tempKey == "Value10")
                            {
                                uint test = (uint)tempResult;

                                headerList.Add("reserved_3rd");
                                dataStringList.Add(test.ToString());


                            }

                            else if (tempKey == "Value11")
                            {
                                uint test = (uint)tempResult;

                                headerList.Add("id_4th");
                                dataStringList.Add((test & 0xFF).ToString());
                                headerList.Add("distance_4th");
                                dataStringList.Add(((test & 0xFFFF00) >> 8).ToString());
                                headerList.Add("direction_4th");
                                dataStringList.Add(((test & 0xFF000000) >> 24).ToString());

                            }

                            else if (tempKey == "Value12")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("azimuth_4th");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);
                                headerList.Add("velocity_4th");
                                UInt16 test2 = (ushort)((test & 0xFFFF0000) >> 16);
                                string result1 = "";
                                if (test2 >= 32768)
                                {
                                    result1 = "-" + (65535 - test2 + 1).ToString();
                                }
                                else
                                {
                                    result1 = test2.ToString();
                                }
                                dataStringList.Add(result1);

                            }

                            else if (tempKey == "Value13")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("reserved_4th");
                                dataStringList.Add(test.ToString());

                            }

                            else if (tempKey == "Value14")
                            {
                                uint test = (uint)tempResult;

                                headerList.Add("id_5th");
                                dataStringList.Add((test & 0xFF).ToString());
                                headerList.Add("distance_5th");
                                dataStringList.Add(((test & 0xFFFF00) >> 8).ToString());
                                headerList.Add("direction_5th");
                                dataStringList.Add(((test & 0xFF000000) >> 24).ToString());

                            }

                            else if (tempKey == "Value15")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("azimuth_5th");
                                UInt16 test1 = (ushort)(test & 0xFFFF);
                                string result = "";
                                if (test1 >= 32768)
                                {
                                    result = "-" + (65535 - test1 + 1).ToString();
                                }
                                else
                                {
                                    result = test1.ToString();
                                }
                                dataStringList.Add(result);
                                headerList.Add("velocity_5th");
                                UInt16 test2 = (ushort)((test & 0xFFFF0000) >> 16);
                                string result1 = "";
                                if (test2 >= 32768)
                                {
                                    result1 = "-" + (65535 - test2 + 1).ToString();
                                }
                                else
                                {
                                    result1 = test2.ToString();
                                }
                                dataStringList.Add(result1);

                            }
                            else if (tempKey == "Value16")
                            {
                                uint test = (uint)tempResult;
                                headerList.Add("reserved_5th");
                                dataStringList.Add(test.ToString());

                            }

                            else
                            {
                                headerList.Add(tempKey);
                                dataStringList.Add(tempResult.ToString());
                            }
                        }
                        else
                        {
                            // Numeric values from a sensor matching none of the digit groups stay
                            // numbers: the name goes to metadata and the value to the numeric Data
                            // array.
                            metadata.Add(tempKey);
                            dataList.Add(tempResult);
                        }
                    }
                    else if (tempBytes != null)
                    {
                        // Byte payloads are read as consecutive 4-byte floats joined with spaces,
                        // so 8 bytes give two numbers. A length not divisible by 4 yields null,
                        // which string.Join rejects with an exception, so the catch below records
                        // a parse-error column instead.
                        var floatArray = GetFloatArrayFromByteArray(tempBytes);
                        headerList.Add(tempKey);
                        dataStringList.Add(string.Join(" ", floatArray));
                    }
                    else
                    {
                        // Other values are shown through ToString. A null value makes that call
                        // throw and ends in the catch as a parse-error column.
                        headerList.Add(tempKey);
                        dataStringList.Add(property.Value.ToString());
                    }
                }
                catch (Exception e)
                {
                    // The exception message becomes the column name and the text Empty the value,
                    // which keeps both lists the same length.
                    headerList.Add(string.Format("Property parse error:{0}", e.Message));
                    dataStringList.Add("Empty");
                }
            }

            // Numeric names come first and text headers after them, matching the order of Data and
            // then DataString in the record.
            metadata.AddRange(headerList);
            // Rebuilt for every reading, since the column set depends on which properties the
            // reading carries and on the device branch taken.
            _metadata = new Metadata(_customName, metadata.ToArray());

            // Only dataList feeds the numeric array, and it stays empty for every sensor that
            // matched a device branch.
            double[] data = dataList.ToArray();
            string[] dataString = dataStringList.ToArray();

            // The sensor identity is rebuilt each time from the inherited SensorId,
            // PersistentUniqueId and FriendlyName, plus GetDescriptionProperty. TimeStamp is the
            // reading's own timestamp in local time, while SystemTimeStamp is taken from the host
            // clock when the record is built, so the two can differ by the delivery delay.
            return new SensorRecord
            {
                Data = data,
                DataString = dataString,
                Metadata = new Metadata[] { this._metadata },
                Sensor = new GeneralSensor(SensorType, this.SensorId, this.PersistentUniqueId)
                {
                    Description = this.GetDescriptionProperty(),
                    FriendlyName = this.FriendlyName
                },
                TimeStamp = reading.Timestamp.LocalDateTime,
                SystemTimeStamp = SensorViewerCommonUtils.GetHighPrecisionLocalTime()
            };
        }

        #region ByteArray Convert Methods

        /// <summary>
        /// Converts a byte array into floats, four bytes per float starting at index 0; an empty
        /// array gives an empty result. The loop runs on i, the input offset, while n indexes the
        /// output.
        /// </summary>
        private static float[] GetFloatArrayFromByteArray(byte[] byteArray)
        {
            // Lengths not divisible by 4, such as 6 bytes, return null, so the loop never reads a
            // partial float.
            if (byteArray.Length % 4 != 0)
                return null;
            // With 12 bytes the array holds three floats, read at offsets 0, 4 and 8.
            float[] floatArray = new float[byteArray.Length / 4];
            int i = 0;
            for (int n = 0; i < byteArray.Length; ++n)
            {
                floatArray[n] = GetFloatFromByteArray(byteArray, i);
                i += 4;
            }
            return floatArray;
        }

        private static float GetFloatFromByteArray(byte[] byteArray, int startIndex)
        {
            // BitConverter.ToSingle reads four bytes at startIndex in the machine's byte order. On
            // a little-endian machine the bytes 00 00 80 3F give 1.0.
            return BitConverter.ToSingle(byteArray, startIndex);
        }
        #endregion
        #endregion
    }
}
