using System;
using System.Collections.Generic;
using System.Linq;
using Brirelin.MathUtils;
namespace CalibrationAnalysisTool.Alg
{
    /// <summary>
    /// Class encapsulating all the data of a huge number of mappings from RGB to depth, which need to be calculated and decide on which one is to be used in IDP config.
    /// </summary>
    public class MappingStat
    {
        /// <summary>
        /// Creates the MappingStat entity
        /// </summary>
        public MappingStat()
        {
            data = new List<Matrix>();
            mappings = new List<Mapping>();
            final = Matrix.Identity(3);
            outlierIndexes = new List<int>();
        }

        /// <summary>
        /// A check that we have at least one good mapping, and all the mappings of the same type are confirmed
        /// </summary>
        /// <param name="paths">Different calibration paths</param>
        /// <param name="type">Type of the sensor</param>
        /// <param name="luid">Device ID</param>
        /// <returns>false if we don't have any good mapping. true if we have a good mapping</returns>
        public bool check(List<String> paths,SensorType type, String luid)
        {
            // No data means no mapping can be chosen, and final stays as the identity matrix.
            if (data.Count == 0)
            {
                return false;
            }
            // Meant to be called once per instance. mappings is never cleared, so a second call
            // counts the same matrices again.
            mappings.Add(new Mapping(data[0]));
            int i;
            for (int k = 1; k < data.Count; ++k)
            {
                for (i = 0; i < mappings.Count; ++i)
                {
                    // Matrix equality here relies on Matrix's == operator.
                    if (data[k] == mappings[i].mapping)
                    {
                        mappings[i].Add();
                        break;
                    }
                }
                // The inner loop ran to the end without a match, so this is a new distinct
                // mapping.
                if (i == mappings.Count)
                {
                    mappings.Add(new Mapping(data[k]));
                }
            }
            if (mappings.Count == 1)
            {
                final = mappings[0].mapping;
            }
            else
            {
                int maxId = 0;
                for (int j = 1; j < mappings.Count; ++j)
                {
                    // A strict less-than means a tie goes to the mapping seen first, which is the
                    // one earliest in data.
                    if (mappings[maxId].NumberOfTests < mappings[j].NumberOfTests)
                    {
                        maxId = j;
                    }
                }

                final = mappings[maxId].mapping;

                String msg = "Axis mapping is not the same for all " + type +", LUID is: "+ luid + " in files:";
                // Indexes in data must line up with paths. After RemoveAllOutliers the caller has
                // to remove the same entries from paths.
                for (i = 0; i < data.Count; ++i)
                {
                    if (final != data[i])
                    {
                        outlierIndexes.Add(i);
                        msg += "\n" + paths[i];
                    }
                }
                msg += "Please rerun full calibration on this device and make sure the manipulation sequence during the calibration is correctly performed.";
                // A single disagreeing run is logged as a warning and more than one as an error.
                // Either way the result is false, even though final has still been set.
                Logger.Instance.OnLogAdd(new AddLogEventArguments(outlierIndexes.Count > 1 ? LogType.Error : LogType.Warning, msg));
                return false;
            }
            return true;
        }

        public class Mapping
        {
            public Mapping(Matrix _mapping)
            {
                mapping = _mapping;
                NumberOfTests = 1;
            }
            public void Add()
            {
                NumberOfTests++;
            }
            public Matrix mapping;
            public int NumberOfTests;
        }
        
        /// <summary>
        /// Utility method for removing outliers from the set of mappings, before we decide which one is the correct.
        /// Typically, outliers are the faulty calibration files
        /// </summary>
        /// <param name="outliers">Set of outliers</param>
        public void RemoveAllOutliers(HashSet<int> outliers)
        {
            if (outliers.Count == 0)
            {
                return;
            }
            // Removing in descending order keeps the lower indexes valid while removing; indexes
            // past the end are skipped.
            foreach(var c in outliers.OrderByDescending(x => x))
            {
                if (data.Count > c)
                {
                    data.RemoveAt(c);
                }
            }
        }

        /// <summary>
        /// Complete matrix of mappings
        /// </summary>
        public List<Matrix> data;
        private List<Mapping> mappings;

        /// <summary>
        /// The chosen mapping matrix out of all mappings
        /// </summary>
        public Matrix final;

        /// <summary>
        /// The identified outliers
        /// </summary>
        public List<int> outlierIndexes;
    }
}
