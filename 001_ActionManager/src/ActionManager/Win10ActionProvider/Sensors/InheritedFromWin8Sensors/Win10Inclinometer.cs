/*
 * Wraps a Windows.Devices.Sensors.Inclinometer for the sensor viewer. InitDefault must run first
 * to set the inherited _sensor, which every other member requires. GetProperty and SetProperty
 * read and write the sensor settings; ReadingType is special, because changing it replaces the
 * whole sensor instance while the data events are stopped and restarted around the swap.
 * GetSensorRecord turns each reading into pitch, roll and yaw values plus string extras, described
 * by the private _metadata field at the end of the class.
 */
using System;
using System.Collections.Generic;
using Windows.Devices.Sensors;
using PelteRex.CommonResources;
using SensorViewer.Common.Enums;
using SensorViewer.Common.Utils;
using WinRTActionProvider.Abstract;
using WinRTActionProvider.Sensors;
using SensorViewer.Common.PropertiesViewModels;
using WinRTActionProvider;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Win10ActionProvider;
using static Win10ActionProvider.CustomeProperty;
using Windows.Devices.Enumeration;

namespace ActionManager.Win10ActionProvider.Sensors.InheritedFromWin8Sensors
{
	public class Win10Inclinometer : WinRTInclinometer
	{
		/// <summary>
		/// Fixes the type name used for the record description and for both Metadata objects,
		/// separate from the inherited SensorType.
		/// </summary>
		private const SensorType SENSOR_TYPE = SensorType.Inclinometer;

		/// <summary>
		/// Any exception during the timed lookup by device id, or a null sensor, becomes
		/// SENSOR_INIT_FAILED. The handler is stored first, so SetProperty can later tell whether
		/// events must be stopped and restarted.
		/// </summary>
		public override bool InitDefault(uint timeout, DeviceInformation sensorDevice, NewSensorDataReceived newSensorDataHandler)
		{
			_dataReceived = newSensorDataHandler;
			SupportMultipleInstance = true;
			try
			{
				_sensor = GetSensorWithTimeout(Inclinometer.FromIdAsync(sensorDevice.Id), timeout).Result;
			}
			catch (Exception)
			{
				throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
			}
			if (_sensor == null)
			{
				throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
			}
			return true;
		}

		public bool SupportBatchMode
		{
			// The class name is built from SensorType, so this checks the runtime type named by
			// that value for a ReportLatency member.
			get { return WinRTApiInformation.IsPropertyPresent("Windows.Devices.Sensors." + SensorType, "ReportLatency"); }
		}

		public override IEnumerable<PropertyViewModel> GetAllProperties(WinRTSensorDataProvider api, GeneralSensor generalSensor)
		{
			if (_sensor == null)
				throw new NotSupportedException();
			List<PropertyViewModel> toReturn = new List<PropertyViewModel>
			{
				GetSafelyReadOnlyProperty(ReadOnlySensorProperty.DeviceId, () => _sensor.DeviceId), 
				GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MinimumReportInterval, () => _sensor.MinimumReportInterval.ToString(System.Globalization.CultureInfo.InvariantCulture)), 
				GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReportInterval, () => _sensor.ReportInterval, api, generalSensor), 
				GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReadingTransform, () => _sensor.ReadingTransform.ToString(), api, generalSensor), 
			};
			if (SupportBatchMode)
			{
				if (SensorReadOnlyProperties != null)
				{
					toReturn.AddRange(SensorReadOnlyProperties);
				}
				toReturn.Add(GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReportLatency, () => _sensor.ReportLatency, api, generalSensor));
				toReturn.Add(GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MaxBatchSize, () => _sensor.MaxBatchSize.ToString(System.Globalization.CultureInfo.InvariantCulture)));
			}
			return toReturn;
		}

		public override object GetProperty(ReadWriteSensorProperty property)
		{
			if (_sensor == null)
				throw new NotSupportedException();

			switch (property)
			{
				case ReadWriteSensorProperty.ReadingTransform:
					{
						return _sensor.ReadingTransform.ToString();
					}
				case ReadWriteSensorProperty.ReportInterval:
					{
						return _sensor.ReportInterval;
					}
				case ReadWriteSensorProperty.ReadingType:
					{
						// Returned as the enum name, which matches the case-insensitive parse in
						// SetProperty.
						return _sensor.ReadingType.ToString();
					}
				case ReadWriteSensorProperty.ReportLatency:
					{
						return _sensor.ReportLatency;
					}
				default:
					throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED, PropertyNotExistsErrorMessage(property.ToString()));
			}
		}

		/// <summary>
		/// Unsupported properties raise PROPERTY_NOT_SUPPORTED. Other failures, such as a bad cast
		/// or parse, become PROPERTY_NOT_SUPPORTED_VALUE_TYPE with the cause kept as the inner
		/// exception.
		/// </summary>
		public override void SetProperty(ReadWriteSensorProperty property, object value)
		{
			if (_sensor == null)
				throw new NotSupportedException();
			
			try
			{
				switch (property)
				{
					case ReadWriteSensorProperty.ReadingTransform:
						{
							Windows.Graphics.Display.DisplayOrientations valueAsOrientation = (Windows.Graphics.Display.DisplayOrientations)Enum.Parse(typeof(Windows.Graphics.Display.DisplayOrientations), (string)value,true);
							_sensor.ReadingTransform = valueAsOrientation;
							break;
						}
					case ReadWriteSensorProperty.ReportInterval:
						{
							uint valueAsNum = (uint)value;
							if (valueAsNum < _sensor.MinimumReportInterval)
							{
								throw new Exception();
							}
							_sensor.ReportInterval = valueAsNum;
							break;
						}
					case ReadWriteSensorProperty.ReadingType:
						{
							// Enum.Parse also accepts numeric strings. A number that matches
							// neither Absolute nor Relative leaves newSensor null below and ends
							// in SENSOR_INIT_FAILED.
							SensorReadingType valueAsEnum = (SensorReadingType)Enum.Parse(typeof(SensorReadingType), (string)value,true);
							// Asking for the current reading type returns early, without stopping
							// events or replacing the sensor.
							if (valueAsEnum == _sensor.ReadingType)
								return;
							Inclinometer newSensor = null;
							// Events run only when a handler was registered in InitDefault, so
							// they are stopped only in that case, before the old instance is
							// dropped.
							if (_dataReceived != null)
							{
								StopEvent();
							}
							try
							{
								if (valueAsEnum == SensorReadingType.Absolute)
								{
									// The new instance comes from the default sensor factories,
									// not from a lookup by the device id used in InitDefault.
									newSensor = Inclinometer.GetDefault();
								}
								else if (valueAsEnum == SensorReadingType.Relative)
								{
									newSensor = Inclinometer.GetDefaultForRelativeReadings();
								}
							}
							catch
							{
								// Any exception from the factories is treated the same as a null
								// result.
								newSensor = null;
							}
							if (newSensor == null)
							{
								// If creation fails the old sensor is kept and its events are
								// restarted.
								if (_dataReceived != null)
								{
									StartEvent();
								}
								// This exception passes through the WinRTApiException catch below
								// unchanged, keeping SENSOR_INIT_FAILED and this message.
								throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, string.Format("{0} property change failed for sensor {1}. Cannot create new sensor instance for {2}.", property, SensorType, valueAsEnum));
							}
							_sensor = newSensor;

							// StartEvent is called only after _sensor points at the new instance.
							if (_dataReceived != null)
							{
								StartEvent();
							}
							break;
						}
					case ReadWriteSensorProperty.ReportLatency:
						{
							PropertyInfo _sensorReportLatency = _sensor.GetType().GetProperty("ReportLatency",
							BindingFlags.Instance | BindingFlags.SetProperty | BindingFlags.Public);
							PropertyInfo _sensorMaxBatchSize = _sensor.GetType().GetProperty("MaxBatchSize", BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.Public);
							if (_sensorReportLatency != null && _sensorMaxBatchSize != null)
							{
								uint valueAsNum = (uint)value;
								object maxBatchSize = _sensorMaxBatchSize.GetValue(_sensor, null);
								// For example, with ReportInterval 50 and MaxBatchSize 10,
								// latencies up to 500 are written and 501 is rejected.
								if (valueAsNum > _sensor.ReportInterval * (uint)maxBatchSize)
								{
									throw new Exception();
								}
								_sensorReportLatency.SetValue(_sensor, valueAsNum);
							}
							else
							{
								throw new Exception();
							}
							break;
						}
					default:
						throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED, PropertyNotExistsErrorMessage(property.ToString()));
				}
			}
			catch (WinRTApiException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value), e);
			}
		}

		/// <summary>
		/// Pitch, roll and yaw go into Data in that order. YawAccuracy is not numeric, so it goes
		/// into DataString instead.
		/// </summary>
		protected override SensorRecord GetSensorRecord(InclinometerReading reading)
		{
			double pitch = reading.PitchDegrees;
			double roll = reading.RollDegrees;
			MagnetometerAccuracy yawAccuracy = reading.YawAccuracy;
			double yaw = reading.YawDegrees;

			SensorRecord record = new SensorRecord
			{
				Data = new[] { pitch, roll, yaw },
				Sensor =
					new GeneralSensor(SensorType, SensorId, PersistentUniqueId)
					{
						Description = SENSOR_TYPE.ToString()
					},
				TimeStamp = reading.Timestamp.LocalDateTime,
				SystemTimeStamp = SensorViewerCommonUtils.GetHighPrecisionLocalTime()
			};
			//continue with reading all the information about the sensor
			List<string> dataFields = new List<string>();
			List<string> dataFieldsStrings = new List<string>();
			dataFields.AddRange(_metadata.DataFields);
			// Added before any extras, so DataString[0] always pairs with the fourth metadata
			// name, "YawAccuracy". Extras such as PerformanceCount follow from index 1, matching
			// the names appended after it.
			dataFieldsStrings.Add(yawAccuracy.ToString());
			if (SupportCustomProperties)
			{
				PropertyInfo pcProperty = reading.GetType().GetProperty("PerformanceCount", BindingFlags.Public | BindingFlags.Instance);
				if (pcProperty != null)
				{
					TimeSpan? pc = (TimeSpan?)pcProperty.GetValue(reading, null);
					if (pc.HasValue)
					{
						dataFields.Add("PerformanceCount");
						dataFieldsStrings.Add(pc.Value.ToString());
					}
				}
				PropertyInfo propertiesProperty = reading.GetType().GetProperty("Properties");
				if (propertiesProperty != null)
				{
					// Each custom value is stored with ToString. The name is the mapped display
					// name when CustomValueDictionary has the key, otherwise the raw key.
					foreach (KeyValuePair<string, object> pair in (IReadOnlyDictionary<string, object>)propertiesProperty.GetValue(reading, null))
					{
						dataFields.Add(CustomValueDictionary.ContainsKey(pair.Key) ? CustomValueDictionary[pair.Key] : pair.Key);
						dataFieldsStrings.Add(pair.Value.ToString());
					}
				}
			}
			record.DataString = dataFieldsStrings.ToArray();
			// Units in this record's metadata are all null, one per field name. The degree units
			// of _metadata are not copied into it.
			record.Metadata = new[] {new Metadata(SENSOR_TYPE.ToString(), new string[0])
			{
			    DataFields = dataFields.ToArray(),
			    DataFieldUnits = new string[dataFields.Count]
			}};
			return record;
		}
		/// <summary>
		/// Lists the three numeric fields followed by YawAccuracy. GetSensorRecord copies these
		/// names first, so their order must match Data and the first DataString entry.
		/// </summary>
		private readonly Metadata _metadata = new Metadata(SENSOR_TYPE.ToString(), new[]
			{
				"PitchDegrees", "RollDegrees", "YawDegrees", "YawAccuracy"
			})
		{
			DataFieldUnits = new[] { "degree", "degree", "degree", "" }
		};
	}
}
