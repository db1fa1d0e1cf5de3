/*
 * Keeps a list of matrices and drops entries by index.
 */
using Brirelin.MathUtils;
using System.Collections.Generic;
using System.Linq;

namespace CalibrationAnalysisTool
{
    public class MatrixStat
    {
        public List<Matrix> data;
        public MatrixStat()
        {
            data = new List<Matrix>();
        }

        public void RemoveAllOutliers(HashSet<int> outliers)
        {
            if(outliers.Count == 0)
            {
                return;
            }
            // Indices are removed from highest to lowest so that earlier removals do not shift
            // later ones; indices past the end are skipped.
            foreach(int outlier in outliers.OrderByDescending(x => x))
            {
                if(data.Count > outlier)
                {
                    data.RemoveAt(outlier);
                }
            }
        }
    }
}
