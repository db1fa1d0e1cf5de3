/*
 * Builds the log folder path rootDir\recordName_suffix\ and creates that folder unless told not
 * to. The suffix is either the local time as dd_MM_yy_HH_mm_ss or one more than the highest number
 * on an existing recordName_N subfolder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SensorViewer.Common.Utils
{
    public class LogPathBuilder
    {
        public static string BuildPath(string rootDir, string recordName, bool useTimestamp, bool createDirectory = true)
        {
            //get file name
            var folderSuffix = "_";
            if (useTimestamp)
            {
                // Two calls within the same second yield the same folder name.
                folderSuffix += DateTime.Now.ToString("dd_MM_yy_HH_mm_ss");
            }
            else
            {
                //find last-folder number           
                var highestNumber = Directory.GetDirectories(rootDir)
                    .Select(subdir => Regex.Match((new DirectoryInfo(subdir)).Name, "^" + Regex.Escape(recordName) + @"_(\d+)$"))
                    .Where(m => m.Success)
                    .Select(m => (int?)int.Parse(m.Groups[1].Value))
                    .Max();

                var lastFolder = highestNumber ?? -1;

                folderSuffix += (lastFolder + 1).ToString(); 
            }

            //get full path join folderSuffix
            var fullPath = rootDir + "\\" + recordName + folderSuffix + "\\";
            
            //create folder is not exist
            if (createDirectory && !Directory.Exists(fullPath))
            {
                Directory.CreateDirectory(fullPath);
            }

            return fullPath;
        }
    }
}
