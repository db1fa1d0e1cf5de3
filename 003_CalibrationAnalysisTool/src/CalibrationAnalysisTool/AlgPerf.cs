/*
 * Holds the error statistics of one sensor and parameter, fills them from an array of errors, and
 * compares the average with configured limits, logging an error or a warning when it is exceeded.
 * FindStatistics should run before checkLimit, since checkLimit reads Average. Both call Contains
 * on Sensor, so the parameterless constructor's null Sensor must be set first.
 */
using Brirelin.Core;
using Brirelin.MathUtils;
using System;

namespace CalibrationAnalysisTool
{
    [Serializable]
    public class AlgPerf
    {
        public AlgPerf() { }

        public AlgPerf(string sensor, string param)
        {
            Sensor = sensor;
            Parameter = param;
        }

        public string Sensor { get; set; }
        public string Parameter { get; set; }
        public string Unit { get; set; }
        public double Average { get; set; }
        public double Stdv { get; set; }

        /// <summary>
        /// Mean and standard deviation come from the imported Statistics class. Ambient light
        /// sensor entries get an empty unit because their error is a fraction, shown as a
        /// percentage by checkLimit; every other sensor is in degrees.
        /// </summary>
        public void FindStatistics(double[] err)
        {
            var statistics = new Statistics(err);
            Average = statistics.Mean();
            Stdv = statistics.StdDev();
            if (Sensor.Contains("AmbientLightSensor"))
                Unit = "";
            else
                Unit = UnitsEnum.degree.ToString();
        }

        internal void checkLimit()
        {
            var limit = Global.MaxSensorErrorDegree;
            string msg;
            // The ambient light sensor compares the raw fraction with ALSBrirelinErrorPer but
            // prints it times 100: an Average of 0.12 prints 12.000 % and, being above 0.1, logs
            // an error. The method returns here either way, so the degree checks never apply to
            // it.
            if (Sensor.Contains("AmbientLightSensor"))
            {
                msg = "The average error of " + Sensor + " is " + (Average * 100).ToString("N3") + " % which is above the Intel recommended limit of ";
                if (Average > Global.ALSBrirelinErrorPer)
                {
                    Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Error, msg + 100 * Global.ALSBrirelinErrorPer + " %"));
                }
                return;
            }
            msg = "The average error of " + Sensor + " is " + Average.ToString("N3") + " degrees which is above the Intel recommended limit of ";
            // Above MaxSensorErrorDegree this logs an error and stops; otherwise a per-sensor
            // limit may still raise a warning.
            if (Average > limit)
            {
                Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Error, msg + limit + " degrees"));
                return;
            }
            // Sensor names not listed keep MaxSensorErrorDegree, which already passed above, so
            // they never warn. With the defaults, an Accelerometer average of 4 passes the
            // 10-degree check but exceeds 3 and warns.
            switch (Sensor)
            {
                case "Accelerometer":
                case "Accelerometer_2":
                    limit = Global.AccelBrirelinError;
                    break;
                case "Gyroscope":
                case "Gyroscope_2":
                    limit = Global.GyroBrirelinError;
                    break;
                case "Magnetometer":
                case "Magnetometer_2":
                    limit = Global.MagnetometerBrirelinError;
                    break;
                case "Hinge":
                    limit = Global.HingeBrirelinError;
                    break;
            }
            if (Average > limit)
            {
                Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Warning, msg + limit + " degrees"));
            }
        }
    }
}
