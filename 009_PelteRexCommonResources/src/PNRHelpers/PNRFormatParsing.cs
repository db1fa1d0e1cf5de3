/*
 * Converts between a length-prefixed binary frame format and SensorRecord objects, in both
 * directions. Reading splits the byte array into frames whose first byte gives the frame's own
 * length, then parses the frames in parallel into a ConcurrentBag and sorts the results by
 * MilliSeconds. Problems are collected in a shared StringBuilder and returned through errorMessage
 * rather than stopping the parse. Sensor definitions come from XMLParser.PhysicalSensors, or from
 * PNRSensorFormatXMLParser on the ISH path, and are matched on the type ID in each frame's LUID.
 * Writing looks up the same definitions and encodes each record as LUID, 8-byte timestamp and
 * scaled 4-byte register values behind a length byte.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PelteRex.CommonResources.CSVDataFiles;
using PelteRex.CommonResources.Sensors;

namespace PelteRex.CommonResources.PNRHelpers
{

    public static class PNRFormatParsing
    {
        #region Common Behavior

        /// <summary>
        /// Parses against only the first definition whose Type matches, so frames whose type ID
        /// does not match it are dropped. An unknown sensorType throws NotSupportedException before
        /// any bytes are read.
        /// </summary>
        public static List<SensorRecord> ParsePNRData(byte[] rawData, SensorType sensorType, out string errorMessage)
        {
            var selectedSensor = XMLParser.PhysicalSensors.Sensors.FirstOrDefault(sensor => sensor.Type == sensorType);
            if (selectedSensor == null)
            {
                throw new NotSupportedException(string.Format("The sensor from type {0} not supported for PNR parsing.", sensorType));
            }

            var selectedSensorsInfo = new PhysicalSensor[] {selectedSensor};
            
            return ParsePNRData(rawData, selectedSensorsInfo, out errorMessage);
        }

        /// <summary>
        /// Parses against every physical sensor definition, so a frame is kept whenever its LUID
        /// type ID is listed.
        /// </summary>
        public static List<SensorRecord> ParsePNRData(byte[] rawData, out string errorMessage)
        {
            var sensorInfos = XMLParser.PhysicalSensors.Sensors;

            return ParsePNRData(rawData, sensorInfos, out errorMessage);
        }

        /// <summary>
        /// Frames are split as in the physical parser, but each frame holds nested length-prefixed
        /// sub-records that are merged into one CombinedSensorRecord. When supportBrirelinInput is
        /// true, one extra byte is skipped before each sub-record.
        /// </summary>
        public static List<SensorRecord> ParsePNRDataForISHSensor(byte[] rawData, out string errorMessage, bool supportBrirelinInput)
        {
            var sensorInfos = PNRSensorFormatXMLParser.PNRSensorDefinitions.Sensors;
            var message = new StringBuilder();
            var records = new List<byte[]>();
            // Each frame's first byte is its total length including that byte, so the index jumps
            // by it. Example: 05 aa bb cc dd 03 ee ff gives a 5-byte frame at 0 and a 3-byte frame
            // at 5. A zero length, or one that runs past the end, stops splitting, but the frames
            // already found are still parsed.
            for (var index = 0; index < rawData.Length; index += rawData[index])
            {
                var subArray = (rawData[index] == 0 || (rawData[index] + index) > rawData.Length) ? null : rawData.SubArray((uint)index, rawData[index]);
                if (subArray == null)
                {
                    // Appending directly is fine here because no parallel work has started yet.
                    message.AppendLine(string.Format("The data starts at index {0} recorded partially or corrupted. Specified length {1} shorter than remaining data length.", index, rawData[index]));
                    break;
                }
                records.Add(subArray);
            }

            var resultBag = new ConcurrentBag<SensorRecord>();
            // Frames finish in any order, so the bag is sorted by MilliSeconds afterwards. From
            // here on the shared builder is written only through the locking AppendLine.
            Parallel.ForEach(records, data => ParseSingleRecord(data, message, sensorInfos, supportBrirelinInput, resultBag));
            var result = resultBag.AsParallel().OrderBy(record => record.MilliSeconds);
            errorMessage = message.ToString();
            return new List<SensorRecord>(result);
        }

        /// <summary>
        /// Appends one line under a lock on the builder, which the parallel parses share.
        /// </summary>
        private static void AppendLine(StringBuilder message, string line)
        {
            lock (message)
            {
                message.AppendLine(line);
            }
        }

        /// <summary>
        /// Parses one outer frame into a CombinedSensorRecord. Any exception, including an index
        /// past the end of the frame, drops the whole frame and logs it with a hex dump.
        /// Sub-records skipped inside the loop are either logged or dropped silently.
        /// </summary>
        private static void ParseSingleRecord(byte[] data, StringBuilder message, IEnumerable<SensorItem> sensorInfos, bool supportBrirelinInput, ConcurrentBag<SensorRecord> bag)
        {
            try
            {
                uint dataIndex = 0;
                uint recordLength = 0;
                if (supportBrirelinInput)
                {
                    // With supportBrirelinInput, one byte is skipped at the start and one more before
                    // every sub-record, so the first length byte is read at offset 2.
                    dataIndex++;
                }

                var combinedSensorRecords = new List<SensorRecord>();
                // Without supportBrirelinInput, dataIndex starts at 0, so the first length read is
                // the outer frame's own length byte. That length equals data.Length, so the whole
                // frame becomes the single sub-record and the loop ends after one pass.
                while (dataIndex < data.Length)
                {
                    if (supportBrirelinInput)
                    {
                        dataIndex++;
                    }
                    recordLength = (uint)data[dataIndex];
                    if (recordLength == 0)
                    {
                        AppendLine(message, "Last part of data from file is corrupted.");
                        if (supportBrirelinInput)
                        {
                            // With supportBrirelinInput, a zero length does not end the loop;
                            // dataIndex has already advanced by one, so scanning resumes at the
                            // next byte.
                            continue;
                        }
                        break;
                    }
                    // A sub-record that runs past the frame throws, and the catch turns this into
                    // a logged, dropped frame rather than a partial result.
                    if (dataIndex + recordLength > data.Length)
                    {
                        throw new Exception("Last part of data from file is corrupted.");
                    }
                    var singleRecord = data.SubArray(dataIndex, recordLength);
                    dataIndex += recordLength;

                    byte[] luidBytes;
                    // Sub-records of 9 bytes or fewer are reported and skipped. dataIndex has
                    // already moved past them, so scanning carries on.
                    if (9 < singleRecord.Length)
                    {
                        luidBytes = singleRecord.SubArray(PNRMessage.LUID_POSITION, LUID.LuidLenght);
                    }
                    else
                    {
                        AppendLine(message, "Last part of data from file is corrupted.");
                        continue;
                    }

                    var luid = new LUID(luidBytes);
                    var selectedSensorInfo = sensorInfos.FirstOrDefault(info => info.ID == luid.SensorTypeID);

                    // Unknown type IDs are skipped without a message.
                    if (selectedSensorInfo == null)
                    {
                        continue;
                    }
                    // The sensor type comes from SensorTypeMapping, while the names and
                    // description below come from the ISH definition.
                    var sensorType = SensorTypeMapping.MappingFromUsageID(luid.SensorTypeID);
                    var sensorRecord = new SensorRecord
                    {
                        Sensor = new GeneralSensor(sensorType, luid, uint.MaxValue),
                        MilliSeconds = GetMilliseconds(singleRecord.SubArray(PNRMessage.TIME_STAMP_POSITION, PNRMessage.TIME_STAMP_LENGHT))
                    };

                    // Updates sensor record csvSensorName
                    sensorRecord.CsvSensorName = selectedSensorInfo.SensorName;
                    sensorRecord.Sensor.FriendlyName = selectedSensorInfo.SensorName;
                    sensorRecord.Sensor.Description = selectedSensorInfo.IdSTr;
                    sensorRecord.Sensor.SensorID = luid.instance;

                    // The payload starts at byte 17 of the sub-record and runs to the length in
                    // its first byte. For example, a 29-byte sub-record yields 12 payload bytes.
                    GetSensorRecordFromData(selectedSensorInfo, singleRecord.SubArray(17, singleRecord[0] - 17u), sensorRecord);
                    combinedSensorRecords.Add(sensorRecord);
                }
                // All sub-records parsed from this frame, possibly none, are passed together to
                // one CombinedSensorRecord, which is added to the bag.
                var combinedSensorRecord = new CombinedSensorRecord(combinedSensorRecords);
                
                
                bag.Add(combinedSensorRecord);
            }
            catch (Exception ex)
            {
                AppendLine(message, string.Format("Error when parsing record {0}. Error message {1}.", BitConverter.ToString(data), ex.Message));
            }
        }
        #endregion 

        #region ISHSensor
        /// <summary>
        /// Decodes fields in the order of sensorInfo.DataFields, each taking its Length bytes from
        /// the payload. It fills Data, fills DataString with the field names and adds one Metadata
        /// entry carrying the units. A payload too short for the next field throws, and the
        /// rewrapped exception makes the caller log the frame.
        /// </summary>
        private static void GetSensorRecordFromData(SensorItem sensorInfo, byte[] rawSensorData, SensorRecord sensorRecord)
        {
            try
            {
                var applicationRegisters = sensorInfo.DataFields;
                double[] recordedValues = new double[applicationRegisters.Length];

                var dataIndex = 0;

                for (var index = 0; index < applicationRegisters.Length; index++)
                {
                    int length = applicationRegisters[index].Length;

                    if (dataIndex + length > rawSensorData.Length)
                    {
                        throw new Exception(String.Format("Data Length for {0} sensor format is not correct to parse the binary", sensorInfo.IdSTr));
                    }

                    // For the definition whose IdSTr is "0x203", the first nine fields are read as
                    // 4-byte floats at the current offset with no Exponent scaling. dataIndex
                    // still advances by each field's own Length.
                    if (sensorInfo.IdSTr == "0x203" && index < 9)
                    {
                        
                        recordedValues[index] = BitConverter.ToSingle(rawSensorData, dataIndex);
                    }
                    else
                    {
                        recordedValues[index] = TransformValuesFromBinary(applicationRegisters[index],
                            rawSensorData.Skip(dataIndex).Take(length).ToArray());
                    }

                    dataIndex += length;
                }

                sensorRecord.Data = recordedValues;
                sensorRecord.DataString = applicationRegisters.Select(dataField => dataField.Name).ToArray();

                // Metadata
                sensorRecord.Metadata = new Metadata[1];
                sensorRecord.Metadata[0] = new Metadata(sensorInfo.SensorName,
                    sensorRecord.DataString);

                sensorRecord.Metadata[0].DataFieldUnits = applicationRegisters.Select(dataField => dataField.Unit).ToArray();
            }
            catch (Exception ex)
            {
                throw new Exception("While reading sensor data get Exception. Exception message: " + ex.Message);
            }
        }

        /// <summary>
        /// Decodes a field's bytes according to its Signedness and Length (1, 2, 4 or 8; any other
        /// length throws), using BitConverter's platform byte order, then scales by 10^Exponent.
        /// Example: an unsigned 2-byte field D2 04 on a little-endian machine is 1234, and Exponent
        /// -2 gives 12.34.
        /// </summary>
        private static float TransformValuesFromBinary(DataField sensorField, byte[] rawSensorDataAxis)
        {
            float result = 0;
            try
            {
                if (sensorField.Signedness == DataFieldSignedness.Signed)
                {
                    switch (sensorField.Length)
                    {
                        // One signed byte above 0x7F is negative: 0xFF reads as -1.
                        case 1:
                            if (rawSensorDataAxis[0] > 0x7F)
                            {
                                result = rawSensorDataAxis[0] - 256;
                            }
                            else
                            {
                                result = rawSensorDataAxis[0];
                            }
                            break;
                        case 2:
                            result = BitConverter.ToInt16(rawSensorDataAxis, 0);
                            break;
                        case 4:
                            result = BitConverter.ToInt32(rawSensorDataAxis, 0);
                            break;
                        case 8:
                            result = BitConverter.ToInt64(rawSensorDataAxis, 0);
                            break;
                        default:
                            throw new Exception("Signed data elememt length is not matched.");
                    }
                }
                else
                {
                    switch (sensorField.Length)
                    {
                        case 1:
                            result = rawSensorDataAxis[0];
                            break;
                        case 2:
                            result = BitConverter.ToUInt16(rawSensorDataAxis, 0);
                            break;
                        case 4:
                            result = BitConverter.ToUInt32(rawSensorDataAxis, 0);
                            break;
                        case 8:
                            result = BitConverter.ToUInt64(rawSensorDataAxis, 0);
                            break;
                        default:
                            throw new Exception("Unsigned data elememt length is not matched.");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("data structure error for the Element\n" + ex.Message);
            }
            return result * (float)Math.Pow(10, sensorField.Exponent);
        }

        #endregion

        #region Common Behavior

        /// <summary>
        /// The parse runs immediately, so errorMessage is set when the method returns; only the
        /// filtering and grouping are deferred. Grouping keeps one LUID per distinct value, as
        /// decided by LUID's own equality.
        /// </summary>
        public static IEnumerable<LUID> ExtractLuids(byte[] pnrData, out string errorMessage)
        {
            return from record in ParsePNRData(pnrData, out errorMessage)
                   where record.Sensor != null && record.Sensor.LocalLUID != null
                   select record.Sensor.LocalLUID into luid
                   where luid != null
                   select luid
                       into luid
                       group luid by luid
                           into duplicate
                           select duplicate.Key;

        }

        #endregion

        #region PNR

        /// <summary>
        /// Uses the same frame splitting as the ISH parser, but here each frame is a single reading
        /// handled by the physical-sensor ParseSingleRecord.
        /// </summary>
        private static List<SensorRecord> ParsePNRData(byte[] rawData, IEnumerable<PhysicalSensor> sensorInfos, out string errorMessage)
        {

            var message = new StringBuilder();
            var records = new List<byte[]>();
            for (var index = 0; index < rawData.Length; index += rawData[index])
            {
                var subArray = (rawData[index] == 0 || (rawData[index] + index) > rawData.Length) ? null : rawData.SubArray((uint)index, rawData[index]);
                if (subArray == null)
                {
                    message.AppendLine(string.Format("The data starts at index {0} recorded partially or corrupted. Specified length {1} shorter than remaining data length.", index, rawData[index]));
                    break; 
                }
                records.Add(subArray);
            }

            var resultBag = new ConcurrentBag<SensorRecord>();
            Parallel.ForEach(records, data => ParseSingleRecord(data, message, sensorInfos, resultBag));
            var result = resultBag.AsParallel().OrderBy(record => record.MilliSeconds);
            errorMessage = message.ToString();
            return new List<SensorRecord>(result);
        }

        /// <summary>
        /// Frame layout read here: length byte at 0, LUID at PNRMessage.LUID_POSITION, timestamp at
        /// PNRMessage.TIME_STAMP_POSITION, payload from byte 17. Frames without the Physical LUID
        /// flag, or with an unlisted type ID, are dropped silently; short frames and parse errors
        /// are logged.
        /// </summary>
        private static void ParseSingleRecord(byte[] data, StringBuilder message, IEnumerable<PhysicalSensor> sensorInfos, ConcurrentBag<SensorRecord> bag)
        {
            try
            {
                byte[] luidBytes;
                // Frames of 9 bytes or fewer are logged and skipped before any LUID is read.
                if (9 < data.Length)
                {
                    luidBytes = data.SubArray(PNRMessage.LUID_POSITION, LUID.LuidLenght);
                }
                else
                {
                    AppendLine(message, "Last part of data from file is corrupted.");
                    return;
                }

                var luid = new LUID(luidBytes);

                if (!luid.flag.HasFlag(LUIDFlags.Physical))
                {
                    return;
                }

                var sensorInfo = sensorInfos.FirstOrDefault(info => info.ID == luid.SensorTypeID);
                if (sensorInfo == null)
                {
                    return;
                }

                var sensorRecord = new SensorRecord
                {
                    Sensor = new GeneralSensor(sensorInfo.Type, luid, uint.MaxValue),
                    MilliSeconds = GetMilliseconds(data.SubArray(PNRMessage.TIME_STAMP_POSITION, PNRMessage.TIME_STAMP_LENGHT))
                };

                // The payload holds AxisCount values. Units are attached afterwards from
                // SensorFactory, not from the physical definition.
                GetSensorData(sensorInfo, data.SubArray(17, data[0] - 17u), sensorRecord);
                AddUnits(sensorRecord);

                bag.Add(sensorRecord);

            }
            catch (Exception ex)
            {
                AppendLine(message, string.Format("Error when parsing record {0}. Error message {1}.", BitConverter.ToString(data), ex.Message));
            }
        }

        /// <summary>
        /// Reads 8 bytes as an unsigned integer and divides by 1000, the inverse of
        /// SensorRecordToPNR's multiplication by 1000. Example: a raw value of 2500 gives 2.5.
        /// </summary>
        private static double GetMilliseconds(byte[] dataBytes)
        {
            return (Convert.ToDouble(BitConverter.ToUInt64(dataBytes, 0))) / 1000;
        }

        /// <summary>
        /// Adds one Metadata entry named after the sensor type, holding the factory's register
        /// names. If the factory returns null, Metadata is left as it was and no default units are
        /// added.
        /// </summary>
        private static void AddUnits(SensorRecord sensorRecord)
        {
            var sensorDefinition = SensorFactory.Factory(sensorRecord.Sensor.SensorType);
            if (sensorDefinition != null)
            {
                sensorRecord.Metadata = new Metadata[1];
                sensorRecord.Metadata[0] = new Metadata(sensorRecord.Sensor.SensorType.ToString(), sensorDefinition.Registers.ToArray());
                
                UnitConvertions.AddDefaultUnitForWindows(sensorRecord);
            }
        }

        /// <summary>
        /// Each axis takes 4 bytes at offset 4*i. A payload shorter than AxisCount*4 leaves Take
        /// with fewer bytes, so BitConverter throws, and the rewrapped exception makes the caller
        /// log and drop the frame.
        /// </summary>
        private static void GetSensorData(PhysicalSensor physicalSensor, byte[] rawSensorData, SensorRecord sensorRecord)
        {
            try
            {
                sensorRecord.Data = new double[physicalSensor.AxisCount];
                for (var i = 0; i < physicalSensor.AxisCount; i++)
                {
                    sensorRecord.Data[i] = TransformValuesFromBinary(physicalSensor, rawSensorData.Skip(4 * i).Take(4).ToArray());
                }
            }
            catch (Exception ex)
            {
                throw new Exception("While reading sensor data get Exception. Exception message: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads one 4-byte axis as Int32 or UInt32 and scales it by 10^Exponent. For example,
        /// signed bytes for -150 with Exponent -1 give -15.
        /// </summary>
        private static float TransformValuesFromBinary(PhysicalSensor physicalSensor, byte[] rawSensorDataAxis)
        {

            if (physicalSensor.Signedness == AxesSignedness.Signed)
            {
                return BitConverter.ToInt32(rawSensorDataAxis, 0) * (float)Math.Pow(10, physicalSensor.Exponent);
            }
            return BitConverter.ToUInt32(rawSensorDataAxis, 0) * (float)Math.Pow(10, physicalSensor.Exponent);
        }
        #endregion

        #region PNR Convert

        /// <summary>
        /// As an iterator, nothing runs until enumeration starts. An unsupported type, or a
        /// repeated entry in sensorTypes rejected by Dictionary.Add, therefore throws on the first
        /// MoveNext rather than at the call. One frame is yielded per record, in input order.
        /// </summary>
        public static IEnumerable<byte[]> LazyConvertToPnrFormat(IEnumerable<SensorRecord> sensorRecords, List<SensorType> sensorTypes)
        {
            Dictionary<SensorType, AbstractSensor> registersDict;
            Dictionary<SensorType, PhysicalSensor> sensorInfoDict;
            GetSensorsInformation(sensorTypes, out registersDict, out sensorInfoDict);

            foreach (var sensorRecord in sensorRecords)
            {
                // Each record passes through the unit conversion before it is encoded; records are
                // not sorted here.
                UnitConvertions.ConvertSensordRecordUnitToWindowsDefault(sensorRecord);
                yield return SensorRecordToPNR(sensorRecord, registersDict, sensorInfoDict);
            }
        }

        /// <summary>
        /// Sorts records by MilliSeconds, encodes them in parallel, then concatenates the frames in
        /// sorted order into one byte array. Distinct keeps GetSensorsInformation from adding the
        /// same type twice.
        /// </summary>
        public static IEnumerable<byte> ConvertToPnrFormat(List<SensorRecord> sensorRecords)
        {
            Dictionary<SensorType, AbstractSensor> registersDict;
            Dictionary<SensorType, PhysicalSensor> sensorInfoDict;
            var resultRecords = new List<byte>();
            GetSensorsInformation(sensorRecords.Select(e => e.Sensor.SensorType).Distinct(), out registersDict, out sensorInfoDict);

            sensorRecords = sensorRecords.OrderBy(d => d.MilliSeconds).ToList();

            var dictLock = new Object();
            var results = new Dictionary<int, byte[]>();
            // Results are stored by index under a lock because Dictionary is not thread-safe. The
            // later sort by key restores time order whichever thread finished first.
            Parallel.For(0, sensorRecords.Count, index =>
            {
                UnitConvertions.ConvertSensordRecordUnitToWindowsDefault(sensorRecords[index]);
                var result = SensorRecordToPNR(sensorRecords[index], registersDict, sensorInfoDict);
                lock (dictLock)
                {
                    results.Add(index, result);
                }

            });
            var sortedRecords = results.ToList();
            // Subtracting the keys cannot overflow, since they are non-negative list indexes.
            sortedRecords.Sort((a, b) => a.Key - b.Key);

            foreach (var record in sortedRecords)
            {
                resultRecords.AddRange(record.Value);
            }

            return resultRecords.ToArray();
        }

        #region PNR For ISHSensor Only Use

        /// <summary>
        /// Builds one PNRMessage per record, all using the given LUID and the physical definition
        /// that matches its SensorTypeID. An unmatched ID throws NotSupportedException.
        /// </summary>
        public static IEnumerable<PNRMessage> ConvertToPNRFrames(List<SensorRecord> sensorRecords, LUID luid)
        {
            var sensorInfo = XMLParser.PhysicalSensors.Sensors.FirstOrDefault(e => e.ID.Equals(luid.SensorTypeID));
            if (sensorInfo == null)
            {
                throw new NotSupportedException(string.Format("The sensor from typeID {0} not supported for PNR parsing.", luid.SensorTypeID));
            }

            var dictLock = new Object();
            var results = new Dictionary<int, PNRMessage>();
            Parallel.For(0, sensorRecords.Count, index =>
            {
                UnitConvertions.ConvertSensordRecordUnitToWindowsDefault(sensorRecords[index]);
                lock (dictLock)
                {                    
                    // The PNRMessage constructor runs inside the lock, so only the unit conversion
                    // runs concurrently.
                    results.Add(index, new PNRMessage(sensorRecords[index], luid, sensorInfo));
                }
                
            });

            // Order comes from the index.
            return results.OrderBy(result => result.Key).Select(result => result.Value).ToArray();
        }

        #endregion

        #region PNR FromByteArray

        /// <summary>
        /// Splits rawData into frames as the parsers do and builds a PNRMessage for each frame in
        /// parallel. position is the frame's index in records, so writing into ordered keeps file
        /// order. A frame whose constructor throws leaves a null slot, which the filter below
        /// leaves out.
        /// </summary>
        public static IEnumerable<PNRMessage> ConvertToPNRFrames(byte[] rawData)
        {
            var message = new StringBuilder();
            var records = new List<byte[]>();
            for (var index = 0; index < rawData.Length; index += rawData[index])
            {
                var subArray = (rawData[index] == 0 || (rawData[index] + index) > rawData.Length) ? null : rawData.SubArray((uint)index, rawData[index]);
                if (subArray == null)
                {
                    message.AppendLine(string.Format("The data starts at index {0} recorded partially or corrupted. Specified length {1} shorter than remaining data length.", index, rawData[index]));
                    break;
                }
                records.Add(subArray);
            }

            var bag = new List<PNRMessage>();
            var ordered = new PNRMessage[records.Count];
            object _lock = new object();
            Parallel.ForEach(records, (data, state, position) =>
            {
                PNRMessage record = null;
                try
                {
                    record = new PNRMessage(data);
                }
                catch (Exception ex)
                {
                    AppendLine(message, string.Format("Failed to parse. Error:{0} Invalid PNR data:{1}", ex.Message, BitConverter.ToString(data)));
                    return;
                }
                lock (_lock)
                {
                    ordered[position] = record;
                }
            });
            bag.AddRange(ordered.Where(entry => entry != null));
            if (bag == null)
            {
                throw new Exception();
            }

            // The list order follows file order.
            return bag;
        }
        #endregion

        /// <summary>
        /// Frame layout written: length byte, LUID bytes, 8-byte timestamp (MilliSeconds*1000,
        /// rounded by Convert.ToUInt64), then one 4-byte value per register in the factory's
        /// Registers order. Each register must equal at least one trimmed data-field name in the
        /// first Metadata entry, or the record throws. A name that matches twice writes its value
        /// twice.
        /// </summary>
        private static byte[] SensorRecordToPNR(SensorRecord sensorRecord, Dictionary<SensorType, AbstractSensor> registersDict, Dictionary<SensorType, PhysicalSensor> sensorInfoDict)
        {
            var result = new List<byte>();
            // Add Luid of Sensor
            var luid = sensorRecord.Sensor.LocalLUID;
            result.AddRange(luid.ToByteArray());

            // MilliSeconds
            var timestamp = Convert.ToUInt64(sensorRecord.MilliSeconds * 1000);
            result.AddRange(BitConverter.GetBytes(timestamp));

            foreach (var register in registersDict[sensorRecord.Sensor.SensorType].Registers)
            {
                Boolean missingFundemntalDataField = true;

                var metadata = sensorRecord.Metadata.FirstOrDefault();
                if (metadata == null)
                {
                    throw new Exception("Sensor Record need to have metadata!");
                }

                for (int i = 0; i < metadata.DataFields.Length; i++)
                {
                    var name = metadata.DataFields[i];
                    if (!String.IsNullOrEmpty(name))
                    {
                        name = name.Trim();

                        if (name.Equals(register))
                        {
                            result.AddRange(TransformValuesToBinary(sensorRecord.Data[i], sensorInfoDict[sensorRecord.Sensor.SensorType]));
                            missingFundemntalDataField = false;
                        }
                       
                    }
                }

                if (missingFundemntalDataField)
                {
                    throw new Exception("Sensor Record missing one of fundemental value");
                }
            }

            // The length byte counts itself, so 28 built bytes give a prefix of 29, which the
            // readers use to step to the next frame. Convert.ToByte throws OverflowException once
            // the total exceeds 255.
            result.Insert(0, Convert.ToByte(result.Count + 1));
            return result.ToArray();
        }

        /// <summary>
        /// Both dictionaries are keyed by sensor type. A type missing from
        /// XMLParser.PhysicalSensors throws NotSupportedException, and a repeated type throws from
        /// Dictionary.Add.
        /// </summary>
        private static void GetSensorsInformation(IEnumerable<SensorType> sensorsTypes, out Dictionary<SensorType, AbstractSensor> registersDict, out Dictionary<SensorType, PhysicalSensor> sensorInfoDict)
        {
            sensorInfoDict = new Dictionary<SensorType, PhysicalSensor>();
            registersDict = new Dictionary<SensorType, AbstractSensor>();
            foreach (var sensorType in sensorsTypes)
            {
                var selectedSensorInfo = XMLParser.PhysicalSensors.Sensors.FirstOrDefault(e => e.Type.Equals(sensorType));
                if (selectedSensorInfo == null)
                {
                    throw new NotSupportedException(string.Format("The sensor from type {0} not supported for PNR parsing.", sensorType));

                }
                sensorInfoDict.Add(sensorType, selectedSensorInfo);

                registersDict.Add(sensorType, SensorFactory.Factory(sensorType));
            }
        }

        /// <summary>
        /// Reverses the physical-sensor decoding: divides by 10^Exponent and rounds with Convert
        /// (to nearest, ties to even), throwing OverflowException when the result is out of range.
        /// Example: 12.34 with Exponent -2 becomes 1234, written as 4 bytes in platform byte order.
        /// </summary>
        internal static IEnumerable<byte> TransformValuesToBinary(double value, PhysicalSensor sensorInfo)
        {
            if (sensorInfo.Signedness == AxesSignedness.Signed)
            {
                return BitConverter.GetBytes(Convert.ToInt32(value / (float)Math.Pow(10, sensorInfo.Exponent)));
            }
            return BitConverter.GetBytes(Convert.ToUInt32(value / (float)Math.Pow(10, sensorInfo.Exponent)));
        }

        #endregion
        /// <summary>
        /// The cast to ulong drops the fractional part, so a raw 1234567 gives 1234.567 and returns
        /// 1234. data must be a whole frame so that the timestamp position lines up.
        /// </summary>
        public static ulong GetTimeForSingleRecord(byte[] data)
        {
            return (ulong)GetMilliseconds(data.SubArray(PNRMessage.TIME_STAMP_POSITION, PNRMessage.TIME_STAMP_LENGHT));
        }
    }
}
