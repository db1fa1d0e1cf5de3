// The following constants represent limit for automatic acceptance of the different error terms per sensor.


namespace CalibrationAnalysisTool
{
    public class Global
    {
        public const double ACCEPT = 1; // Constant for acceptance of calibration
        public const int MIN_POINTS = 20; // Min points in order to calibrate.

        public const double DEFAULT_REMOVE_SIGMA = 4; //remove outliers default limit

        public static bool debug = false;
        public static string LogfilePattern = "*logfile.xml";
        /// <summary>
        /// Arguments map in order to the offset, scale, rotation, noise and scaling-ratio standard
        /// deviation limits; motion sensors leave the scaling ratio at 0.
        /// </summary>
        public static readonly SensorLimits AccelLimit = new SensorLimits(20, 0.02, 0.05, 3, 0);
        public static readonly SensorLimits magnetometerLimits = new SensorLimits(1000, 0.1, 0.2, 5, 0);
        public static readonly SensorLimits GyroscopeLimits = new SensorLimits(3, 0.03, 0.05, 0.4, 0);

        /// <summary>
        /// The ambient light sensor uses only the scaling-ratio limit, with the other four at 0.
        /// </summary>
        public static readonly SensorLimits ALSLimits = new SensorLimits(0, 0, 0, 0, 0.1);

        //Averages limits
        //CD limits
        public static double DipAngle = 10;
        /// <summary>
        /// These limits are mutable statics rather than constants, so changing one at run time
        /// affects every later check that reads it.
        /// </summary>
        public static double GyroMag = 10;
        public static double GyroAccel = 5;
        public static double ALSStd = 1;

        // Brirelin limits
        public static double AccelBrirelinError = 3;
        public static double HingeBrirelinError = 3;
        public static double MagnetometerBrirelinError = 10;
        public static double GyroBrirelinError = 5;
        public static double ALSBrirelinErrorPer = 0.1;
        /// <summary>
        /// AlgPerf.checkLimit logs an error above this degree limit and only then applies the
        /// per-sensor warning limits above; ALSBrirelinErrorPer is a fraction, 0.1 printed as 10 %.
        /// </summary>
        public static double MaxSensorErrorDegree = 10;
    }

    /// <summary>
    /// Holds five standard deviation limits, set through the constructor; the fields stay public
    /// and writable.
    /// </summary>
    public class SensorLimits
    {
        public double OffsetStd;
        public double ScaleStd;
        public double RotationStd;
        public double NoiseStd;
        public double ScalingRatioStd;


        public SensorLimits(double offsetStd, double scaleStd, double rotationStd, double noiseStd, double scalingRatioSdt)
        {
            OffsetStd = offsetStd;
            ScaleStd = scaleStd;
            RotationStd = rotationStd;
            NoiseStd = noiseStd;
            ScalingRatioStd = scalingRatioSdt;
        }
    }   

}
