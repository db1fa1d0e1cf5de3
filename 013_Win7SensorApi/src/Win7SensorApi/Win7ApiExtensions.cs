/*
 * Adds extension methods that switch a Sensor's event delivery off and on. They read its private
 * _iSensor field through reflection and call SetEventSink on that object. The reflection lookups
 * run once in the static constructor and are shared by both methods. DisableEvents passes null as
 * the sink, and EnableEvents passes the sensor itself.
 */
using System;
using System.Reflection;
using Windows7.Sensors;

namespace Win7SensorApi
{
    static class Win7ApiExtensions
    {
        private static readonly FieldInfo _iSensorFieldInfo;
        private static readonly MethodInfo _setEventSinkMethodInfo;

        static Win7ApiExtensions()
        {
            _iSensorFieldInfo = typeof(Sensor).GetField("_iSensor",
                                                        BindingFlags.NonPublic | BindingFlags.Instance);

            // SetEventSink is looked up on the field's declared type, not on any runtime instance.
            Type sensorManagerType = _iSensorFieldInfo.FieldType;

            _setEventSinkMethodInfo = sensorManagerType.GetMethod("SetEventSink");
        }

        public static void DisableEvents(this Sensor sensor)
        {
            object sensorManager = _iSensorFieldInfo.GetValue(sensor);

            _setEventSinkMethodInfo.Invoke(sensorManager, new object[] { null });
        }

        public static void EnableEvents(this Sensor sensor)
        {
            object sensorManager = _iSensorFieldInfo.GetValue(sensor);

            _setEventSinkMethodInfo.Invoke(sensorManager, new object[] { sensor });
        }
    }
}
