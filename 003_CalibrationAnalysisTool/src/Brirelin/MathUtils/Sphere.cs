/*
 * Places point index of totalPoints on the unit sphere along a golden-angle spiral. y steps evenly
 * between -1 and 1, and each point turns π(3-√5) radians further about the y axis.
 */
using Brirelin.Core;
using System;

namespace Brirelin.MathUtils
{
    public class Sphere
    {
        public static Vector NewPoint2Sphere(int index, int totalPoints)
        {
            double offset = 2.0 / totalPoints;
            double increment = Math.PI * (3.0 - Math.Sqrt(5));

            Vector v = Vector.Zeros(3);
            // With 4 points the offset is 0.5, so index 0 gets y = -0.75 and radius sqrt(1-0.5625)
            // ≈ 0.661.
            v[1] = ((index * offset) - 1) + (offset / 2);
            double r = Math.Sqrt(1 - v[1] * v[1]);

            double phi = (index % totalPoints) * increment;

            v[0] = Math.Cos(phi) * r;
            v[2] = Math.Sin(phi) * r;
            return v;
        }
    }


}
