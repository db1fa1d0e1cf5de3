using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace MergeXml
{
  static class Program
  {
    private const string KnownSensorsXml = "KnownIntelSensors.xml";
    private const string SensorDefinitionsXml = "ISS_Sensor_Definitions.xml";

    private static void Main(string[] args)
    {
      // args[0] is the output directory and args[1] the workspace, laid out as
      // workspace\platform\firmware.
      if (args == null || args.Length < 2)
      {
        throw new ArgumentException("not enough arguments were supplied");
      }

      // initialize paths
      var outputPath = args[0];
      var workSpacePath = args[1];

      // ensure the output directory exists
      if (!Directory.Exists(outputPath))
      {
        Directory.CreateDirectory(outputPath);
      }

      // create the known sensors file to merge into
      CreateKnownSensorsBaseFile(outputPath);

      var dir = new DirectoryInfo(workSpacePath);
      if (!dir.Exists)
      {
        throw new DirectoryNotFoundException("Directory does not exist or could not be found: " + workSpacePath);
      }

      CreateDefinitionBaseFile(outputPath, dir);

      // get platforms sub directory
      // get firmware sub directory
      // get KnownSensorsXml and SensorDefinitionsXml
      // merge them into the output directory
      foreach (var dirPlat in dir.GetDirectories())
      {
        foreach (var dirFw in dirPlat.GetDirectories())
        {
          // merge sensor definitions
          MergeSensorDefinitionsXml(outputPath + "\\" + SensorDefinitionsXml,
            dirFw.FullName + "\\" + SensorDefinitionsXml, outputPath + "\\" + SensorDefinitionsXml);

          var firmware = dirFw.Name;

          var plat = dirPlat.Name;

          // merge known sensors xml
          MargeKnownIntelSensorsXml(dirFw.FullName + "\\" + KnownSensorsXml, outputPath + "\\" + KnownSensorsXml, plat, firmware);
        }
      }
    }

    private static void CreateDefinitionBaseFile(string outputPath, DirectoryInfo dir)
    {
      var newestFirmware = -1;
      var file = "";
      foreach (var dirPlat in dir.GetDirectories())
      {
        // get all directories off this platform as they should represent the firmwares
        var dirFw = dirPlat.GetDirectories();
        for (var i = 0; i < dirFw.Length; i++)
        {
          var path = dirFw[i].FullName + "\\" + SensorDefinitionsXml;
          if (!File.Exists(path)) continue;

          // set a default in case a firmware doesn't have a version
          if (string.IsNullOrEmpty(file))
          {
            file = path;
          }

          // get the directory name and lets see if we can find the last
          // number used with a . as a deliminator with the intention
          // of getting the newest sensor definitions file
          var dirFwName = dirFw[i].Name;
          if (dirFwName.LastIndexOf(".") < 0) continue;

          // see if these letters after the . are a number
          var fwVer = dirFwName.Substring(dirFwName.LastIndexOf(".") + 1);
          var fwVerInt = -1;
          var isInt = int.TryParse(fwVer, out fwVerInt);

          // is it? if so then lets kindly steal that file as it seems to be
          // the newest
          if (!isInt || newestFirmware >= fwVerInt) continue;

          newestFirmware = fwVerInt;
          file = path;
        }
      }

      // With no definitions file in any firmware directory no base file exists, and the merge in
      // Main returns early because the output path is missing.
      if (!string.IsNullOrEmpty(file))
      {
        CopyFile(file, outputPath + "\\" + SensorDefinitionsXml);
      }
    }

    private static void MargeKnownIntelSensorsXml(string fileToMarge, string outputPath, string plat, string firmware)
    {
      if (!File.Exists(fileToMarge)) return;

      // The output file must already exist, which is why Main creates it with an empty Sensors
      // root before any merge.
      var result = XDocument.Load(outputPath);
      var sourceDoc = XDocument.Load(fileToMarge);

      // merge the files
      var platform = sourceDoc.Element("Platform");
      foreach (var node in platform.Descendants("Sensor"))
      {
        // Each sensor is tagged with the platform directory name so it stays traceable once all
        // platforms share one Sensors root.
        node.SetAttributeValue("ISSVersion", plat);
      }

      platform.Add(new XAttribute("ISSVersion", plat));
      platform.Add(new XAttribute("Firmware", firmware));
      result.Root.Add(platform);
      
      result.Save(outputPath);
    }

    private static void CreateKnownSensorsBaseFile(string outputPath)
    {
      var doc = new XDocument(new XElement("Sensors"));
      doc.Save(outputPath + "\\" + KnownSensorsXml);
    }

    /*
     * Files are merged based on vendors. If there is a match then sensor type is then looked at.
     * If those are a match then their models are then looked at. Of those models a match that has the same properties at a <Model> level
     * then that model is skipped. If not then it is added.
     */
    private static void MergeSensorDefinitionsXml(string path1, string path2, string outputPath)
    {
      if (!File.Exists(path1) || !File.Exists(path2)) return;

      var doc1 = XDocument.Load(path1);
      var doc2 = XDocument.Load(path2);

      var sensorVendors1 = doc1.Descendants("SensorVendors").Elements().ToList();
      var sensorVendors2 = doc2.Descendants("SensorVendors").Elements().ToList();

      // Throws NullReferenceException if either element lacks the attribute, so every vendor,
      // sensor type and model must carry the attributes being compared.
      Func<XElement, XElement, string, bool> attributeMatches = (elm1, elm2, attr) => elm1.Attribute(attr).Value == elm2.Attribute(attr).Value;

      // see if the <Model> tag already has matching properties in the list provided
      Func<List<XElement>, XElement, bool> hasMatchingModel = (elmList, elm) => 
        elmList.Any(e => attributeMatches(e, elm, "ModelName") && attributeMatches(e, elm, "ModelId"));

      foreach (var vendor1 in sensorVendors1)
      {
        // Vendors present only in the second file are skipped and never added to the output.
        var vendor2 = sensorVendors2.Find(x => attributeMatches(x, vendor1, "VendorId"));
        if (vendor2 == null) continue;

        // we have a match, now lets see if the sensor types match in the 2 vendors
        var sensorTypes1 = vendor1.Elements().ToList();
        var sensorTypes2 = vendor2.Elements().ToList();

        // now we have the vendors lets work out the sensor types
        foreach (var sensorType1 in sensorTypes1)
        {
          var sensorType2 = sensorTypes2.Find(x => attributeMatches(x, sensorType1, "SensorTypeId"));
          if (sensorType2 == null) continue;

          // Matched sensor types are removed here, so whatever is left in sensorTypes2 after the
          // loop exists only in the second file and is appended below.
          sensorTypes2.Remove(sensorType2);

          // we have a match, work out the models
          var models1 = sensorType1.Descendants("Model").ToList();

          // see if each model has a matching ModelId and ModelName
          // if not we need to add it
          var models2 = sensorType2.Descendants("Model").Where(x => !hasMatchingModel(models1, x)).ToList();

          // Models from the second file are appended only when their ModelName and ModelId pair is
          // not already present in the first file's sensor type, so repeated runs do not duplicate
          // models.
          if (models1.Count == 0)
          {
            sensorType1.Add(models2);
          }
          else
          {
            // Inserting after the last existing model keeps the second file's models grouped
            // together after the first file's ones.
            models1.LastOrDefault().AddAfterSelf(models2);
          }
        }

        if (sensorTypes2.Count <= 0) continue;

        if (sensorTypes1.Count == 0)
        {
          vendor1.Add(sensorTypes2);
        }
        else
        {
          sensorTypes1.LastOrDefault().AddAfterSelf(sensorTypes2);
        }
      }

      // save the file
      doc1.Save(outputPath);
    }

    /// <summary>
    /// Copies a file, clearing the read-only flag on an existing destination first.
    /// </summary>
    /// <param name="sourceFileName"></param>
    /// <param name="destFileName"></param>
    private static void CopyFile(string sourceFileName, string destFileName)
    {
      var sourceFile = new FileInfo(sourceFileName);
      if (sourceFile.Exists)
      {
        var destFile = new FileInfo(destFileName);
        if (destFile.Exists)
        {
          // The OverWrite will fail if the target is ReadOnly,
          //   So make sure that it isn't!
          destFile.Attributes = destFile.Attributes & ~FileAttributes.ReadOnly;
        }
        else
        {
          // The file doesn't exist - does the directory exist?
          var dir = destFile.DirectoryName;
          if (!Directory.Exists(dir))
          {
            Directory.CreateDirectory(dir);
          }
        }

        File.Copy(sourceFileName, destFileName, true);
      }
      else
      {
        throw new FileNotFoundException(sourceFileName);
      }
    }
  }
}
