// Stand-in for the Windows Runtime's Windows.Devices.Sensors environment, presence and activity sensors
// (LightSensor, Barometer, Altimeter, ProximitySensor, HumanPresenceSensor, ActivitySensor, Pedometer), simulated
// with readings computed from the clock.
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Devices.Enumeration;
using Windows.Foundation;

namespace Windows.Devices.Sensors
{
    public sealed class LightSensor : SimulatedSensor<LightSensor, LightSensorReading, LightSensorReadingChangedEventArgs>
    {
        private const string Type = "97F115C8-599A-4153-8894-D2D12899918A";
        private LightSensor(SimulatedDevice device) : base(device) { }

        public static LightSensor GetDefault() { return Open(SimulatedDevice.OfType(Type), d => new LightSensor(d)); }
        public static IAsyncOperation<LightSensor> FromIdAsync(string deviceId) { return OpenAsync(SimulatedDevice.FromId(deviceId, Type), d => new LightSensor(d)); }
        public static string GetDeviceSelector() { return SimulatedDevice.Selector(Type); }

        public LightSensorReading GetCurrentReading() { return Current(); }
        public event TypedEventHandler<LightSensor, LightSensorReadingChangedEventArgs> ReadingChanged { add { Subscribe(value); } remove { Unsubscribe(value); } }

        protected internal override LightSensorReading Read(DateTimeOffset time) { return new LightSensorReading(time, (float)(300 + SimulatedReading.Wave(time, 20, 100))); }
        protected internal override LightSensorReadingChangedEventArgs Changed(LightSensorReading reading) { return new LightSensorReadingChangedEventArgs(reading); }
    }

    public sealed class LightSensorReading : SimulatedReading
    {
        internal LightSensorReading(DateTimeOffset time, float lux) : base(time) { IlluminanceInLux = lux; }
        public float IlluminanceInLux { get; private set; }
    }

    public sealed class LightSensorReadingChangedEventArgs
    {
        internal LightSensorReadingChangedEventArgs(LightSensorReading reading) { Reading = reading; }
        public LightSensorReading Reading { get; private set; }
    }

    public sealed class Barometer : SimulatedSensor<Barometer, BarometerReading, BarometerReadingChangedEventArgs>
    {
        private const string Type = "0E903829-FF8A-4A93-97DF-3DCBDE402288";
        private Barometer(SimulatedDevice device) : base(device) { }

        public static Barometer GetDefault() { return Open(SimulatedDevice.OfType(Type), d => new Barometer(d)); }
        public static IAsyncOperation<Barometer> FromIdAsync(string deviceId) { return OpenAsync(SimulatedDevice.FromId(deviceId, Type), d => new Barometer(d)); }
        public static string GetDeviceSelector() { return SimulatedDevice.Selector(Type); }

        public BarometerReading GetCurrentReading() { return Current(); }
        public event TypedEventHandler<Barometer, BarometerReadingChangedEventArgs> ReadingChanged { add { Subscribe(value); } remove { Unsubscribe(value); } }

        protected internal override BarometerReading Read(DateTimeOffset time) { return new BarometerReading(time, 1013.25 + SimulatedReading.Wave(time, 60, 0.5)); }
        protected internal override BarometerReadingChangedEventArgs Changed(BarometerReading reading) { return new BarometerReadingChangedEventArgs(reading); }
    }

    public sealed class BarometerReading : SimulatedReading
    {
        internal BarometerReading(DateTimeOffset time, double pressure) : base(time) { StationPressureInHectopascals = pressure; }
        public double StationPressureInHectopascals { get; private set; }
    }

    public sealed class BarometerReadingChangedEventArgs
    {
        internal BarometerReadingChangedEventArgs(BarometerReading reading) { Reading = reading; }
        public BarometerReading Reading { get; private set; }
    }

    public sealed class Altimeter : SimulatedSensor<Altimeter, AltimeterReading, AltimeterReadingChangedEventArgs>
    {
        private const string Type = "5C72BF67-BD7E-4257-990B-98A3BA3B400A";
        private Altimeter(SimulatedDevice device) : base(device) { }

        public static Altimeter GetDefault() { return Open(SimulatedDevice.OfType(Type), d => new Altimeter(d)); }

        public AltimeterReading GetCurrentReading() { return Current(); }
        public event TypedEventHandler<Altimeter, AltimeterReadingChangedEventArgs> ReadingChanged { add { Subscribe(value); } remove { Unsubscribe(value); } }

        protected internal override AltimeterReading Read(DateTimeOffset time) { return new AltimeterReading(time, SimulatedReading.Wave(time, 30, 3)); }
        protected internal override AltimeterReadingChangedEventArgs Changed(AltimeterReading reading) { return new AltimeterReadingChangedEventArgs(reading); }
    }

    public sealed class AltimeterReading : SimulatedReading
    {
        internal AltimeterReading(DateTimeOffset time, double change) : base(time) { AltitudeChangeInMeters = change; }
        public double AltitudeChangeInMeters { get; private set; }
    }

    public sealed class AltimeterReadingChangedEventArgs
    {
        internal AltimeterReadingChangedEventArgs(AltimeterReading reading) { Reading = reading; }
        public AltimeterReading Reading { get; private set; }
    }

    /// <summary>Simulated: something approaches to 50 mm and leaves to 250 mm every 20 seconds; detected under 100 mm.</summary>
    public sealed class ProximitySensor : SimulatedSensor<ProximitySensor, ProximitySensorReading, ProximitySensorReadingChangedEventArgs>
    {
        internal const string Type = "5220DAE9-3179-4430-9F90-06266D2A34DE";
        private ProximitySensor(SimulatedDevice device) : base(device) { }

        public static ProximitySensor FromId(string sensorId) { return Open(SimulatedDevice.FromId(sensorId, Type), d => new ProximitySensor(d)); }
        public static string GetDeviceSelector() { return SimulatedDevice.Selector(Type); }

        /// <summary>
        /// Both bounds are fixed here at 0 and 300 mm, as on HumanPresenceSensor; the Windows
        /// Runtime takes them from the sensor and may return null.
        /// </summary>
        public uint? MinDistanceInMillimeters { get { return 0; } }
        public uint? MaxDistanceInMillimeters { get { return 300; } }
        public ProximitySensorReading GetCurrentReading() { return Current(); }
        public event TypedEventHandler<ProximitySensor, ProximitySensorReadingChangedEventArgs> ReadingChanged { add { Subscribe(value); } remove { Unsubscribe(value); } }

        internal static uint Distance(DateTimeOffset time) { return (uint)(150 + SimulatedReading.Wave(time, 20, 100)); }

        protected internal override ProximitySensorReading Read(DateTimeOffset time) { return new ProximitySensorReading(time, Distance(time)); }
        protected internal override ProximitySensorReadingChangedEventArgs Changed(ProximitySensorReading reading) { return new ProximitySensorReadingChangedEventArgs(reading); }
    }

    public sealed class ProximitySensorReading : SimulatedReading
    {
        internal ProximitySensorReading(DateTimeOffset time, uint distance) : base(time) { DistanceInMillimeters = distance; }
        public uint? DistanceInMillimeters { get; private set; }
        /// <summary>
        /// IsDetected comes from a fixed 100 mm threshold here, where the Windows Runtime reports
        /// the hardware's own detection flag.
        /// </summary>
        public bool IsDetected { get { return DistanceInMillimeters < 100; } }
    }

    public sealed class ProximitySensorReadingChangedEventArgs
    {
        internal ProximitySensorReadingChangedEventArgs(ProximitySensorReading reading) { Reading = reading; }
        public ProximitySensorReading Reading { get; private set; }
    }

    public enum HumanPresence { Unknown, Present, NotPresent }

    public enum HumanEngagement { Unknown, Engaged, Unengaged }

    /// <summary>Simulated on the proximity device: present while the proximity sensor detects, engaged under 75 mm.</summary>
    public sealed class HumanPresenceSensor : SimulatedSensor<HumanPresenceSensor, HumanPresenceSensorReading, HumanPresenceSensorReadingChangedEventArgs>
    {
        private HumanPresenceSensor(SimulatedDevice device) : base(device) { }

        public static IAsyncOperation<HumanPresenceSensor> GetDefaultAsync() { return OpenAsync(SimulatedDevice.OfType(ProximitySensor.Type), d => new HumanPresenceSensor(d)); }
        public static IAsyncOperation<HumanPresenceSensor> FromIdAsync(string sensorId) { return OpenAsync(SimulatedDevice.FromId(sensorId, ProximitySensor.Type), d => new HumanPresenceSensor(d)); }

        public uint? MinDetectableDistanceInMillimeters { get { return 0; } }
        public uint? MaxDetectableDistanceInMillimeters { get { return 300; } }
        public HumanPresenceSensorReading GetCurrentReading() { return Current(); }
        public event TypedEventHandler<HumanPresenceSensor, HumanPresenceSensorReadingChangedEventArgs> ReadingChanged { add { Subscribe(value); } remove { Unsubscribe(value); } }

        protected internal override HumanPresenceSensorReading Read(DateTimeOffset time) { return new HumanPresenceSensorReading(time, ProximitySensor.Distance(time)); }
        protected internal override HumanPresenceSensorReadingChangedEventArgs Changed(HumanPresenceSensorReading reading) { return new HumanPresenceSensorReadingChangedEventArgs(reading); }
    }

    public sealed class HumanPresenceSensorReading : SimulatedReading
    {
        internal HumanPresenceSensorReading(DateTimeOffset time, uint distance) : base(time)
        {
            DistanceInMillimeters = distance;
            Presence = distance < 100 ? HumanPresence.Present : HumanPresence.NotPresent;
            Engagement = distance < 75 ? HumanEngagement.Engaged : HumanEngagement.Unengaged;
        }

        public uint? DistanceInMillimeters { get; private set; }
        public HumanPresence Presence { get; private set; }
        public HumanEngagement Engagement { get; private set; }
    }

    public sealed class HumanPresenceSensorReadingChangedEventArgs
    {
        internal HumanPresenceSensorReadingChangedEventArgs(HumanPresenceSensorReading reading) { Reading = reading; }
        public HumanPresenceSensorReading Reading { get; private set; }
    }

    public enum ActivityType { Unknown, Idle, Stationary, Fidgeting, Walking, Running, InVehicle, Biking }

    public enum ActivitySensorReadingConfidence { High, Low }

    /// <summary>Simulated: the activity steps to the next supported one every ten seconds of the clock.</summary>
    public sealed class ActivitySensor : SimulatedSensor<ActivitySensor, ActivitySensorReading, ActivitySensorReadingChangedEventArgs>
    {
        private const string Type = "9D9E0118-1807-4F2E-96E4-2CE57142E196";
        private ActivitySensor(SimulatedDevice device) : base(device) { }

        public static IAsyncOperation<ActivitySensor> GetDefaultAsync() { return OpenAsync(SimulatedDevice.OfType(Type), d => new ActivitySensor(d)); }
        public static IAsyncOperation<ActivitySensor> FromIdAsync(string deviceId) { return OpenAsync(SimulatedDevice.FromId(deviceId, Type), d => new ActivitySensor(d)); }
        public static string GetDeviceSelector() { return SimulatedDevice.Selector(Type); }

        /// <summary>
        /// PowerInMilliwatts is a fixed value here, as on Pedometer; the Windows Runtime reports
        /// the sensor's own power draw.
        /// </summary>
        public double PowerInMilliwatts { get { return 0.5; } }
        /// <summary>
        /// SupportedActivities returns every ActivityType value, Unknown included; the Windows
        /// Runtime lists only the activities the hardware supports.
        /// </summary>
        public IReadOnlyList<ActivityType> SupportedActivities { get { return (ActivityType[])Enum.GetValues(typeof(ActivityType)); } }
        public IList<ActivityType> SubscribedActivities { get; } = new List<ActivityType>();
        public IAsyncOperation<ActivitySensorReading> GetCurrentReadingAsync() { return new AsyncOperation<ActivitySensorReading>(Current); }
        public event TypedEventHandler<ActivitySensor, ActivitySensorReadingChangedEventArgs> ReadingChanged { add { Subscribe(value); } remove { Unsubscribe(value); } }

        protected internal override ActivitySensorReading Read(DateTimeOffset time)
        {
            var activity = SupportedActivities[(int)((long)SimulatedReading.Seconds(time) / 10 % SupportedActivities.Count)];
            return new ActivitySensorReading(time, activity, activity == ActivityType.Unknown ? ActivitySensorReadingConfidence.Low : ActivitySensorReadingConfidence.High);
        }

        protected internal override ActivitySensorReadingChangedEventArgs Changed(ActivitySensorReading reading) { return new ActivitySensorReadingChangedEventArgs(reading); }

        /// <summary>Reports only subscribed activities.</summary>
        protected override void Tick(DateTimeOffset time)
        {
            if (SubscribedActivities.Contains(Read(time).Activity)) base.Tick(time);
        }
    }

    public sealed class ActivitySensorReading : SimulatedReading
    {
        internal ActivitySensorReading(DateTimeOffset time, ActivityType activity, ActivitySensorReadingConfidence confidence) : base(time) { Activity = activity; Confidence = confidence; }
        public ActivityType Activity { get; private set; }
        public ActivitySensorReadingConfidence Confidence { get; private set; }
    }

    public sealed class ActivitySensorReadingChangedEventArgs
    {
        internal ActivitySensorReadingChangedEventArgs(ActivitySensorReading reading) { Reading = reading; }
        public ActivitySensorReading Reading { get; private set; }
    }

    public enum PedometerStepKind { Unknown, Walking, Running }

    /// <summary>Simulated: walks two steps a second since it was opened and runs one step a second every other minute.</summary>
    public sealed class Pedometer : SimulatedSensor<Pedometer, PedometerReading, PedometerReadingChangedEventArgs>
    {
        private const string Type = "B19F89AF-E3EB-444B-8DEA-202575A71599";
        private readonly DateTimeOffset _opened = DateTimeOffset.Now;

        private Pedometer(SimulatedDevice device) : base(device) { }

        public static IAsyncOperation<Pedometer> GetDefaultAsync() { return OpenAsync(SimulatedDevice.OfType(Type), d => new Pedometer(d)); }
        public static IAsyncOperation<Pedometer> FromIdAsync(string deviceId) { return OpenAsync(SimulatedDevice.FromId(deviceId, Type), d => new Pedometer(d)); }
        public static string GetDeviceSelector() { return SimulatedDevice.Selector(Type); }

        public double PowerInMilliwatts { get { return 0.2; } }

        public IReadOnlyDictionary<PedometerStepKind, PedometerReading> GetCurrentReadings()
        {
            var time = DateTimeOffset.Now;
            return new[] { PedometerStepKind.Walking, PedometerStepKind.Running }.ToDictionary(kind => kind, kind => Read(time, kind));
        }

        public event TypedEventHandler<Pedometer, PedometerReadingChangedEventArgs> ReadingChanged { add { Subscribe(value); } remove { Unsubscribe(value); } }

        private PedometerReading Read(DateTimeOffset time, PedometerStepKind kind)
        {
            var elapsed = time - _opened;
            var running = TimeSpan.FromSeconds(Math.Floor(elapsed.TotalMinutes / 2) * 60 + Math.Max(0, elapsed.TotalSeconds % 120 - 60));
            return kind == PedometerStepKind.Running
                ? new PedometerReading(time, kind, (int)running.TotalSeconds, running)
                : new PedometerReading(time, kind, (int)(elapsed - running).TotalSeconds * 2, elapsed - running);
        }

        protected internal override PedometerReading Read(DateTimeOffset time)
        {
            var elapsed = time - _opened;
            return Read(time, elapsed.TotalSeconds % 120 >= 60 ? PedometerStepKind.Running : PedometerStepKind.Walking);
        }

        protected internal override PedometerReadingChangedEventArgs Changed(PedometerReading reading) { return new PedometerReadingChangedEventArgs(reading); }
    }

    public sealed class PedometerReading : SimulatedReading
    {
        internal PedometerReading(DateTimeOffset time, PedometerStepKind kind, int steps, TimeSpan duration) : base(time) { StepKind = kind; CumulativeSteps = steps; CumulativeStepsDuration = duration; }
        public PedometerStepKind StepKind { get; private set; }
        public int CumulativeSteps { get; private set; }
        public TimeSpan CumulativeStepsDuration { get; private set; }
    }

    public sealed class PedometerReadingChangedEventArgs
    {
        internal PedometerReadingChangedEventArgs(PedometerReading reading) { Reading = reading; }
        public PedometerReading Reading { get; private set; }
    }
}

namespace Windows.Devices.Sensors.Custom
{
    /// <summary>
    /// Simulated custom sensors, by the vendor code in the device id: 0x1B heart rate (heart rate, confidence) and
    /// 0x16 human presence (heart rate, respiration rate, a signed flag byte), vendor data fields computed from the
    /// clock.
    /// </summary>
    public sealed class CustomSensor : SimulatedSensor<CustomSensor, CustomSensorReading, CustomSensorReadingChangedEventArgs>
    {
        private const string Type = "E83AF229-8640-4D18-A213-E22675EBB2C3", Field = "{B14C764F-07CF-41E8-9D82-EBE3D0776A6F} ";

        private CustomSensor(SimulatedDevice device) : base(device) { }

        public static IAsyncOperation<CustomSensor> FromIdAsync(string sensorId) { return OpenAsync(SimulatedDevice.FromId(sensorId, Type), d => new CustomSensor(d)); }

        public CustomSensorReading GetCurrentReading() { return Current(); }
        public event TypedEventHandler<CustomSensor, CustomSensorReadingChangedEventArgs> ReadingChanged { add { Subscribe(value); } remove { Unsubscribe(value); } }

        protected internal override CustomSensorReading Read(DateTimeOffset time)
        {
            var values = new Dictionary<string, object> { { Field + 7, (uint)(70 + SimulatedReading.Wave(time, 30, 10)) } };
            if (DeviceId.Contains("{0000001B"))
            {
                values.Add(Field + 8, (uint)(90 + SimulatedReading.Wave(time, 40, 5)));
            }
            else
            {
                values.Add(Field + 8, (uint)(15 + SimulatedReading.Wave(time, 45, 3)));
                values.Add(Field + 9, (uint)(byte)(sbyte)Math.Round(SimulatedReading.Wave(time, 60, 5)));
            }
            return new CustomSensorReading(time, values);
        }

        protected internal override CustomSensorReadingChangedEventArgs Changed(CustomSensorReading reading) { return new CustomSensorReadingChangedEventArgs(reading); }
    }

    public sealed class CustomSensorReading : SimulatedReading
    {
        internal CustomSensorReading(DateTimeOffset time, IReadOnlyDictionary<string, object> properties) : base(time, properties) { }
    }

    public sealed class CustomSensorReadingChangedEventArgs
    {
        internal CustomSensorReadingChangedEventArgs(CustomSensorReading reading) { Reading = reading; }
        public CustomSensorReading Reading { get; private set; }
    }
}
