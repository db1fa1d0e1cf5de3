/*
 * Builds the report rows for a per-model calibration and holds the per-sensor statistics behind
 * them. Report takes the calibration table, converts accelerometer values to mg units in place,
 * and turns each sensor except ambient light into X, Y and Z rows for scale, offset and noise,
 * plus one rotation row. PerModelSensorCalibration keeps per-device lists (scaling matrices, scale
 * and rotation from their SVD, norms, offsets) that share device order. Its error methods push
 * points through each device's matrices and the final calibration to measure the error left over.
 * Devices and Multipliers hold the measured and expected pairs that FindALSError averages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using Brirelin.MathUtils;
using Brirelin.Core;
using CalibrationAnalysisTool.Alg;

namespace CalibrationAnalysisTool
{
    [Serializable]
    public class GeneralData
    {
        /// <summary>
        /// Date and ManDate both return the current date in the current culture's short format each
        /// time they are read, not a stored value.
        /// </summary>
        public string Date { get { return DateTime.Now.ToShortDateString(); } }
        /// <summary>
        /// Read from the executing assembly's file version resource each time the property is read.
        /// </summary>
        public string Version { get { return FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion; } }
        public string ManDate { get { return DateTime.Now.ToShortDateString(); } }
        /// <summary>
        /// Set by the Report constructor to ans1, a newline, then all.
        /// </summary>
        public string Answer
        {
            get;
            set;
        }
        public const string ans1 = "All results within current limits set within \"Algorithm Performance\" measurements below.  Please reference results there if your product requires tighter performance.";
        public const string ans2 = "Some results are outside of Intel Limits.";

        public const string all = "Provide data file results from the analysis tool to Intel for further analysis and feedback.";
    }

    [Serializable]
    public class Report
    {
        /// <summary>
        /// This is the same list object the caller passed in, so the rows the constructor appends
        /// are also visible through the caller's list.
        /// </summary>
        List<Data> sensors;
        List<AlgPerf> algs;
        GeneralData data;
        /// <summary>
        /// These labels fill the parameter and axis fields of each Data row built below.
        /// </summary>
        public const string ScaleStr = "Scale";
        public const string OffsetStr = "Offset";
        public const string NoiseStr = "Noise";
        public const string RotationStr = "Rotation";
        public const string XStr = "X";
        public const string YStr = "Y";
        public const string ZStr = "Z";

        /// <summary>
        /// The accelerometer unit change runs before any rows are built, so the offset and noise
        /// rows carry mg values. The change also updates the table's own sensor objects.
        /// </summary>
        public Report(CalibrationTable table, List<Data> reportSensors, List<AlgPerf> performance)
        {
            sensors = reportSensors;
            algs = performance;
            data = new GeneralData();
            data.Answer = GeneralData.ans1 + '\n' + GeneralData.all;


            foreach (var sens in table.physicalSensors.FindAll(x => x.Type == SensorType.Accelerometer))
            {
                sens.ChangUnits(UnitsEnum.mg0);
            }

            // Each sensor that is not ambient light adds ten rows: three scale, three offset,
            // three noise and one rotation.
            foreach (var sensor in table.physicalSensors.FindAll(x => x.Type != SensorType.AmbientLightSensor))
            {
                sensors.AddRange(addSensor(sensor));
            }
        }

        /// <summary>
        /// Non-primary sensors get " secondary" after the type name. Failures are total_points
        /// minus success: 20 devices with 18 used gives 18 passes and 2 failures on every row.
        /// </summary>
        private List<Data> addSensor(PerModelSensorCalibration sensor)
        {
            List<Data> dataList = new List<Data>();
            string name = sensor.Type.ToString();
            if (!sensor.isPrimary)
                name = name + " secondary";

            int fail = sensor.total_points - sensor.success;
            dataList.AddRange(addSensor(name, sensor.success, fail, ScaleStr, UnitsEnum.arbitrary, sensor.scale));
            dataList.AddRange(addSensor(name, sensor.success, fail, OffsetStr, sensor.unit, sensor.offset));
            dataList.AddRange(addSensor(name, sensor.success, fail, NoiseStr, sensor.unit, sensor.Noise));
            // The rotation row has no axis label and uses the single-angle statistic in degrees
            // instead of the per-axis vector.
            dataList.Add(new Data(name, sensor.success, fail, RotationStr, UnitsEnum.degree, null, sensor.single_rotation));
            return dataList;
        }

        /// <summary>
        /// Always returns the three axis rows in X, Y, Z order, so index i lines up with axis i of
        /// the statistic. When the statistic is null the rows carry only the pass and fail counts.
        /// Otherwise precentile_stat must already be filled by calcStat.
        /// </summary>
        private List<Data> addSensor(string name, int numPass, int numFail, string param, UnitsEnum unit, VectorStat sensor)
        {
            List<Data> dataList = new List<Data>();

            dataList.Add(new Data(name, numPass, numFail, param, unit, XStr));
            dataList.Add(new Data(name, numPass, numFail, param, unit, YStr));
            dataList.Add(new Data(name, numPass, numFail, param, unit, ZStr));

            if (sensor != null)
            {
                for (int i = 0; i < 3; i++)
                {
                    dataList[i].Average = sensor.mean[i];
                    dataList[i].Stdv = sensor.std[i];
                    dataList[i].values = sensor.precentile_stat[i].Values.ToList();
                    dataList[i].pValue = sensor.P_Val[i];
                    dataList[i].Outliers = Outliers.AxisCount(sensor.outliers, i);
                }
            }
            return dataList;
        }
        public List<Data> GetSensors()
        {
            return sensors;
        }
        public List<AlgPerf> GetVirtualSensors()
        {

            return algs;
        }
        public GeneralData GetGeneralData()
        {
            return data;
        }

        /// <summary>
        /// Runs each algorithm's own limit check. LogicLayer.getReport calls this right after
        /// building the report.
        /// </summary>
        internal void CheckLimits()
        {
            foreach (AlgPerf perf in algs)
            {
                perf.checkLimit();
            }
        }
    }

    /// <summary>
    /// Statistics for one sensor of one model. Each list inside the stat fields holds one entry per
    /// device, and entries share an index with paths and devices.
    /// </summary>
    [Serializable]
    public class PerModelSensorCalibration
    {
        public VectorStat offset;
        public VectorStat scale;
        public VectorStat rotation;
        public VectorStat Noise;
        /// <summary>
        /// One mapping matrix per device. findError multiplies it with the device's scaling matrix,
        /// and findRotation uses its transpose.
        /// </summary>
        public MappingStat axis_mapping;
        public VectorStat scaling_factor;
        public DoubleStat single_rotation;
        public DoubleStat norm; // a (single) global average  sphere radius
        public DoubleStat norm_std;
        public UnitsEnum unit;
        public MatrixStat raw_data;
        public MatrixStat raw_Cal_data;
        public MatrixStat rawScaling;
        public Calibration final_calibration;
        /// <summary>
        /// total_points counts devices whose raw data was added. success is how many the error
        /// methods loop over, so the per-device lists need at least success entries.
        /// </summary>
        public int total_points;
        public int success;
        public DoubleStat error;


        public SensorType Type { get; set; }
        public bool isPrimary { get; set; }
        public string luid { get; set; }

        /// <summary>
        /// Picks the threshold set by sensor type. A type with no threshold set logs a warning and
        /// checks nothing. Otherwise offset, scale, rotation and noise each compare their per-axis
        /// standard deviation with the matching limit.
        /// </summary>
        internal void CheckLimits()
        {
            SensorLimits limits;
            switch (Type)
            {
                case SensorType.Accelerometer:
                    limits = Global.AccelLimit;
                    break;
                case SensorType.Gyroscope:
                    limits = Global.GyroscopeLimits;
                    break;
                case SensorType.Magnetometer:
                    limits = Global.magnetometerLimits;
                    break;
                case SensorType.AmbientLightSensor:
                    limits = Global.ALSLimits;
                    break;
                default:
                    Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Warning, "No parameter threshold defined for sensor " + Type + ". Calibration Analysis Tool cannot perform analysis on this sensor type. "));
                    return;
            }
            offset.CheckLimits(limits.OffsetStd, Type, "offset");
            scale.CheckLimits(limits.ScaleStd, Type, "scale");
            rotation.CheckLimits(limits.RotationStd, Type, "rotation");
            Noise.CheckLimits(limits.NoiseStd, Type, "noise");
        }

        public List<Devices> devices = new List<Devices>();

        /// <summary>
        /// The log file of each entry, in the same order as the other per-device data.
        /// </summary>
        public List<string> paths = new List<string>();

        /// <summary>
        /// Leaves every stat field null. Any method that reads them needs them set first.
        /// </summary>
        public PerModelSensorCalibration() { }

        /// <summary>
        /// Offset and rotation expect zeros and scale expects ones. scaling_factor has one element
        /// while the other vectors have three.
        /// </summary>
        public PerModelSensorCalibration(SensorType sensorType, string _luid, UnitsEnum unitsEnum, bool primary)
        {
            Type = sensorType;
            luid = _luid;
            unit = unitsEnum;
            isPrimary = primary;
            offset = new VectorStat(Vector.Zeros(3));
            scale = new VectorStat(Vector.Ones(3));
            rotation = new VectorStat(Vector.Zeros(3));
            scaling_factor = new VectorStat(Vector.Zeros(1));
            Noise = new VectorStat(Vector.Zeros(3));
            axis_mapping = new MappingStat();
            single_rotation = new DoubleStat();
            norm = new DoubleStat();
            error = new DoubleStat();
            norm_std = new DoubleStat();
            raw_data = new MatrixStat();
            raw_Cal_data = new MatrixStat();
            rawScaling = new MatrixStat();
            total_points = 0;
            success = 0;
            final_calibration = new Calibration();
        }

        /// <summary>
        /// Calculates rotation, single axis rotation and scaling.
        /// </summary>
        /// <param name="mat">Scaling matrix</param>
        public void decomposeMatrix(Matrix mat)
        {
            // fills the scaling matrix
            rawScaling.data.Add(mat);
            // Each call appends one entry to rawScaling, scale, rotation and single_rotation,
            // which keeps them aligned by device. SVD gives mat = U Σ Vᵀ. The diagonal of V Σ Vᵀ
            // is the per-axis scale in axis order and U·Vᵀ the nearest rotation.
            Vector r = Vector.Zeros(3);
            SVD s = new SVD(mat);
            Vector sig = new Vector(3);
            sig = (s.V * s.Sigma * s.V.transpose()).Diag();
            scale.data.Add(sig);
            Matrix U_dot_Vt = s.U * s.V.transpose();
            // A diagonal U·Vᵀ, such as the identity from a pure scaling matrix, leaves r at zero,
            // so that device records a rotation of 0 degrees.
            if (!U_dot_Vt.IsDiagonal())
            {
                r = U_dot_Vt.rotation_matrix_to_rotation_axis();
            }
            rotation.data.Add(r);
            Vector single_axis = r;
            // The length of r is treated as radians and turned into degrees. A length of π/36
            // gives 5.
            single_rotation.data.Add(single_axis.norm() * 180 / Math.PI);
        }

        /// <summary>
        /// Returns the element-wise average of every stored scaling matrix. For example, 2I and 4I
        /// average to 3I.
        /// </summary>
        public Matrix findRotation(double thres)
        {
            Matrix inAvg = new Matrix(3, 3);
            Vector scaleVec = scale.mean;
            Vector rotVec = rotation.mean;

            for (int i = 0; i < rawScaling.data.Count; i++)
            {
                inAvg += rawScaling.data[i];
            }
            inAvg /= rawScaling.data.Count;
            return inAvg;
        }

        /// <summary>
        /// Each row of data is one sample. Appends the mean row length to norm and the population
        /// standard deviation of the lengths to norm_std. Rows (3,4,0) and (0,0,10) have lengths 5
        /// and 10, which gives mean 7.5 and std 2.5.
        /// </summary>
        public void add_norm(Matrix data)
        {
            List<double> temp = new List<double>();
            double sum = 0;
            for (int i = 0; i < data.Rows; i++)
            {
                temp.Add(new Vector(data.getRow(i)).norm());
                sum += temp[i];
            }
            norm.data.Add(sum / data.Rows);

            sum = 0;
            for (int i = 0; i < data.Rows; i++)
            {
                sum += (norm.data[norm.data.Count - 1] - temp[i]) * (norm.data[norm.data.Count - 1] - temp[i]);
            }
            norm_std.data.Add(Math.Sqrt(sum / data.Rows));
        }

        /// <summary>
        /// norm.calcStat runs first, so norm.mean is the average over devices of each device's mean
        /// norm. That single radius is used when checking every device.
        /// </summary>
        public AlgPerf findError(string sensor, string param, bool useOffset)
        {
            AlgPerf perormance = new AlgPerf(sensor, param);

            norm.calcStat();
            double[] errors = new double[success];
            for (int i = 0; i < success; i++)
            {
                errors[i] = findError(i, norm.mean, useOffset);
            }
            perormance.FindStatistics(errors);
            return perormance;
        }

        /// <summary>
        /// Calculating the error of the orthogonalization process on a specif device in specific deviation from mean values.
        /// </summary>
        /// <param name="device">Tells us on which device we work</param>
        /// <param name="norm">Stores the mean of the magnetic field</param>
        private double findError(int device, double norm, bool useOffset)
        {
            // Builds 360 expected points on a sphere of radius norm. It maps each point back to a
            // raw reading through the inverse of the device's scaling times mapping, plus that
            // device's offset. The final calibration then maps it forward again, and the result is
            // the mean angle in degrees between expected and corrected. Without useOffset, the
            // device's own offset is taken off and the final offset is not used.
            Vector corrected, pointProject, expected;
            int numSphere = 360;
            double[] error = new double[numSphere];
            for (int i = 0; i < numSphere; i++)
            {
                expected = norm * Sphere.NewPoint2Sphere(i, numSphere);
                pointProject = (rawScaling.data[device] * axis_mapping.data[device]).Invert3x3() * expected + offset.data[device];

                if (useOffset)
                {
                    corrected = final_calibration.calibrate(pointProject);
                }
                else
                {
                    corrected = final_calibration.scale * final_calibration.axis_mapping * (pointProject - offset.data[device]);
                }

                // VectorAngle's result is turned from radians into degrees before it is averaged.
                error[i] = expected.VectorAngle(corrected) * 180 / Math.PI;
            }
            Statistics stat = new Statistics(error);
            return stat.Mean();
        }

        public AlgPerf findGyroError(string sensor, string str)
        {

            AlgPerf perormance = new AlgPerf(sensor, str);

            double r = 360;
            double[] errors = new double[success];
            for (int i = 0; i < success; i++)
            {
                Vector Temp = (rawScaling.data[i] * final_calibration.scale.Invert3x3()) * (r / 3 * Vector.Ones(3));
                errors[i] = Math.Abs(Temp.Sum() - r);
            }
            perormance.FindStatistics(errors);
            return perormance;
        }

        /// <summary>
        /// Returns null unless both sensors used the same number of devices. Per device it joins
        /// the two angular errors as a root sum of squares, so 3° and 4° give 5°.
        /// </summary>
        public AlgPerf FindHingeError(PerModelSensorCalibration accel)
        {
            if (success != accel.success)
                return null;
            AlgPerf perormance = new AlgPerf();
            perormance = new AlgPerf("Hinge", "per - model");


            norm.calcStat();
            accel.norm.calcStat();
            double[] errors = new double[success];
            for (int i = 0; i < accel.success; i++)
            {
                var temp = findError(i, norm.mean, true);
                var temp1 = accel.findError(i, accel.norm.mean, true);
                errors[i] = Math.Sqrt(temp * temp + temp1 * temp1);
            }
            perormance.FindStatistics(errors);
            return perormance;
        }

        /// <summary>
        /// Per device, the mean relative error of the shared factor. Example: factor 2, measured
        /// 50, expected 110 gives |100 - 110| / 110 ≈ 0.091. Outlier devices are already removed by
        /// FindPerModel. devices needs at least success entries.
        /// </summary>
        public AlgPerf FindALSError(string sensor, string str, double scalingFactor)
        {
            AlgPerf perormance = new AlgPerf(sensor, str);

            double[] errorsAll = new double[success];
            for (int dev = 0; dev < success; dev++)
            {
                errorsAll[dev] = 0;

                for (int i = 0; i < devices[dev].multipliers.Count; i++)
                {
                    errorsAll[dev] += Math.Abs((scalingFactor * devices[dev].multipliers[i].measured -
                        devices[dev].multipliers[i].expected) / devices[dev].multipliers[i].expected);
                }
                // A device with no multipliers gives 0/0 here, which is NaN.
                errorsAll[dev] /= devices[dev].multipliers.Count;
            }
            perormance.FindStatistics(errorsAll);
            return perormance;
        }

        /// <summary>
        /// Converts only offset, Noise, norm and norm_std, then records the new unit so any later
        /// conversion starts from it. VectorStat.convert also converts the percentile vectors, so
        /// their statistics must be computed first.
        /// </summary>
        public void ChangUnits(UnitsEnum convertTo)
        {
            offset.convert(unit, convertTo);
            Noise.convert(unit, convertTo);
            norm.convert(unit, convertTo);
            norm_std.convert(unit, convertTo);
            unit = convertTo;
        }
        #region Gyro

        /// <summary>
        /// Calculates Scaling matrix, rotation for calibration process.
        /// </summary>
        internal void findGyroRotation()
        {
            // Appends one new entry to rawScaling, scale, rotation and single_rotation for the
            // device added last.
            Matrix mat = findRotation();
            decomposeMatrix(mat);
        }

        /// <summary>
        /// Works on index total_points - 1, so it must run right after that device's raw_data and
        /// axis_mapping entries are added. Column 0 is rows 0 and 2 summed over -180, column 1 is
        /// rows 3 to 5 summed over -270, and column 2 is row 1 over -180. The inverse is then
        /// multiplied by the transposed mapping.
        /// </summary>
        private Matrix findRotation()
        {
            int i = total_points - 1;
            Matrix Cg = new Matrix(3, 3);
            Cg.setColumn((raw_data.data[i].getRow(0) + raw_data.data[i].getRow(2)) / -180, 0);
            Cg.setColumn((raw_data.data[i].getRow(3) + raw_data.data[i].getRow(4) + raw_data.data[i].getRow(5)) / -270, 1);
            Cg.setColumn((raw_data.data[i].getRow(1)) / -180, 2);
            return Cg.Invert3x3() * axis_mapping.data[i].transpose();
        }

        #endregion
    }

    #region ALS
    //for ALS
    public class Devices
    {
        public int devIndex;
        /// <summary>
        /// Measured and expected pairs for this device. FindALSError averages their relative error.
        /// </summary>
        public List<Multipliers> multipliers = new List<Multipliers>();
        public Devices()
        {
            devIndex = 0;
        }

        public Devices(int _devIndex)
        {
            devIndex = _devIndex;
        }
    }

    public class Multipliers
    {
        public double expected;
        public double measured;
        public Multipliers()
        {
            expected = 0;
            measured = 0;
        }
        public Multipliers(double _expected, double _measured)
        {
            expected = _expected;
            measured = _measured;
        }
    }
    #endregion

    //this struct will save to an xml file - this is the debug xml file, with no issues and no reports.
    public class StaticCalibration
    {
        /// <summary>
        /// Holds one XmlSensor per Add call. LogicLayer writes the instance from PerModelPublish
        /// through FileManager.writeCalibrationFile.
        /// </summary>
        public List<XmlSensor> Calibration { get; set; }

        public StaticCalibration()
        {
            Calibration = new List<XmlSensor>();
        }

        internal void Add(XmlSensor temp)
        {
            Calibration.Add(temp);
        }
    }

}
