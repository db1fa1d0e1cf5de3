namespace PelteRex.CommonResources.CSVDataFiles
{
    #region using directives

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    #endregion

    /// <summary>
    /// Disposable, so owners must dispose it to release the underlying file.
    /// </summary>
    public interface ICSVFile : IDisposable
    {
        #region Properties

        /// <summary>
        /// NumberOfLines has no stated rule here on whether the header row counts.
        /// </summary>
        int NumberOfColumns { get; }
        int NumberOfLines { get; }

        /// <summary>
        /// A collection of all the header names
        /// </summary>
        IEnumerable<string> Header { get; }

        /// <summary>
        /// Gets a collection of ICSVColumns, where each column consists of a header name
        /// and a collection of all the data associated with it.
        /// </summary>
        IEnumerable<ICSVColumn> AllData { get; }
        #endregion

        #region Methods

        /// <summary>
        /// Writes out any buffered data.
        /// </summary>
        void Flush();

        /// <summary>
        /// Returns each requested header mapped to a read-only view of its column values.
        /// </summary>
        Dictionary<string, ReadOnlyCollection<string>> ReadColumns(IEnumerable<string> headersToRead);

        /// <summary>
        /// Keys are header names; the bool reports whether the record was appended.
        /// </summary>
        bool AppendRecord(Dictionary<string, string> data);

        /// <summary>
        /// Used to write Data to the StreamWriter from this CSVFile.
        /// </summary>
        /// <param name="newData">The keys correspond to the headers in the CSVFile.
        /// Values are the list of strings in the order they are expected to be written to the CSVFile.</param>
        void WriteColumns(Dictionary<string, List<string>> newData);

        #endregion

        #region Events

        /// <summary>
        /// Listeners receive new data as it is added to the file.
        /// </summary>
        event EventHandler<CsvDataEventArgs> NewCsvFileData;

        #endregion
    }
}
