/*
 * Wraps a fixed-length array of doubles with the vector arithmetic used by the math classes:
 * scalar and element-wise operators, products with Matrix, norms, dot and cross products, 3D
 * rotation helpers, and parsing and formatting. Most operators allocate a new Vector and take its
 * length from the first vector operand, so the other operand must be at least that long. The XML
 * methods store the vector as its comma-separated ToString text and read it back through Parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace Brirelin.MathUtils
{
    public class Vector : IXmlSerializable
    {
        private double[] values;
        /// <summary>
        /// Loops run to Length rather than the array's own length, so the two must agree. Setting
        /// Values is what keeps them equal.
        /// </summary>
        public Int32 Length;
        public double[] Values
        {
            get
            {
                return this.values;
            }
            set
            {
                this.values = value;
                Length = this.values.Length;
            }

        }

        /// <summary>
        /// Returning null is what IXmlSerializable expects when no schema is supplied.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Leaves the array null and Length 0 until Values is set, as ReadXml does.
        /// </summary>
        public Vector() { }
        /// <summary>
        /// Reads the element's inner text, for example 1,2.5,3, and replaces the array through
        /// Values so Length follows it.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            Values = Vector.Parse(reader.ReadInnerXml()).values;
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteString(ToString());
        }
        /// <summary>
        /// Copies the arguments, so later changes to a passed array do not reach this vector.
        /// </summary>
        public Vector(params double[] val)
        {
            Values = new double[val.Length];
            for (int i = 0; i < val.Length; i++)
            {
                values[i] = val[i];
            }
        }

        public Vector(Int32 length)
        {
            Values = new double[length];
            for (int i = 0; i < length; i++)
            {
                values[i] = 0;
            }
        }

        /// <summary>
        /// Copies val.Length entries through the matrix's single-index accessor. A null matrix
        /// leaves the vector with no array.
        /// </summary>
        public Vector(Matrix val)
        {
            if (val != null)
            {
                Values = new double[val.Length];
                for (int i = 0; i < this.Length; i++)
                {
                    Values[i] = val[i];
                }
            }
        }

        public static Vector Ones(Int32 size)
        {
            double[] a = new double[size];
            for (int i = 0; i < size; i++)
            {
                a[i] = 1;
            }
            return new Vector(a);
        }

        public static Vector Zeros(Int32 size)
        {
            double[] a = new double[size];
            return new Vector(a);
        }

        public double this[Int32 element]
        {
            get { return values[element]; }
            set { values[element] = value; }
        }


        public static Vector operator -(Vector v1, Vector v2)
        {
            Vector v = Vector.Zeros(v1.Length);
            for (int i = 0; i < v1.Length; i++)
            {
                v[i] = v1[i] - v2[i];
            }
            return v;
        }

        public static Vector operator +(Vector v1, Vector v2)
        {
            Vector v = Vector.Zeros(v1.Length);
            for (int i = 0; i < v1.Length; i++)
            {
                v[i] = v1[i] + v2[i];
            }
            return v;
        }

        public static Vector operator +(Vector v, double s)
        {
            Vector a = Vector.Zeros(v.Length);
            for (int i = 0; i < v.Length; i++)
            {
                a[i] = v[i] + s;
            }
            return a;
        }

        public static Vector operator *(Vector V1, double m1)
        {
            Vector a = Vector.Zeros(V1.Length);
            for (int i = 0; i < V1.Length; i++)
            {
                a[i] = V1[i] * m1;
            }
            return a;
        }

        /// <summary>
        /// Treats V1 as a row vector: entry i is V1 dotted with column i, giving m1.Cols entries.
        /// V1 must not be longer than a column, since the dot product runs over V1's length.
        /// </summary>
        public static Vector operator *(Vector V1, Matrix m1)
        {
            Vector M = Vector.Zeros(m1.Cols);
            for (int i = 0; i < m1.Cols; i++)
            {
                M[i] = V1.innerProduct(new Vector(m1.getCol(i)));
            }
            return M;
        }

        /// <summary>
        /// Matrix-times-column product: entry i is row i dotted with V1, giving m1.Rows entries.
        /// </summary>
        public static Vector operator *(Matrix m1, Vector V1)
        {
            Vector M = Vector.Zeros(m1.Rows);
            for (int i = 0; i < m1.Rows; i++)
            {
                M[i] = V1.innerProduct(new Vector(m1.getRow(i)));
            }
            return M;

        }




        public static Vector operator *(double m1, Vector V1)
        {
            return V1 * (m1);
        }

        /// <summary>
        /// Multiplies by the reciprocal, so dividing by 0 yields infinities or NaN rather than an
        /// exception.
        /// </summary>
        public static Vector operator /(Vector V1, double m1)
        {
            return V1 * (1 / m1);
        }

        /// <summary>
        /// Element by element m1 / V1[i]; for example, 1 / (2, 4) gives (0.5, 0.25).
        /// </summary>
        public static Vector operator /(double m1, Vector V1)
        {
            Vector a = Vector.Zeros(V1.Length);
            for (int i = 0; i < V1.Length; i++)
            {
                a[i] = m1 / V1[i];
            }
            return a;
        }

        /// <summary>
        /// Reads m2 through its single-index accessor once for each of v1's entries.
        /// </summary>
        public static Vector operator -(Vector v1, Matrix m2)
        {
            Vector v = Vector.Zeros(v1.Length);
            for (int i = 0; i < v1.Length; i++)
            {
                v[i] = v1[i] - m2[i];
            }
            return v;
        }

        public static Vector operator -(Matrix m2, Vector v1)
        {
            Vector v = Vector.Zeros(v1.Length);
            for (int i = 0; i < v1.Length; i++)
            {
                v[i] = m2[i] - v1[i];
            }
            return v;
        }

        public static Vector operator -(Vector v1, double d)
        {
            Vector v = Vector.Zeros(v1.Length);
            for (int i = 0; i < v1.Length; i++)
            {
                v[i] = v1[i] - d;
            }
            return v;
        }

        /// <summary>
        /// Element-wise product over V1's length.
        /// </summary>
        public static Vector element_multiplication(Vector V1, Vector V2)
        {
            Vector v = Vector.Zeros(V1.Length);
            for (int i = 0; i < V1.Length; i++)
            {
                v[i] = V1[i] * V2[i];
            }
            return v;
        }
        public static Vector element_multiplication(Vector V1, Matrix V2)
        {
            Vector v = Vector.Zeros(V1.Length);
            for (int i = 0; i < V1.Length; i++)
            {
                v[i] = V1[i] * V2[i];
            }
            return v;
        }



        public double SumOfSquares()
        {
            double sum = 0;

            for (int i = 0; i < Length; i++)
            {
                sum += values[i] * values[i];
            }

            return sum;
        }

        public double norm()
        {
            return Math.Sqrt(this.SumOfSquares());
        }

        /// <summary>
        /// Returns a new unit vector. A zero vector gives 0 times infinity, so every entry becomes
        /// NaN.
        /// </summary>
        public Vector normalize()
        {
            return this / this.norm();
        }

        public double innerAbsSum()
        {
            double sum = 0;
            for (int i = 0; i < Length; i++)
            {
                sum += Math.Abs(values[i]);
            }
            return (sum);
        }

        public double Sum()
        {
            double sum = 0;
            for (int i = 0; i < Length; i++)
            {
                sum += values[i];
            }
            return sum;
        }

        /// <summary>
        /// An empty vector gives 0/0, which is NaN.
        /// </summary>
        public double Average()
        {
            return Sum() / Length;
        }

        /// <summary>
        /// Starts from Double.MaxValue, which is what an empty vector returns.
        /// </summary>
        public double Min()
        {
            double min = Double.MaxValue;
            for (int i = 0; i < Length; i++)
            {
                if (values[i] < min)
                {
                    min = values[i];
                }
            }
            return min;
        }

        /// <summary>
        /// Starts from Double.MinValue, the most negative double, which is what an empty vector
        /// returns.
        /// </summary>
        public double Max()
        {
            double max = Double.MinValue;
            for (int i = 0; i < Length; i++)
            {
                if (values[i] > max)
                {
                    max = values[i];
                }
            }
            return max;
        }

        public Vector Square()
        {
            Vector result = Vector.Zeros(Length);
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = values[i] * values[i];
            }
            return result;
        }

        /// <summary>
        /// Clamped to +-1 like VectorAngle, so rounding does not give NaN.
        /// </summary>
        public static double Angle(Vector a, Vector b)
        {
            double cos = a.innerProduct(b) / (a.norm() * b.norm());
            if (Math.Abs(cos) > 1)
            {
                cos = Math.Sign(cos);
            }
            return Math.Acos(cos);
        }

        public Vector Vector3CrossProduct(Vector vecB)
        {
            return Vector3CrossProduct(this, vecB);
        }

        /// <summary>
        /// Reads only the first three entries of each operand and always returns three entries; for
        /// example, (1,0,0) × (0,1,0) = (0,0,1).
        /// </summary>
        public static Vector Vector3CrossProduct(Vector vecA, Vector vecB)
        {
            Vector vecC = Vector.Zeros(3);

            vecC[0] = vecA[1] * vecB[2] - vecA[2] * vecB[1];
            vecC[1] = vecA[2] * vecB[0] - vecA[0] * vecB[2];
            vecC[2] = vecA[0] * vecB[1] - vecA[1] * vecB[0];

            return vecC;
        }

        /// <summary>
        /// Runs over this vector's length, so b must be at least as long.
        /// </summary>
        public double innerProduct(Vector b)
        {
            double v = 0;
            for (int i = 0; i < Length; i++)
            {
                v += values[i] * b[i];
            }
            return v;
        }

        public double innerProduct()
        {
            return innerProduct(this);
        }

        /// <summary>
        /// Returns the same clamped angle as Angle, in radians within [0, π]. A zero vector makes
        /// the cosine 0/0 and the result NaN.
        /// </summary>
        public double VectorAngle(Vector vecA)
        {
            double v = innerProduct(vecA) / (vecA.norm() * norm());
            if (Math.Abs(v) > 1)
            {
                v = Math.Sign(v);
            }
            return Math.Acos(v);
        }

        public double getAbsMaxValue()
        {
            double absMax = 0;
            double temp;
            for (int i = 0; i < Length; i++)
            {
                temp = Math.Abs(this.values[i]);
                if (temp > absMax)
                {
                    absMax = temp;
                }
            }
            return absMax;
        }

        /// <summary>
        /// Compares squares, so sign does not matter and the first of equal maxima wins. For
        /// example, (1,-3,3) returns 1. An all-zero or empty vector returns 0.
        /// </summary>
        public int getAbsMaxIndex()
        {
            double absMax = 0;
            int ind = 0;
            for (int i = 0; i < Length; i++)
            {
                if (values[i] * values[i] > (absMax * absMax))
                {
                    absMax = values[i];
                    ind = i;
                }
            }
            return ind;
        }

        /// <summary>
        /// Negative entries become NaN.
        /// </summary>
        public Vector Sqrt()
        {
            Vector v = Vector.Zeros(Length);
            for (int i = 0; i < Length; i++)
            {
                v[i] = Math.Sqrt(values[i]);
            }
            return v;

        }

        public Vector Abs()
        {
            Vector v = Vector.Zeros(Length);

            for (int i = 0; i < Length; i++)
            {
                v[i] = Math.Abs(values[i]);
            }
            return v;
        }

        /// <summary>
        /// Builds the skew-symmetric matrix of this vector, listed row by row, so multiplying it by
        /// w gives this × w. Only the first three entries are read.
        /// </summary>
        public Matrix create_cross_matrix()
        {
            Vector V = this;
            double[] m = new double[]{ 0,-V[2],V[1],
                                         V[2], 0,-V[0],
                                        -V[1], V[0],0};

            return new Matrix(3, 3, m);
        }

        /// <summary>
        /// Outer product v·vᵀ; for a unit vector it projects onto that vector's direction.
        /// </summary>
        public Matrix create_projection_matrix()
        {
            Matrix m = new Matrix(Length, Length);

            for (int r = 0; r < Length; r++)
            {
                for (int c = 0; c < Length; c++)
                {
                    m[r, c] = values[r] * values[c];
                }
            }

            return m;
        }

        /// <summary>
        /// Treats the vector as axis times angle in radians and builds the rotation by Rodrigues'
        /// formula. For example, (0,0,π/2) turns (1,0,0) into (0,1,0). A zero vector returns the
        /// identity.
        /// </summary>
        public Matrix rotation_matrix_from_axis()
        {
            Vector omega = this;
            double length = omega.norm();
            Matrix R = Matrix.Identity(3);

            if (length == 0)
            {
                return R; // no rotation
            }
            omega = omega / length;
            Matrix I = Matrix.Identity(3);
            // R = cos(length)*I + sin(length)*omega.x + (1-cos(length))*(omega * omega.T)
            R = Math.Cos(length) * I + Math.Sin(length) * omega.create_cross_matrix() + (1 - Math.Cos(length)) * omega.create_projection_matrix();

            return R;
        }
        /// <summary>
        /// Accepts ';', space or ',' between numbers; numbers are read with the invariant culture,
        /// so '.' is the decimal separator.
        /// </summary>
        public static Vector Parse(String vectorString)
        {
            // Empty pieces from repeated separators are dropped, so "1, 2" parses as two numbers.
            // A piece that is not a number makes Double.Parse throw a FormatException.
            List<Double> values = new List<Double>();
            String[] numbers = vectorString.Split(new char[] { ';', ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (String n in numbers)
            {
                values.Add(Double.Parse(n, System.Globalization.CultureInfo.InvariantCulture));
            }
            return new Vector(values.ToArray());
        }

        public static double norm(double[] vector)
        {
            double sum = 0;
            for (int i = 0; i < vector.Length; i++)
            {
                sum += vector[i] * vector[i];
            }
            return Math.Sqrt(sum);
        }

        public void print()
        {
            for (int k = 0; k < Length; k++)
            {
                Console.Write("  {0:0.0000}", values[k]);
                Console.Write("\t");
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Accumulates in float, so precision is lower than in the double overload.
        /// </summary>
        public static float norm(float[] vector)
        {
            float sum = 0;
            for (int i = 0; i < vector.Length; i++)
            {
                sum += vector[i] * vector[i];
            }
            return (float)Math.Sqrt(sum);
        }

        /// <summary>
        /// x, y and z are shorthand for entries 0, 1 and 2; a shorter vector throws on access.
        /// </summary>
        public double x
        {
            get
            {
                return values[0];
            }
            set
            {
                values[0] = value;
            }
        }
        public double y
        {
            get
            {
                return values[1];
            }
            set
            {
                values[1] = value;
            }
        }
        public double z
        {
            get
            {
                return values[2];
            }
            set
            {
                values[2] = value;
            }
        }

        /// <summary>
        /// Uses the invariant culture and a comma between entries, the format Parse and ReadXml
        /// accept. The trailing comma is removed at the end.
        /// </summary>
        public override string ToString()
        {
            String a = "";
            for (int i = 0; i < Length; i++)
            {
                a += values[i].ToString(System.Globalization.CultureInfo.InvariantCulture);
                a += ",";
            }
            return a.Remove(a.Length - 1);
        }

        /// <summary>
        /// Formats each entry with the fixed-point "F" format under the current culture.
        /// </summary>
        public string ToString(int NumberOfDigits)
        {
            String a = "";
            for (int i = 0; i < Length; i++)
            {
                a += values[i].ToString("F");
                a += ",";
            }
            return a.Remove(a.Length - 1);
        }

        /// <summary>
        /// Row i holds vectors[i]. The column count comes from the first vector, so the array must
        /// not be empty and each vector must be at least that long.
        /// </summary>
        public static Double[,] ToDoubleArray(Vector[] vectors)
        {
            Double[,] a = new Double[vectors.Length, vectors[0].Length];
            for (int i = 0; i < vectors.Length; i++)
            {
                for (int j = 0; j < vectors[0].Length; j++)
                {
                    a[i, j] = vectors[i][j];
                }
            }
            return a;
        }
        /// <summary>
        /// Vectors (1,2) and (3,4) with name A give "A=[1 2 ;3 4 ]". Numbers are appended with the
        /// current culture's formatting.
        /// </summary>
        public static String ToMatlabString(List<Vector> vectors, String varName)
        {
            var Temp = new System.Text.StringBuilder();
            Temp.Append(varName + "=[");
            for (int i = 0; i < vectors.Count; i++)
            {
                for (int j = 0; j < vectors[i].Length; j++)
                {
                    Temp.Append(vectors[i][j]);
                    Temp.Append(" ");
                }
                if (i < vectors.Count - 1)
                {
                    Temp.Append(";");
                }
            }
            Temp.Append("]");
            return Temp.ToString();
        }




        /// <summary>
        /// Makes a deep copy, so the new vector gets its own array.
        /// </summary>
        public Vector copyVector()
        {
            Vector v = Vector.Zeros(this.Length);
            for (int i = 0; i < this.Length; i++)
            {
                v[i] = values[i];
            }
            return v;
        }

        /// <summary>
        /// Sorts this vector's own array in place, then returns a copy of it, so both the original
        /// and the result end up sorted.
        /// </summary>
        public Vector Sort()
        {
            double[] v = this.values;
            Array.Sort(v);
            return new Vector(v);
        }


        /// <summary>
        /// Keeps the first point, then each point farther than distance from the last kept one; the
        /// list must not be empty. For example, 1-D points 0, 0.4, 0.8, 1.2 with distance 0.5 keep
        /// 0 and 0.8.
        /// </summary>
        public static List<Vector> ReduceBuffer(List<Vector> originalBuffer, double distance)
        {
            List<Vector> ReducedBuffer = new List<Vector>();
            ReducedBuffer.Add(originalBuffer[0]);
            for (int i = 1; i < originalBuffer.Count; i++)
            {
                if ((originalBuffer[i] - ReducedBuffer[ReducedBuffer.Count - 1]).norm() > distance)
                {
                    ReducedBuffer.Add(originalBuffer[i]);
                }
            }
            return ReducedBuffer;
        }

        /// <summary>
        /// Returns a square matrix with this vector's entries on its diagonal.
        /// </summary>
        public Matrix Diag()
        {
            Matrix m = new Matrix(Length, Length);
            for (int i = 0; i < Length; i++)
            {
                m[i, i] = this.values[i];
            }
            return m;
        }
    }
}
