/*
 * Wraps a Windows.Devices.Sensors.LightSensor for the sensor viewer. InitDefault resolves the
 * sensor by device id and must run before the other members, which throw NotSupportedException
 * without it. Only ReportInterval and ReportLatency can be read and written, since the light
 * sensor has no reading transform. GetSensorRecord turns each reading into a SensorRecord with
 * illuminance as its single numeric value and any optional extras as strings.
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
	public class Win10LightSensor : WinRTLightSensor
	{
		/// <summary>
		/// Blocks until the device-id lookup finishes or the timeout applies. Exceptions and a null
		/// sensor both become SENSOR_INIT_FAILED, and true is returned only with _sensor set.
		/// </summary>
		public override bool InitDefault(uint timeout, DeviceInformation sensorDevice, NewSensorDataReceived newSensorDataHandler)
		{
			_dataReceived = newSensorDataHandler;
			SupportMultipleInstance = true;
			try
			{
				_sensor = GetSensorWithTimeout(LightSensor.FromIdAsync(sensorDevice.Id), timeout).Result;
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
			// Batch support is detected by whether the LightSensor type exposes ReportLatency on
			// this system.
			get { return WinRTApiInformation.IsPropertyPresent("Windows.Devices.Sensors.LightSensor", "ReportLatency"); }
		}

		public override IEnumerable<PropertyViewModel> GetAllProperties(WinRTSensorDataProvider api, GeneralSensor generalSensor)
		{
			if (_sensor == null)
				throw new NotSupportedException();
			// Three base entries; batch support adds the inherited read-only entries,
			// ReportLatency and MaxBatchSize after them.
			List<PropertyViewModel> toReturn = new List<PropertyViewModel>
			{
				GetSafelyReadOnlyProperty(ReadOnlySensorProperty.DeviceId, () => _sensor.DeviceId), 
				GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MinimumReportInterval, () => _sensor.MinimumReportInterval.ToString(System.Globalization.CultureInfo.InvariantCulture)), 
				GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReportInterval, () => _sensor.ReportInterval, api, generalSensor), 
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

			// Any other property, including ReadingTransform, ends in PROPERTY_NOT_SUPPORTED.
			switch (property)
			{
				case ReadWriteSensorProperty.ReportInterval:
					{
						return _sensor.ReportInterval;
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
		/// Unlike GetProperty, unknown properties here report PROPERTY_NOT_SUPPORTED_VALUE_TYPE.
		/// Non-WinRT exceptions are wrapped with the same reason and kept as the inner exception.
		/// </summary>
		public override void SetProperty(ReadWriteSensorProperty property, object value)
		{
			if (_sensor == null)
				throw new NotSupportedException();

			try
			{
				switch (property)
				{
					case ReadWriteSensorProperty.ReportInterval:
						{
							uint valueAsNum = (uint)value;
							// A value below MinimumReportInterval throws, and the catch below
							// turns it into the value-type error.
							if (valueAsNum < _sensor.MinimumReportInterval)
							{
								throw new Exception();
							}
							_sensor.ReportInterval = valueAsNum;
							break;
						}
					case ReadWriteSensorProperty.ReportLatency:
						{
							PropertyInfo _sensorReportLatency = _sensor.GetType().GetProperty("ReportLatency",
							BindingFlags.Instance | BindingFlags.SetProperty | BindingFlags.Public);
							PropertyInfo _sensorMaxBatchSize = _sensor.GetType().GetProperty("MaxBatchSize", BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.Public);
							// Without either property on the runtime type, latency cannot be set
							// and the request fails.
							if (_sensorReportLatency != null && _sensorMaxBatchSize != null)
							{
								uint valueAsNum = (uint)value;
								object maxBatchSize = _sensorMaxBatchSize.GetValue(_sensor, null);
								// The limit is interval times batch size: an interval of 100 and a
								// batch size of 5 allow at most 500.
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
						throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value));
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
		/// Data holds only the lux value. DataString receives only the optional extras, in the same
		/// order as the names appended after the inherited _metadata.DataFields.
		/// </summary>
		protected override SensorRecord GetSensorRecord(LightSensorReading reading)
		{
			SensorRecord record = new SensorRecord
			{
				Data = new double[] { reading.IlluminanceInLux },
				Sensor =
					new GeneralSensor(SensorType, SensorId, PersistentUniqueId)
					{
						Description = SensorType.ToString()
					},
				TimeStamp = reading.Timestamp.LocalDateTime,
				SystemTimeStamp = SensorViewerCommonUtils.GetHighPrecisionLocalTime()
			};
			//continue with reading all the information about the sensor
			List<string> dataFields = new List<string>();
			List<string> dataFieldsStrings = new List<string>();
			dataFields.AddRange(_metadata.DataFields);
			if (SupportCustomProperties)
			{
				// Looked up by reflection, so a reading type without PerformanceCount is skipped,
				// and an absent value adds neither a name nor a string.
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
					foreach (KeyValuePair<string, object> pair in (IReadOnlyDictionary<string, object>)propertiesProperty.GetValue(reading, null))
					{
						// Custom keys with an entry in CustomValueDictionary are renamed; the rest
						// keep their raw key.
						dataFields.Add(CustomValueDictionary.ContainsKey(pair.Key) ? CustomValueDictionary[pair.Key] : pair.Key);
						dataFieldsStrings.Add(pair.Value.ToString());
					}
				}
			}
			record.DataString = dataFieldsStrings.ToArray();
			// Units are left as nulls, one per field name, including the inherited ones.
			record.Metadata = new[] {new Metadata(SensorType.ToString(), new string[0])
			{
			    DataFields = dataFields.ToArray(),
			    DataFieldUnits = new string[dataFields.Count]
			}};
			return record;
		}
	}
}
