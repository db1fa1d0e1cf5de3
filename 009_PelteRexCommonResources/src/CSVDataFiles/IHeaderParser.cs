/*
 * Contract for turning one raw header entry into a SensorFileHeader.
 */
namespace PelteRex.CommonResources.CSVDataFiles
{
    internal interface IHeaderParser
    {
        #region Methods

        SensorFileHeader ParseHeader(string rawHeaderEntry);

        #endregion
    }
}
