/*
 * Implements ISensorsApi without hardware so that view models and the data logger can run in
 * tests; the members they do not use either throw NotSupportedException or return without effect.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PelteRex.CommonResources;
using SensorViewer.Common;
using SensorViewer.Common.Enums;
using SensorViewer.Common.EventArgs;
using SensorViewer.Common.Interfaces;

namespace SensorSuite.Tests.SensorViewerCommon
{
    /// <summary>
    /// Records property writes and raises readings on demand.
    /// </summary>
    internal class FakeSensorsApi : ISensorsApi
    {
        /// <summary>
        /// Kept in call order, so tests can compare the sequence of written property types.
        /// </summary>
        public readonly List<KeyValuePair<ReadWriteSensorProperty, object>> Writes = new List<KeyValuePair<ReadWriteSensorProperty, object>>();
        /// <summary>
        /// When set, every write throws before being recorded, which lets tests check that a
        /// refused write leaves a view model's value unchanged.
        /// </summary>
        public bool FailWrites;

        /// <summary>
        /// Handlers run synchronously on the caller's thread; with no subscriber the reading is
        /// dropped.
        /// </summary>
        public void RaiseData(GeneralSensor sensor, SensorRecord record) => SensorDataUpdated?.Invoke(this, new SensorDataEventArgs(sensor, record));

        public void SetProperty(GeneralSensor generalSensor, ReadWriteSensorProperty propertyType, object newValue)
        {
            if (FailWrites)
                throw new InvalidOperationException();
            Writes.Add(new KeyValuePair<ReadWriteSensorProperty, object>(propertyType, newValue));
        }

        /// <summary>
        /// These throw so that any test path reaching them fails at once instead of getting an
        /// empty result.
        /// </summary>
        public Task<int> GetAsyncAllSensors(Action<ISensorsApi, SensorViewModelAsyncInitResult> sensorCreated, Action initializationCompleted, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IEnumerable<ISensorViewModel> GetAllSensors() => throw new NotSupportedException();
        public object GetProperty(GeneralSensor generalSensor, ReadWriteSensorProperty propertyType) => throw new NotSupportedException();
        public void StartSensorStreaming(GeneralSensor generalSensor) { }
        public void StopSensorStreaming(GeneralSensor generalSensor) { }
        public void UpdateSensorData(GeneralSensor generalSensor) { }
        /// <summary>
        /// No status is known, so null is returned.
        /// </summary>
        public SensorState? GetSensorStatus(GeneralSensor generalSensor) => null;
        public void Dispose() { }

        public event EventHandler<SensorDataEventArgs> SensorDataUpdated;
        /// <summary>
        /// Declared only to satisfy the interface; none of these is raised here.
        /// </summary>
        public event EventHandler<SensorAddedEventArgs> SensorAdded;
        public event EventHandler<SensorEventArgs> SensorEventReceived;
        public event EventHandler<SensorStateChangedEventArgs> SensorStateChanged;
        public event EventHandler<SensorLeaveEventArgs> SensorLeave;
        public event EventHandler SpecialEvents;
    }
}
