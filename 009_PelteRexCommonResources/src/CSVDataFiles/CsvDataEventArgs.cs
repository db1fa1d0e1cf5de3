/*
 * Holds a string-dictionary event payload and a helper that rewinds a StreamReader and returns its
 * first line, split into fields, as the headers.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace PelteRex.CommonResources.CSVDataFiles
{
	public class CsvDataEventArgs : System.EventArgs
    {
        public Dictionary<string, string> Data { get; set; }
    }

    public static class CsvFileUtils
    {
        public static String[] GetFileHeaders(StreamReader streamReader)
        {
            streamReader.BaseStream.Seek(0, SeekOrigin.Begin);

            // Clear the buffer so that we can start reading from beginning
            streamReader.DiscardBufferedData();


            // On an empty stream ReadLine returns null, and that null is passed to ToRecord as is.
            return ExtensionMethods.ToRecord(streamReader.ReadLine());
        }

    }
}
