/*
 * Keeps a report interval locally and pushes it into a System.Timers.Timer instead of a sensor,
 * raising any value below 15 to 15 first; Refresh does nothing.
 */
using System;
using System.Timers;
using SensorViewer.Common.Enums;

namespace SensorViewer.Common.PropertiesViewModels
{
    /// <summary>
    /// Represents unsigned integer property
    /// </summary>
    public class IntervalPropertyViewModel : UintPropertyViewModel
    {
        private const uint MIN_INTERVAL = 15;
        private uint _value;
        private readonly Timer _timer;

        public IntervalPropertyViewModel(ReadWriteSensorProperty property, uint value, Timer timer, Exception ex = null)
            : base(property, value,null,null,ex)
        {
            _timer = timer;
            Value = value;
        }

        public override sealed uint Value
        {
            get { return _value; }
            // The clamped value is stored and given to the timer. For example, setting 10 stores
            // 15 and sets the timer interval to 15, while 200 is kept as 200.
            set { _timer.Interval = (_value = Math.Max(value, MIN_INTERVAL)); RaisePropertyChanged("Value"); }
        }

        public override void Refresh()
        {
            return;
        }
    }
}
