/*
 * Checks how consistent several calibration results are. Each matrix's rows are treated as
 * vectors, the mean row vector over all matrices is formed, and every row's angle from that mean
 * is measured in degrees. calculate stores the largest angle and the largest per-row standard
 * deviation of the angles; stdAngleOk and maxAngleOk compare these with 0.5 and 4.00.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brirelin.MathUtils;

namespace CalibrationToolGUI
{
    public class Comparer
    {
        private const double stdLimit = 0.5;
        private const double angleLimit = 4.00;
        /// <summary>
        /// 180 divided by pi; converts the Acos result from radians to degrees.
        /// </summary>
        private const double radToDeg = 57.29577951308232;


        private int lines;

        public List<Matrix> averages { get; set; }
        public double stdAngle { get; set; }
        public double maxAngle { get; set; }
        public bool stdAngleOk
        {
            get
            {
                return this.stdAngle <= stdLimit;
            }
        }
        public bool maxAngleOk
        {
            get
            {
                return this.maxAngle <= angleLimit;
            }
        }

        public Comparer(List<Matrix> averages)
        {
            this.averages = averages;
            // The row count comes from the first matrix, and every matrix is read for this many
            // rows; an empty list throws here.
            this.lines = averages[0].Rows;
        }


        /// <summary>
        /// Sample standard deviation, dividing by n - 1. A single value gives 0/0, which is NaN,
        /// and the max in calculate never picks NaN.
        /// </summary>
        private double CalculateStdDev(IEnumerable<double> values)
        {
            double ret = 0;
            if (values.Count() > 0)
            {
                //Compute the Average      
                double avg = values.Average();
                //Perform the Sum of (value-avg)_2_2      
                double sum = values.Sum(d => Math.Pow(d - avg, 2));
                //Put it all together      
                ret = Math.Sqrt((sum) / (values.Count() - 1));
            }
            return ret;
        }

        public void calculate()
        {
            // Sums the row vectors, then divides by the matrix count; for two-element rows, (1,0)
            // and (0,1) average to (0.5,0.5).
            Vector[] thetaV = new Vector[lines];
            for (int row = 0; row < lines; row++)
            {
                thetaV[row] = new Vector(averages[0].getRow(row));
            }
            for (int i = 1; i < averages.Count; i++)
            {
                for (int row = 0; row < lines; row++)
                {
                    thetaV[row] = thetaV[row] + new Vector(averages[i].getRow(row));
                }
            }
            for (int row = 0; row < lines; row++)
            {
                thetaV[row] = thetaV[row] / (double)averages.Count;
            }

            maxAngle = 0.0;
            List<double[]> anglesPerFile = new List<double[]>();
            // Angles indexed by row, then by matrix; these feed the standard deviation.
            List<double[]> anglesPerLine = new List<double[]>();
            for (int i = 0; i < lines; i++)
            {
                anglesPerLine.Add(new double[averages.Count]);
            }
            for (int j = 0; j < averages.Count; j++)
            {
                anglesPerFile.Add(new double[lines]);
                for (int row = 0; row < lines; row++)
                {
                    Vector theta2 = new Vector(averages[j].getRow(row));
                    // The angle is the Acos of the dot product over the product of norms; in the
                    // example above, (1,0) against (0.5,0.5) gives 0.5/0.7071, which is 45
                    // degrees.
                    double angle = radToDeg * Math.Acos((theta2.innerProduct(thetaV[row])) / (theta2.norm() * thetaV[row].norm()));
                    anglesPerFile[j][row] = angle;
                    anglesPerLine[row][j] = angle;
                    if (angle > maxAngle)
                        maxAngle = angle;
                }
            }

            // Calculate STD
            stdAngle = 0;
            for (int row = 0; row < lines; row++)
            {
                double std = CalculateStdDev(anglesPerLine[row]);
                if (std > stdAngle)
                    stdAngle = std;
            }
        }
    }
}
