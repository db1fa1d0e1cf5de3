// Stand-in for the Windows Runtime's Windows.Devices.Sensors: what the simulated sensors share (device id, report
// interval and the ReadingChanged timer that computes readings from the clock while someone listens).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Windows.Devices.Enumeration;
using Windows.Foundation;

namespace Windows.Devices.Sensors
{
    public abstract class SimulatedSensor<TSensor, TReading, TArgs> where TSensor : SimulatedSensor<TSensor, TReading, TArgs>
    {
        private readonly object _lock = new object();
        private TypedEventHandler<TSensor, TArgs> _handlers;
        private Timer _timer;
        private uint _reportInterval = 100;

        internal SimulatedSensor(SimulatedDevice device)
        {
            DeviceId = device.Id;
        }

        public string DeviceId { get; private set; }
        public uint MinimumReportInterval { get { return SimulatedDevice.MinimumInterval; } }
        /// <summary>
        /// Fixed at 64 for every simulated device, unlike the Windows Runtime sensor, which reports
        /// the batch size its driver supports (0 where it cannot batch).
        /// </summary>
        public uint MaxBatchSize { get { return 64; } }
        /// <summary>
        /// Stored only: this stub never buffers or delays readings and raises one reading per timer
        /// tick, whereas the Windows Runtime sensor lets the driver batch readings for up to this
        /// latency.
        /// </summary>
        public uint ReportLatency { get; set; }

        public uint ReportInterval
        {
            get { return _reportInterval; }
            set
            {
                lock (_lock)
                {
                    _reportInterval = Math.Max(value, MinimumReportInterval);
                    _timer?.Change(_reportInterval, _reportInterval);
                }
            }
        }

        private protected static TSensor Open(SimulatedDevice device, Func<SimulatedDevice, TSensor> create)
        {
            return device == null ? null : create(device);
        }

        private protected static IAsyncOperation<TSensor> OpenAsync(SimulatedDevice device, Func<SimulatedDevice, TSensor> create)
        {
            return new AsyncOperation<TSensor>(() => Open(device, create));
        }

        protected internal abstract TReading Read(DateTimeOffset time);
        protected internal abstract TArgs Changed(TReading reading);

        protected TReading Current()
        {
            return Read(DateTimeOffset.Now);
        }

        protected virtual void Tick(DateTimeOffset time)
        {
            _handlers?.Invoke((TSensor)this, Changed(Read(time)));
        }

        protected void Subscribe(TypedEventHandler<TSensor, TArgs> handler)
        {
            lock (_lock)
            {
                _handlers += handler;
                if (_timer == null) _timer = new Timer(_ => Tick(DateTimeOffset.Now), null, _reportInterval, _reportInterval);
            }
        }

        protected void Unsubscribe(TypedEventHandler<TSensor, TArgs> handler)
        {
            lock (_lock)
            {
                _handlers -= handler;
                if (_handlers != null || _timer == null) return;
                _timer.Dispose();
                _timer = null;
            }
        }
    }

    /// <summary>What every simulated reading carries.</summary>
    public abstract class SimulatedReading
    {
        private static readonly IReadOnlyDictionary<string, object> NoProperties = new Dictionary<string, object>();

        internal SimulatedReading(DateTimeOffset timestamp, IReadOnlyDictionary<string, object> properties = null)
        {
            Timestamp = timestamp;
            PerformanceCount = TimeSpan.FromSeconds(Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency);
            Properties = properties ?? NoProperties;
        }

        /// <summary>Seconds on the simulation clock.</summary>
        internal static double Seconds(DateTimeOffset time)
        {
            return time.ToUnixTimeMilliseconds() / 1000.0;
        }

        /// <summary>A sine of the clock with this period (seconds) and amplitude.</summary>
        internal static double Wave(DateTimeOffset time, double period, double amplitude)
        {
            return amplitude * Math.Sin(2 * Math.PI * Seconds(time) / period);
        }

        public DateTimeOffset Timestamp { get; private set; }
        public TimeSpan? PerformanceCount { get; private set; }
        public IReadOnlyDictionary<string, object> Properties { get; private set; }
    }

    public enum SensorReadingType { Absolute, Relative }

    public enum SensorOptimizationGoal { Precision, PowerEfficiency }

    public enum MagnetometerAccuracy { Unknown, Unreliable, Approximate, High }
}
