/*
 * Specializes the asynchronous initialization result for sensor view models and adds a flag saying
 * whether the sensor counts toward the progress measure. Each constructor mirrors one base
 * constructor (success, error, or error with a view model) and defaults the flag to true.
 */
using SensorViewer.Common.Interfaces;

namespace SensorViewer.Common
{
    public class SensorViewModelAsyncInitResult : AsyncSensorInitResult<ISensorViewModel>
    {
        public SensorViewModelAsyncInitResult(ISensorViewModel sensorInitData, bool isSensorCountedInProgressMesure = true) :
                base(sensorInitData)
        {
            IsSensorCountedInProgressMesure = isSensorCountedInProgressMesure;
        }

        public SensorViewModelAsyncInitResult(SensorInitializationException error, bool isSensorCountedInProgressMesure = true) :
                base(error)
        {
            IsSensorCountedInProgressMesure = isSensorCountedInProgressMesure;
        }

        /// <summary>
        /// Status becomes Error even though a view model is supplied.
        /// </summary>
        public SensorViewModelAsyncInitResult(ISensorViewModel sensorInitData, SensorInitializationException error, bool isSensorCountedInProgressMesure = true) :
                base(sensorInitData, error)
        {
            IsSensorCountedInProgressMesure = isSensorCountedInProgressMesure;
        }

        /// <summary>
        /// Set only through the constructors.
        /// </summary>
        public bool IsSensorCountedInProgressMesure { get; private set; }
    }
}
