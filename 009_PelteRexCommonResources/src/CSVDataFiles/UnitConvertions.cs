/*
 * Normalizes the units of a SensorRecord's data fields against sensor definitions loaded from XML,
 * kept in two lazily filled static caches. ConvertSensordRecordUnitToDefault walks the fields of
 * Metadata[0], converts each value whose unit is known into the base or Windows base unit, and
 * rewrites that field's unit name. AddDefaultUnitForWindows only fills in unit names from the
 * definitions and leaves values alone. Data, DataFields and DataFieldUnits are indexed in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelteRex.CommonResources.CSVDataFiles
{
    public class UnitConvertions
    {
        private static SensorHeader[] _definedHeaders;
        private static IEnumerable<SensorHeader> DefinedHeaders
        {
            get
            {
                // A failed load is cached as an empty array, so the XML is not read again and
                // later lookups simply find no header.
                if (_definedHeaders == null)
                {
                    try
                    {
                        _definedHeaders = XMLParser.GenericSensorHeaders.SensorHeaders;
                    }
                    catch (Exception)
                    {
                        _definedHeaders = new SensorHeader[] {};
                    }
                }
                return _definedHeaders;
            }
        }

        private static SensorDefs CustomSensorLookup
        {
            get
            {
                // Same lazy pattern: a failed load leaves an empty SensorDefs, which is never
                // replaced.
                if (_customSensorLookup == null)
                {
                    try
                    {
                         _customSensorLookup = CustomSensorXMLParser.SensorDefinitions;
                    }
                    catch (Exception)
                    {
                        _customSensorLookup = new SensorDefs();
                    }
                }
                return _customSensorLookup;
            }
        }

        private static SensorDefs _customSensorLookup;


        private static bool CheckedIfAxisHaveUnits(SensorType sensorType, string axisName)
        {
            // Matches a header whose Headers list holds the sensor type's description, ignoring
            // case. With no match the method returns false, which makes the caller skip the field.
            var axesComponent = DefinedHeaders.FirstOrDefault(header => header.Headers.Contains(sensorType.GetDescriptionOrDefault(), StringComparer.OrdinalIgnoreCase));
            if (axesComponent == null)
                return false;
            var axes = axesComponent.Axes;
            // Timestamp sensors are judged by their first axis alone, whatever the field name.
            if(sensorType == SensorType.TimeStamp)
            {
                return axes[0].UnitSet != null;
            }
            if (!axes.Any())
            {
                throw new ArgumentException("Headers could not be converted. Coudn't find any axis for these sensor");
            }
            // Axis names compare case-sensitively; the result is true only when the named axis
            // exists and has a UnitSet.
            return !axes.Where(axis => axis.Name.Equals(axisName)).IsNullOrEmpty() && axes.First(axis => axis.Name.Equals(axisName)).UnitSet != null;
        }

        /// <summary>
        /// Precondition: CheckedIfAxisHaveUnits returned true for the same arguments, so a matching
        /// header and axis exist.
        /// </summary>
        private static UnitSet GetDefaultUnit(SensorType sensorType, string axisName)
        {
            var axesComponent = DefinedHeaders.FirstOrDefault(header => header.Headers.Contains(sensorType.GetDescriptionOrDefault(), StringComparer.OrdinalIgnoreCase));
            var axes = axesComponent.Axes;
            if (sensorType == SensorType.TimeStamp)
            {
                return axes[0].UnitSet;
            }
            if (axes.Any())
            {
                if(!axes.Where(axis => axis.Name.Equals(axisName)).IsNullOrEmpty())
                    return axes.First(axis => axis.Name.Equals(axisName)).UnitSet;
                throw new ArgumentException("Axis headers contain errors");
            }
            throw new ArgumentException("Headers could not be converted. Coudn't find any axis");
        }

        /// <summary>
        /// Convertion of units for CSV reports
        /// </summary>
        /// <param name="record">Sensor record</param>
        public static void ConvertSensordRecordUnitToWindowsDefault(SensorRecord record)
        {
            ConvertSensordRecordUnitToDefault(record, true);
        }

        /// <summary>
        /// Convertion of units for CSV reports
        /// </summary>
        /// <param name="record">Sensor record</param>
        public static void ConvertSensordRecordUnitToDefault(SensorRecord record, bool ifWindowsDefault = false)
        {
            // Throws before any field is touched.
            if (record.Sensor.SensorType == SensorType.Unknown) throw new ArgumentException("Record without sensorType");

            //Special parsing - "Timestamp".. units from timestamp in seconds (or whatever) not in default miliseconds.
            for (var i = 0; i < record.Metadata[0].DataFields.Length; i++)
            {
                //Real TimeStamp axis defined in headers.xml. Custom TimeStamp has only units in name
                if(CheckedIfAxisHaveUnits(record.Sensor.SensorType, record.Metadata[0].DataFields[i]))
                {
                    var unit = GetDefaultUnit(record.Sensor.SensorType, record.Metadata[0].DataFields[i]);
                    // A file unit "MS" matches an entry named "ms" because case is ignored; a unit
                    // with no entry leaves the field unchanged.
                    var csvUnitEntry =
                        unit.Units.FirstOrDefault(
                            e =>
                            string.Equals(e.Name, record.Metadata[0].DataFieldUnits[i],
                                          StringComparison.InvariantCultureIgnoreCase));

                    if (csvUnitEntry != null)
                    {
                        UnitsEnum csvUnit;
                        UnitsEnum defaultUnit;

                        // A failed parse leaves the value 0, which is checked below as None.
                        Enum.TryParse(csvUnitEntry.MapTo, true, out csvUnit);
                        // The target unit name is parsed case-sensitively, unlike MapTo above.
                        Enum.TryParse(ifWindowsDefault ? unit.BaseWindowsUnit : unit.BaseUnit, out defaultUnit);

                        if (csvUnit == UnitsEnum.None || defaultUnit == UnitsEnum.None)
                        {
                            throw new ArgumentException("Units for " + record.Metadata[0].DataFields[i] + " are not valid or not found in file.");
                        }

                        // When the units already agree, the value and unit name stay as they are;
                        // otherwise the value is converted as a float and the unit name replaced
                        // by the target.
                        if (!csvUnit.Equals(defaultUnit))
                        {
                            record.Data[i] = Units.Convert(csvUnit, defaultUnit, (float)record.Data[i]);
                            record.Metadata[0].DataFieldUnits[i] = ifWindowsDefault ? unit.BaseWindowsUnit : unit.BaseUnit;
                        }
                    }
                }
            }
        }

        public static void AddDefaultUnitForWindows(SensorRecord record)
        {
            if (record.Sensor.SensorType == SensorType.Custom)
            {
                // Custom sensors are looked up by CsvSensorName among Windows definitions; with no
                // match the record is left untouched.
                var customSensorHeader = CustomSensorLookup.CustomSensors.CustomSensorsArray.FirstOrDefault(header => header.Name.Equals(record.CsvSensorName, StringComparison.OrdinalIgnoreCase) && header.SupportedSystemType == CustomSensorOsType.Windows);
                if (customSensorHeader == null)
                    return;
                // Search defined units in xml
                for (var i = 0; i < record.Metadata[0].DataFields.Length; i++)
                {
                    var findingFields = customSensorHeader.Fields.Where(
                        e => e.FriendlyName.Equals(record.Metadata[0].DataFields[i])).ToList();
                    // A unit is set only when exactly one field has this friendly name; no match
                    // or duplicates keep the existing unit.
                    if (findingFields.Count == 1)
                    {
                        record.Metadata[0].DataFieldUnits[i] = findingFields.First().Units;
                    }
                }
            }
            else // Load default units
            {
                // Here the header is matched on its Type, not on its Headers list as in the
                // conversion path.
                var sensorHeader = DefinedHeaders.FirstOrDefault(header => header.Type.Equals(record.Sensor.SensorType.GetDescriptionOrDefault(), StringComparison.OrdinalIgnoreCase));
                if(sensorHeader == null)
                    return;
                for (var i = 0; i < record.Metadata[0].DataFields.Length; i++)
                {
                    var findingFields =
                        sensorHeader.Axes.Where(e => e.Name.Equals(record.Metadata[0].DataFields[i])).ToList();
                    if (findingFields.Count == 1)
                    {
                        var dataFiled = findingFields.First();
                        // Axes without a UnitSet keep their current unit name.
                        if(dataFiled.UnitSet != null)
                            record.Metadata[0].DataFieldUnits[i] = findingFields.First().UnitSet.BaseWindowsUnit;
                    }
                }
            }
        }
    }
}
