/*
 * Per-axis statistics over a list of 3-element vectors, one per device. calcStat fills mean,
 * population standard deviation and percentiles. FindOutliers, CheckLimits and PublishOutliers
 * read mean and std, so calcStat has to run before them. Outliers are kept as device-and-axis
 * pairs that index into data, and PublishOutliers matches them to log paths in the same order.
 * convert rescales the stored values between units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brirelin.MathUtils;
using Brirelin.Core;

namespace CalibrationAnalysisTool
{
    [Serializable]
    public class VectorStat
    {
        /// <summary>
        /// One vector per device. Outlier indexes and the paths list refer to positions here.
        /// </summary>
        public List<Vector> data;
        public Vector expected;
        public Vector mean;
        public Vector std;
        public Vector P_Val;
        public Vector OutliersNumber;
        /// <summary>
        /// Per axis, the values at the percentiles in PRECENTILE_VALUES. They are filled only by
        /// calcStat when data is not empty.
        /// </summary>
        public Vector[] precentile_stat;
        public List<Outliers> outliers;
        /// <summary>
        /// Device indexes with at least one flagged axis, each listed once per FindOutliers call.
        /// </summary>
        public List<int> outlierIndexes;

        private double[] PRECENTILE_VALUES = { 1, 10, 25, 50, 75, 90, 99 };

        /// <summary>
        /// Leaves all fields null.
        /// </summary>
        public VectorStat() { }
        public VectorStat(Vector _expected)
        {
            data = new List<Vector>();
            expected = _expected;
            mean = Vector.Zeros(3);
            std = Vector.Zeros(3);
            P_Val = Vector.Ones(3);
            OutliersNumber = Vector.Zeros(3);
            precentile_stat = new Vector[3];
            outliers = new List<Outliers>();
            outlierIndexes = new List<int>();
        }
        /// <summary>
        /// Divides by N, not N-1. For x values 1 and 3 the mean is 2 and the std is 1. Empty data
        /// leaves zeros and does not touch the percentiles.
        /// </summary>
        public void calcStat()
        {
            mean = Vector.Zeros(3);
            std = Vector.Zeros(3);
            if (data.Count == 0)
                return;
            for (int i = 0; i < 3; i++)
            {
                mean[i] = data.Select(x => x[i]).Sum();
            }
            mean /= data.Count;

            for (int i = 0; i < data.Count; i++)
            {
                std += (data[i] - mean).Square();
            }
            std = (std / data.Count).Sqrt();

            CalcPrecentile(PRECENTILE_VALUES, data);
        }

        /// <summary>
        /// A std above the limit logs a warning, and one above twice the limit logs an error. With
        /// a limit of 0.5, a std of 0.8 warns and 1.2 is an error. Ambient light messages leave out
        /// the axis.
        /// </summary>
        internal void CheckLimits(double StdLimit, SensorType type, string parameter)
        {
            for (int i = 0; i < 3; i++)
            {
                if (std[i] > StdLimit)
                {
                    string str;
                    if (type == SensorType.AmbientLightSensor)
                        str = " in sensor " + type + " parameter " + parameter + " standard deviation of " + std[i] + " exceeds threshold of " + StdLimit;
                    else
                        str = " in sensor " + type + " parameter " + parameter + " on axis " + Axis(i) + " standard deviation of " + std[i] + " exceeds threshold of " + StdLimit;

                    Logger.Instance.OnLogAdd(new AddLogEventArguments((std[i] > 2 * StdLimit) ? LogType.Error : LogType.Warning, str));
                }
            }
        }
        private string Axis(int i)
        {
            switch (i)
            {
                case 0:
                    return "X";
                case 1:
                    return "Y";
                case 2:
                    return "Z";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Removes from the highest index down, so earlier removals do not shift the later ones.
        /// {1,3} on four items removes 3, then 1. Indexes past the end are skipped. Mean and std
        /// are not recomputed here.
        /// </summary>
        public void RemoveAllOutliers(HashSet<int> outliers)
        {
            if (outliers.Count == 0 && data.Count == 0)
                return;
            foreach (int index in outliers.OrderByDescending(x => x))
            {
                if (data.Count > index)
                    data.RemoveAt(index);
            }
        }

        // should be called only after calcStat! since it relies on mean values
        // assumes a structure of 3 numeric values in each cell
        private void RemoveAllOutliers()
        {
            if (outliers.Count == 0)
                return;
            // this way all the numeric values per index in the range of the above vectors will be removed from mean computation
            Vector hash = Vector.Zeros(3);
            int[] count = new int[3];
            foreach (Outliers outlier in outliers)
            {
                hash[outlier.axis_index] += data[outlier.index][outlier.axis_index];
                count[outlier.axis_index] += 1;
            }
            for (int i = 0; i < 3; i++)
            {
                mean[i] = (mean[i] * data.Count - hash[i]) / (data.Count - count[i]);
            }
        }
        /// <summary>
        /// Flags an axis only when its distance from the mean is strictly greater than dmax·std.
        /// With mean 10, std 2 and dmax 3, a value of 17 is flagged and 16 is not. Each call
        /// appends without clearing earlier results.
        /// </summary>
        public void FindOutliers(double dmax)
        {
            // filter data & update outliers
            for (int i = 0; i < data.Count; i++)
            {
                Vector diff = (data[i] - mean).Abs() - dmax * std;
                bool found = false;
                for (int j = 0; j < 3; j++)
                {
                    if (diff[j] > 0)
                    {
                        found = true;
                        outliers.Add(new Outliers(i, j));
                    }
                }
                if (found)
                    outlierIndexes.Add(i);
            }
        }
        /// <summary>
        /// Reuses one buffer for each axis in turn and overwrites all three percentile entries.
        /// </summary>
        private void CalcPrecentile(double[] precentile_values, List<Vector> data)
        {

            Vector[] dataArray = data.ToArray();
            double[] X = new double[dataArray.Length];
            for (int axis = 0; axis < 3; axis++)
            {
                // dataArray is Vector Array  axis is a [3] vec
                for (int i = 0; i < dataArray.Length; i++)
                {
                    X[i] = dataArray[i][axis];
                }
                precentile_stat[axis] = new Vector(Brirelin.MathUtils.Statistics.percentile(X, precentile_values));
            }
        }
        /// <summary>
        /// Converts mean, std, every percentile vector and the raw data. A null percentile entry
        /// would fail in the single-vector convert.
        /// </summary>
        public void convert(UnitsEnum convertFrom, UnitsEnum convertTo)
        {
            mean = convert(mean, convertFrom, convertTo);
            std = convert(std, convertFrom, convertTo);
            precentile_stat = convert(precentile_stat, convertFrom, convertTo);
            data = convert(data.ToArray(), convertFrom, convertTo).ToList();
        }

        /// <summary>
        /// Replaces the array's entries in place and returns the same array.
        /// </summary>
        public static Vector[] convert(Vector[] data, UnitsEnum convertFrom, UnitsEnum convertTo)
        {
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = convert(data[i], convertFrom, convertTo);
            }
            return data;
        }

        /// <summary>
        /// Returns a new vector and leaves the input unchanged.
        /// </summary>
        public static Vector convert(Vector data, UnitsEnum convertFrom, UnitsEnum convertTo)
        {
            Vector newVec = new Vector(data.Length);
            for (int i = 0; i < data.Length; i++)
            {
                newVec[i] = UnitConverter.Convert(data[i], convertFrom, convertTo);
            }
            return newVec;
        }
        /// <summary>
        /// For each axis, more than one outlier logs an error summary. Every outlier then logs its
        /// value, the axis mean and its log path, so paths must line up with the data indexes.
        /// </summary>
        internal void PublishOutliers(string parameter, SensorType sensorType, List<string> paths)
        {
            if (outliers.Count == 0)
                return;
            Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Warning, sensorType + "  " + parameter + " outliers are "));
            for (int i = 0; i < 3; i++)
            {
                var axis_outliers = outliers.FindAll(x => x.axis_index == i);
                if (axis_outliers.Count > 1)
                {
                    if (sensorType == SensorType.AmbientLightSensor)
                        Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Error, sensorType + " " + parameter + axis_outliers[0].Print() + " has a high number of total outiers " + " - " + axis_outliers.Count + ". Please rerun full calibration on these devices, and make sure the manipulation sequence during the calibration is correctly performed."));

                    else
                        Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Error, sensorType + " " + parameter + " on axis " + axis_outliers[0].Print() + " has a high number of total outiers " + " - " + axis_outliers.Count + ". Please rerun full calibration on these devices, and make sure the manipulation sequence during the calibration is correctly performed. "));
                }
                foreach (Outliers outlier in axis_outliers)
                {
                    if (sensorType == SensorType.AmbientLightSensor)
                        Logger.Instance.OnLogAdd(new AddLogEventArguments("Value is : " + data[outlier.index][outlier.axis_index].ToString("N3") + "  vs. mean value of " + mean[outlier.axis_index].ToString("N3") + " path of data is " + paths[outlier.index] + "Please rerun full calibration on this device and make sure the manipulation sequence during the calibration is correctly performed."));
                    else
                        Logger.Instance.OnLogAdd(new AddLogEventArguments("Value of axis " + outlier.Print() + " is : " + data[outlier.index][outlier.axis_index].ToString("N3") + "  vs. mean value of " + mean[outlier.axis_index].ToString("N3") + " path of data is " + paths[outlier.index] + "Please rerun full calibration on this device and make sure the manipulation sequence during the calibration is correctly performed."));
                }
            }
        }
    }
}
