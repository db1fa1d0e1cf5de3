namespace PelteRex.CommonResources
{
    #region using directives

    using System;
    using System.ComponentModel;
    using PelteRex.CommonResources.PNRHelpers;

    #endregion

    /// <summary>
    /// Represents server supported commands.
    /// </summary>
    public enum ActionManagerCommands
    {
        /// <summary>
        /// Represents Add a sensor to aggregator.
        /// </summary>
        Add = 0x1,
        /// <summary>
        /// Represents Remove a sensor to aggregator.
        /// </summary>
        Remove = 0x2,
        /// <summary>
        /// Represents Set a report period for sensor.
        /// </summary>
        SetInterval,
        /// <summary>
        /// Represents update sensor OS read rate.
        /// </summary>
        UpdateSensorOsReadRate,
        /// <summary>
        /// Represents start data clock.
        /// </summary>
        GetDataClock,
        /// <summary>
        /// Represents start data event.
        /// </summary>
        GetDataEvent,
        /// <summary>
        /// Represents stop data clock.
        /// </summary>
        StopDataClock,
        /// <summary>
        /// Represents stop data event.
        /// </summary>
        StopDataEvent,
    }

    /// <summary>
    /// Mirrors DataFieldSignedness but without explicit values; both happen to give Signed 0 and
    /// Unsigned 1.
    /// </summary>
    public enum AxesSignedness
    {
        Signed,
        Unsigned
    }

    /// <summary>
    /// Symbolic names of axes
    /// </summary>
    public enum AxisSensorNames
    {
        X,
        Y,
        Z,
        W
    }

    /// <summary>
    /// Values are implicit: Windows is 0, Android is 1.
    /// </summary>
    public enum CustomSensorOsType
    {
        Windows,
        Android,
    }

    /// <summary>
    /// Custom sensors are identified by name, while they can by configured by type
    /// </summary>
    public enum CustomSensorType
    {
        /// <summary>
        /// Unknown is 0, so a default or unset value reads as Unknown.
        /// </summary>
        Unknown = 0,
        UV = 1,
        StepCounter = 2,
        DeviceContext = 3,
        DeviceMovement = 4,
        AG = 5,
        AM = 6,
        LinearAccelerometer = 7,
        OEMBrirelin = 8,
        OEMMag = 9
    }

    /// <summary>
    /// None is 0 and is therefore the default when no interpolation is chosen.
    /// </summary>
    public enum InterpolationType
    {
        None,
        Linear,
        NearestNeighbor,
        CubicSpline
    }

    /// <summary>
    /// Members follow X, Y, Z, W order, matching AxisSensorNames, so a name in one maps to the same
    /// position in the other.
    /// </summary>
    public enum QuaternionAxisNames
    {
        fX,
        fY,
        fZ,
        fW
    }


    /// <summary>
    /// Order is row-major: the value divided by 3 gives the row and the remainder the column, so
    /// fRM23 is 5, row 1, column 2, zero-based.
    /// </summary>
    public enum RotationMatrix
    {
        /// <summary>
        /// Represents [1 ,0 ,0]
        /// </summary>
        fRM11,
        /// <summary>
        /// Represents [2 ,0 ,0]
        /// </summary>
        fRM12,
        /// <summary>
        /// Represents [3 ,0 ,0]
        /// </summary>
        fRM13,
        /// <summary>
        /// Represents [1 ,1 ,0]
        /// </summary>
        fRM21,
        /// <summary>
        /// Represents [2 ,1 ,0]
        /// </summary>
        fRM22,
        /// <summary>
        /// Represents [3 ,1 ,0]
        /// </summary>
        fRM23,
        /// <summary>
        /// Represents [1 ,2 ,0]
        /// </summary>
        fRM31,
        /// <summary>
        /// Represents [2 ,2 ,0]
        /// </summary>
        fRM32,
        /// <summary>
        /// Represents [3 ,2 ,0]
        /// </summary>
        fRM33
    }

    /// <summary>
    /// Represents the API types supported by sensors
    /// </summary>
    public enum SensorApiType
    {
        /// <summary>
        /// Win10RT was placed last, so the earlier members keep their implicit values.
        /// </summary>
        WinRT,
        Win7,
        Android,
        Other,
        Win10RT
    }

    /// <summary>
    /// The datatype associated with a sensor value.
    /// </summary>
    public enum SensorDataType
    {
        /// <summary>
        /// Integer
        /// </summary>
        Integer,
        /// <summary>
        /// Float / Double
        /// </summary>
        Real,
        /// <summary>
        /// Boolean
        /// </summary>
        Boolean
    }

    /// <summary>
    /// Represents the devices that are queried and to which can be subscribed.
    /// </summary>
    public enum SensorState
    {
        /// <summary>
        /// Removed sits at 1000, apart from the contiguous 0 to 5 range, so range checks on the
        /// lower values exclude it.
        /// </summary>
        Ready = 0,
        NotAvailable = 1,
        NoData = 2,
        Initializing = 3,
        AccessDenied = 4,
        Error = 5,
        Removed = 1000
    }

    /// <summary>
    /// Values are explicit and start at 1, so a zero SensorType matches no member; Unknown is 30,
    /// not 0, and new members must not reuse an existing number.
    /// </summary>
    public enum SensorType
    {
        /// <summary>
        /// Represents Accelerometer SensorType.
        /// </summary>
        Accelerometer = 1,
        /// <summary>
        /// Represents Gyroscope SensorType.
        /// </summary>
        [Description("Gyroscope")]
        Gyro = 2,
        /// <summary>
        /// Represents AmbientLight SensorType.
        /// </summary>
        [Description("ALS")]
        AmbientLight = 3,
        /// <summary>
        /// Represents Pressure SensorType.
        /// </summary>
        Pressure = 4,
        /// <summary>
        /// Represents Magnetometer SensorType.
        /// </summary>
        [Description("Magnetometer")]
        Magnometer = 5,
        /// <summary>
        /// Represents Proximity SensorType.
        /// </summary>
        Proximity = 6,
        /// <summary>
        /// Represents UV SensorType.
        /// </summary>
        UV = 7,
        /// <summary>
        /// Represents Compass SensorType.
        /// </summary>
        [Description("Compass")]
        Compass2D = 8,
        /// <summary>
        /// Represents Inclinometer SensorType.
        /// </summary>
        Inclinometer = 9,
        /// <summary>
        /// Represents DeviceOrientation SensorType.
        /// </summary>
        [Description("Orientation")]
        DeviceOrientation = 10,
        /// <summary>
        /// Represents Temperature SensorType.
        /// </summary>
        Temperature = 11,
        /// <summary>
        /// Represents Humidity SensorType.
        /// </summary>
        Humidity = 12,
        /// <summary>
        /// Represents Compass SensorType.
        /// </summary>
        Compass = 13,
        /// <summary>
        /// Represents simple orientation.
        /// </summary>
        SimpleOrientation = 14,
        /// <summary>
        /// Represents HumanPresence SensorType.
        /// </summary>
        HumanPresence = 15,
        /// <summary>
        /// Represents Position SensorType.
        /// </summary>
        Position = 16,
        /// <summary>
        /// Represents TimeStamp.
        /// </summary>
        TimeStamp = 17,
        /// <summary>
        /// Represents Custom.
        /// </summary>
        Custom = 18,
        /// <summary>
        /// Represents Generic.
        /// </summary>
        Generic = 19,
        /// <summary>
        /// Represents Activity.
        /// </summary>
        Activity = 20,
        /// <summary>
        /// Represents Altimeter.
        /// </summary>
        Altimeter = 21,
        /// <summary>
        /// Represents Barometer.
        /// </summary>
        Barometer = 22,
        /// <summary>
        /// Represents Compass (Win 10).
        /// </summary>
        CompassWin10 = 23,
        /// <summary>
        /// Represents Pedometer.
        /// </summary>
        Pedometer = 24,
        /// <summary>
        /// Represents Linear Accelerometer.
        /// </summary>
        LinearAccelerometer = 25,
        /// <summary>
        /// Represents Gravity.
        /// </summary>
        Gravity = 26,
        /// <summary>
        /// Represents Relative orientation.
        /// </summary>
        RelativeOrientation = 27,
        /// <summary>
        /// Represents Geomagnetic orientation.
        /// </summary>
        GeomagneticOrientation = 28,
        /// <summary>
        /// Represents HingeAngle.
        /// </summary>
        HingeAngle = 29,
        /// <summary>
        /// Unknown.
        /// </summary>
        Unknown = 30,
        EnvironmentalSensor = 31
    }

    /// <summary>
    /// Values 0 to 3 are the four rotations in 90 degree steps, so the rotation in degrees is the
    /// value times 90 (3 gives 270); 4 and 5 are face states, not rotations.
    /// </summary>
    public enum SimpleOrientationValuesWrpapper
    {
        NotRotated = 0,
        Rotated90DegreesCounterclockwise = 1,
        Rotated180DegreesCounterclockwise = 2,
        Rotated270DegreesCounterclockwise = 3,
        Faceup = 4,
        Facedown = 5,
    }

    /// <summary>
    /// Specifies the type of timestamp associated with a sensor value.
    /// </summary>
    [Flags]
    public enum TimestampType
    {
        /// <summary>
        /// No timestamp metadata provided.
        /// </summary>
        [Description("None")]
        None = 0x0,  /* 00 */
        /// <summary>
        /// The timestamp is based on Relative Time.
        /// </summary>
        [Description("Relative time")]
        Relative = 0x1,  /* 01 */
        /// <summary>
        /// The timestamp is based on Time the event was received.
        /// </summary>
        [Description("Received update event")]
        Received = 0x2,  /* 10 */
        /// <summary>
        /// The timestamp is the System Time the sensor device generated the event.
        /// </summary>
        [Description("System time")]
        System = 0x4,  /* 100 */
        /// <summary>
        /// Both Received and System datatypes.
        /// </summary>
        [Description("Both Received and System time")]
        ReceivedAndSystem = 0x5, /* 101 */
        /// <summary>
        /// All datatypes.
        /// </summary>
        [Description("All")]
        All = 0x6  /* 110 */
    }

    /// <summary>
    /// Values are explicit, so members may be reordered in source without changing stored or
    /// transmitted numbers.
    /// </summary>
    public enum TypeOfDataMatching
    {
        CompareAgainstExpectedAverage = 0,
        StartAtFirstData = 1,
        UseInputStartTime = 2,
        StartAtFirstNonConstant = 3
    }

    /// <summary>
    /// Values are implicit and follow declaration order, so inserting a member renumbers every unit
    /// after it.
    /// </summary>
    public enum UnitsEnum
    {
        None,
        meters__sec2,
        g0,
        mg0,
        meter__sec,
        km__hour,
        km,
        meter,
        cm,
        mm,
        nm,
        hrs,
        sec,
        ms,
        radian,
        degree,
        rad__sec,
        deg__sec,
        tesla,
        microTesla,
        miliTesla,
        milliGauss,
        gauss,
        celsius,
        fahrenheit,
        kelvin,
        Pascal,
        Bar,
        mBar,
        Standard_atmosphere,
        Technical_atmosphere,
        Torr,
        PSI,
        lux,
        presence,
        percentage,
        milliUVI,
        UVI,
        binary,
        steps,
        bpm,
        bpm2
    }

    /// <summary>
    /// Member order is the axis index, so reordering shifts which heading an index selects.
    /// </summary>
    public enum Win8Compass2DAxes
    {
        HeadingMagneticNorth,
        HeadingTrueNorth
    }
}
