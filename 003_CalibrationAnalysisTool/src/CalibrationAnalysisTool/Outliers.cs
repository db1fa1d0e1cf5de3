/*
 * Records an outlier by sample index and axis, with helpers that name the axis and count the
 * outliers on one axis.
 */
using System.Collections.Generic;

namespace CalibrationAnalysisTool
{
    public class Outliers
    {
        public int index;
        public int axis_index;

        public Outliers() { }

        public Outliers(int _index, int _axisIndex)
        {
            index = _index;
            axis_index = _axisIndex;
        }

        public string Print()
        {
            // Axes 0, 1 and 2 map to x, y and z; any other index returns null.
            switch (axis_index)
            {
                case 0:
                    return "x";
                case 1:
                    return "y";
                case 2:
                    return "z";
                default:
                    return null;
            }
        }

        /// <summary>
        /// An empty list gives 0; a null list throws when enumerated.
        /// </summary>
        public static int AxisCount(List<Outliers> outliers, int axis)
        {
            int res = 0;
            foreach(var item in outliers)
            {
                if(item.axis_index == axis)
                {
                    res++;
                }
            }
            return res;
        }
    }
}
