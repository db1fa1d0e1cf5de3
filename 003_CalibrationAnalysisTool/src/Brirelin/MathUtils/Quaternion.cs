/*
 * Represents a rotation as a quaternion built from raw components, an axis-angle vector,
 * heading/attitude/bank angles or a 3x3 rotation matrix. Most of these constructors end in
 * Normalize, which scales to unit length and flips the sign so qw is not negative, choosing one of
 * the two sign forms that describe the same rotation. The arithmetic operators and GetConjugate
 * set fields on a default-constructed instance, so their results skip normalization. Results leave
 * the class as Euler angles, an angle between two orientations, a rotated Vector or a Matrix.
 */
using System;
using System.Linq;
using Brirelin.MathUtils;

namespace Brirelin.MathUtils
{
    public class Quaternion
    {

        /// <summary>
        /// Components in x, y, z, w order, with w the scalar part. They are public and mutable, so
        /// writing them directly bypasses normalization.
        /// </summary>
        public double qx, qy, qz, qw;


        /// <summary>
        /// Reads the first four entries in x, y, z, w order, ignores any further entries and
        /// normalizes the result.
        /// </summary>
        public Quaternion(double[] values_xyzw)
        {
            PopulateQuaternion(values_xyzw[0], values_xyzw[1], values_xyzw[2], values_xyzw[3], true);
        }

        public Quaternion(double newQx, double newQy, double newQz, double newQw)
        {
            PopulateQuaternion(newQx, newQy, newQz, newQw, true);
        }

        /// <summary>
        /// Copies the four components exactly as they are, with no normalization.
        /// </summary>
        public Quaternion(Quaternion q)
        {
            this.qw = q.qw;
            this.qx = q.qx;
            this.qy = q.qy;
            this.qz = q.qz;

        }

        /// <summary>
        /// Passing false stores the components unchanged; passing true behaves like the four-value
        /// constructor.
        /// </summary>
        public Quaternion(double newQx, double newQy, double newQz, double newQw, bool normalize)
        {
            PopulateQuaternion(newQx, newQy, newQz, newQw, normalize);
        }

        /// <summary>
        /// Overwrites all four components. With normalize true the sign rule in Normalize also
        /// applies, so (0,0,0,-1) becomes (0,0,0,1).
        /// </summary>
        public void PopulateQuaternion(double newQx, double newQy, double newQz, double newQw, bool normalize)
        {
            qx = newQx;
            qy = newQy;
            qz = newQz;
            qw = newQw;

            if (normalize)
            {
                this.Normalize();
            }
        }

        /// <summary>
        /// The vector's direction is the rotation axis and its length the angle in radians. For
        /// example, (0,0,π) gives s = sin(π/2) = 1, so qz = 1 and qw = cos(π/2) ≈ 0. The result is
        /// unit length by construction but skips Normalize, so qw is negative when the angle
        /// exceeds π.
        /// </summary>
        public Quaternion(Vector axisAngle)
        {
            // taken from here: https://stackoverflow.com/a/12934750
            double angle = axisAngle.norm();
            if (angle == 0)
            {
                // Handle "no-rotation" as a special case to avoid NaN generation
                qx = qy = qz = 0;
                qw = 1; // No rotation is the same as multiplication by 1
                return;
            }
            double s = Math.Sin(angle / 2);
            this.qx = axisAngle[0] * s / angle;
            this.qy = axisAngle[1] * s / angle;
            this.qz = axisAngle[2] * s / angle;
            this.qw = Math.Cos(angle / 2);

        }

        /// <summary>
        /// Identity rotation (0,0,0,1). The operators start from this constructor and then
        /// overwrite every component.
        /// </summary>
        public Quaternion()
        {
            qw = 1;
        }

        // initialize quaternion from heading, attitude, and bank
        public Quaternion(double heading, double attitude, double bank)
        {
            // constants 
            double headingConst = Math.Cos(heading / 2.0);
            double headingConst2 = Math.Sin(heading / 2.0);
            double attitudeConst = Math.Cos(attitude / 2.0);
            double attitudeConst2 = Math.Sin(attitude / 2.0);
            double bankConst = Math.Cos(bank / 2.0);
            double bankConst2 = Math.Sin(bank / 2.0);
            // internal constants
            double altValue1 = headingConst * attitudeConst;
            double altValue2 = headingConst2 * attitudeConst2;

            // Combines the half-angle sines and cosines of the three angles. With all three angles
            // at 0, every sine is 0 and every cosine 1, which gives qw = 1, the identity.
            this.qw = altValue1 * bankConst - altValue2 * bankConst2;
            this.qx = altValue1 * bankConst2 + altValue2 * bankConst;
            this.qy = headingConst2 * attitudeConst * bankConst + headingConst * attitudeConst2 * bankConst2;
            this.qz = headingConst * attitudeConst2 * bankConst - headingConst2 * attitudeConst * bankConst2;

            Normalize();
        }

        /// <summary>
        /// Picks the branch by whichever of the trace and the diagonal entries is largest, so S,
        /// which divides the other three components, stays well away from zero. For a 180° turn
        /// about z, diag(-1,-1,1), the trace is -1 and m[2,2] wins. The last branch then gives S =
        /// sqrt(1+1+1+1)*2 = 4, qz = 1 and qw = 0.
        /// </summary>
        public Quaternion(Matrix m)
        {
            double trace = m.GetTrace();
            if (trace > 0)
            {
                double S = Math.Sqrt(trace + 1.0) * 2; // S=4*qw 
                qw = 0.25 * S;
                qx = (m[2, 1] - m[1, 2]) / S;
                qy = (m[0, 2] - m[2, 0]) / S;
                qz = (m[1, 0] - m[0, 1]) / S;
            }
            else if ((m[0, 0] > m[1, 1]) & (m[0, 0] > m[2, 2]))
            {
                double S = Math.Sqrt(1.0 + m[0, 0] - m[1, 1] - m[2, 2]) * 2; // S=4*qx 
                qw = (m[2, 1] - m[1, 2]) / S;
                qx = 0.25 * S;
                qy = (m[0, 1] + m[1, 0]) / S;
                qz = (m[0, 2] + m[2, 0]) / S;
            }
            else if (m[1, 1] > m[2, 2])
            {
                double S = Math.Sqrt(1.0 + m[1, 1] - m[0, 0] - m[2, 2]) * 2; // S=4*qy
                qw = (m[0, 2] - m[2, 0]) / S;
                qx = (m[0, 1] + m[1, 0]) / S;
                qy = 0.25 * S;
                qz = (m[1, 2] + m[2, 1]) / S;
            }
            else
            {
                double S = Math.Sqrt(1.0 + m[2, 2] - m[0, 0] - m[1, 1]) * 2; // S=4*qz
                qw = (m[1, 0] - m[0, 1]) / S;
                qx = (m[0, 2] + m[2, 0]) / S;
                qy = (m[1, 2] + m[2, 1]) / S;
                qz = 0.25 * S;
            }

            Normalize();
        }

        /// <summary>
        /// For a unit quaternion this is the inverse rotation. The normalizing constructor rescales
        /// the result and keeps qw non-negative.
        /// </summary>
        public Quaternion Conjugate()
        {
            return new Quaternion(-qx, -qy, -qz, qw);
        }

        /// <summary>
        /// No normalization; qw is copied from the original, so this equals Conjugate whenever the
        /// quaternion is unit with qw not negative.
        /// </summary>
        public Quaternion GetConjugate()
        {
            return new Quaternion
            {
                qx = -qx,
                qy = -qy,
                qz = -qz,
                qw = qw
            };
        }

        public static Quaternion ConvertFromRotationMatrix(Matrix m)
        {
            return new Quaternion(m);
        }

        /// <summary>
        /// Four-component dot product. For unit quaternions it equals the cosine of half the angle
        /// between them, which AngleBetweenQuaternions relies on.
        /// </summary>
        public double InnerProduct(Quaternion reference)
        {
            return qx * reference.qx + qy * reference.qy + qz * reference.qz + qw * reference.qw;
        }

        /// <summary>
        /// Divides by the Euclidean length and multiplies by -1 when qw is negative, since q and -q
        /// describe the same rotation. An all-zero quaternion gives 0/0, so every component becomes
        /// NaN.
        /// </summary>
        public void Normalize()
        {
            double norm = Math.Sqrt(Math.Pow(qx, 2) + Math.Pow(qy, 2) + Math.Pow(qz, 2) + Math.Pow(qw, 2));
            var mult = (qw < 0) ? -1 : 1;
            qx = mult * qx / norm;
            qy = mult * qy / norm;
            qz = mult * qz / norm;
            qw = mult * qw / norm;
        }

        /// <summary>
        /// Returns a normalized copy and leaves this instance unchanged.
        /// </summary>
        public Quaternion ReturnNormalized()
        {
            return new Quaternion(qx,qy,qz,qw,true);
        }

        public override string ToString()
        {

            return string.Format("{0}, {1}, {2}, {3}", qx, qy, qz, qw);
        }

        /// <summary>
        /// test = qx*qy + qz*qw is half the sine of attitude. Beyond ±0.499 the attitude is within
        /// about 3.6° of ±90°, where heading and bank cannot be separated, so bank is set to 0 and
        /// the whole turn goes into heading.
        /// </summary>
        public void GetEulerAnglesAirplane(out double heading, out double attitude, out double bank)
        {
            double test = qx * qy + qz * qw;

            if (test > 0.499) // singularity at north pole
            {
                heading = 2 * Math.Atan2(qx, qw);
                attitude = Math.PI / 2.0;
                bank = 0.0;
                return;
            }
            if (test < -0.499) // singularity at south pole
            {
                heading = -2 * Math.Atan2(qx, qw);
                attitude = -Math.PI / 2.0;
                bank = 0.0;
                return;
            }
            double sqx = qx * qx;
            double sqy = qy * qy;
            double sqz = qz * qz;
            // In the normal case heading and bank come from Atan2 and lie in [-π, π], and attitude
            // comes from Asin(2*test) and lies in [-π/2, π/2].
            heading = Math.Atan2(2 * qy * qw - 2 * qx * qz, 1 - 2 * sqy - 2 * sqz);
            attitude = Math.Asin(2 * test);
            bank = Math.Atan2(2 * qx * qw - 2 * qy * qz, 1 - 2 * sqx - 2 * sqz);
        }

        /// <summary>
        /// Uses the same formulas and pole handling as GetEulerAnglesAirplane, reporting heading,
        /// attitude and bank as yaw, pitch and roll.
        /// </summary>
        public void GetEulerAnglesMobileDevice(out double yaw, out double pitch, out double roll)
        {
            double test = qx * qy + qz * qw;

            if (test > 0.499) // singularity at north pole
            {
                yaw = 2 * Math.Atan2(qx, qw);
                pitch = Math.PI / 2.0;
                roll = 0.0;
                return;
            }
            if (test < -0.499) // singularity at south pole
            {
                yaw = -2 * Math.Atan2(qx, qw);
                pitch = -Math.PI / 2.0;
                roll = 0.0;
                return;
            }

            double sqx = qx * qx;
            double sqy = qy * qy;
            double sqz = qz * qz;
            yaw = Math.Atan2(2 * qy * qw - 2 * qx * qz, 1 - 2 * sqy - 2 * sqz);
            pitch = Math.Asin(2 * test);
            roll = Math.Atan2(2 * qx * qw - 2 * qy * qz, 1 - 2 * sqx - 2 * sqz);
        }
        /// <summary>
        /// Normalizes copies of both inputs, takes their dot product and returns 2*acos(dot),
        /// folded into [0, π]. A dot just beyond ±1 from rounding returns 0. For example, the
        /// identity and a 90° turn about z give dot = cos 45° ≈ 0.7071, so the angle is π/2.
        /// </summary>
        public static double AngleBetweenQuaternions( Quaternion qInput1, Quaternion qInput2)
        {
            // based on: http://www.geometrictools.com/Documentation/RotationIntervals.pdf
            Quaternion qA = qInput1.ReturnNormalized();
            Quaternion qB = qInput2.ReturnNormalized();
            double dot = qA.InnerProduct(qB);
            if (Math.Abs(dot) > 1)
                return 0;
            double a = 2.0 * Math.Acos(dot);
            // A negative dot gives an angle above π. Taking 2π - a measures the shorter way round,
            // because q and -q are the same rotation.
            if (a > Math.PI)
                a = 2.0 * Math.PI - a;
            return a;

        }
        public double AngleBetweenQuaternions(Quaternion reference)
        {
            return AngleBetweenQuaternions(this,reference);
        }

        /// <summary>
        /// Works component by component with no normalization, like -, / and the scalar *, so the
        /// result is generally not a unit quaternion.
        /// </summary>
        public static Quaternion operator +(Quaternion q1, Quaternion q2)
        {
            return new Quaternion
            {
                qx = q1.qx + q2.qx,
                qy = q1.qy + q2.qy,
                qz = q1.qz + q2.qz,
                qw = q1.qw + q2.qw,
            };
        }

        public static Quaternion operator -(Quaternion q1, Quaternion q2)
        {
            return new Quaternion
            {
                qx = q1.qx - q2.qx,
                qy = q1.qy - q2.qy,
                qz = q1.qz - q2.qz,
                qw = q1.qw - q2.qw,
            };
        }

        public static Quaternion operator /(Quaternion q1, double s)
        {
            return new Quaternion
            {
                qx = q1.qx / s,
                qy = q1.qy / s,
                qz = q1.qz / s,
                qw = q1.qw / s,
            };
        }

        /// <summary>
        /// Rotates vec by the rotation matrix built from the components, reading only vec's first
        /// three entries. This assumes a unit quaternion; a non-unit one also scales and skews the
        /// result. For example, (0,0,sin45°,cos45°), a 90° turn about z, maps (1,0,0) to (0,1,0).
        /// </summary>
        public static Vector operator *(Quaternion quat, Vector vec)
        {
            double num = quat.qx * 2;
            double num2 = quat.qy * 2;
            double num3 = quat.qz * 2;
            double num4 = quat.qx * num;
            double num5 = quat.qy * num2;
            double num6 = quat.qz * num3;
            double num7 = quat.qx * num2;
            double num8 = quat.qx * num3;
            double num9 = quat.qy * num3;
            double num10 = quat.qw * num;
            double num11 = quat.qw * num2;
            double num12 = quat.qw * num3;
            Vector v = new Vector(3);
            v[0] = (1 - (num5 + num6)) * vec[0] + (num7 - num12) * vec[1] + (num8 + num11) * vec[2];
            v[1] = (num7 + num12) * vec[0] + (1 - (num4 + num6)) * vec[1] + (num9 - num10) * vec[2];
            v[2] = (num8 - num11) * vec[0] + (num9 + num10) * vec[1] + (1 - (num4 + num5)) * vec[2];

            return v;
        }
        /// <summary>
        /// Hamilton product quat1*quat2, not normalized. Applied to a vector, the result rotates by
        /// quat2 first and then by quat1, so operand order matters.
        /// </summary>
        public static Quaternion operator *(Quaternion quat1, Quaternion quat2)
        {
            Quaternion finalQuat = new Quaternion();

            double quat1x = quat1.qx;
            double quat2x = quat2.qx;
            double quat1y = quat1.qy;
            double quat2y = quat2.qy;
            double quat1z = quat1.qz;
            double quat2z = quat2.qz;
            double quat1w = quat1.qw;
            double quat2w = quat2.qw;

            finalQuat.qw = quat1w * quat2w - quat1x * quat2x - quat1y * quat2y - quat1z * quat2z;
            finalQuat.qx = quat1w * quat2x + quat1x * quat2w + quat1y * quat2z - quat1z * quat2y;
            finalQuat.qy = quat1w * quat2y - quat1x * quat2z + quat1y * quat2w + quat1z * quat2x;
            finalQuat.qz = quat1w * quat2z + quat1x * quat2y - quat1y * quat2x + quat1z * quat2w;

            return finalQuat;
        }

        /// <summary>
        /// Sum of the absolute components: 1 for the identity and at most 2 for any unit
        /// quaternion.
        /// </summary>
        public double getAbsSumValue()
        {
            return Math.Abs(qx) + Math.Abs(qy) + Math.Abs(qz) + Math.Abs(qw);
        }

        public static Quaternion operator *(Quaternion q1, double number)
        {
            return new Quaternion
            {
                qx = q1.qx * number,
                qy = q1.qy * number,
                qz = q1.qz * number,
                qw = q1.qw * number,
            };
        }

        /// <summary>
        /// Gives the same result as the / operator.
        /// </summary>
        public Quaternion divideInNumber(double number)
        {
            return new Quaternion
            {
                qx = this.qx / number,
                qy = this.qy / number,
                qz = this.qz / number,
                qw = this.qw / number,
            };
        }

        public Matrix convertToMatrix()
        {
            return new Matrix(this);
        }
    }
}
