namespace PelteRex.CommonResources.CSVDataFiles
{
    #region using directives

    using System.Collections.ObjectModel;

    #endregion

    /// <summary>
    /// Interface contract for an ICSVColumn.
    /// </summary>
    public interface ICSVColumn
    {
        #region Properties

        /// <summary>
        /// Name of the column as it appears in the file's header row.
        /// </summary>
        string Header { get; }

        /// <summary>
        /// Gets a read only collection view of values of this ICSVColumn
        /// </summary>
        ReadOnlyCollection<string> Data { get; }

        #endregion
    }
}
