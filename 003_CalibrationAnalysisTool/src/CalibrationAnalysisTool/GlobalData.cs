using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Brirelin.MathUtils;
using Brirelin.Core;

namespace CalibrationAnalysisTool
{
    // used in stage1 as in "secondary" sensors not gyro, like acclelorometer secondary
    // these structurs are being saved to file
    public class Sensor
    {
        [XmlAttribute("Type")]
        public SensorType Type { get; set; }
        [XmlAttribute("LUID")]
        public string LUID { get; set; }
        [XmlAttribute("SamplingUnit")]
        public UnitsEnum SamplingUnit { get; set; }// the units the data came in - the data can be convereted later on to another units
        [XmlAttribute("Success")]
        public bool Success { get; set; }
        [XmlAttribute("IsPrimary")]
        public bool IsPrimary { get; set; }

        //raw data (data.. mean ..)
        public Matrix Averages { get; set; }
        public Matrix ExpectedAverages { get; set; }
        public Matrix CalibratedAverages { get; set; }
        public Matrix AxisMapping { get; set; }
        public Matrix Scale { get; set; }
        public Matrix Offset { get; set; }
        public Matrix WhiteNoise { get; set; }

        /// <summary>
        /// Mean Euclidean distance between each calibrated row and its expected row. Example: two
        /// rows at distances 0.3 and 0.1 give 0.2. ExpectedAverages needs at least as many rows as
        /// CalibratedAverages. Zero rows gives 0.0/0.0, which is NaN.
        /// </summary>
        public double findError()
        {
            double err = 0;
            for (int i = 0; i < CalibratedAverages.Rows; ++i)
            {
                err += (CalibratedAverages.getRow(i) - ExpectedAverages.getRow(i)).norm();
            }
            return err / (double)CalibratedAverages.Rows;

        }
    }
    /////////////////////// ALS 
    // even though the Xml and sensor type are both used for Alg stage 1 only for ALS
    // and the ScalingFactor for ALS (which is used for all the other calculations) is no used here 
    // (and so the scaling factor is wrong), I decided to keep only 1 calibration file and not 2 and 
    // then just rewrite ScalingFactor in calibration file in the end.
    [XmlRoot("Log")]
    public class ALSLog
    {
        [XmlAttribute("Date")]
        public String date { get; set; }

        [XmlAttribute("Version")]
        public String version { get; set; }

        [XmlAttribute("Type")]
        public String type { get; set; }

        /// <summary>
        /// With no wrapper element, each Sensor child sits directly under Log, once per list entry.
        /// </summary>
        [XmlElement("Sensor")]
        public List<ALSSensor> sensors { get; set; }
    }

    [XmlRoot("Sensor")]
    public class ALSSensor
    {
        [XmlAttribute("Type")]
        public SensorType Type { get; set; }
        [XmlAttribute("LUID")]
        public string LUID { get; set; }
        [XmlAttribute("SamplingUnit")]
        public UnitsEnum SamplingUnit { get; set; }
        [XmlAttribute("Success")]
        public bool Success { get; set; }
        [XmlAttribute("IsPrimary")]
        public bool IsPrimary { get; set; }

        [XmlElement("Multiplier")]
        public List<Multiplier> multiplier { get; set; }

        [XmlElement("AverageMultiplier")]
        public AverageMultiplier averageMultiplier { get; set; }

        [XmlElement("ResultMultiplier")]
        public ResultMultiplier resultMultiplier { get; set; }

        [XmlElement("ResultDivider")]
        public ResultDivider resultDivider { get; set; }

        /// <summary>
        /// Mean absolute error when each entry's own multiplier is applied to its measured average.
        /// Example: val 2, measured 50, expected 110 gives |100 - 110| = 10. An empty list gives
        /// NaN.
        /// </summary>
        public double findError()
        {
            double err = 0;
            for (int i = 0; i < multiplier.Count; ++i)
            {
                err = err + Math.Abs(multiplier[i].val
                     * multiplier[i].measuredAverage -
                     multiplier[i].expectedAverage);
            }
            err = err / multiplier.Count;
            return err;
        }

        /// <summary>
        /// Same error, but one shared scalingFactor replaces every entry's own val, so a single
        /// model-wide factor can be scored against the logged data.
        /// </summary>
        public double findError(double scalingFactor)
        {
            double err = 0;
            for (int i = 0; i < multiplier.Count; ++i)
            {
                err = err + Math.Abs(scalingFactor
                    * multiplier[i].measuredAverage
                    - multiplier[i].expectedAverage);
            }
            err = err / multiplier.Count;
            return err;
        }
    }

    /// <summary>
    /// These three types all carry one double, read from a "Values" child. Keeping them separate
    /// lets each map to its own element name in ALSSensor.
    /// </summary>
    public class AverageMultiplier
    {
        [XmlElement("Values")]
        public double val { get; set; }
    }

    public class ResultMultiplier
    {
        [XmlElement("Values")]
        public double val { get; set; }
    }

    public class ResultDivider
    {
        [XmlElement("Values")]
        public double val { get; set; }
    }

    [XmlRoot("Multiplier")]
    public class Multiplier
    {
        // measured and expected do not exist in Multiplier XML element which is flawed.
        //but are existing in Multipliers which describes the average of the collection - so I use that for ALS only. 
        // we use but do not write - these are being written in the calibration.xml file
        [XmlAttribute("MeasuredAverage")]
        public double measuredAverage { get; set; }
        [XmlAttribute("ExpectedAverage")]
        public double expectedAverage { get; set; }
        [XmlElement("Values")]
        public double val { get; set; }
    }
}
