/*
 * Pairs a sensor record with the mandatory-axis values picked from it.
 */
namespace PelteRex.CommonResources
{
    public class ValidatedSensorRecord
    {
        public SensorRecord CorrespondingRecord { get; internal set; }
        public double[] Data { get; internal set; }
    }
}
