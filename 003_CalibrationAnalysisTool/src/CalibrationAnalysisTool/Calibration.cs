/*
 * Collects per-device calibration logs into per-model statistics and builds one per-model
 * calibration from them. Add is called once per log file, motion or ALS, and appends one sample
 * per file to each sensor's series in PerModelSensorCalibration, plus one value per motion file to
 * each fusion DoubleStat. FindPerModel then computes statistics and flags outliers by sigma. It
 * removes the union of flagged indexes from every series of every sensor and from the fusion
 * stats, so index i is taken to mean the same file everywhere. PerModelPublish turns the remaining
 * means into XmlSensor entries, and saveXML writes the whole table.
 */
using Brirelin.Core;
using Brirelin.MathUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Xml;


namespace CalibrationAnalysisTool
{
    /// <summary>
    /// Three-axis calibration: the offset is subtracted first, then the axis mapping is applied,
    /// then the scale.
    /// </summary>
    public class Calibration
    {
        public Matrix scale;
        public Matrix axis_mapping;
        public Vector offset;

        /// <summary>
        /// Identity matrices and a zero offset make calibrate return its input unchanged.
        /// </summary>
        public Calibration()
        {
            scale = Matrix.Identity(3);
            axis_mapping = Matrix.Identity(3);
            offset = Vector.Zeros(3);
        }

        public Calibration(Matrix _scale, Matrix _axis_mapping, Vector _offset)
        {
            scale = _scale;
            axis_mapping = _axis_mapping;
            offset = _offset;
        }

        /// <summary>
        /// Example: raw (5,0,0), offset (1,0,0), identity mapping and scale diag(2,2,2) give
        /// 2·(4,0,0) = (8,0,0).
        /// </summary>
        public Vector calibrate(Vector raw)
        {
            return scale * axis_mapping * (raw - offset);
        }

        /// <summary>
        /// Reverses calibrate by applying the inverse of the combined 3x3 product and adding the
        /// offset back; (8,0,0) with the values above gives (4,0,0) + (1,0,0) = (5,0,0).
        /// </summary>
        public Vector inv_calibraiont(Vector raw)
        {
            return (scale * axis_mapping).Invert3x3() * raw + offset;
        }

    }

    /// <summary>
    /// Serialized by saveXML under the root element ISS, so its public members make up the saved
    /// document.
    /// </summary>
    [Serializable]
    public class CalibrationTable
    {
        /// <summary>
        /// One entry per LUID for sensors that carry an axis mapping, plus ALS sensors; each entry
        /// holds one sample per accepted file in its series.
        /// </summary>
        public List<PerModelSensorCalibration> physicalSensors { get; set; }
        /// <summary>
        /// Sensors without an axis mapping; they are only counted here and later matched to primary
        /// physical sensors in PerModelPublish.
        /// </summary>
        public List<PerModelSensorCalibration> calibratedSensors { get; set; }
        /// <summary>
        /// One entry per accepted motion log; ALS logs add none.
        /// </summary>
        public List<string> date { get; set; }

        /// <summary>
        /// Every accepted file, motion and ALS, in the order it was added.
        /// </summary>
        public List<string> Paths;
        /// <summary>
        /// One value per accepted motion log, from findDipAngle on the primary pair; 0 is appended
        /// when the pair is missing.
        /// </summary>
        public DoubleStat DipAngle;
        /// <summary>
        /// Filled only for motion logs whose type is not NewMotionFull, so it can hold fewer values
        /// than DipAngle.
        /// </summary>
        public DoubleStat GyroAccel;
        public DoubleStat GyroMag;
        /// <summary>
        /// Same as DipAngle but for the non-primary accelerometer and magnetometer.
        /// </summary>
        public DoubleStat DipAngle2;
        

        /// <summary>
        /// Parameterless constructor needed by XmlSerializer; every collection starts empty so the
        /// Add methods can append.
        /// </summary>
        public CalibrationTable()
        {
            physicalSensors = new List<PerModelSensorCalibration>();
            calibratedSensors = new List<PerModelSensorCalibration>();
            date = new List<string>();

            Paths = new List<string>();
            DipAngle = new DoubleStat();
            GyroAccel = new DoubleStat();
            GyroMag = new DoubleStat();
            DipAngle2 = new DoubleStat();
        }

        /// <summary>
        /// Logs threshold findings: each physical sensor's own limits first, then the four fusion
        /// means against Global limits. DipAngle2 reuses the DipAngle limit.
        /// </summary>
        internal void ReportIssues()
        {
            foreach (var sensor in physicalSensors)
            {
               sensor.CheckLimits();
            }
            DipAngle.CheckLimits(Global.DipAngle, "Accelerometer / Magnetometer fusion (DipAngle)");
            GyroAccel.CheckLimits(Global.GyroAccel, "Gyroscope / Accelerometer fusion");
            GyroMag.CheckLimits(Global.GyroMag, "Gyroscope / Magnetometer fusion");
            DipAngle2.CheckLimits(Global.DipAngle, "Accelerometer2 / Magnetometer2 fusion (DipAngle)");
        }

        /// <summary>
        /// Builds the performance list in a fixed order: accelerometers, hinge, gyroscopes,
        /// magnetometers, ALS. For each type, FindIndex picks the first primary and the first
        /// non-primary entry, and "_2" marks the non-primary. Missing sensors are skipped.
        /// </summary>
        internal List<AlgPerf> FindSensorPerformance()
        {
            List<AlgPerf> performance = new List<AlgPerf>();

            int accel1 = physicalSensors.FindIndex(x => x.isPrimary && x.Type == SensorType.Accelerometer);
            if (accel1 >= 0)  performance.Add(this.physicalSensors[accel1].findError(SensorType.Accelerometer.ToString(), "Heading Error", true));

            int accel2 = physicalSensors.FindIndex(x => !x.isPrimary && x.Type == SensorType.Accelerometer);
            if (accel2 >= 0) performance.Add(this.physicalSensors[accel2].findError(SensorType.Accelerometer.ToString() + "_2", "Heading Error", true));

            // Hinge error needs both accelerometers and compares the primary against the
            // secondary.
            if ((accel1 >= 0) && (accel2 >= 0))
              performance.Add(this.physicalSensors[accel1].FindHingeError(this.physicalSensors[accel2]));

            int  gyro1= physicalSensors.FindIndex(x => x.isPrimary && x.Type == SensorType.Gyroscope);
            if (gyro1 >= 0 )  performance.Add(this.physicalSensors[gyro1].findGyroError(SensorType.Gyroscope.ToString(), "Error after 360deg rotation"));

            int gyro2 = physicalSensors.FindIndex(x => !x.isPrimary && x.Type == SensorType.Gyroscope);
            if ( gyro2 >=0) performance.Add(this.physicalSensors[gyro2].findGyroError(SensorType.Gyroscope.ToString() + "_2", "Error after 360deg rotation"));

            int mag1 = physicalSensors.FindIndex(x => x.isPrimary && x.Type == SensorType.Magnetometer);
            if (mag1 >= 0) performance.Add(this.physicalSensors[mag1].findError(SensorType.Magnetometer.ToString(), "Heading Error", false));

            int mag2 = physicalSensors.FindIndex(x => !x.isPrimary && x.Type == SensorType.Magnetometer);
            if (mag2 >= 0) performance.Add(this.physicalSensors[mag2].findError(SensorType.Magnetometer.ToString() +"_2", "Heading Error", false));

            int als1 = physicalSensors.FindIndex(x => x.isPrimary && x.Type == SensorType.AmbientLightSensor);
            if (als1 >= 0)
            {
                // The ALS scaling factor is kept in the x component of its vectors (see the ALS
                // Add), so only mean.x is passed.
                AlgPerf alsPerformance = this.physicalSensors[als1].FindALSError(SensorType.AmbientLightSensor.ToString(), "ALS Error", physicalSensors[als1].scaling_factor.mean.x);
                performance.Add(alsPerformance);
                // Example with Global.ALSStd = 0.05: a standard deviation of 0.07 logs a warning,
                // 0.12 (over twice the limit) logs an error, and 0.05 logs nothing.
                if (alsPerformance.Stdv > Global.ALSStd)
                    Logger.Instance.OnLogAdd(new AddLogEventArguments((alsPerformance.Stdv > 2d * Global.ALSStd) ? LogType.Error : LogType.Warning, 
                        " in sensor " + SensorType.AmbientLightSensor + " parameter scaling factor standard deviation of " + alsPerformance.Stdv + " exceeds Intel recommended threshold of " + Global.ALSStd));
            }

            int als2 = physicalSensors.FindIndex(x => !x.isPrimary && x.Type == SensorType.AmbientLightSensor);
            if (als2 >= 0)
            {
                AlgPerf alsPerformance = this.physicalSensors[als2].FindALSError(SensorType.AmbientLightSensor.ToString() + "_2", "ALS Error", physicalSensors[als2].scaling_factor.mean.x);
                performance.Add(alsPerformance);
                if (alsPerformance.Stdv > Global.ALSStd)
                    Logger.Instance.OnLogAdd(new AddLogEventArguments((alsPerformance.Stdv > 2d * Global.ALSStd) ? LogType.Error : LogType.Warning,
                        " in sensor " + SensorType.AmbientLightSensor + "_2 parameter scaling factor standard deviation of " + alsPerformance.Stdv + " exceeds Intel recommended threshold of " + Global.ALSStd));
            }
            // The find methods can return null; dropping those lets callers read every entry
            // without checks.
            performance.RemoveAll(item => item == null);//remove null cases
            return performance;
        }

        /// <summary>
        /// Adds one motion calibration log. Both rejection checks return before anything is
        /// recorded, so a rejected file leaves the table untouched. After that, the date and path
        /// are added first. An exception in one physical sensor skips only that sensor; the fusion
        /// values are still appended for the file.
        /// </summary>
        internal void Add(Log xmldata, string fileName)
        {
            // Falls back to the other sensor list when the sensors list is empty, so either XML
            // shape is accepted.
            if (xmldata.sensors.Count == 0)
            {
                xmldata.sensors = xmldata.sensor;
            }
            // The first accepted file sets the expected sensor count; ALS sensors come from other
            // files and are not counted. Any later file with a different total of physical and
            // calibrated sensors is dropped whole, before anything from it is recorded.
            int knownSensors = this.physicalSensors.Count(x => x.Type != SensorType.AmbientLightSensor) + this.calibratedSensors.Count;
            if (knownSensors > 0 && knownSensors != xmldata.sensors.Count)
            {
                Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Warning, "Number of sensors in the calibration log xml file " + fileName + " is different than other provided files"));
                return;
            }
            // Only sensors with an axis mapping are checked; one failed sensor rejects the whole
            // file, and the Success flag of calibrated sensors is not checked.
            foreach(Sensor sensor in xmldata.sensors.Where(x => x.AxisMapping != null))
            {
                if (!sensor.Success)
                {
                    Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Warning, "Excluding a calibration log xml file from being processed: Failed calibration for " 
                        + sensor.Type + " in " + fileName));
                    return;
                }
            }

            // Outlier messages name files by each sensor's own paths, which ALS files do not
            // share with motion files; Paths holds every accepted file.
            this.date.Add(xmldata.date);
            this.Paths.Add(fileName);

            foreach (var sensor in xmldata.sensors.Where(x => x.AxisMapping == null))
            {
                // Entries are matched by LUID; the first file that shows a LUID creates its entry
                // with that file's unit and primary flag.
                int current = this.calibratedSensors.FindIndex(x => x.luid.CompareTo(sensor.LUID) == 0);
                if (current == -1)
                {
                    current = this.calibratedSensors.Count;
                    this.calibratedSensors.Add(new PerModelSensorCalibration(sensor.Type, sensor.LUID, sensor.SamplingUnit , sensor.IsPrimary));
                    Logger.Instance.OnLogAdd(new AddLogEventArguments("Adding calibrated sensor type: " + sensor.Type + ", LUID is:" + sensor.LUID));
                }
                // total_points counts files in which this sensor appeared.
                this.calibratedSensors[current].total_points++;
            }
            foreach (var sensor in xmldata.sensors.Where(x => x.AxisMapping != null))
            {
                try
                {
                    int current = this.physicalSensors.FindIndex(x => x.luid.CompareTo(sensor.LUID) == 0);
                    if (current == -1)
                    {
                        current = this.physicalSensors.Count;
                        this.physicalSensors.Add(new PerModelSensorCalibration(sensor.Type, sensor.LUID, sensor.SamplingUnit , sensor.IsPrimary));
                        Logger.Instance.OnLogAdd(new AddLogEventArguments("Adding physical sensor type: " + sensor.Type + ", LUID is:" + sensor.LUID));
                    }

                    // Offset and noise are converted axis by axis from the file's unit to the unit
                    // the entry was created with, so each series stays in one unit across files.
                    Vector offset = new Vector(sensor.Offset);
                    Vector noise = new Vector(sensor.WhiteNoise);
                    if (this.physicalSensors[current].unit != sensor.SamplingUnit)
                    {
                        for (int i = 0; i < offset.Length;i++)
                        {
                            offset[i] = UnitConverter.Convert<double>(offset[i], sensor.SamplingUnit, this.physicalSensors[current].unit);
                            noise[i] = UnitConverter.Convert<double>(noise[i], sensor.SamplingUnit, this.physicalSensors[current].unit);
                        }
                    }
                    else
                    {
                        offset = new Vector(sensor.Offset);
                    }
                    // The series are appended in one pass, so position i in each series and in
                    // this sensor's paths refers to the same file.
                    this.physicalSensors[current].total_points++;
                    this.physicalSensors[current].paths.Add(fileName);
                    this.physicalSensors[current].offset.data.Add(offset);
                    this.physicalSensors[current].axis_mapping.data.Add(sensor.AxisMapping);
                    this.physicalSensors[current].Noise.data.Add(noise);
                    this.physicalSensors[current].raw_Cal_data.data.Add(sensor.CalibratedAverages);
                    this.physicalSensors[current].raw_data.data.Add(sensor.Averages);
                    this.physicalSensors[current].error.data.Add(sensor.findError());
                    this.physicalSensors[current].add_norm(sensor.CalibratedAverages);
                    this.physicalSensors[current].decomposeMatrix(sensor.Scale);

                    // Counts files processed for this sensor without an exception.
                    this.physicalSensors[current].success++;
                }
                catch(Exception ex)
                {
                    Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Warning, "Excluding a sensor from current calibration log xml file: Unexpected error for " + sensor.Type + " in " + fileName + " Exception: " + ex.Message));
                }
            }

            // Uses only the newest entry of each series, so the value describes the file just
            // added.
            double dipAngle = findDipAngle(this.physicalSensors, true);
            this.DipAngle.data.Add(dipAngle);

            double DipAngle2 = findDipAngle(this.physicalSensors, false);
            this.DipAngle2.data.Add(DipAngle2);

            // Gyroscope fusion is skipped for NewMotionFull logs.
            if (xmldata.type != CalibrationType.NewMotionFull.ToString() )
            {
                dipAngle = findGyroDiff(this.physicalSensors, SensorType.Accelerometer);
                this.GyroAccel.data.Add(dipAngle);

                dipAngle = findGyroDiff(this.physicalSensors, SensorType.Magnetometer);
                this.GyroMag.data.Add(dipAngle);
            }
        }

        /// <summary>
        /// Adds one ALS log. It has no sensor-count check, and the path is recorded before any
        /// sensor is read. A failed sensor still raises total_points but adds no scaling factor or
        /// path, so its paths and scaling_factor stay aligned with each other. The scaling factor
        /// is stored in x of a 3-vector with y and z at zero.
        /// </summary>
        internal void Add(ALSLog alsXmlData, string fileName)
        {
            this.Paths.Add(fileName);
            foreach (var sensor in alsXmlData.sensors)
            {
                try
                {
                    int current = this.physicalSensors.FindIndex(x => x.luid.CompareTo(sensor.LUID) == 0);
                    if (current == -1)
                    {
                        current = this.physicalSensors.Count;
                        this.physicalSensors.Add(new PerModelSensorCalibration(sensor.Type, sensor.LUID, sensor.SamplingUnit,sensor.IsPrimary));
                        Logger.Instance.OnLogAdd(new AddLogEventArguments("Adding ALS sensor type: " + sensor.Type + ", LUID is:" + sensor.LUID));
                    }

                    if (!sensor.Success)
                    {
                        Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Warning,"Excluding a calibration log xml file from being processed: Failed calibration for " 
                            + sensor.Type + " in " + fileName));
                        this.physicalSensors[current].total_points++;
                        continue;
                    }

                    Vector offset = Vector.Zeros(3);
                    this.physicalSensors[current].total_points++;
                    Vector v = Vector.Zeros(3);
                    v.x = sensor.averageMultiplier.val;
                    this.physicalSensors[current].scaling_factor.data.Add(v);
                    this.physicalSensors[current].paths.Add(fileName);

                    // The device is built from the count before it is added, so a sensor's devices
                    // receive 0, 1, 2 and so on in file order.
                    Devices device = new Devices(this.physicalSensors[current].devices.Count);
                    this.physicalSensors[current].devices.Add(device);
                    // One Multipliers entry per measured point, pairing its expected and measured
                    // averages.
                    for (int i = 0; i < sensor.multiplier.Count; i++)
                    {
                        this.physicalSensors[current].devices[this.physicalSensors[current].devices.Count - 1].multipliers.Add(
                            new Multipliers(sensor.multiplier[i].expectedAverage, sensor.multiplier[i].measuredAverage));
                    }
                    this.physicalSensors[current].error.data.Add(sensor.findError());
                    if (sensor.Success)
                    {
                        this.physicalSensors[current].success++; 
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Warning, "Excluding a sensor from current calibration log xml file: Unexpected error for " + sensor.Type + " in " + fileName + " Exception: " + ex.Message));
                }
            }
            findALSDiff(this.physicalSensors, SensorType.AmbientLightSensor);
        }

        /// <summary>
        /// Uses the newest file: the last primary sensor of the given type (named accel even when
        /// it is the magnetometer) and the last gyroscope of either kind. Row i of the gyroscope
        /// rates, multiplied by the constant, becomes a rotation applied to row i of the other
        /// sensor. The angle to its row i+1 is measured, and the mean angle is divided by the same
        /// constant. The method returns 0 when either sensor is missing.
        /// </summary>
        private double findGyroDiff(List<PerModelSensorCalibration> sensors, SensorType type)
        {
            int accel = -1;
            int gyro = -1;
            for (int i = 0; i < sensors.Count; i++)
            {
                if (sensors[i].Type == type && sensors[i].isPrimary)
                {
                    accel = i;
                }

                if (sensors[i].Type == SensorType.Gyroscope )
                {
                    gyro = i;
                }
            }

            if (accel == -1 || gyro == -1)
            {
                return 0;
            }

            // The row count comes from the gyroscope's first file, and length from its file count,
            // which is then used to index the other sensor's series. Both sensors must hold the
            // same number of files, and the other sensor's matrix needs one more row than the
            // gyroscope's. For example, 4 gyroscope rows compare 4 pairs of rows 0 to 4.
            double[] diff = new double[sensors[gyro].raw_Cal_data.data[0].Rows];
            int length = sensors[gyro].raw_data.data.Count - 1;

            Vector v = new Vector(sensors[accel].raw_Cal_data.data[length].getRow(0));
            for (int i = 0; i < diff.Length; i++)
            {
                var w = new Vector(sensors[gyro].raw_Cal_data.data[length].getRowValues(i));
                var nv = new Vector(sensors[accel].raw_Cal_data.data[length].getRowValues(i + 1)); 

                var m = (w * 0.017453292519943295).rotation_matrix_from_axis();
                diff[i] = nv.VectorAngle(v * m);
                // The reference moves to the measured row, so each step judges a single rotation
                // rather than accumulated drift.
                v = nv.copyVector();
            }
            return Statistics.Mean(diff) / 0.017453292519943295;
        }

        /// <summary>
        /// Pairs the last primary (or the last non-primary) accelerometer and magnetometer. For
        /// each row of the newest file, it takes the angle between the two vectors and returns the
        /// standard deviation of those angles divided by the constant. Equal angles in every
        /// orientation give 0, so the result measures how much the angle varies. The method returns
        /// 0 when either sensor is missing.
        /// </summary>
        private double findDipAngle(List<PerModelSensorCalibration> sensors, bool forPrimary)
        {
            int accel = -1;
            int mag = -1;
            if (forPrimary )
            {
                for (int i = 0; i < sensors.Count; i++)
                {
                    if (sensors[i].Type == SensorType.Accelerometer && sensors[i].isPrimary)
                    {
                        accel = i;
                    }

                    if (sensors[i].Type == SensorType.Magnetometer && sensors[i].isPrimary)
                    {
                        mag = i;
                    }
                }
            }
            else
            {
                for (int i = 0; i < sensors.Count; i++)
                {
                    if (sensors[i].Type == SensorType.Accelerometer && !sensors[i].isPrimary)
                    {
                        accel = i;
                    }

                    if (sensors[i].Type == SensorType.Magnetometer && !sensors[i].isPrimary)
                    {
                        mag = i;
                    }
                }
            }

            if (accel == -1 || mag == -1)
            {
                return 0;
            }

            // The row count comes from the accelerometer's first file and is applied to both
            // sensors' newest matrices.
            double[] diff = new double[sensors[accel].raw_Cal_data.data[0].Rows];
            int length = sensors[mag].raw_data.data.Count - 1;

            for (int i = 0; i < diff.Length; i++)
            {
                var m = new Vector(sensors[mag].raw_Cal_data.data[length].getRowValues(i));
                var nv = new Vector(sensors[accel].raw_Cal_data.data[length].getRowValues(i));
                diff[i] = m.VectorAngle(nv);
            }
            return Statistics.StdDev(diff) / 0.017453292519943295;
        }

        /// <summary>
        /// Averages the x components (the ALS scaling factors) of the selected ALS entry; returns 0
        /// when no primary sensor of the given type exists.
        /// </summary>
        private double findALSDiff(List<PerModelSensorCalibration> sensors, SensorType type)
        {
            int accel = -1;
            int als = 1;
            for (int i = 0; i < sensors.Count; i++)
            {
                if (sensors[i].Type == type && sensors[i].isPrimary)
                {
                    accel = i;
                }

                if (sensors[i].Type == SensorType.AmbientLightSensor)
                {
                    als = i;
                }
            }

            if (accel == -1 || als == -1)
            {
                return 0;
            }

            double[] diff = new double[sensors[als].scaling_factor.data.Count];

            for (int i = 0; i < diff.Length; i++)
            {
                diff[i] = sensors[als].scaling_factor.data[i].x;
            }
            return Statistics.Mean(diff);
        }
        
        /// <summary>
        /// Two passes. The first computes statistics per sensor, flags outliers in each series and
        /// logs them, checks the axis mapping for non-ALS sensors, and gathers every flagged index.
        /// The second removes the union of those indexes from every series of every sensor, from
        /// the devices and from the fusion stats, then recomputes. For example, offset outlier {4}
        /// on one sensor and scale outliers {4,7} on another remove files 4 and 7 from all sensors.
        /// The method returns false if any axis-mapping check fails.
        /// </summary>
        public Boolean FindPerModel(double removeSigma)
        {
            Boolean axisMapping = true;
            List<int> indexes = new List<int>();

            foreach (var sensor in physicalSensors)
            {
                //Check for minimum amount of points
                if (sensor.total_points < 20)
                {
                    Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Warning, "Not enough data points (calibration log cases) recieved for" + sensor.Type + 
                        " (LUID: " + sensor.luid + ") to create reliable per - model calibration file. At least " + 20 + " points are required, however there are now " +
                         sensor.total_points + " points. (Optional) Please provide " + (20 - sensor.total_points) + " more valid calibration log xml files by running " +
                         "full calibration on other extra devices to achieve better result."));
                }

                sensor.offset.calcStat();
                sensor.offset.FindOutliers(removeSigma);
                sensor.offset.PublishOutliers("offset", sensor.Type, sensor.paths);

                sensor.scale.calcStat();
                sensor.scale.FindOutliers(removeSigma);
                sensor.scale.PublishOutliers("scale", sensor.Type, sensor.paths);

                sensor.Noise.calcStat();
                sensor.Noise.FindOutliers(removeSigma);
                sensor.Noise.PublishOutliers("noise", sensor.Type, sensor.paths);

                // rotation gets statistics only; it serves as the reference for the
                // single_rotation outlier test below.
                sensor.rotation.calcStat();

                sensor.scaling_factor.calcStat();
                sensor.scaling_factor.FindOutliers(removeSigma);
                sensor.scaling_factor.PublishOutliers("als", sensor.Type, sensor.paths);

                sensor.single_rotation.calcStat();
                sensor.single_rotation.FindOutliers(sensor.rotation, removeSigma);
                sensor.single_rotation.PublishOutliers("rotation", sensor.Type, sensor.paths);

                if (sensor.Type != SensorType.AmbientLightSensor)
                {
                    axisMapping &= sensor.axis_mapping.check(sensor.paths, sensor.Type, sensor.luid);
                }


                indexes.AddRange(sensor.offset.outlierIndexes);
                indexes.AddRange(sensor.scale.outlierIndexes);
                indexes.AddRange(sensor.Noise.outlierIndexes);
                indexes.AddRange(sensor.scaling_factor.outlierIndexes);
                indexes.AddRange(sensor.single_rotation.outlierIndexes);
                indexes.AddRange(sensor.axis_mapping.outlierIndexes);
            }
            // The set merges duplicates, so an index flagged by several series is removed once.
            var outliers = new HashSet<int>(indexes);

            foreach (var sensor in physicalSensors)
            {
                sensor.offset.RemoveAllOutliers(outliers);
                sensor.scale.RemoveAllOutliers(outliers);
                sensor.Noise.RemoveAllOutliers(outliers);
                sensor.rotation.RemoveAllOutliers(outliers);
                sensor.scaling_factor.RemoveAllOutliers(outliers);
                sensor.single_rotation.RemoveAllOutliers(outliers);
                sensor.axis_mapping.RemoveAllOutliers(outliers);
                sensor.rawScaling.RemoveAllOutliers(outliers);
                sensor.norm.RemoveAllOutliers(outliers);
                sensor.norm_std.RemoveAllOutliers(outliers);
                sensor.raw_data.RemoveAllOutliers(outliers);
                sensor.raw_Cal_data.RemoveAllOutliers(outliers);
                // Descending order keeps earlier removals from shifting later indexes; indexes
                // beyond the list are skipped. For example, {2,5} on six devices removes 5 and
                // then 2.
                foreach (int index in outliers.OrderByDescending(x => x))
                {
                    if (index < sensor.devices.Count)
                    {
                        sensor.devices.RemoveAt(index);
                    }
                }
                sensor.success -= outliers.Count;

                sensor.offset.calcStat();
                sensor.scale.calcStat();
                sensor.Noise.calcStat();
                sensor.rotation.calcStat();
                sensor.scaling_factor.calcStat();
                sensor.single_rotation.calcStat();
            }

            // The fusion lists are indexed by motion-file order, so the same indexes are removed
            // there.
            foreach (int index in outliers.OrderByDescending(x => x))
            {
                if (this.DipAngle.data.Count > index)
                    this.DipAngle.data.RemoveAt(index);
                if (this.GyroAccel.data.Count > index)
                    this.GyroAccel.data.RemoveAt(index);
                if (this.GyroMag.data.Count > index)
                    this.GyroMag.data.RemoveAt(index);
                if (this.DipAngle2.data.Count > index)
                    this.DipAngle2.data.RemoveAt(index);
            }
            if (outliers.Count != 0)
            {
                DipAngle.calcStat();
                GyroAccel.calcStat();
                GyroMag.calcStat();
                DipAngle2.calcStat();
            }
            return axisMapping;
        }

        /// <summary>
        /// Only fusion stats whose percentiles exist, meaning calcStat ran on non-empty data, are
        /// reported, in a fixed order.
        /// </summary>
        public List<Data> FindDataToReport()
        {
            List<Data> sensors = new List<Data>();

            if (this.GyroAccel.precentile_stat != null)
            {
                sensors.Add(addSensor(this.GyroAccel, " gyro accel"));
            }
            if (this.GyroMag.precentile_stat != null)
            {
                sensors.Add(addSensor(this.GyroMag, " gyro mag"));
            }
            if (this.DipAngle.precentile_stat != null)
            {
                sensors.Add(addSensor(this.DipAngle, " dip angle"));
            }
            if (this.DipAngle2.precentile_stat != null)
            {
                sensors.Add(addSensor(this.DipAngle2, " dip angle 2"));
            }

            return sensors;
        }

        /// <summary>
        /// Wraps one fusion statistic as a Data row in degrees under the given label; the other
        /// arguments are the same for all four rows.
        /// </summary>
        private Data addSensor(DoubleStat data, string test)
        {
            Data sensor = new Data();
            return new Data(
                test,
                -1,
                -1,
                "Rotation",
                UnitsEnum.degree,
                null,
                data);
        }

        /// <summary>
        /// Three passes over physicalSensors. Non-ALS sensors get mean offset, findRotation(1)
        /// scale and final axis mapping, stored both as final_calibration and as an XmlSensor. Each
        /// primary non-ALS sensor that matches a calibrated sensor adds an entry carrying its mean
        /// noise. Each ALS sensor adds an integer scaling pair.
        /// </summary>
        public StaticCalibration PerModelPublish()
        {
            XmlSensor template = null;
            StaticCalibration local = new StaticCalibration();
            foreach (var sensor in physicalSensors.Where(x => x.Type != SensorType.AmbientLightSensor))
            {

                Vector offset = sensor.offset.mean;
                Matrix scale = sensor.findRotation(1);
                Matrix map = sensor.axis_mapping.final;

                sensor.final_calibration = new Calibration(scale, map, offset);
                template = new XmlSensor(sensor.luid, offset, scale, map, sensor.scaling_factor.mean, sensor.unit);
                local.Add(template);
            }
            foreach (var sensor in physicalSensors.Where(x => x.Type != SensorType.AmbientLightSensor))
            {
                if (sensor.isPrimary)
                {
                    // Parses the first four LUID characters as hex; for example, "0A1B…" gives
                    // 0x0A1B = 2587. A non-hex prefix throws FormatException, and a LUID shorter
                    // than four characters throws ArgumentOutOfRangeException.
                    int physicalType = Convert.ToInt32(sensor.luid.Substring(0, 2) + sensor.luid.Substring(2, 2), 16);
                    // Only the first calibrated sensor with the same prefix is used.
                    var tempCal = calibratedSensors.Where(x => Convert.ToInt32(x.luid.Substring(0, 2) + x.luid.Substring(2, 2), 16) == physicalType).FirstOrDefault();
                    if (tempCal != null)
                    {
                        // Averages the three axis means of the noise, converts the result, and
                        // truncates toward zero, so 12.9 becomes 12.
                        double offset = sensor.Noise.mean.Average();
                        offset = (int)UnitConverter.Convert<double>(offset, sensor.unit, XmlSensor.getOffsetDestinationUnit(sensor.luid));
                        template = new XmlSensor(tempCal.luid, offset);
                        local.Add(template);
                    }
                }
            }

            foreach (var sensor in physicalSensors.Where(x => x.Type == SensorType.AmbientLightSensor))
            {
                // Example: a mean scaling factor of 1.234 gives k1 = 123 against k2 = 100.
                int k1 = (int)Math.Round(sensor.scaling_factor.mean.x * 100);
                int k2 = (int)Math.Round(100d);
                template = new XmlSensor(sensor.luid, k2, k1);
                local.Add(template);
            }

            return local;
        }

        internal Report getReport(List<Data> reportSensors, List<AlgPerf> reportPerformance)
        {
            return new Report(this, reportSensors, reportPerformance);
        }

        /// <summary>
        /// Writes the serialized table to path, replacing any existing file.
        /// </summary>
        public void saveXML(string path)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(CalibrationTable), new XmlRootAttribute("ISS"));
            using (System.IO.StreamWriter file = new System.IO.StreamWriter(path))
            {
                serializer.Serialize(file, this);
            }
        }
    }

    /// <summary>
    /// One scalar series with its mean, standard deviation, percentiles and flagged indexes.
    /// calcStat fills the statistics, FindOutliers fills outlierIndexes, and RemoveAllOutliers
    /// drops positions from data.
    /// </summary>
    public class DoubleStat
    {
        /// <summary>
        /// Percentile levels; precentile_stat holds one value per level in this order.
        /// </summary>
        double[] PRECENTILE_VALUES = { 1, 10, 25, 50, 75, 90, 99 };
        public List<double> data;
        public double mean;
        public double std;
        public Vector precentile_stat;
        public List<int> outlierIndexes;

        public DoubleStat()
        {
            data = new List<double>();
            this.outlierIndexes = new List<int>();
        }

        /// <summary>
        /// Stores the norm() of each vector as the series.
        /// </summary>
        public DoubleStat(Vector[] raw_data)
        {
            data = new List<double>();
            this.outlierIndexes = new List<int>();
            for (int i = 0; i < raw_data.Length; i++)
            {
                data.Add(raw_data[i].norm());
            }
        }

        /// <summary>
        /// Mean and std are reset to zero first. Empty data leaves them at zero and keeps any
        /// earlier precentile_stat.
        /// </summary>
        public void calcStat()
        {
            mean = 0;
            std = 0;
            if (data.Count() == 0)
                return;
            var stat = new Statistics(data.ToArray());
            mean = stat.Mean();
            std = stat.StdDev();
            this.precentile_stat = new Vector(Statistics.percentile(data.ToArray(), PRECENTILE_VALUES));
        }

        /// <summary>
        /// Converts the statistics and every stored value, so a later calcStat gives results in the
        /// new unit.
        /// </summary>
        internal void convert(UnitsEnum convertFrom, UnitsEnum convertTo)
        {
            this.mean = UnitConverter.Convert<double>(this.mean, convertFrom, convertTo);
            this.std = UnitConverter.Convert<double>(this.std, convertFrom, convertTo);
            if (this.precentile_stat != null)
            { 
                this.precentile_stat = VectorStat.convert(this.precentile_stat, convertFrom, convertTo);
            }
            this.data = UnitConverter.Convert<double>(data, convertFrom, convertTo).ToList();
        }

        /// <summary>
        /// Logs nothing below the limit, a warning from the limit up to twice it, and an error
        /// above twice. With limit 2: 1.9 logs nothing, 4 logs a warning, and 4.5 logs an error.
        /// </summary>
        internal void CheckLimits(double limit, String param)
        {
            if (this.mean < limit)
            {
                return;
            }

            var message = param + " value of " + this.mean + " was found exceeding the Intel recommended threshold of " + limit;
            Logger.Instance.OnLogAdd(new AddLogEventArguments( (this.mean > limit * 2d) ? LogType.Error : LogType.Warning , message));
        }

        /// <summary>
        /// Descending order keeps positions valid while removing; indexes past the end are ignored,
        /// and outlierIndexes is left unchanged.
        /// </summary>
        public void RemoveAllOutliers( HashSet<int> outliers)
        {
            if (outliers.Count == 0)
            { 
                return;
            }
            foreach (int index in outliers.OrderByDescending(x => x))
            {
                if (this.data.Count > index)
                {
                    this.data.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Measures each rotation sample's distance from the rotation mean and flags those whose
        /// z-score exceeds dmax; the test is one-sided, so only far samples count. The loop runs
        /// over this.data.Count and reads rotation.data, so rotation must hold at least that many
        /// samples. If every distance is equal, 0/0 is NaN, which never compares greater, so
        /// nothing is flagged.
        /// </summary>
        public void FindOutliers(VectorStat rotation, double dmax)
        {
            List<double> temp = new List<double>();
            for (int i = 0; i < this.data.Count; i++)
            {
                temp.Add((rotation.data[i] - rotation.mean).norm());
            }
            var stat = new Statistics(temp.ToArray());
           var indexes = Enumerable.Range(0, temp.Count).Where(i => (temp[i] - stat.Mean()) / stat.StdDev() > dmax).ToList(); 

            this.outlierIndexes = indexes;
        }

        /// <summary>
        /// One outlier logs a warning and several log an error; each is named by paths[index], so
        /// paths must align with the series.
        /// </summary>
        internal void PublishOutliers(string parameter, SensorType sensorType, List<string> paths)
        {
            if (this.outlierIndexes.Count == 0)
            {
                return;
            }

            string v = sensorType + " " + parameter;

            if (this.outlierIndexes.Count > 1)
            {
                v += " outliers are ";
            }
            else
            {
                v += " outlier is ";
            }

            foreach (int index in this.outlierIndexes)
            {
                v += "\n" + paths[index];
            }
            Logger.Instance.OnLogAdd(new AddLogEventArguments((this.outlierIndexes.Count > 1) ? LogType.Error : LogType.Warning, v));
        }

        /// <summary>
        /// Runs the same one-sided test and logs any hits, then removes the flagged samples only
        /// from the rotation mean; data and outlierIndexes stay unchanged.
        /// </summary>
        internal void FindPublishOutliers(SensorType type, List<string> paths, VectorStat rotation, double limit)
        {
            List<double> temp = new List<double>();
            for (int i = 0; i < this.data.Count; i++)
            {
                temp.Add((rotation.data[i] - rotation.mean).norm());
            }
            var stat = new Statistics(temp.ToArray());
            var indexes = Enumerable.Range(0, temp.Count).Where(i => (temp[i] - stat.Mean()) / stat.StdDev() > limit).ToList();

            if (indexes.Count == 0)
            {
                return;
            }

            string v = type + " rotation outlier is ";
            foreach (int index in indexes)
            {
                v += "\n" + paths[index];
            }
            Logger.Instance.OnLogAdd(new AddLogEventArguments((indexes.Count > 1) ? LogType.Error : LogType.Warning, v));
            RemoveOutliersFromMean(indexes, rotation);
        }

        /// <summary>
        /// Takes the flagged samples out of the mean by reversing the average. With 4 samples of
        /// mean (2,0,0), the sum is (8,0,0); dropping one sample of (5,0,0) leaves (3,0,0)/3 =
        /// (1,0,0).
        /// </summary>
        private void RemoveOutliersFromMean(List<int> indexes, VectorStat sensorVar)
        {
            Vector removeMean = Vector.Zeros(3);
            foreach (int index in indexes)
            {
                removeMean = removeMean + sensorVar.data[index];
            }

            sensorVar.mean = (sensorVar.mean * sensorVar.data.Count - removeMean) / (sensorVar.data.Count - indexes.Count);
        }
    }
}
