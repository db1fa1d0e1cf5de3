/*
 * Wraps a Windows.Devices.Sensors.Gyrometer for the sensor viewer. InitDefault must run first,
 * because it stores the data handler and sets the inherited _sensor; every other member throws
 * NotSupportedException while _sensor is null. GetAllProperties and GetProperty read sensor
 * settings for display. SetProperty validates ReportInterval, ReadingTransform and ReportLatency,
 * writes them back, and reports any failure as a WinRTApiException. GetSensorRecord turns each
 * GyrometerReading into a SensorRecord holding the three angular velocities and any optional
 * per-reading values as strings.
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
	public class Win10Gyrometer : WinRTGyrometer
	{
		/// <summary>
		/// Blocks on the lookup by device id, bounded by timeout through GetSensorWithTimeout. A
		/// thrown exception and a null result both end as SENSOR_INIT_FAILED, so a true return
		/// means _sensor is set. The handler is stored before the lookup, so it stays assigned even
		/// when initialization throws.
		/// </summary>
		public override bool InitDefault(uint timeout, DeviceInformation sensorDevice, NewSensorDataReceived newSensorDataHandler)
		{
			_dataReceived = newSensorDataHandler;
			SupportMultipleInstance = true;
			try
			{
				_sensor = GetSensorWithTimeout(Gyrometer.FromIdAsync(sensorDevice.Id), timeout).Result;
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
			// Checked at run time, so the batch entries are offered only where the installed
			// Gyrometer type exposes ReportLatency.
			get { return WinRTApiInformation.IsPropertyPresent("Windows.Devices.Sensors.Gyrometer", "ReportLatency"); }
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
						// Returned as the enum name string, which SetProperty parses back
						// case-insensitively.
						return _sensor.ReadingTransform.ToString();
					}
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
		/// Every failure leaves as a WinRTApiException. Errors raised here keep their own reason.
		/// Anything else, including a wrong boxed type in the casts, is wrapped as
		/// PROPERTY_NOT_SUPPORTED_VALUE_TYPE with the original as the inner exception.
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
							Windows.Graphics.Display.DisplayOrientations valueAsOrientation = (Windows.Graphics.Display.DisplayOrientations)Enum.Parse(typeof(Windows.Graphics.Display.DisplayOrientations), (string)value, true);
							_sensor.ReadingTransform = valueAsOrientation;
							break;
						}
					case ReadWriteSensorProperty.ReportInterval:
						{
							uint valueAsNum = (uint)value;
							// Values below the minimum are rejected, not clamped: with a minimum
							// of 16, a value of 10 fails. The unboxing cast above also needs a
							// boxed uint; a boxed int fails there.
							if (valueAsNum < _sensor.MinimumReportInterval)
							{
								throw new Exception();
							}
							_sensor.ReportInterval = valueAsNum;
							break;
						}
					case ReadWriteSensorProperty.ReportLatency:
						{
							// Both properties are resolved by reflection on the runtime type. If
							// either is missing, the else branch throws.
							PropertyInfo _sensorReportLatency = _sensor.GetType().GetProperty("ReportLatency",
							BindingFlags.Instance | BindingFlags.SetProperty | BindingFlags.Public);
							PropertyInfo _sensorMaxBatchSize = _sensor.GetType().GetProperty("MaxBatchSize", BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.Public);
							if (_sensorReportLatency != null && _sensorMaxBatchSize != null)
							{
								uint valueAsNum = (uint)value;
								object maxBatchSize = _sensorMaxBatchSize.GetValue(_sensor, null);
								// Latency may not exceed interval times batch size. With
								// ReportInterval 16 and MaxBatchSize 100 the limit is 1600, so
								// 2000 is rejected and 1600 is written.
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
				// Rethrown as is, so exceptions raised inside the switch are not wrapped a second
				// time by the general handler.
				throw;
			}
			catch (Exception e)
			{
				throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value), e);
			}
		}

		/// <summary>
		/// Data holds X, Y and Z in that order. DataString holds only the optional extras, so its
		/// entries line up with the names appended after the inherited _metadata.DataFields.
		/// </summary>
		protected override SensorRecord GetSensorRecord(GyrometerReading reading)
		{
			SensorRecord record = new SensorRecord
			{
				Data = new[] { reading.AngularVelocityX, reading.AngularVelocityY, reading.AngularVelocityZ },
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
			// Each extra is found by reflection, so a reading type without PerformanceCount or
			// Properties simply skips that part.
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
					foreach (KeyValuePair<string, object> pair in (IReadOnlyDictionary<string, object>)propertiesProperty.GetValue(reading, null))
					{
						// Keys found in CustomValueDictionary are shown under their mapped name;
						// other keys are shown as they are.
						dataFields.Add(CustomValueDictionary.ContainsKey(pair.Key) ? CustomValueDictionary[pair.Key] : pair.Key);
						dataFieldsStrings.Add(pair.Value.ToString());
					}
				}
			}
			record.DataString = dataFieldsStrings.ToArray();
			// The record gets a new Metadata whose field list includes the extras. DataFieldUnits
			// is an array of nulls of the same length, so no units are carried over.
			record.Metadata = new[] {new Metadata(SensorType.ToString(), new string[0])
			{
			    DataFields = dataFields.ToArray(),
			    DataFieldUnits = new string[dataFields.Count]
			}};
			return record;
		}
	}
}
