/*
 * Holds the outcome of an asynchronous sensor initialization: data with Success status, an error
 * with Error status, or both with Error status. Each constructor fixes the status, and the
 * properties stay read-only afterwards.
 */
namespace SensorViewer.Common
{
    public abstract class AsyncSensorInitResult<T>
    {
        public T SensorInitData { get; private set; }

        public AsyncSensorInitStatus InitStatus { get; private set; }

        public SensorInitializationException Error { get; private set; }

        protected AsyncSensorInitResult(T sensorInitData)
        {
            this.SensorInitData = sensorInitData;
            InitStatus = AsyncSensorInitStatus.Success;
        }

        protected AsyncSensorInitResult(SensorInitializationException error)
        {
            Error = error;
            InitStatus = AsyncSensorInitStatus.Error;
        }

        /// <summary>
        /// Status is Error even though data is supplied, so non-null data alone does not mean
        /// success.
        /// </summary>
        protected AsyncSensorInitResult(T sensorInitData, SensorInitializationException error)
        {
            Error = error;
            this.SensorInitData = sensorInitData;
            InitStatus = AsyncSensorInitStatus.Error;
        }
    }
}
