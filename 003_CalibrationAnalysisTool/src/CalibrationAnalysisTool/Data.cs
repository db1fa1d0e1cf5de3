/*
 * Holds one report row for a sensor, parameter and axis: pass and fail counts, unit, mean,
 * standard deviation, outlier count and seven percentile values that the report writer reads
 * through the named percentile properties. The first constructor fills placeholder percentiles,
 * and the second copies them from a DoubleStat. The parameterless constructor leaves values null,
 * so the percentile properties throw until values is assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalibrationAnalysisTool
{
    [Serializable]
    public class Data
    {
        public Data() { }

        public Data(string sensor, int numPass, int numFail, string param, Brirelin.Core.UnitsEnum unit, string axis)
        {
            Sensor = sensor;
            Passing = numPass;
            Failing = numFail;
            Unit = unit.ToString();
            Parameter = param;
            Axis = axis;
            // Placeholder percentiles of 1 keep the seven getters readable; Average, Stdv and
            // pValue stay 0.
            values = new List<double>() { 1, 1, 1, 1, 1, 1, 1 };
        }

        public Data(string sensor, int numPass, int numFail, string param, Brirelin.Core.UnitsEnum unit, string axis, DoubleStat data)
        {
            Sensor = sensor;
            Passing = numPass;
            Failing = numFail;
            Unit = unit.ToString();
            Parameter = param;
            Axis = axis;
            Average = data.mean;
            Stdv = data.std;
            // Order follows the dictionary's Values enumeration, which the getters map by index to
            // 1, 10, 25, 50, 75, 90 and 99 percent; a count other than seven throws from the
            // setter.
            values = data.precentile_stat.Values.ToList();
            pValue = 1;
        }

        public string Sensor { get; set; }
        public string Parameter { get; set; }
        public string Axis { get; set; }
        public string Unit { get; set; }
        public double Passing { get; set; }
        public double Failing { get; set; }
        public double Average { get; set; }
        public double Stdv { get; set; }
        public double Outliers { get; set; }

        public double pValue { get; set; }

        public double onePer { get { return values[0]; } }
        public double tenPer { get { return values[1]; } }
        public double twentyFivePer { get { return values[2]; } }
        public double fiftyPer { get { return values[3]; } }
        public double sevenFivePer { get { return values[4]; } }
        public double ninetyPer { get { return values[5]; } }
        public double nineNinePer { get { return values[6]; } }

        private List<double> innerValues;

        public List<double> values
        {
            get
            {
                return innerValues;
            }
            set
            {
                // Assigning the same list instance does nothing. Any other list, even a copy of
                // the current one, must have exactly seven items or an exception is thrown.
                if (value != values)
                {
                    if (value.Count != 7)
                    {
                        throw new Exception("Invalid size of statistics");
                    }
                    innerValues = value;
                }
            }
        }


    }
}
