/*
 * Turns one raw CSV column caption into a SensorFileHeader. It tries a whole-string,
 * case-insensitive timestamp pattern first, then splits the caption as a sensor caption, and
 * otherwise returns an Unknown header with no parts. Sensor captions come in a hyphen form,
 * Type-Axis-Unit, or a dot form, Type.Axis{id}[unit]; whichever separator comes first picks the
 * form. Misplaced braces or brackets in the dot form throw FormatException instead of giving an
 * Unknown header.
 */
using System;
using System.Text.RegularExpressions;

namespace PelteRex.CommonResources.CSVDataFiles
{
    internal class HeaderParser: IHeaderParser
    {
        private const char OLD_SEPARATOR = '-';
        private const char NEW_SEPARATOR = '.';
        /// <summary>
        /// Unanchored and case-insensitive, so any timestamp unit that merely contains one of these
        /// words, such as "SystemTime", counts as a special value.
        /// </summary>
        private readonly Regex _oldSpecialValuesPattern = new Regex(@"(Received|System|Relative)", RegexOptions.IgnoreCase);

        private static readonly Regex NewTimestampRegex = new Regex(@"(Timestamp|Time)\s?(\[(?<Unit>\S+)\])?");
        private static readonly Regex OldTimestampRegex = new Regex(@"Timestamp-(?<Unit>\S+)");
        /// <summary>
        /// Both patterns are joined into one anchored, case-insensitive alternation, and either
        /// branch fills the shared Unit group.
        /// </summary>
        private static readonly Regex _timestampRegex = OrRegex(NewTimestampRegex, OldTimestampRegex);

        public SensorFileHeader ParseHeader(string rawHeaderEntry)
        {
            // Order matters: a caption like "Timestamp-ms" also holds a hyphen and would otherwise
            // be split as a sensor caption with type "Timestamp" and axis "ms".
            SensorFileHeader result = TryMatchTimestamp(rawHeaderEntry);
            if (result != null) return result;

            result = TryMatchSensor(rawHeaderEntry);
            if (result != null) return result;

            return new SensorFileHeader(rawHeaderEntry, SensorFileHeader.HeaderType.Unknown, null, null, null);
        }

        private SensorFileHeader TryMatchTimestamp(string rawHeaderEntry)
        {
            Match m = _timestampRegex.Match(rawHeaderEntry);
            if (!m.Success) return null;

            // Empty when the first branch matched with no bracketed unit, e.g. "Time"; that empty
            // string becomes the Unit.
            string unit = m.Groups["Unit"].Value;
            string typeOfSensor;
            string axis;
            // Example: "Timestamp-Received" gives Axis "Received" and a null Unit, while
            // "Timestamp [ms]" gives Axis "Timestamp" and Unit "ms". TypeOfSensor is "Timestamp"
            // in both cases because typeOfSensor is passed in the unit position.
            if (_oldSpecialValuesPattern.IsMatch(unit))
            {
                axis = unit;
                typeOfSensor = null;
            }
            else
            {
                axis = SensorFileHeader.HeaderType.Timestamp.ToString();
                typeOfSensor = unit;
            }

            return new SensorFileHeader(rawHeaderEntry, SensorFileHeader.HeaderType.Timestamp, SensorFileHeader.HeaderType.Timestamp.ToString(), axis, typeOfSensor);
        }

        private SensorFileHeader TryMatchSensor(string rawHeaderEntry)
        {
            string type = null, axis = null, unit = null, id = null;
            if (!string.IsNullOrEmpty(rawHeaderEntry))
            {
                int indexOfOldSeparator = rawHeaderEntry.IndexOf(OLD_SEPARATOR);
                int indexOfNewSepartor = rawHeaderEntry.IndexOf(NEW_SEPARATOR);
                bool? useOldSeparatorResult = null;
                // The two indexes can only be equal when both are -1, since one position holds a
                // single character.
                if (indexOfOldSeparator != indexOfNewSepartor) // if there is neither hyphen nor dot, its invalid
                {
                    if (indexOfOldSeparator == -1) // no hyphen, it must be new protocol
                        useOldSeparatorResult = false;
                    else if (indexOfNewSepartor == -1) // no dot, it must be old protocol
                        useOldSeparatorResult = true;
                    else // we have both dot and hyphen, hyphen must be earlier to be accepted as valid identifier
                        useOldSeparatorResult = indexOfOldSeparator < indexOfNewSepartor;
                }

                if (useOldSeparatorResult != null)
                {
                    var useOldSeparator = useOldSeparatorResult.Value;
                    
                    char[] separators = useOldSeparator ? new[] { OLD_SEPARATOR } : new[] { NEW_SEPARATOR };
                    // Empty entries are removed, so doubled separators are tolerated and a leading
                    // separator makes the next part the type; in the dot form anything after a
                    // second dot is ignored.
                    string[] headerComponents = rawHeaderEntry.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                    if (headerComponents.Length > 0)
                        type = headerComponents[0];
                    if (headerComponents.Length > 1)
                    {
                        string tmp = headerComponents[1];
                        if (useOldSeparator)
                            axis = tmp;
                        else
                        {
                            // LastIndexOf means only the final brace and bracket pair count.
                            // Example: for "X{2}[g]" the indexes are 1, 3, 4 and 6, giving Axis
                            // "X", id "2" and Unit "g".
                            var indexOfIdOpen = tmp.LastIndexOf('{');
                            var indexOfIdClose = tmp.LastIndexOf('}');
                            var indexOfUnitOpen = tmp.LastIndexOf('[');
                            var indexOfUnitClose = tmp.LastIndexOf(']');

                            // A brace at index 0 does not start an id, and any later closing brace
                            // then fails the check in the else branch.
                            if (indexOfIdOpen > 0)
                            {
                                ThrowIfInvalidFormat(() => indexOfIdClose < 0 || indexOfIdClose < indexOfIdOpen);
                                // The unit bracket must come after the id, so "X[g]{2}" throws.
                                ThrowIfInvalidFormat(() => indexOfUnitOpen != -1 && indexOfUnitOpen < indexOfIdClose);
                                ThrowIfInvalidFormat(() => indexOfUnitClose != -1 && indexOfUnitClose < indexOfIdClose);

                                axis = tmp.Substring(0, indexOfIdOpen);
                                indexOfIdOpen += 1;
                                id = tmp.Substring(indexOfIdOpen, indexOfIdClose - indexOfIdOpen);
                            }
                            else
                            {
                                ThrowIfInvalidFormat(()=> indexOfIdClose > 0);
                            }

                            if (indexOfUnitOpen > 0)
                            {
                                ThrowIfInvalidFormat(() => indexOfUnitClose < 0 || indexOfUnitClose < indexOfUnitOpen);

                                if (axis == null)
                                {
                                    axis = tmp.Substring(0, indexOfUnitOpen);
                                }
                                indexOfUnitOpen += 1;
                                unit = tmp.Substring(indexOfUnitOpen, indexOfUnitClose - indexOfUnitOpen);
                            }
                            else
                            {
                                ThrowIfInvalidFormat(() => indexOfUnitClose > 0);
                            }

                            if (axis == null)
                            {
                                axis = tmp;
                            }
                        }
                    }
                    // Only the hyphen form reads a unit here: "Accelerometer-X-g" gives type
                    // Accelerometer, axis X and unit g.
                    if (headerComponents.Length > 2 && useOldSeparator)
                        unit = headerComponents[2];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
            // Only type, axis and id are trimmed; the unit keeps its spacing.
            if (type != null) type = type.Trim();
            if (axis != null) axis = axis.Trim();
            if (id != null) id = id.Trim();
            
            return new SensorFileHeader(rawHeaderEntry, SensorFileHeader.HeaderType.SensorAxis, type, axis, unit, PrepareID(id));
        }

        private static void ThrowIfInvalidFormat(Func<bool> predicate)
        {
            if (predicate.Invoke())
                throw new FormatException("Invalid CSV header format. Accepted format is SensorName.FieldName{id}[unit]");
        }

        private int PrepareID(string idString)
        {
            int id;
            if (!Int32.TryParse(idString, out id))
                id = 0;
            return id;
        }

        private static Regex OrRegex(Regex newRegexPattern, Regex oldRegexPattern)
        {
            // Regex.ToString returns the pattern text, so the two patterns are joined as strings,
            // and the outer anchors force the whole caption to match one branch.
            return new Regex(@"^(?i:" + newRegexPattern + "|" + oldRegexPattern + ")$");
        }
    }
}
