/*
 * Nine float matrix entries. DeviceOrientationSensorRecord fills them from list entries 0 to 8 and
 * prints them as three rows of three.
 */
namespace SensorViewer.Common.Utils
{
    public class RotationMatrixValue
    {
        public float fRM11 { get; set; }

        public float fRM12 { get; set; }

        public float fRM13 { get; set; }

        public float fRM21 { get; set; }

        public float fRM22 { get; set; }

        public float fRM23 { get; set; }

        public float fRM31 { get; set; }

        public float fRM32 { get; set; }

        public float fRM33 { get; set; }
    }
}
