/*
 * Four float quaternion components, filled by DeviceOrientationSensorRecord from list entries 0 to
 * 3.
 */
namespace SensorViewer.Common.Utils
{
    public class Quaternion
    {
        public float fX { get; set; }

        public float fY { get; set; }

        public float fZ { get; set; }

        public float fW { get; set; }
    }
}
