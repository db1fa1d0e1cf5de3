/*
 * Discovers Windows 10 sensors through the WinRT sensor API and hands each one to a callback as a
 * GeneralSensor paired with the WinRTSensor wrapper that reads it.
 * InitializeListOfSupportedSensors stores the callback and starts a DeviceWatcher. The watcher's
 * selector is built from the custom sensor definitions, the proximity sensor selector and, where
 * Accelerometer exposes GetDeviceSelector, the well-known sensor selectors. Where that method is
 * absent, the well-known sensors are created and initialized directly instead. Each device the
 * watcher reports goes through OnNewAsyncSensorAdded, which reads two GUIDs from the device id,
 * maps the first to one or more wrapper types, initializes them and reports each success or the
 * failure through the stored callback.
 */
namespace Win10ActionProvider
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using global::Windows.Devices.Enumeration;
    using global::Windows.Devices.Sensors;
    using global::Windows.Foundation;
    using global::Windows.Graphics.Display;
    using ActionManager.Win10ActionProvider.Sensors;
    using ActionManager.Win10ActionProvider.Sensors.InheritedFromWin8Sensors;
    using PelteRex;
    using PelteRex.CommonResources;
    using PelteRex.CommonResources.PNRHelpers;
    using WinRTActionProvider;
    using WinRTActionProvider.Abstract;
    using SensorViewer.Common;
    using SensorViewer.Common.PropertiesViewModels;
    using SensorViewer.Common.Enums;

    /// <summary>Provides access to the Win10 sensors through the WinRT sensor API.</summary>
    /// <UsedImplicitly />
    public class Win10SensorDataProvider : WinRTSensorDataProvider
    {
        // Winrt provider can't use watcher to init at once and add new sensor. Because winrt sensor device can't initialize asynchronously.
        private DeviceWatcher _watcher;
        /// <summary>
        /// Set by InitializeListOfSupportedSensors and read by OnNewAsyncSensorAdded on whatever
        /// thread the watcher raises Added; while it is null, sensors still initialize but nothing
        /// is reported.
        /// </summary>
        private Action<GeneralSensorAsyncInitResult> _newSensorEvent;
        private bool _supportCustomProperties = false;
        
        //indicates whether we support the new Sensor Custom Properties.
        protected bool SupportCustomProperties
        {
            get
            {
                return _supportCustomProperties;
            }

            set
            {
                // Only the backing field changes, so the early return on an equal value has no
                // other effect.
                if (value == _supportCustomProperties)
                {
                    return;
                }

                _supportCustomProperties = value;
            }
        }

        /// <UsedImplicitly />
        protected override Task[] InitializeListOfSupportedSensors(Action<GeneralSensorAsyncInitResult> newSensorEvent)
        {
            // Read once per initialization; OnNewAsyncSensorAdded copies this value onto every
            // sensor it initializes.
            SupportCustomProperties = WinRTApiInformation.SupportCustomProperties();

            // Must be stored before InitWin10Sensor starts the watcher, because the Added handler
            // reads this field to report each sensor.
            _newSensorEvent = newSensorEvent;

            // The InitWin10Sensor task completes after the watcher's first enumeration, but the
            // watcher keeps running, so devices that appear later are still reported through the
            // same callback.
            var initializations = new List<Task>() { InitWin10Sensor()};
            initializations.Add(InitializeSensor(new Win10SimpleOrientationSensor(), newSensorEvent));
            initializations.Add(InitializeSensor(new Win10Altimeter(), newSensorEvent));
            // Where the watcher's selector covers the well-known sensors, only the watcher, simple
            // orientation and altimeter are started here; the other sensors are then found only
            // through the watcher.
            if (!WinRTApiInformation.IsMethodPresent("Windows.Devices.Sensors.Accelerometer", "GetDeviceSelector"))
            {
                initializations.Add(InitializeSensor(new Win10Accelerometer(), newSensorEvent));
                initializations.Add(InitializeSensor(new Win10Compass(), newSensorEvent));
                initializations.Add(InitializeSensor(new Win10Gyrometer(), newSensorEvent));
                initializations.Add(InitializeSensor(new Win10Inclinometer(), newSensorEvent));
                initializations.Add(InitializeSensor(new Win10LightSensor(), newSensorEvent));
                initializations.Add(InitializeSensor(new Win10OrientationSensor(), newSensorEvent));
                initializations.Add(InitializeSensor(new Win10ActivitySensor(), newSensorEvent));
                initializations.Add(InitializeSensor(new Win10Barometer(), newSensorEvent));
                initializations.Add(InitializeSensor(new Win10Magnetometer(), newSensorEvent));
                initializations.Add(InitializeSensor(new Win10Pedometer(), newSensorEvent));

                // These four types are created directly only from build 14393 on.
                if ((Environment.OSVersion.Version.Major == 10) && (Environment.OSVersion.Version.Build >= 14393))
                {
                    initializations.Add(InitializeSensor(new Win10LinearAccelerometer(), newSensorEvent));
                    initializations.Add(InitializeSensor(new Win10Gravity(), newSensorEvent));
                    initializations.Add(InitializeSensor(new Win10RelativeOrientation(), newSensorEvent));
                    initializations.Add(InitializeSensor(new Win10GeomagneticOrientation(), newSensorEvent));
                }
            }
                     
            // The tasks run concurrently; the caller receives them all to await.
            return initializations.ToArray();
        }

        /// <summary>
        /// Picks a view model by property kind and casts the property object to the type that kind
        /// expects, so an object of another type throws InvalidCastException here.
        /// </summary>
        public override PropertyViewModel GetCorrespondingReadWriteProperty(ReadWriteSensorProperty propertyType, object property, GeneralSensor generalSensor, Exception ex = null)
        {
            switch (propertyType)
            {
                case ReadWriteSensorProperty.RotationAngle:
                    // The value arrives as a string, and the DisplayOrientations enum type
                    // supplies the set of allowed values.
                    return new EnumPropertyViewModel(propertyType, (string)property, typeof(DisplayOrientations), this, generalSensor, ex);
                case ReadWriteSensorProperty.ActualDetection:
                    return new EnumPropertyViewModel(propertyType, (string)property, typeof(SensorReadingType), this, generalSensor, ex);
                case ReadWriteSensorProperty.MaxInactivityTimeout:
                case ReadWriteSensorProperty.CurrentInactivityTimeout:
                    // A null uint? becomes 0 through GetValueOrDefault.
                    return new UintPropertyViewModel(propertyType, ((uint?)property).GetValueOrDefault(), this, generalSensor, ex);
                case ReadWriteSensorProperty.SubscribedActivities:
                    return new SubscribeActivityPropertyViewModel((List<ObservableActivityProperty>)property, this, generalSensor, ex);
                case ReadWriteSensorProperty.Unknown:
                    // An Unknown kind does not throw; it yields a read-only view model that
                    // carries an ArgumentOutOfRangeException naming the value.
                    return new ReadOnlyPropertyViewModel("Unknown", "", new ArgumentOutOfRangeException("propertyType", propertyType, ""));
                default:
                    // Every kind not handled above is passed to the base provider unchanged.
                    return base.GetCorrespondingReadWriteProperty(propertyType, property, generalSensor, ex);
            }
        }

        /// <summary>
        /// Leaves the watcher running after it returns: only the EnumerationCompleted handler is
        /// detached, so OnNewAsyncSensorAdded keeps receiving devices.
        /// </summary>
        private async Task InitWin10Sensor()
        {
            // run in threadpool thread
            using (var autoResetEvent = new AutoResetEvent(false))
            {
                // Every sensor found by the watcher triggers a call to OnNewAsyncSensorAdded
                _watcher = DeviceInformation.CreateWatcher(CreateWin10SensorSelectorString());
                _watcher.Added += OnNewAsyncSensorAdded;
                // WinRT may raise this on any thread; setting the event releases the wait below.
                TypedEventHandler<DeviceWatcher, object> enumerationCompleted = (sender, args) => autoResetEvent.Set();
                _watcher.EnumerationCompleted += enumerationCompleted;
                // Started only after both handlers are attached, so no Added or
                // EnumerationCompleted event can be raised before a handler exists.
                _watcher.Start();

                // return once the initial enumeration of this._watcher has completed
                await Task.Run(() => autoResetEvent.WaitOne()).ConfigureAwait(false);
                // Detached before the using block disposes the AutoResetEvent, so the lambda no
                // longer refers to the disposed event.
                _watcher.EnumerationCompleted -= enumerationCompleted;
            }
        }
        
        /// <summary>
        /// Wraps each selector in parentheses and joins them with OR, giving "(A) OR (B) OR ...".
        /// It covers three accelerometer reading types, two inclinometer reading types and three
        /// orientation sensor variants. It is called only when Accelerometer.GetDeviceSelector
        /// exists.
        /// </summary>
        private static string CreateWellKnownSensorSelectorString()
        {
            string ret = "";
           
            ret += "(" + Accelerometer.GetDeviceSelector(AccelerometerReadingType.Standard) + ")";
            ret += " OR (" + Accelerometer.GetDeviceSelector(AccelerometerReadingType.Linear) + ")";
            ret += " OR (" + Accelerometer.GetDeviceSelector(AccelerometerReadingType.Gravity) + ")";
            ret += " OR (" + Compass.GetDeviceSelector() + ")";
            ret += " OR (" + Inclinometer.GetDeviceSelector(SensorReadingType.Absolute) + ")";
            ret += " OR (" + Inclinometer.GetDeviceSelector(SensorReadingType.Relative) + ")";
            ret += " OR (" + OrientationSensor.GetDeviceSelector(SensorReadingType.Absolute) + ")";
            ret += " OR (" + OrientationSensor.GetDeviceSelector(SensorReadingType.Relative, SensorOptimizationGoal.Precision) + ")";
            ret += " OR (" + OrientationSensor.GetDeviceSelector(SensorReadingType.Absolute, SensorOptimizationGoal.PowerEfficiency) + ")";
            ret += " OR (" + Gyrometer.GetDeviceSelector() + ")";
            ret += " OR (" + LightSensor.GetDeviceSelector() + ")";
            ret += " OR (" + ActivitySensor.GetDeviceSelector() + ")";
            ret += " OR (" + Barometer.GetDeviceSelector() + ")";
            ret += " OR (" + Magnetometer.GetDeviceSelector() + ")";
            ret += " OR (" + Pedometer.GetDeviceSelector() + ")";

            
            return ret;
        }

        /// <summary>
        /// Example with custom sensor IDs "0x1F" and "0x2A": the result is (( {0000001F-...} clause
        /// OR {0000002A-...} clause ) AND the InterfaceEnabled test) OR (proximity selector),
        /// followed by OR and the well-known selectors when they are available.
        /// </summary>
        private static string CreateWin10SensorSelectorString()
        {
            // Ten is only the starting capacity; the builder grows as clauses are appended.
            StringBuilder sb = new StringBuilder(10);
            
            foreach (CustomSensorList customSensorItem in CustomSensorXMLParser.SensorDefinitions.CustomSensors.CustomSensorsArray)
            {
                // Definitions without a SensorID add no clause.
                if (customSensorItem.SensorID != null)
                {
                    // remvoe 0x and prepend 0 if necessary to match with the format of the GUID
                    var sensorID = customSensorItem.SensorID.Remove(0, 2);
                    // The first two characters are dropped whatever they are. For "0x1F" this
                    // gives "1F", which is padded to "0000001F". IDs already eight or more
                    // characters long are left unchanged.
                    while (sensorID.Length < 8)
                    {
                        sensorID = "0" + sensorID;
                    }

                    // The first clause opens two parentheses. The first closes the OR group of
                    // clauses and the second closes the AND with InterfaceEnabled, both added
                    // after the loop.
                    if (sb.ToString().IsNullOrEmpty())
                    {
                        sb.Append("((");
                    }
                    else
                    {
                        sb.Append(" OR ");
                    }

                    sb.Append("System.Devices.InterfaceClassGuid: = \"{");
                    sb.Append(sensorID);
                    sb.Append("-766d-4333-8262-27e82dd158b1}\"");
                }
            }

            // If no custom sensor has an ID, the builder is empty and the selector starts with
            // the proximity sensor selector.
            string ret = sb.ToString();
            // Only when some clause was written: the closing brackets and the InterfaceEnabled
            // test are added, and the result is joined to the proximity selector with OR.
            if (!ret.IsNullOrEmpty())
            {
                ret += ")";
                ret += " AND System.Devices.InterfaceEnabled:=System.StructuredQueryType.Boolean#True)";
                ret += " OR ";
            }
            ret += "(" + ProximitySensor.GetDeviceSelector() + ")";

            // The same check as in InitializeListOfSupportedSensors, so the well-known sensors
            // come from the watcher exactly when they are not created directly.
            if (WinRTApiInformation.IsMethodPresent("Windows.Devices.Sensors.Accelerometer", "GetDeviceSelector"))
            {
                ret += " OR " + CreateWellKnownSensorSelectorString();
            }

            return ret;
        }

        /// <summary>
        /// Runs for each device the watcher reports, during and after the first enumeration. Each
        /// wrapper for the device is initialized separately, and any uncaught exception ends the
        /// work for this device and is reported once.
        /// </summary>
        private void OnNewAsyncSensorAdded(DeviceWatcher watcher, DeviceInformation sensorDevice)
        {
            try
            {
                /* 用正则表达式把"\\?\HID#{86a19291-0482-402c-bf4c-addac52b1c39}#2&8d95be6&0&0000#{38564afd-63c8-4968-a4ec-6bb975301325}"
                 * 中的两个GUID获取出来，第一个是Sensor类型，第二个是该Sensor的硬件Instance ID．*/
                string sensorDeviceID = "";
                string sensorInstanceID = "";
                Match m = SensorDeviceSelector.DeviceIdRegex.Match(sensorDevice.Id);
                // A device id without two brace-enclosed groups is skipped without any report.
                if (!m.Success)
                {
                    return;
                }

                // Upper-cased because the dictionary keys are upper-case and the lookup uses the
                // default case-sensitive comparer.
                sensorDeviceID = m.Groups[1].Value.ToUpper();
                sensorInstanceID = m.Groups[2].Value.ToUpper();

                // 某些Sensor，在Windows.Devices.Sensor API中只提供区分具体Type.
                List<WinRTSensor> winrtSensors = new List<WinRTSensor>();
                string winrtSensorDeviceID;

                // Some device types map to several wrappers: "0x11" creates the proximity and
                // human presence sensors, and "0x8A" creates the compass, orientation sensor and
                // inclinometer. Each is initialized and reported separately.
                if (SensorDeviceSelector.DeviceSelectorDict.ContainsKey(sensorDeviceID))
                {
                    winrtSensorDeviceID = SensorDeviceSelector.DeviceSelectorDict[sensorDeviceID];
                    switch (winrtSensorDeviceID)
                    {
                        case "0x11":
                            winrtSensors.Add(new Win10ProximitySensor());
                            winrtSensors.Add(new Win10HumanPresenceSensor());
                            break;

                        case "0x31":
                            winrtSensors.Add(new Win10Barometer());
                            break;

                        case "0x41":
                            winrtSensors.Add(new Win10LightSensor());
                            break;

                        case "0x73":
                            winrtSensors.Add(new Win10Accelerometer());
                            break;

                        case "0x76":
                            winrtSensors.Add(new Win10Gyrometer());
                            break;

                        case "0x7B":
                            winrtSensors.Add(new Win10Gravity());
                            break;

                        case "0x7C":
                            winrtSensors.Add(new Win10LinearAccelerometer());
                            break;

                        case "0x8A":
                            winrtSensors.Add(new Win10Compass());
                            winrtSensors.Add(new Win10OrientationSensor());
                            winrtSensors.Add(new Win10Inclinometer());
                            break;

                        case "0x8E":
                            winrtSensors.Add(new Win10RelativeOrientation());
                            break;

                        case "0x8F":
                            winrtSensors.Add(new Win10SimpleOrientationSensor());
                            break;

                        case "0xB1":
                            winrtSensors.Add(new Win10ActivitySensor());
                            break;

                        case "0xB4":
                            winrtSensors.Add(new Win10Pedometer());
                            break;

                        case "0xC1":
                            winrtSensors.Add(new Win10GeomagneticOrientation());
                            break;

                        case "0xC2":
                            winrtSensors.Add(new Win10Magnetometer());
                            break;

                        case "0xE1":
                        // Any mapped value without its own case also ends here, such as "0xFF",
                        // "0x32" or "0x33", so that device is created as a Win10CustomSensor.
                        default:
                            winrtSensors.Add(new Win10CustomSensor());
                            break;
                    }
                }
                else
                {
                    // Sensor types that are not in the map are handled as custom sensors.
                    winrtSensorDeviceID = "0xE1";
                    winrtSensors.Add(new Win10CustomSensor());
                }

                foreach (WinRTSensor sensor in winrtSensors)
                {
                    bool initialized;
                    try
                    {
                        // Only WinRTApiException counts as a failed initialization that moves on
                        // to the next wrapper. Any other exception leaves the loop for the outer
                        // catch, which skips the remaining wrappers for this device.
                        initialized = sensor.InitDefault(10000, sensorDevice, NewSensorDataHandler);
                    }
                    catch (WinRTApiException)
                    {
                        initialized = false;
                    }
                    if (initialized)
                    {
                        sensor.InitSensorReadOnlyPnpProperty(sensorDevice);
                        sensor.SupportCustomProperties = SupportCustomProperties;

                        // new Guid throws FormatException when a captured group is not in GUID
                        // form, and the outer catch reports it as a failed sensor.
                        sensor.SensorGUID = new Guid(sensorDeviceID);
                        sensor.PersistentUniqueId = new Guid(sensorInstanceID);

                        sensor.SensorId = GetNewSensorId(sensor);

                        // Custom sensors take the device's name instead of their own.
                        if (sensor.SensorType == SensorType.Custom)
                        {
                            sensor.FriendlyName = sensorDevice.Name;
                        }

                        // Removes the hyphens and keeps the first 16 hex digits. For example,
                        // "38564AFD-63C8-4968-..." becomes "38564AFD63C84968".
                        string localLUIDStr = sensorInstanceID.Replace("-", "").Substring(0, 16);
                        // A LUID is set only when the first digit is '0'. In the example above the
                        // first digit is '3', so no LUID is set.
                        if (localLUIDStr.Substring(0, 1) == "0")
                        {
                            sensor.SensorLUID = new LUID(localLUIDStr);
                        }

                        // output SensorItem
                        // e.g. device.Id == "\\\\?\\HID#{A000-001F-68E37856}#2&8d95be6&0&0000#{38564afd-63c8-4968-a4ec-6bb975301325}"
                        var defaultFriendlyName = sensor.SensorType.ToString() != "Custom" && sensor.SensorType.ToString() != "Unknown"
                                                    ? sensor.SensorType.ToString()
                                                    : sensorDevice.Name;
                        // For example, "Accelerometer" becomes "Accelerometer Sensor". A name that
                        // already contains " Sensor" is kept as it is, and Custom and Unknown
                        // sensors start from the device name.
                        if (!defaultFriendlyName.Contains(" Sensor"))
                        {
                            defaultFriendlyName += " Sensor";
                        }

                        // The two branches differ only in LocalLUID and use the same leading-'0'
                        // test as above. The Properties lookup throws if the key is absent, and
                        // the outer catch reports that as a failure.
                        var generalSensor = localLUIDStr.Substring(0, 1) == "0"
                                    ? new GeneralSensor(sensor.SensorType, sensor.SensorId, sensor.PersistentUniqueId)
                                    {
                                        FriendlyName = defaultFriendlyName,
                                        DeviceId = sensorDevice.Id,
                                        LocalLUID = new LUID(localLUIDStr),
                                        SensorGuid = new Guid(sensorInstanceID),
                                        MinReportInterval = sensorDevice.Properties["{D4247382-969D-4F24-BB14-FB9671870BBF},21"].ToString()
                                    }
                                    : new GeneralSensor(sensor.SensorType, sensor.SensorId, sensor.PersistentUniqueId)
                                    {
                                        FriendlyName = defaultFriendlyName,
                                        DeviceId = sensorDevice.Id,
                                        SensorGuid = new Guid(sensorInstanceID),
                                        MinReportInterval = sensorDevice.Properties["{D4247382-969D-4F24-BB14-FB9671870BBF},21"].ToString()
                                    };
                        // This is an exact type match, so only Win10CustomSensor itself gets a
                        // description here.
                        if (sensor.GetType() == typeof(Win10CustomSensor))
                        {
                            var customSensor = sensor as Win10CustomSensor;
                            if (customSensor != null) generalSensor.Description = customSensor.GetDescriptionProperty();
                        }

                        // Without a callback the sensor stays initialized but is never handed on.
                        if (_newSensorEvent != null)
                        {
                            _newSensorEvent(new GeneralSensorAsyncInitResult(new KeyValuePair<GeneralSensor, WinRTSensor>(generalSensor, sensor)));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reports at most one failure per device. The SensorInitializationException is
                // given no sensor and wraps the original exception.
                _newSensorEvent?.Invoke(new GeneralSensorAsyncInitResult(new SensorInitializationException(null, "get the GUID from sensors failed.", ex)));
            }
        }
    }
}
