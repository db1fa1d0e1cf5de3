/*
 * Supplies the WinRT sensors this provider supports. For each one it starts initialization and
 * returns the pending tasks, and each sensor's outcome is passed on through newSensorEvent.
 */
using System.Threading.Tasks;
using WinRTActionProvider.Abstract;
using WinRTActionProvider.Sensors;

namespace WinRTActionProvider
{
    public class Win8SensorDataProvider : WinRTSensorDataProvider
    {
        #region WinRTSensorDataProvider Members

        protected override Task[] InitializeListOfSupportedSensors(System.Action<GeneralSensorAsyncInitResult> newSensorEvent)
        {
            // Each InitializeSensor call is made while the array is built, so all seven start
            // before any is awaited. Supporting another sensor means adding a fresh instance here.
            return new Task[]
                   {
                       InitializeSensor(new WinRTAccelerometer(), newSensorEvent), 
                       InitializeSensor(new WinRTCompass(), newSensorEvent), 
                       InitializeSensor(new WinRTGyrometer(), newSensorEvent), 
                       InitializeSensor(new WinRTInclinometer(), newSensorEvent),
                       InitializeSensor(new WinRTLightSensor(), newSensorEvent),
                       InitializeSensor(new WinRTOrientationSensor(), newSensorEvent),
                       InitializeSensor(new WinRTSimpleOrientationSensor(), newSensorEvent),
                   };
        }

        #endregion
    }
}
