// Stand-in for the Windows Runtime's Windows.Devices.Sensors motion and orientation sensors (Accelerometer,
// Gyrometer, Compass, Inclinometer, Magnetometer, OrientationSensor, SimpleOrientationSensor), simulated: the
// device turns slowly about its vertical axis while tilting a little, readings computed from the clock.
using System;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Graphics.Display;

namespace Windows.Devices.Sensors
{
    public enum AccelerometerReadingType { Standard, Linear, Gravity }

    public sealed class Accelerometer : SimulatedSensor<Accelerometer, AccelerometerReading, AccelerometerReadingChangedEventArgs>
    {
        private static readonly string[] Types = { "C2FB0F5F-E2D2-4C78-BCD0-352A9582819D", "038B0283-97B4-41C8-BC24-5FF1AA48FEC7", "03B52C73-BB76-463F-9524-38DE76EB700B" };
        private readonly AccelerometerReadingType _readingType;
        private long _lastShake;

        private Accelerometer(SimulatedDevice device) : base(device)
        {
            _readingType = (AccelerometerReadingType)Array.IndexOf(Types, device.TypeGuid);
        }

        public static Accelerometer GetDefault() { return GetDefault(AccelerometerReadingType.Standard); }
        public static Accelerometer GetDefault(AccelerometerReadingType readingType) { return Open(SimulatedDevice.OfType(Types[(int)readingType]), d => new Accelerometer(d)); }
        public static IAsyncOperation<Accelerometer> FromIdAsync(string deviceId) { return OpenAsync(SimulatedDevice.FromId(deviceId, Types), d => new Accelerometer(d)); }
        public static string GetDeviceSelector(AccelerometerReadingType readingType) { return SimulatedDevice.Selector(Types[(int)readingType]); }

        /// <summary>
        /// Read ignores ReadingTransform, which is only stored here and on every sensor below; the
        /// Windows Runtime rotates the reading axes to match the display orientation set here.
        /// </summary>
        public DisplayOrientations ReadingTransform { get; set; }
        public AccelerometerReading GetCurrentReading() { return Current(); }
        public event TypedEventHandler<Accelerometer, AccelerometerReadingChangedEventArgs> ReadingChanged { add { Subscribe(value); } remove { Unsubscribe(value); } }

        /// <summary>Raised, while readings are streamed, once every ten seconds of the clock.</summary>
        public event TypedEventHandler<Accelerometer, AccelerometerShakenEventArgs> Shaken;

        protected internal override AccelerometerReading Read(DateTimeOffset time)
        {
            double gravity = _readingType == AccelerometerReadingType.Linear ? 0 : -1;
            double motion = _readingType == AccelerometerReadingType.Gravity ? 0 : 1;
            return new AccelerometerReading(time, motion * SimulatedReading.Wave(time, 8, 0.2), motion * SimulatedReading.Wave(time + TimeSpan.FromSeconds(2), 8, 0.2), gravity + motion * SimulatedReading.Wave(time, 3, 0.05));
        }

        protected internal override AccelerometerReadingChangedEventArgs Changed(AccelerometerReading reading) { return new AccelerometerReadingChangedEventArgs(reading); }

        protected override void Tick(DateTimeOffset time)
        {
            base.Tick(time);
            long period = (long)SimulatedReading.Seconds(time) / 10;
            // Shaken is raised when the ten-second period of the clock changes, where the Windows
            // Runtime raises it only when the device is physically shaken.
            if (_lastShake != 0 && period != _lastShake) Shaken?.Invoke(this, new AccelerometerShakenEventArgs(time));
            _lastShake = period;
        }
    }

    public sealed class AccelerometerReading : SimulatedReading
    {
        internal AccelerometerReading(DateTimeOffset time, double x, double y, double z) : base(time) { AccelerationX = x; AccelerationY = y; AccelerationZ = z; }
        public double AccelerationX { get; private set; }
        public double AccelerationY { get; private set; }
        public double AccelerationZ { get; private set; }
    }

    public sealed class AccelerometerReadingChangedEventArgs
    {
        internal AccelerometerReadingChangedEventArgs(AccelerometerReading reading) { Reading = reading; }
        public AccelerometerReading Reading { get; private set; }
    }

    public sealed class AccelerometerShakenEventArgs
    {
        internal AccelerometerShakenEventArgs(DateTimeOffset timestamp) { Timestamp = timestamp; }
        public DateTimeOffset Timestamp { get; private set; }
    }

    public sealed class Gyrometer : SimulatedSensor<Gyrometer, GyrometerReading, GyrometerReadingChangedEventArgs>
    {
        private const string Type = "09485F5A-759E-42C2-BD4B-A349B75C8643";
        private Gyrometer(SimulatedDevice device) : base(device) { }

        public static Gyrometer GetDefault() { return Open(SimulatedDevice.OfType(Type), d => new Gyrometer(d)); }
        public static IAsyncOperation<Gyrometer> FromIdAsync(string deviceId) { return OpenAsync(SimulatedDevice.FromId(deviceId, Type), d => new Gyrometer(d)); }
        public static string GetDeviceSelector() { return SimulatedDevice.Selector(Type); }

        public DisplayOrientations ReadingTransform { get; set; }
        public GyrometerReading GetCurrentReading() { return Current(); }
        public event TypedEventHandler<Gyrometer, GyrometerReadingChangedEventArgs> ReadingChanged { add { Subscribe(value); } remove { Unsubscribe(value); } }

        protected internal override GyrometerReading Read(DateTimeOffset time)
        {
            return new GyrometerReading(time, SimulatedReading.Wave(time, 8, 9), SimulatedReading.Wave(time + TimeSpan.FromSeconds(2), 8, 9), Orientation.DegreesPerSecond);
        }

        protected internal override GyrometerReadingChangedEventArgs Changed(GyrometerReading reading) { return new GyrometerReadingChangedEventArgs(reading); }
    }

    public sealed class GyrometerReading : SimulatedReading
    {
        internal GyrometerReading(DateTimeOffset time, double x, double y, double z) : base(time) { AngularVelocityX = x; AngularVelocityY = y; AngularVelocityZ = z; }
        public double AngularVelocityX { get; private set; }
        public double AngularVelocityY { get; private set; }
        public double AngularVelocityZ { get; private set; }
    }

    public sealed class GyrometerReadingChangedEventArgs
    {
        internal GyrometerReadingChangedEventArgs(GyrometerReading reading) { Reading = reading; }
        public GyrometerReading Reading { get; private set; }
    }

    /// <summary>The simulated device's heading: one turn a minute.</summary>
    internal static class Orientation
    {
        public const double DegreesPerSecond = 6;
        public const double Declination = 2;

        public static double Heading(DateTimeOffset time)
        {
            return SimulatedReading.Seconds(time) * DegreesPerSecond % 360;
        }
    }

    public sealed class Compass : SimulatedSensor<Compass, CompassReading, CompassReadingChangedEventArgs>
    {
        private const string Type = "CDB5D8F7-3CFD-41C8-8542-CCE622CF5D6E";
        private Compass(SimulatedDevice device) : base(device) { }

        public static Compass GetDefault() { return Open(SimulatedDevice.OfType(Type), d => new Compass(d)); }
        public static IAsyncOperation<Compass> FromIdAsync(string deviceId) { return OpenAsync(SimulatedDevice.FromId(deviceId, Type), d => new Compass(d)); }
        public static string GetDeviceSelector() { return SimulatedDevice.Selector(Type); }

        public DisplayOrientations ReadingTransform { get; set; }
        public CompassReading GetCurrentReading() { return Current(); }
        public event TypedEventHandler<Compass, CompassReadingChangedEventArgs> ReadingChanged { add { Subscribe(value); } remove { Unsubscribe(value); } }

        protected internal override CompassReading Read(DateTimeOffset time)
        {
            double heading = Orientation.Heading(time);
            return new CompassReading(time, heading, (heading + Orientation.Declination) % 360);
        }

        protected internal override CompassReadingChangedEventArgs Changed(CompassReading reading) { return new CompassReadingChangedEventArgs(reading); }
    }

    public sealed class CompassReading : SimulatedReading
    {
        internal CompassReading(DateTimeOffset time, double magneticNorth, double trueNorth) : base(time) { HeadingMagneticNorth = magneticNorth; HeadingTrueNorth = trueNorth; }
        public double HeadingMagneticNorth { get; private set; }
        /// <summary>
        /// HeadingTrueNorth always has a value here, the magnetic heading plus a fixed 2 degrees;
        /// on the Windows Runtime it is null when true north is unavailable.
        /// </summary>
        public double? HeadingTrueNorth { get; private set; }
        /// <summary>
        /// HeadingAccuracy is always High here, as are YawAccuracy and DirectionalAccuracy below;
        /// the Windows Runtime reports the magnetometer's actual accuracy, which can also be
        /// Unknown, Unreliable or Approximate.
        /// </summary>
        public MagnetometerAccuracy HeadingAccuracy { get { return MagnetometerAccuracy.High; } }
    }

    public sealed class CompassReadingChangedEventArgs
    {
        internal CompassReadingChangedEventArgs(CompassReading reading) { Reading = reading; }
        public CompassReading Reading { get; private set; }
    }

    public sealed class Inclinometer : SimulatedSensor<Inclinometer, InclinometerReading, InclinometerReadingChangedEventArgs>
    {
        private static readonly string[] Types = { "CDB5D8F7-3CFD-41C8-8542-CCE622CF5D6E", "40993B51-4706-44DC-98D5-C920C037FFAB" };
        private Inclinometer(SimulatedDevice device) : base(device) { ReadingType = (SensorReadingType)Array.IndexOf(Types, device.TypeGuid); }

        public static Inclinometer GetDefault() { return Open(SimulatedDevice.OfType(Types[0]), d => new Inclinometer(d)); }
        public static Inclinometer GetDefaultForRelativeReadings() { return Open(SimulatedDevice.OfType(Types[1]), d => new Inclinometer(d)); }
        public static IAsyncOperation<Inclinometer> FromIdAsync(string deviceId) { return OpenAsync(SimulatedDevice.FromId(deviceId, Types), d => new Inclinometer(d)); }
        public static string GetDeviceSelector(SensorReadingType readingType) { return SimulatedDevice.Selector(Types[(int)readingType]); }

        public SensorReadingType ReadingType { get; private set; }
        public DisplayOrientations ReadingTransform { get; set; }
        public InclinometerReading GetCurrentReading() { return Current(); }
        public event TypedEventHandler<Inclinometer, InclinometerReadingChangedEventArgs> ReadingChanged { add { Subscribe(value); } remove { Unsubscribe(value); } }

        protected internal override InclinometerReading Read(DateTimeOffset time)
        {
            return new InclinometerReading(time, (float)SimulatedReading.Wave(time, 8, 11.5), (float)SimulatedReading.Wave(time + TimeSpan.FromSeconds(2), 8, 11.5), (float)Orientation.Heading(time));
        }

        protected internal override InclinometerReadingChangedEventArgs Changed(InclinometerReading reading) { return new InclinometerReadingChangedEventArgs(reading); }
    }

    public sealed class InclinometerReading : SimulatedReading
    {
        internal InclinometerReading(DateTimeOffset time, float pitch, float roll, float yaw) : base(time) { PitchDegrees = pitch; RollDegrees = roll; YawDegrees = yaw; }
        public float PitchDegrees { get; private set; }
        public float RollDegrees { get; private set; }
        public float YawDegrees { get; private set; }
        public MagnetometerAccuracy YawAccuracy { get { return MagnetometerAccuracy.High; } }
    }

    public sealed class InclinometerReadingChangedEventArgs
    {
        internal InclinometerReadingChangedEventArgs(InclinometerReading reading) { Reading = reading; }
        public InclinometerReading Reading { get; private set; }
    }

    public sealed class Magnetometer : SimulatedSensor<Magnetometer, MagnetometerReading, MagnetometerReadingChangedEventArgs>
    {
        private const string Type = "55E5EFFB-15C7-40DF-8698-A84B7C863C53";
        private Magnetometer(SimulatedDevice device) : base(device) { }

        public static Magnetometer GetDefault() { return Open(SimulatedDevice.OfType(Type), d => new Magnetometer(d)); }
        public static IAsyncOperation<Magnetometer> FromIdAsync(string deviceId) { return OpenAsync(SimulatedDevice.FromId(deviceId, Type), d => new Magnetometer(d)); }
        public static string GetDeviceSelector() { return SimulatedDevice.Selector(Type); }

        public DisplayOrientations ReadingTransform { get; set; }
        public MagnetometerReading GetCurrentReading() { return Current(); }
        public event TypedEventHandler<Magnetometer, MagnetometerReadingChangedEventArgs> ReadingChanged { add { Subscribe(value); } remove { Unsubscribe(value); } }

        /// <summary>A 40 microtesla horizontal field seen from the turning device, 30 microtesla downwards.</summary>
        protected internal override MagnetometerReading Read(DateTimeOffset time)
        {
            double heading = Orientation.Heading(time) * Math.PI / 180;
            return new MagnetometerReading(time, (float)(40 * Math.Cos(heading)), (float)(-40 * Math.Sin(heading)), -30f);
        }

        protected internal override MagnetometerReadingChangedEventArgs Changed(MagnetometerReading reading) { return new MagnetometerReadingChangedEventArgs(reading); }
    }

    public sealed class MagnetometerReading : SimulatedReading
    {
        internal MagnetometerReading(DateTimeOffset time, float x, float y, float z) : base(time) { MagneticFieldX = x; MagneticFieldY = y; MagneticFieldZ = z; }
        public float MagneticFieldX { get; private set; }
        public float MagneticFieldY { get; private set; }
        public float MagneticFieldZ { get; private set; }
        public MagnetometerAccuracy DirectionalAccuracy { get { return MagnetometerAccuracy.High; } }
    }

    public sealed class MagnetometerReadingChangedEventArgs
    {
        internal MagnetometerReadingChangedEventArgs(MagnetometerReading reading) { Reading = reading; }
        public MagnetometerReading Reading { get; private set; }
    }

    public sealed class OrientationSensor : SimulatedSensor<OrientationSensor, OrientationSensorReading, OrientationSensorReadingChangedEventArgs>
    {
        private const string Absolute = "CDB5D8F7-3CFD-41C8-8542-CCE622CF5D6E", Relative = "40993B51-4706-44DC-98D5-C920C037FFAB", Geomagnetic = "E77195F8-2D1F-4823-971B-1C4467556C9D";

        private OrientationSensor(SimulatedDevice device) : base(device) { ReadingType = device.TypeGuid == Relative ? SensorReadingType.Relative : SensorReadingType.Absolute; }

        public static OrientationSensor GetDefault() { return GetDefault(SensorReadingType.Absolute, SensorOptimizationGoal.Precision); }
        public static OrientationSensor GetDefaultForRelativeReadings() { return GetDefault(SensorReadingType.Relative, SensorOptimizationGoal.Precision); }
        public static OrientationSensor GetDefault(SensorReadingType readingType, SensorOptimizationGoal optimizationGoal) { return Open(SimulatedDevice.OfType(TypeOf(readingType, optimizationGoal)), d => new OrientationSensor(d)); }
        public static IAsyncOperation<OrientationSensor> FromIdAsync(string deviceId) { return OpenAsync(SimulatedDevice.FromId(deviceId, Absolute, Relative, Geomagnetic), d => new OrientationSensor(d)); }
        public static string GetDeviceSelector(SensorReadingType readingType) { return GetDeviceSelector(readingType, SensorOptimizationGoal.Precision); }
        public static string GetDeviceSelector(SensorReadingType readingType, SensorOptimizationGoal optimizationGoal) { return SimulatedDevice.Selector(TypeOf(readingType, optimizationGoal)); }

        private static string TypeOf(SensorReadingType readingType, SensorOptimizationGoal optimizationGoal)
        {
            return readingType == SensorReadingType.Relative ? Relative : optimizationGoal == SensorOptimizationGoal.PowerEfficiency ? Geomagnetic : Absolute;
        }

        public SensorReadingType ReadingType { get; private set; }
        public DisplayOrientations ReadingTransform { get; set; }
        public OrientationSensorReading GetCurrentReading() { return Current(); }
        public event TypedEventHandler<OrientationSensor, OrientationSensorReadingChangedEventArgs> ReadingChanged { add { Subscribe(value); } remove { Unsubscribe(value); } }

        /// <summary>The turn about the vertical axis as a quaternion and its rotation matrix.</summary>
        protected internal override OrientationSensorReading Read(DateTimeOffset time)
        {
            double angle = Orientation.Heading(time) * Math.PI / 180;
            var quaternion = new SensorQuaternion(0, 0, (float)Math.Sin(angle / 2), (float)Math.Cos(angle / 2));
            float cos = (float)Math.Cos(angle), sin = (float)Math.Sin(angle);
            return new OrientationSensorReading(time, quaternion, new SensorRotationMatrix(cos, -sin, 0, sin, cos, 0, 0, 0, 1));
        }

        protected internal override OrientationSensorReadingChangedEventArgs Changed(OrientationSensorReading reading) { return new OrientationSensorReadingChangedEventArgs(reading); }
    }

    public sealed class OrientationSensorReading : SimulatedReading
    {
        internal OrientationSensorReading(DateTimeOffset time, SensorQuaternion quaternion, SensorRotationMatrix rotationMatrix) : base(time) { Quaternion = quaternion; RotationMatrix = rotationMatrix; }
        public SensorQuaternion Quaternion { get; private set; }
        public SensorRotationMatrix RotationMatrix { get; private set; }
    }

    public sealed class OrientationSensorReadingChangedEventArgs
    {
        internal OrientationSensorReadingChangedEventArgs(OrientationSensorReading reading) { Reading = reading; }
        public OrientationSensorReading Reading { get; private set; }
    }

    public sealed class SensorQuaternion
    {
        internal SensorQuaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
        public float X { get; private set; }
        public float Y { get; private set; }
        public float Z { get; private set; }
        public float W { get; private set; }
    }

    public sealed class SensorRotationMatrix
    {
        internal SensorRotationMatrix(float m11, float m12, float m13, float m21, float m22, float m23, float m31, float m32, float m33)
        {
            M11 = m11; M12 = m12; M13 = m13; M21 = m21; M22 = m22; M23 = m23; M31 = m31; M32 = m32; M33 = m33;
        }

        public float M11 { get; private set; }
        public float M12 { get; private set; }
        public float M13 { get; private set; }
        public float M21 { get; private set; }
        public float M22 { get; private set; }
        public float M23 { get; private set; }
        public float M31 { get; private set; }
        public float M32 { get; private set; }
        public float M33 { get; private set; }
    }

    public enum SimpleOrientation
    {
        NotRotated,
        Rotated90DegreesCounterclockwise,
        Rotated180DegreesCounterclockwise,
        Rotated270DegreesCounterclockwise,
        Faceup,
        Facedown
    }

    /// <summary>Simulated: the orientation steps to the next value every five seconds of the clock.</summary>
    public sealed class SimpleOrientationSensor : SimulatedSensor<SimpleOrientationSensor, SimpleOrientation, SimpleOrientationSensorOrientationChangedEventArgs>
    {
        private const string Type = "86A19291-0482-402C-BF4C-ADDAC52B1C39";
        private SimpleOrientation? _last;

        private SimpleOrientationSensor(SimulatedDevice device) : base(device) { }

        public static SimpleOrientationSensor GetDefault() { return Open(SimulatedDevice.OfType(Type), d => new SimpleOrientationSensor(d)); }

        public DisplayOrientations ReadingTransform { get; set; }
        public SimpleOrientation GetCurrentOrientation() { return Current(); }
        public event TypedEventHandler<SimpleOrientationSensor, SimpleOrientationSensorOrientationChangedEventArgs> OrientationChanged { add { Subscribe(value); } remove { Unsubscribe(value); } }

        protected internal override SimpleOrientation Read(DateTimeOffset time)
        {
            return (SimpleOrientation)((long)SimulatedReading.Seconds(time) / 5 % 6);
        }

        protected internal override SimpleOrientationSensorOrientationChangedEventArgs Changed(SimpleOrientation reading) { return new SimpleOrientationSensorOrientationChangedEventArgs(reading); }

        /// <summary>Raises OrientationChanged only when the orientation changed.</summary>
        protected override void Tick(DateTimeOffset time)
        {
            SimpleOrientation orientation = Read(time);
            if (_last == orientation) return;
            _last = orientation;
            base.Tick(time);
        }
    }

    public sealed class SimpleOrientationSensorOrientationChangedEventArgs
    {
        /// <summary>
        /// Timestamp is the wall clock when these args are built, not the time passed to Tick; the
        /// Windows Runtime gives the time the sensor reported the change.
        /// </summary>
        internal SimpleOrientationSensorOrientationChangedEventArgs(SimpleOrientation orientation) { Orientation = orientation; Timestamp = DateTimeOffset.Now; }
        public SimpleOrientation Orientation { get; private set; }
        public DateTimeOffset Timestamp { get; private set; }
    }
}
