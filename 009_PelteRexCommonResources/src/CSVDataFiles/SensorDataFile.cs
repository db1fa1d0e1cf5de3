using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PelteRex.CommonResources.CSVDataFiles
{
    /// <summary>
    /// Class for handling DCS parseable csv files
    /// </summary>
    public class SensorDataFile : IDisposable
    {
        /// <summary>
        /// Standard timestamp format
        /// </summary>
        /// <remarks>Example: 17-Sep-14 17:03:58.800</remarks>
        private const string TIMESTAMP_FORMAT = "dd-MMM-yy HH:mm:ss.fff";

        /// <summary>
        /// Standard timestamp format. Already decorated for additional values
        /// </summary>
        private const string TIMESTAMP_FORMAT_DECORATED = "{0:" + TIMESTAMP_FORMAT + "}";

        /// <summary>
        /// The timestamp sensor type name
        /// </summary>
        private const string TIMESTAMP_SENSOR_TYPE = "TimeStamp";


        /// <summary>
        /// The possible read formatelemts to read
        /// </summary>
        // the below formats have different time fraction
        private static readonly string[] _possibleReadFormat = new string[] {"dd-MMM-yy HH:mm:ss.ffffff",
            "dd-MMMM-yyyy HH-mm-ss.ffffff",
            "dd-MMM-yy HH:mm:ss.fff"}; //microsecond supported now



        /// <summary>
        /// The CSV file
        /// </summary>
        private ICSVFile _csvFile;

        /// <summary>
        /// The headers
        /// </summary>
        private List<SensorFileHeader> _headers;

        /// <summary>
        /// locally kept defined headers
        /// </summary>
        private SensorHeader[] _definedHeaders;


        /// <summary>
        /// Has been object disposed
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Occurs when new data has been read from file.
        /// </summary>
        private event EventHandler<SensorRecordTransmittedEventArgs> _sensorRecordTransmitted;

        /// <summary>
        /// Occurs when new data has been read from file.
        /// </summary>
        public event EventHandler<SensorRecordTransmittedEventArgs> SensorRecordTransmitted
        {
            add
            {
                _sensorRecordTransmitted += value;
                if (_csvFile != null)
                {
                    // The file's NewCsvFileData event gets one handler whatever the number of
                    // subscribers, so every new row is converted and raised once to each of them.
                    _csvFile.NewCsvFileData -= CsvFileOnNewCsvFileData;
                    _csvFile.NewCsvFileData += CsvFileOnNewCsvFileData;
                }
            }
            remove
            {
                _sensorRecordTransmitted -= value;
                if (_csvFile != null && _sensorRecordTransmitted == null)
                {
                    // The handler is removed from the file when the last subscriber leaves.
                    _csvFile.NewCsvFileData -= CsvFileOnNewCsvFileData;
                }
            }
        }

        /// <summary>
        /// Handles CSV file data
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="csvColumnsEventArgs">The <see cref="CsvDataEventArgs" /> instance containing the event data.</param>
        private void CsvFileOnNewCsvFileData(object sender, CsvDataEventArgs csvColumnsEventArgs)
        {
            // Only sensor names taken from SensorAxis headers are collected, and each one is added
            // once. The comparison is case-sensitive, so names that differ only in letter case are
            // handled as separate sensors.
            var sensorNames = new List<string>();

            IHeaderParser parser = new HeaderParser();
            foreach (var header in csvColumnsEventArgs.Data.Keys)
            {
                var sensorHeader = parser.ParseHeader(header);

                if (sensorHeader.TypeOfHeader == SensorFileHeader.HeaderType.SensorAxis && !sensorNames.Contains(sensorHeader.TypeOfSensor))
                {
                    sensorNames.Add(sensorHeader.TypeOfSensor);
                }
            }

            // A new row that has no sensor axis column, for example one holding only timestamps,
            // raises no event.
            if (sensorNames.Count == 0)
            {
                return;
            }

            // Each incoming cell is wrapped as a column with exactly one value. That lets the
            // reader logic run with numberOfLines set to 1 and read row index 0 of every column.
            var csvData = new List<CSVFile.CSVColumn>();
            foreach (var column in csvColumnsEventArgs.Data)
            {
                var csvColumn = new CSVFile.CSVColumn(column.Key);
                csvColumn.ChangeableData.Add(column.Value);
                csvData.Add(csvColumn);
            }

            foreach (var item in sensorNames)
            {
                SensorType res;
                // First the name is matched against enum descriptions, then against enum member
                // names ignoring case. A name that matches neither is treated as Custom.
                if (!EnumerationTools.TryParseByDescriptionOrDefault(item, out res)
                    && !Enum.TryParse(item, true, out res))
                {
                    res = SensorType.Custom;
                }
                
                string log;
                // The headers are matched against _headers, which come from the file header read
                // at the last UpdateHeaders call, and not from the keys of the incoming row. Only
                // columns whose text matches one of those headers are turned into values.
                var results = ConvertToSensorRecords(1, csvData, item, out log, res);

                // The event is raised only when exactly one record comes back. A row that yields
                // no fields for this sensor yields no record and is skipped.
                if (results.Count == 1)
                {
                    OnSensorRecordTransmitted(results[0], results[0].Sensor.SensorID);
                }
            }
        }

        /// <summary>
        /// Called when [sensor record transmitted].
        /// </summary>
        /// <param name="sensorRecord">The sensor record.</param>
        /// <param name="id">The id.</param>
        protected void OnSensorRecordTransmitted(SensorRecord sensorRecord, uint id)
        {
            if (_sensorRecordTransmitted != null)
            {
                _sensorRecordTransmitted(this, new SensorRecordTransmittedEventArgs(sensorRecord, id));
            }
        }

        /// <summary>
        /// Gets the sensor names.
        /// </summary>
        /// <value>
        /// The sensors.
        /// </value>
        public IEnumerable<string> Sensors
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public string FileName
        {
            get;
            private set;
        }


        /// <summary>
        /// Gets or sets the timestamp format.
        /// </summary>
        /// <value>
        /// The timestamp format.
        /// </value>
        public string TimestampFormat
        {
            get;
            set;
        }

        /// <summary>
        /// Has file timestamps
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is timestamp availiable; otherwise, <c>false</c>.
        /// </value>
        public bool IsTimestampAvaliable
        {
            get
            {
                // This is true when any timestamp header has the axis "Timestamp", compared
                // without case. That is the same header GetTimeStampHeaders uses as the relative
                // time column.
                return _headers.Where(h => h.TypeOfHeader == SensorFileHeader.HeaderType.Timestamp).Any(h => "Timestamp".Equals(h.Axis, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Gets the defined headers.
        /// </summary>
        /// <value>
        /// The defined headers.
        /// </value>
        private IEnumerable<SensorHeader> DefinedHeaders
        {
            get
            {
                // The defined headers are loaded once and kept. If loading throws, an empty array
                // is kept for the life of this object and no retry is made, so every lookup then
                // falls back to matching on the sensor name alone.
                if (_definedHeaders == null)
                {
                    try
                    {
                        _definedHeaders = XMLParser.GenericSensorHeaders.SensorHeaders;
                    }
                    catch (Exception)
                    {
                        _definedHeaders = new SensorHeader[0];
                    }
                }

                return _definedHeaders;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SensorDataFile"/> class.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="overrideContent">if set to <c>true</c> [override content].</param>
        /// <param name="doNotCreate">if set to <c>true</c> [do not create].</param>
        public SensorDataFile(string fileName, bool overrideContent = false, bool doNotCreate = false)
            : this(new CSVFile(fileName, overrideContent, doNotCreate))
        {
            // FileName is set only by this constructor. An instance built straight from an
            // ICSVFile has a null FileName.
            FileName = fileName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SensorDataFile"/> class.
        /// </summary>
        /// <param name="csvFile">The CSV file.</param>
        /// <exception cref="System.ArgumentNullException">If CSV file is null</exception>
        public SensorDataFile(ICSVFile csvFile)
        {
            if (csvFile == null)
            {
                throw new ArgumentNullException("csvFile");
            }


            _csvFile = csvFile;
            // The default format is the composite form "{0:dd-MMM-yy HH:mm:ss.fff}", because
            // String.Format uses it when writing timestamps. Any value assigned later must also be
            // a composite format string with a {0} placeholder.
            TimestampFormat = TIMESTAMP_FORMAT_DECORATED;

            // The headers must be parsed before any read or write, since every method here filters
            // _headers.
            UpdateHeaders();
        }


        /// <summary>
        /// Appends the record.
        /// </summary>
        /// <param name="sensorRecord">The sensor record.</param>
        /// <param name="timestampType">Type of the timestamp.</param>
        /// <exception cref="System.ArgumentNullException">If sensor record values are null</exception>
        public void AppendSensorRecords(SensorRecord sensorRecord, TimestampType timestampType = TimestampType.All)
        {
            if (sensorRecord == null)
            {
                throw new ArgumentNullException("sensorRecord");
            }

            var values = new Dictionary<string, string>();

            // For a combined record, the fields of all its inner records are merged into a single
            // row. When two inner records produce the same column header, the later one overwrites
            // the earlier one.
            var list = sensorRecord as CombinedSensorRecord;
            if (list != null)
            {
                foreach (var record in list.Records)
                {
                    SensorRecordToDict(record, values, timestampType);
                }
            }
            else
            {
                SensorRecordToDict(sensorRecord, values, timestampType);
            }
            

            // Nothing is appended when no record had any data.
            if (values.Count == 0)
            {
                return;
            }

            var changed = _csvFile.AppendRecord(values);

            // The headers are parsed again only when the file reports that appending changed its
            // header set, for example when a new column was added.
            if (changed)
            {
                UpdateHeaders();
            }
        }

        /// <summary>
        /// Sensors the record to dictionary.
        /// </summary>
        /// <param name="sensorRecord">The sensor record.</param>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="timestampType">Type of the timestamp.</param>
        public void SensorRecordToDict(SensorRecord sensorRecord, IDictionary<string, string> dictionary, TimestampType timestampType = TimestampType.All)
        {
            // A record with neither numeric nor string data adds nothing at all, not even its
            // timestamps.
            if (sensorRecord.Data == null && sensorRecord.DataString == null)
            {
                return;
            }

            // Timestamps are written first and the sensor values second, so if a sensor column has
            // the same header as a timestamp column, the sensor value wins.
            GetTimeStampFields(sensorRecord, timestampType, dictionary);
            GetSensorData(sensorRecord, dictionary);
        }


        /// <summary>
        /// Reads the sensor records.
        /// </summary>
        /// <param name="sensorType">Type of the sensor.</param>
        /// <returns>List of sensor records from file</returns>
        /// <exception cref="System.FormatException"></exception>
        public List<SensorRecord> ReadSensorRecords(SensorType sensorType)
        {
            string log;
            return ReadSensorRecords(sensorType.GetDescriptionOrDefault(), out log, sensorType);
        }


        /// <summary>
        /// Reads the sensor records.
        /// </summary>
        /// <param name="sensorTypeName">Name of the sensor type.</param>
        /// <param name="sensorType">Type of the sensor.</param>
        /// <returns></returns>
        public List<SensorRecord> ReadSensorRecords(string sensorTypeName, SensorType sensorType = SensorType.Custom)
        {
            string log;
            return ReadSensorRecords(sensorTypeName, out log, sensorType);
        }

        /// <summary>
        /// Reads the sensor records.
        /// </summary>
        /// <param name="sensorTypeName">Name of the sensor type.</param>
        /// <param name="log">The log.</param>
        /// <param name="sensorType">Type of the sensor.</param>
        /// <returns></returns>
        /// <exception cref="System.FormatException"></exception>
        public List<SensorRecord> ReadSensorRecords(string sensorTypeName, out string log, SensorType sensorType = SensorType.Custom)
        {
            return ConvertToSensorRecords(_csvFile.NumberOfLines, _csvFile.AllData, sensorTypeName, out log, sensorType);
        }

        /// <summary>
        /// Converts to sensor records.
        /// </summary>
        /// <param name="numberOfLines">The number of lines.</param>
        /// <param name="csvData">The CSV data.</param>
        /// <param name="sensorTypeName">Name of the sensor type.</param>
        /// <param name="log">The log.</param>
        /// <param name="sensorType">Type of the sensor.</param>
        /// <returns></returns>
        protected List<SensorRecord> ConvertToSensorRecords(int numberOfLines, IEnumerable<ICSVColumn> csvData, string sensorTypeName, out string log, SensorType sensorType = SensorType.Custom)
        {
            var result = new List<SensorRecord>();
            var logBulider = new StringBuilder();


            Func<SensorFileHeader, bool> nameVerficationFunc;
            // When the XML definitions contain an entry for this type name, every header alias
            // listed there is accepted as well as the name itself. Otherwise only an exact match
            // on the name, ignoring case, is accepted.
            var headerDefinition = DefinedHeaders.FirstOrDefault(header => header.Type.Equals(sensorTypeName, StringComparison.OrdinalIgnoreCase));
            if (headerDefinition == null)
            {
                nameVerficationFunc = sensorFileHeader => sensorFileHeader.TypeOfSensor.Equals(sensorTypeName, StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                nameVerficationFunc = header => headerDefinition.Headers.Any(supportedHeader => supportedHeader.Equals(header.TypeOfSensor, StringComparison.OrdinalIgnoreCase))
                                                || header.TypeOfSensor.Equals(sensorTypeName, StringComparison.OrdinalIgnoreCase);
            }

            // Unknown headers are always kept. A SensorAxis header passes only when its sensor
            // name matches, for the Custom type too.
            var headers = _headers.Where(h => h.TypeOfHeader == SensorFileHeader.HeaderType.Unknown
                                              || (h.TypeOfHeader == SensorFileHeader.HeaderType.SensorAxis && nameVerficationFunc(h))
                                              ).ToList();

            var data = csvData.ToList();

            ICSVColumn relativeColumn;
            string relativeUnit;
            ICSVColumn systemColumn;
            ICSVColumn receivedColumn;
            TimestampType readTimeStamps;
            GetTimeStampHeaders(data, out relativeColumn, out relativeUnit, out systemColumn, out receivedColumn, out readTimeStamps);

            // One record list is built per sensor name. Grouping is case-sensitive, so "Acc" and
            // "acc" would become two separate groups.
            var headerGroups = headers
                .GroupBy(e => e.TypeOfSensor)
                .Select(grp => grp.ToList()).ToList();


            foreach (var item in headerGroups)
            {
                CreateListFromRecords(numberOfLines, item, data, logBulider, relativeColumn, relativeUnit, systemColumn, receivedColumn, result, sensorType);
            }

            log = logBulider.ToString();
            return result;
        }

        /// <summary>
        /// Reads the sensor records.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <returns></returns>
        public List<SensorRecord> ReadSensorRecords(out string log)
        {
            TimestampType readTimeStamps;
            return ReadSensorRecords(out log, out readTimeStamps);
        }

        /// <summary>
        /// Reads the sensor records.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <param name="readTimeStamps">The read time stamps.</param>
        /// <returns></returns>
        /// <exception cref="System.FormatException"></exception>
        public List<SensorRecord> ReadSensorRecords(out string log, out TimestampType readTimeStamps)
        {
            var result = new List<SensorRecord>();
            StringBuilder logBulider = new StringBuilder();

            var readHeaders = _headers.Where(h => h.TypeOfHeader == SensorFileHeader.HeaderType.SensorAxis).ToList();

            // When there are no sensor axis headers this method returns null instead of an empty
            // list, and sets readTimeStamps to None.
            if (!readHeaders.Any())
            {
                logBulider.Append("Not find any values");
                log = logBulider.ToString();
                readTimeStamps = TimestampType.None;
                return null;
            }


            var data = _csvFile.AllData.ToList();

            ICSVColumn relativeColumn;
            string relativeUnit;
            ICSVColumn systemColumn;
            ICSVColumn receivedColumn;
            GetTimeStampHeaders(data, out relativeColumn, out relativeUnit, out systemColumn, out receivedColumn, out readTimeStamps);


            var readHeaderGroups = readHeaders
                .GroupBy(e => e.TypeOfSensor)
                .Select(grp => grp.ToList()).ToList();

            foreach (var item in readHeaderGroups)
            {
                CreateListFromRecords(_csvFile.NumberOfLines, item, data, logBulider, relativeColumn, relativeUnit, systemColumn, receivedColumn, result);
            }


            log = logBulider.ToString();
            return result;
        }

        /// <summary>
        /// Creates the list from records.
        /// </summary>
        /// <param name="numberOfLinesInFile">The number of lines in file.</param>
        /// <param name="header">The header.</param>
        /// <param name="data">The data.</param>
        /// <param name="logBulider">The log bulider.</param>
        /// <param name="relativeColumn">The relative column.</param>
        /// <param name="relativeUnit">The relative unit.</param>
        /// <param name="systemColumn">The system column.</param>
        /// <param name="receivedColumn">The received column.</param>
        /// <param name="result">The result.</param>
        /// <param name="sensorType">Type of the sensor.</param>
        /// <exception cref="System.FormatException"></exception>
        private static void CreateListFromRecords(int numberOfLinesInFile, List<SensorFileHeader> header, IEnumerable<ICSVColumn> data, StringBuilder logBulider,
                                                  ICSVColumn relativeColumn, string relativeUnit, ICSVColumn systemColumn, ICSVColumn receivedColumn,
                                                  List<SensorRecord> result, SensorType sensorType = default(SensorType))
        {
            // A sensorType passed in is kept. Otherwise the type is resolved from the description
            // of the first header; if that fails and the name is on the Windows custom list, the
            // type becomes Custom.
            if (sensorType == default(SensorType))
            {
                EnumerationTools.TryParseByDescriptionOrDefault(header[0].TypeOfSensor, out sensorType);
            }

            if (sensorType == default(SensorType) && CustomSensorXMLParserHelper.CheckIfOnCustomList(header[0].TypeOfSensor, CustomSensorOsType.Windows))
            {
                sensorType = SensorType.Custom;
            }

            // datamap[i] holds the index into the header group of column i, or -1 when the column
            // does not belong to this sensor. The column header text must equal the header's
            // ToString() exactly.
            var columns = data as ICSVColumn[] ?? data.ToArray();
            var datamap = new int[columns.Length];
            var headerList = header.ToList();
            for (var i = 0; i < columns.Length; i++)
            {
                var csvColumn = columns[i];
                datamap[i] = headerList.FindIndex(sfh => sfh.ToString().Equals(csvColumn.Header));
            }

            // isDouple[j] records whether column j is numeric or text, and is set by the first
            // non-empty value seen. Later values of the other kind are logged and dropped, so a
            // row can lose fields without being rejected as a whole.
            bool?[] isDouple = new bool?[columns.Length];

            // Every column is expected to hold at least numberOfLinesInFile values, because
            // Data[i] is read without a bounds check.
            for (int i = 0; i < numberOfLinesInFile; i++)
            {
                var sensorRecord = new SensorRecord
                {
                    CsvSensorName = header[0].TypeOfSensor,
                    Sensor = new GeneralSensor(sensorType)
                };
                var fields = new List<KeyValuePair<string, string>>();
                var stringFields = new List<KeyValuePair<string, string>>();
                var values = new List<double>();
                var stringValues = new List<string>();
                
                for (int j = 0; j < datamap.Length; j++)
                {
                    var index = datamap[j];
                    if (index == -1)
                    {
                        continue;
                    }

                    var csvValueString = columns[j].Data[i];
                    // An empty cell skips only that field, even though the log message says the
                    // record was not added.
                    if (string.IsNullOrEmpty(csvValueString))
                    {
                        logBulider.AppendLine(string.Format("Record in line {0} has not valid values. It hasn't been added", i));
                        continue;
                    }

                    double csvValue;
                    // Cells are parsed with the invariant culture they are written in, as the relative
                    // time below is.
                    if (Double.TryParse(csvValueString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out csvValue))
                    {
                        if (!isDouple[j].HasValue)
                        {
                            isDouple[j] = true;
                        }
                        else if (!isDouple[j].Value)
                        {
                            logBulider.AppendLine(string.Format("Inconsistent value in line {0} at cell {1}. Current value is double while another value for the same column recognized as string.", i, j));
                            continue;
                        }
                        
                        fields.Add(new KeyValuePair<string, string>(header[index].Axis, header[index].Unit));
                        values.Add(csvValue);
                    }
                    else
                    {
                        if (!isDouple[j].HasValue)
                        {
                            isDouple[j] = false;
                        }
                        else if(isDouple[j].Value)
                        {
                            logBulider.AppendLine(string.Format("Inconsistent value in line {0} at cell {1}. Current value is string while another value for the same column recognized as double.", i, j));
                            continue;
                        }

                        stringFields.Add(new KeyValuePair<string, string>(header[index].Axis, header[index].Unit));
                        stringValues.Add(csvValueString);
                    }
                }

                Metadata metadata = new Metadata
                {
                    Name = header[0].TypeOfSensor
                };
                

                // Numeric fields come first, followed by string fields, matching the order of Data
                // and then DataString. GetSensorData depends on this same order when it writes the
                // values back.
                fields.AddRange(stringFields);
                metadata.DataFields = fields.Select(kv => kv.Key).ToArray();
                metadata.DataFieldUnits = fields.Select(kv => kv.Value).ToArray();

                sensorRecord.Data = values.ToArray();
                sensorRecord.DataString = stringValues.ToArray();
                sensorRecord.Metadata = new[] { metadata };

                if (relativeColumn != null)
                {
                    double time;
                    // A relative time that cannot be parsed becomes 0 and is not logged.
                    var milliseconds = Double.TryParse(relativeColumn.Data[i], NumberStyles.Any,
                                                         CultureInfo.InvariantCulture, out time)
                                             ? time
                                             : 0;

                    // The relative time is passed through a single-value TimeStamp record so that
                    // the shared unit conversion can change it to the default unit. Without this,
                    // a column in seconds would be stored as if it were in milliseconds.
                    if (relativeUnit != null)
                    {
                        var relativeSensorRecord = new SensorRecord();
                        relativeSensorRecord.Sensor = new GeneralSensor(SensorType.TimeStamp);
                        relativeSensorRecord.Metadata = new[]
                        {
                            new Metadata
                            {
                                Name = TIMESTAMP_SENSOR_TYPE,
                                DataFields = new string[] { TIMESTAMP_SENSOR_TYPE },
                                DataFieldUnits = new string[] { relativeUnit }
                            }
                        };
                        relativeSensorRecord.Data = new[] { milliseconds };

                        UnitConvertions.ConvertSensordRecordUnitToDefault(relativeSensorRecord, false);

                        milliseconds = relativeSensorRecord.Data[0];
                    }

                    sensorRecord.MilliSeconds = milliseconds;
                }

                DateTime systemTime;
                // The value must match one of the three read formats exactly, under the invariant
                // culture. A value that does not match leaves the timestamp at its default without
                // logging.
                if (systemColumn != null
                    && DateTime.TryParseExact(systemColumn.Data[i], _possibleReadFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out systemTime))
                {
                    sensorRecord.SystemTimeStamp = systemTime;
                }

                DateTime receivedTime;
                if (receivedColumn != null
                    && DateTime.TryParseExact(receivedColumn.Data[i], _possibleReadFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out receivedTime))
                {
                    sensorRecord.TimeStamp = receivedTime;
                }


                // Rows where every field was empty or dropped give no record, so the result can
                // hold fewer records than there are lines.
                if (sensorRecord.Metadata.Any(meta => meta.DataFields.Length != 0))
                {
                    result.Add(sensorRecord);
                }
            }
        }

        /// <summary>
        /// Gets the time stamp headers.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="relativeColumn">The relative column.</param>
        /// <param name="relativeColumnUnit">The relative column unit.</param>
        /// <param name="systemColumn">The system column.</param>
        /// <param name="receivedColumn">The received column.</param>
        /// <param name="readedTimestamps">The readed timestamps.</param>
        private void GetTimeStampHeaders(List<ICSVColumn> data
                                         , out ICSVColumn relativeColumn, out string relativeColumnUnit, out ICSVColumn systemColumn, out ICSVColumn receivedColumn
                                         , out TimestampType readedTimestamps)
        {
            var timestampHeaders = _headers.Where(h => h.TypeOfHeader == SensorFileHeader.HeaderType.Timestamp).ToList();

            readedTimestamps = TimestampType.None;

            //relative time column
            var relativeHeader = timestampHeaders.FirstOrDefault(h => "Timestamp".Equals(h.Axis, StringComparison.OrdinalIgnoreCase));
            relativeColumn = null;
            relativeColumnUnit = null;
            if (relativeHeader != null)
            {
                relativeColumnUnit = relativeHeader.Unit;
                relativeColumn = data.FirstOrDefault(c => c.Header == relativeHeader.ToString());
                readedTimestamps |= TimestampType.Relative;
            }


            var systemHeader = timestampHeaders.FirstOrDefault(h => "System".Equals(h.Axis, StringComparison.OrdinalIgnoreCase));
            systemColumn = null;
            if (systemHeader != null)
            {
                systemColumn = data.FirstOrDefault(c => c.Header == systemHeader.ToString());
                readedTimestamps |= TimestampType.System;
            }

            var receivedHeader = timestampHeaders.FirstOrDefault(h => "Received".Equals(h.Axis, StringComparison.OrdinalIgnoreCase));
            receivedColumn = null;
            if (receivedHeader != null)
            {
                receivedColumn = data.FirstOrDefault(c => c.Header == receivedHeader.ToString());
                readedTimestamps |= TimestampType.Received;
            }
        }

        /// <summary>
        /// Writes the sensor record.
        /// </summary>
        /// <param name="records">The record.</param>
        /// <param name="timestampType">Type of the timestamp.</param>
        /// <exception cref="System.ArgumentNullException">If record is null</exception>
        public void WriteSensorRecords(IEnumerable<SensorRecord> records, TimestampType timestampType = TimestampType.All)
        {
            if (records == null)
            {
                throw new ArgumentNullException("records");
            }

            var values = new Dictionary<string, List<string>>();
            var index = 0;
            foreach (var record in records)
            {
                var keyValuePair = new Dictionary<string, string>();
                GetTimeStampFields(record, timestampType, keyValuePair);
                GetSensorData(record, keyValuePair);

                foreach (var pair in keyValuePair)
                {
                    if (!values.ContainsKey(pair.Key))
                    {
                        values.Add(pair.Key, new List<string>());
                    }

                    // Resize is expected to grow the list to index + 1 entries, so a record that
                    // lacks a column leaves a gap in that column's list at its row position.
                    values[pair.Key].Resize(index + 1);
                    values[pair.Key][index] = pair.Value;
                }
                index++;
            }

            // The whole column set is written and the headers are parsed again afterwards, because
            // the write can add or remove columns.
            _csvFile.WriteColumns(values);
            UpdateHeaders();
        }

        /// <summary>
        /// Flushes this csv file content
        /// </summary>
        public void Flush()
        {
            _csvFile.Flush();
        }


        /// <summary>
        /// Gets the time stamp fields.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="timestampType">Type of the timestamp.</param>
        /// <param name="outputDictionary">The output dictionary.</param>
        private void GetTimeStampFields(SensorRecord record, TimestampType timestampType, IDictionary<string, string> outputDictionary)
        {
            var timestamps = _headers.Where(h => h.TypeOfHeader == SensorFileHeader.HeaderType.Timestamp).ToList();

            if (timestampType == TimestampType.Relative || timestampType == TimestampType.All)
            {
                // The relative time goes to the existing relative timestamp header, or to
                // "Time [millisecond]" when there is none. The value is written as raw
                // MilliSeconds with no unit conversion.
                var str = timestamps.FirstOrDefault(h => "Timestamp".Equals(h.Axis, StringComparison.OrdinalIgnoreCase)).SafeToString("Time [millisecond]");
                if (!outputDictionary.ContainsKey(str))
                {
                    outputDictionary.Add(str, "");
                }
                outputDictionary[str] = record.MilliSeconds.ToString(CultureInfo.InvariantCulture);
            }

            if (timestampType == TimestampType.Received
                || timestampType == TimestampType.All
                || timestampType == TimestampType.ReceivedAndSystem)
            {
                var str = timestamps.FirstOrDefault(h => !h.Axis.IsNullOrEmpty() && h.Axis.Equals("Received", StringComparison.OrdinalIgnoreCase)).SafeToString("TimeStamp-Received");
                if (!outputDictionary.ContainsKey(str))
                {
                    outputDictionary.Add(str, "");
                }
                // The format is applied with the invariant culture, so month names are always in
                // English, for example 17-Sep-14 17:03:58.800. The default format writes
                // milliseconds, and reading accepts both that and six fractional digits.
                outputDictionary[str] = String.Format(CultureInfo.InvariantCulture, TimestampFormat, record.TimeStamp);
            }

            if (timestampType == TimestampType.System
                || timestampType == TimestampType.All
                || timestampType == TimestampType.ReceivedAndSystem)
            {
                var str = timestamps.FirstOrDefault(h => !h.Axis.IsNullOrEmpty() && h.Axis.Equals("System", StringComparison.OrdinalIgnoreCase)).SafeToString("TimeStamp-System");
                if (!outputDictionary.ContainsKey(str))
                {
                    outputDictionary.Add(str, "");
                }
                outputDictionary[str] = String.Format(CultureInfo.InvariantCulture, TimestampFormat, record.SystemTimeStamp);
            }
        }

        /// <summary>
        /// Updates the headers.
        /// </summary>
        private void UpdateHeaders()
        {
            IHeaderParser parser = new HeaderParser();
            _headers = _csvFile.Header.Select(parser.ParseHeader).ToList();

            Sensors = _headers.Where(h => h.TypeOfHeader == SensorFileHeader.HeaderType.SensorAxis).Select(h => h.TypeOfSensor).Distinct(StringComparer.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Gets the sensor data.
        /// </summary>
        /// <param name="sensorRecord">The sensor record.</param>
        /// <param name="fieldsToWrite">The fields to add data.</param>
        private void GetSensorData(SensorRecord sensorRecord, IDictionary<string, string> fieldsToWrite)
        {
            // Custom sensors that have a CSV name are written under that name. All other sensors
            // are written under their type description.
            var columnHeaderName = sensorRecord.Sensor.SensorType == SensorType.Custom && !sensorRecord.CsvSensorName.IsNullOrEmpty()
                                    ? sensorRecord.CsvSensorName
                                    : sensorRecord.Sensor.SensorType.GetDescriptionOrDefault();

            var sensorColumns = _headers.Where(h => h.TypeOfHeader == SensorFileHeader.HeaderType.SensorAxis && h.TypeOfSensor.Equals(columnHeaderName, StringComparison.OrdinalIgnoreCase)).ToList();

            var axisArray = sensorRecord.Metadata.SelectMany(m => m.DataFields).ToArray();
            var unitArray = sensorRecord.Metadata.SelectMany(m => m.DataFieldUnits).ToArray();

            int countOfValuesInDouble = sensorRecord.Data == null ? 0 : sensorRecord.Data.Length;
            int countOfValuesInString = sensorRecord.DataString == null ? 0 : sensorRecord.DataString.Length;
            // The values are indexed as Data followed by DataString. Any value beyond the number
            // of metadata fields is not written.
            for (var recordIndex = 0; recordIndex < countOfValuesInDouble + countOfValuesInString; recordIndex++)
            {
                if (recordIndex >= axisArray.Length)
                {
                    break;
                }
                
                var axis = axisArray[recordIndex];
                if (axis.IsNullOrEmpty())
                {
                    axis = recordIndex.ToString(CultureInfo.InvariantCulture);
                }

                var unit = unitArray.Length > recordIndex ? unitArray[recordIndex] : string.Empty;
                // The code is one character: the 14th hex digit of the sensor GUID with its dashes
                // removed. It makes same-named sensors with different GUIDs produce different new
                // headers.
                var code = sensorRecord.Sensor.SensorGuid.ToString().Replace("-", string.Empty).Substring(0, 16).Substring(13, 1);

                // Example: a sensor "Acc" with axis "X", unit "g" and code "4" gives the header
                // "Acc.X{4} [g]". Names that start with "Custom" get no code.
                var columnheader = columnHeaderName + "." + axis + (columnHeaderName.StartsWith("Custom") ? string.Empty : "{" + code + "}") + (unit.IsNullOrEmpty() ? String.Empty : " [" + unit + "]");

                // An existing column with the same axis and unit, compared without case, is reused
                // in preference to building a new header, so the text of existing headers stays as
                // it is.
                var headerString = sensorColumns.FirstOrDefault(h => axis.Equals(h.Axis, StringComparison.OrdinalIgnoreCase)
                                                                     && (StringComparer.OrdinalIgnoreCase.Compare(unit, h.Unit) == 0)).SafeToString(columnheader);

                if (headerString != null)
                {
                    var stringValueIndex = recordIndex - (sensorRecord.Data == null ? 0 : sensorRecord.Data.Length);

                    // A negative index means the value comes from Data. Otherwise it is the offset
                    // into DataString.
                    if (stringValueIndex < 0)
                    {
                        fieldsToWrite[headerString] = sensorRecord.GetValueByIndex(recordIndex).ToString(CultureInfo.InvariantCulture);
                    }
                    else if (sensorRecord.DataString != null)
                    {
                        fieldsToWrite[headerString] = sensorRecord.DataString[stringValueIndex];
                    }
                }
            }
        }


        /// <summary>
        /// Release unmanaged resources if any
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Dispose runs only once. After it, _csvFile is null, so the event accessors skip the
            // file, but reads and writes would fail.
            _disposed = true;
            if (_csvFile != null)
            {
                _csvFile.Dispose();
                _csvFile = null;
            }
        }
    }
}
