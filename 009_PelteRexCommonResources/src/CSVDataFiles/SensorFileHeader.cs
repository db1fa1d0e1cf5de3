/*
 * Holds the parts parsed from one CSV column caption: its kind, sensor type, axis, unit and a
 * numeric ID that defaults to 0. Properties are set only through the constructor.
 */
namespace PelteRex.CommonResources.CSVDataFiles
{
    internal class SensorFileHeader
    {
        private readonly string _originalRepresentation;

        public enum HeaderType
        {
            SensorAxis,
            Timestamp,
            Unknown
        }

        public HeaderType TypeOfHeader { get; private set; }
        public string TypeOfSensor { get; private set; }
        public string Axis { get; private set; }
        public string Unit { get; private set; }

        public int ID { get; private set; }

        public SensorFileHeader(string caption, HeaderType typeOfHeader, string typeOfSensor, string axis, string unit, int id = 0)
        {
            _originalRepresentation = caption;
            TypeOfHeader = typeOfHeader;
            TypeOfSensor = typeOfSensor;
            Axis = axis;
            Unit = unit;
            ID = id;
        }

        /// <summary>
        /// Returns the caption exactly as it was read, not one rebuilt from the parts.
        /// </summary>
        public override string ToString()
        {
            return _originalRepresentation;
        }
    }
}
