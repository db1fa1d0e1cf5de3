using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

namespace PelteRex.CommonResources
{
    public static class SensorRecordCsvHelper
    {

        /// <summary>
        /// Matches a hexadecimal id such as "0x1A" anywhere in a description, ignoring case.
        /// </summary>
        static readonly Regex _idInDescriptionRegex = new Regex("0x[0-9A-F]+", RegexOptions.IgnoreCase);


        /// <summary>
        /// this method searches in enum for the type and returns. If type was not found returns custom.
        /// </summary>
        /// <param name="csvSensorName"></param>
        /// <returns></returns>
        public static SensorType GetSensorTypeFromCsvSensorName(string csvSensorName)
        {
            SensorType sensorType;
            if (!EnumerationTools.TryParseByDescriptionOrDefault<SensorType>(csvSensorName, out sensorType))
            {
                sensorType = SensorType.Custom;
            }
            return sensorType;
        }


        public static void UpdateCsvSensorName(SensorRecord sensorRecord, CustomSensorOsType targetOsType)
        {
            CustomSensorList sensor = null;
            // Custom and Unknown sensors are looked up by Description, but only when it contains a
            // hex id. Otherwise sensor stays null.
            if (sensorRecord.Sensor.SensorType.Equals(SensorType.Custom) || sensorRecord.Sensor.SensorType.Equals(SensorType.Unknown))
            {
                if (sensorRecord.Sensor.Description != null && _idInDescriptionRegex.Match(sensorRecord.Sensor.Description).Success)
                {
                    sensor = CustomSensorXMLParserHelper.GetSensorsByIdOrName(sensorRecord.Sensor.Description, targetOsType);
                }
            }
            else
            {
                sensor = CustomSensorXMLParserHelper.GetSensorsByIdOrName(sensorRecord.Sensor.SensorType.ToString(), targetOsType);

                //for getting default header for accelerometer, gyro, mag etc
                if (sensor == null)
                {
                    sensorRecord.CsvSensorName = sensorRecord.Sensor.SensorType.ToString();
                }
            }

            // Runs even when sensor is null, so field prefixes are still stripped and units are
            // taken from the metadata.
            UpdateCustomRecord(sensor, sensorRecord);
        }

        /// <summary>
        /// Unlike the overload above, this leaves the record untouched when no definition matches
        /// the Description.
        /// </summary>
        public static void UpdateCustomRecord(SensorRecord sensorRecord, CustomSensorOsType targetOsType, bool updateCsvNameByDescription = true)
        {
            CustomSensorList sensor = CustomSensorXMLParserHelper.GetSensorsByIdOrName(sensorRecord.Sensor.Description, targetOsType);
            if (sensor != null)
            {
                UpdateCustomRecord(sensor, sensorRecord, updateCsvNameByDescription);
            }
        }

        /// <summary>
        /// Updates detailed information for custom record concerning descriptions and names of axis and their units
        /// </summary>
        /// <param name="sensor">Sensor to be used for friendly names / descriptions and units</param>
        /// <param name="sensorRecord">The record to work on</param>
        /// <param name="updateCsvNameByDescription">if true, it will update the csvsensorname with human readable string</param>
        static void UpdateCustomRecord(CustomSensorList sensor, SensorRecord sensorRecord, bool updateCsvNameByDescription = true)
        {
            if (sensor != null & updateCsvNameByDescription)
            {
                // Strips the quotes that CustomNameList may have put around the stored names.
                sensorRecord.CsvSensorName = sensor.Name.Trim(new char[] { '"' });
            }

            foreach (var csvRec in sensorRecord.Metadata)
            {
                var hName = new System.Collections.Generic.List<string>(csvRec.DataFields.Length);
                var hUnits = new System.Collections.Generic.List<string>(csvRec.DataFields.Length);

                for (int i = 0; i < csvRec.DataFields.Length; i++)
                {
                    var field = RemoveBeginingOfAxis(csvRec.DataFields[i]);

                    // Matches the raw field name ignoring case, after the configured prefixes have
                    // been removed.
                    var dataFieldObj = sensor == null ? null : sensor.Fields.FirstOrDefault(f => f.FieldRawName != null && f.FieldRawName.ToLower().Equals(field.ToLower()));

                    // First argument of ternary-operator: field name to be used in csv, if requested field is not found in sensor list:
                    hName.Add(dataFieldObj == null ? field : dataFieldObj.FriendlyName);
                    
                    // Second argument of ternary-operator: unit to be used in csv, using metadata, if requested csv-field is not found in sensor definitions file:
                    string csvFieldUnit = "";
                    // A matching definition always supplies the unit, even when that unit is null.
                    // The metadata unit is used only when there is no match and the metadata has
                    // an entry at this index. Otherwise the unit is "".
                    if (dataFieldObj != null)
                    {
                        csvFieldUnit = dataFieldObj.Units;
                    }
                    if (dataFieldObj == null && csvRec.DataFieldUnits.Length > i)
                        csvFieldUnit = csvRec.DataFieldUnits[i];


                    hUnits.Add(csvFieldUnit);
                }
                // ReSharper disable RedundantCheckBeforeAssignment
                csvRec.DataFields = hName.ToArray();
                csvRec.DataFieldUnits = hUnits.ToArray();
                // ReSharper restore RedundantCheckBeforeAssignment
            }
        }

        static string RemoveBeginingOfAxis(string dataField)
        {
            // Strips nothing unless the config exists and enables removal.
            if ((CustomSensorXMLParser.SensorDefinitions.ShorterAxisNameConfig == null) ||
                !CustomSensorXMLParser.SensorDefinitions.ShorterAxisNameConfig.RemoveDefaultStringsFromAxis)
            {
                return dataField;
            }

            // Prefixes are applied in list order, so one field can lose several of them. Example:
            // the prefix "Axis_" turns "Axis_X" into "X".
            foreach (var removeString in CustomSensorXMLParser.SensorDefinitions.ShorterAxisNameConfig.DefaultStringsToRemove)
            {
                if (dataField.StartsWith(removeString, StringComparison.InvariantCultureIgnoreCase))
                {
                    dataField = dataField.Substring(removeString.Length);
                }
            }

            return dataField;
        }

        /// <summary>
        /// Returns null and sets error when no header matches, when no axis is mandatory, or when a
        /// mandatory axis is missing. An empty header list throws instead.
        /// </summary>
        public static ValidatedSensorRecord ValidateAxis(SensorRecord sensorRecord, out string error)
        {
            error = "";

            if (XMLParser.GenericSensorHeaders.SensorHeaders.IsNullOrEmpty())
            {
                throw new FileNotFoundException("The GenericSensorHeader.xml not found", "The GenericSensorHeader.xml");                
            }
            //find related sensor header in generic sensor headers.
            var sensorHeader = XMLParser.GenericSensorHeaders.SensorHeaders.FirstOrDefault(header => header.Headers.Contains(sensorRecord.Sensor.SensorType.ToString(), StringComparer.OrdinalIgnoreCase));
            if (sensorHeader == null)
            {
                error = "No header find in xml for sensor type stored in file. Check in GenericSensorHeader.xml for requested loaded sensor.";
                return null;
            }

            // check if headers are okay
            var validAxisHeaders = true;

            //flag to set if mandatory axes are defined:
            var isMandatoryAxisFoundInDefinitions = false;

            var validatedSensorRecord = new ValidatedSensorRecord { CorrespondingRecord = sensorRecord };

            var validatedData = new System.Collections.Generic.List<double>();
            var missingAxes = new StringBuilder(20);

            // loop through the axis defined in generic sensor.
            foreach (var axis in sensorHeader.Axes)
            {
                // only validate the mandatory axes
                if (axis.DPMandatory)
                {
                    isMandatoryAxisFoundInDefinitions = true;
                    var isMandatoryAxisFound = false;

                    // Only the first metadata entry's field names are checked. Data is indexed by
                    // the same position, so Data must follow that field order.
                    for (var i = 0; i < sensorRecord.Metadata[0].DataFields.Length; ++i)
                    {
                        var metaName = sensorRecord.Metadata[0].DataFields[i];

                        //check if metadata axis name is equal to mandatory axis name or check if axisname is one of the supported names.
                        if (axis.Name.Equals(metaName, StringComparison.InvariantCultureIgnoreCase) ||
                            axis.SupportedNames.Any(name => name.Equals(metaName, StringComparison.InvariantCultureIgnoreCase)) ||
                            (sensorHeader.Axes.Length == 1))
                        {
                            // The validated values follow the header's order of mandatory axes,
                            // not the record's order.
                            validatedData.Add(sensorRecord.Data[i]);
                            isMandatoryAxisFound = true;
                            break;
                        }
                    }

                    if (!isMandatoryAxisFound)
                    {
                        // add axis name for mesage
                        missingAxes.Append(axis.Name);
                        missingAxes.Append(", ");
                        validAxisHeaders = false;
                    }
                }
            }

            if (!isMandatoryAxisFoundInDefinitions)
            {
                error = "Ambiguous sensor definition. Mandatory axes not defined. Check in GenericSensorHeader.xml for mandatory axes.";
                return null;
            }

            if (!validAxisHeaders)
            {
                string errMsg = missingAxes.ToString();
                // Trims the trailing ", " left after the last name.
                error = string.Format("Mandatory axis are missing:{0}", errMsg.TrimEnd(", ".ToCharArray()));
                return null;
            }

            validatedSensorRecord.Data = validatedData.ToArray();

            return validatedSensorRecord;
        }
    }
}
