/*
 * Carries the result of initializing one sensor asynchronously: either the pair of general sensor
 * and WinRT sensor, or the initialization error, each handed to the base.
 */
using System.Collections.Generic;
using PelteRex.CommonResources;
using SensorViewer.Common;
using WinRTActionProvider.Abstract;

namespace WinRTActionProvider
{
    public class GeneralSensorAsyncInitResult : AsyncSensorInitResult<KeyValuePair<GeneralSensor, WinRTSensor>>
    {
        public GeneralSensorAsyncInitResult(KeyValuePair<GeneralSensor, WinRTSensor> sensorInitData)
            : base(sensorInitData)
        {
        }

        public GeneralSensorAsyncInitResult(SensorInitializationException error)
            : base(error)
        {
        }
    }
}
