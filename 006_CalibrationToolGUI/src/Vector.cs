using System;
using System.Xml;
using System.Xml.Schema;
using System.Collections.Generic;
using System.Globalization;

using System.Xml.Serialization;
using Brirelin.MathUtils;

namespace CalibrationToolGUI
{
	/// <summary>
	/// Reads from and writes to XML as one comma-separated text node, for example "1,2.5,-3".
	/// </summary>
	public class Vector : IXmlSerializable
	{
		private double[] values;
		/// <summary>
		/// Only the Values setter updates Length, so always assign a new array through Values and
		/// never replace the values field directly.
		/// </summary>
		public int Length;

		public double[] Values
		{
			get { return values; }
			set { 
				values = value;
				Length = values.Length;
			}
		}
		
		/// <summary>
		/// IXmlSerializable requires GetSchema to return null.
		/// </summary>
		public XmlSchema GetSchema()
		{
			return null;
		}

		public Vector()
		{
			
		}

		public void ReadXml(XmlReader reader)
		{
			// ReadInnerXml also moves the reader past the element, which the serializer needs
			// before it reads the next sibling.
			Values = Parse(reader.ReadInnerXml()).values;
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteString(ToString());
		}

		//Construct a vector with arbitrary values.
		public Vector(params double[] val)
		{
			Values = new double[val.Length];

			for (int i = 0; i < val.Length; i++)
			{
				values[i] = val[i];
			}
		}

		public Vector(int length)
		{
			Values = new double[length];

			for (int i = 0; i < length; i++)
			{
				values[i] = 0;
			}
		}

		//Constructor converting a mx1 matrix into a column vector of dimension m.
		public Vector(Matrix val)
		{
			if (val != null)
			{
				// A null matrix leaves Values null and Length at 0.
				Values = new double[val.Length];

				for (int i = 0; i < Length; i++)
				{
					Values[i] = val[i];
				}
			}
		}

		public static Vector Ones(int size)
		{
			double[] val = new double[size];

			for (int i = 0; i < size; i++)
			{
				val[i] = 1;
			}

			return new Vector(val);
		}

		public static Vector Zeros(int size)
		{
			double[] val = new double[size];

			for (int i = 0; i < size; i++)
			{
				val[i] = 0;
			}

			return new Vector(val);
		}

		//Indexer
		public double this[int element]
		{
			get { return values[element]; }
			set { values[element] = value; }
		}

		//Element-wise subtraction, requires both vectors to be of same size
		public static Vector operator -(Vector v1, Vector v2)
		{
			// The result length comes from v1, so v2 must have at least as many entries.
			Vector returnMatrix = Zeros(v1.Length);

			for (int i = 0; i < v1.Length; i++)
			{
				returnMatrix[i] = v1[i] - v2[i];
			}

			return returnMatrix;
		}

		//Element-wise addition, requires both vectors to be of same size.
		public static Vector operator +(Vector v1, Vector v2)
		{
			Vector returnMatrix = Zeros(v1.Length);

			for (int i = 0; i < v1.Length; i++)
			{
				returnMatrix[i] = v1[i] + v2[i];
			}

			return returnMatrix;
		}

		//Scalar multiplication.
		public static Vector operator *(Vector V1, double m1)
		{
			Vector returnMatrix = Zeros(V1.Length);

			for (int i = 0; i < V1.Length; i++)
			{
				returnMatrix[i] = V1[i] * m1;
			}

			return returnMatrix;
		}

		//Vector-Matrix multiplication.
		public static Vector operator *(Vector V1, Matrix m1)
		{
			// Entry i is the dot product of V1 with column i. The dot product loops over
			// V1.Length, so V1 must not be longer than a column.
			Vector returnMatrix = Zeros(m1.Cols);

			for (int i = 0; i < m1.Cols; i++)
			{
				returnMatrix[i] = V1.innerProduct(new Vector(m1.getCol(i)));
			}

			return returnMatrix;
		}

		public static Vector operator *(Matrix m1, Vector V1)
		{
			Vector returnMatrix = Zeros(m1.Rows);

			for (int i = 0; i < m1.Rows; i++)
			{
				// Entry i is the dot product of row i with V1, so V1 must not be longer than a
				// row.
				returnMatrix[i] = V1.innerProduct(new Vector(m1.getRow(i)));
			}

			return returnMatrix;
		}

		//Scalar multiplication in both directions.
		public static Vector operator *(double m1, Vector V1)
		{
			return V1 * m1;
		}

		//Scalar division.
		public static Vector operator /(Vector V1, double m1)
		{
			return V1 * (1 / m1);
		}

		public static Vector operator -(Vector v1, Matrix m2)
		{
			// The matrix is read with the single index i, and the result length comes from v1.
			Vector returnMatrix = Zeros(v1.Length);

			for (int i = 0; i < v1.Length; i++)
			{
				returnMatrix[i] = v1[i] - m2[i];
			}

			return returnMatrix;
		}

		public static Vector operator -(Matrix m2, Vector v1)
		{
			Vector returnMatrix = Zeros(v1.Length);

			for (int i = 0; i < v1.Length; i++)
			{
				returnMatrix[i] = m2[i] - v1[i];
			}

			return returnMatrix;
		}

		public static Vector element_multiplication(Vector V1, Vector V2)
		{
			Vector returnMatrix = Zeros(V1.Length);

			for (int i = 0; i < V1.Length; i++)
			{
				returnMatrix[i] = V1[i] * V2[i];
			}

			return returnMatrix;
		}

		public static Vector element_multiplication(Vector V1, Matrix V2)
		{
			Vector returnMatrix = Zeros(V1.Length);

			for (int i = 0; i < V1.Length; i++)
			{
				returnMatrix[i] = V1[i] * V2[i];
			}

			return returnMatrix;
		}

		//Sum of squared entries in a vector
		public double SumOfSquares()
		{
			double sum = 0;

			for (int j = 0; j < Length; j++)
			{
				sum += values[j] * values[j];
			}

			return sum;
		}

		//Vector norm: sqrt of the sum of the entries squared.
		public double norm()
		{
			return Math.Sqrt(SumOfSquares());
		}

		//Vector normalization, a vector divided by its norm forms a unitvector along the same vector.
		public Vector normalize()
		{
			// A zero vector gives a division by zero here.
			return this / this.norm();
		}

		//The sum of the absolute values of the vector entries.
		public double innerAbsSum()
		{
			double sum = 0;

			for (int j = 0; j < Length; j++)
			{
				sum += Math.Abs(this[j]);
			}

			return sum;
		}

		//Cross product, this only works for 3-elemental vectors
		public Vector Vector3CrossProduct(Vector vecB)
		{
			return Vector3CrossProduct(this, vecB);
		}

		//Cross product, this only works for 3-elemental vectors
		public static Vector Vector3CrossProduct(Vector vecA, Vector vecB)
		{
			Vector vecC = Zeros(3);

			vecC[0] = vecA[1] * vecB[2] - vecA[2] * vecB[1];
			vecC[1] = vecA[2] * vecB[0] - vecA[0] * vecB[2];
			vecC[2] = vecA[0] * vecB[1] - vecA[1] * vecB[0];

			return vecC;
		}

		//Inner product, which is also known as the dot or scalar product: u·v
		public double innerProduct(Vector b)
		{
			double sum = 0;

			for (int i = 0; i < Length; i++)
			{
				sum += this[i] * b[i];
			}

			return sum;
		}

		//Calculate the inner product with itself
		public double innerProduct()
		{
			return innerProduct(this);
		}

		//Calculates the angle between 2 vectors, this works for reduced dimensions.
		public double VectorAngle(Vector vecA)
		{
			double innerProd = innerProduct(vecA) / (vecA.norm() * this.norm());

			//Clamp to [-1, 1] so that float rounding cannot push the cosine out of the range of Acos.
			if (Math.Abs(innerProd) > 1)
			{
				innerProd = Math.Sign(innerProd);
			}

			return Math.Acos(innerProd);
		}

		//Return the highest absolute value that is in the vector.
		public double getAbsMaxValue()
		{
			double returnValue = 0;

			for (int i = 0; i < Length; i++)
			{
				// Squares are compared so that the sign does not matter. For (2,-5,3) the result
				// is 5. An empty vector gives 0.
				if (values[i] * values[i] > returnValue * returnValue)
				{
					returnValue = values[i];
				}
			}

			return Math.Abs(returnValue);
		}

		//Calculate the element-wise squareroot.
		public Vector Sqrt()
		{
			Vector returnVector = Zeros(Length);

			for (int i = 0; i < Length; i++)
			{
				returnVector[i] = Math.Sqrt(this[i]);
			}

			return returnVector;
		}

		//Moves the first 3 entries of this vector towards new_data by the given ratio (low-pass filter).
		public void LowPassFilter(Vector new_data, double ratio)
		{
			// Only x, y and z are filtered. With a value of 10, new data of 20 and a ratio of
			// 0.25, the result is 12.5. A ratio of 1 replaces the value and a ratio of 0 keeps it.
			for (int i = 0; i < 3; i++)
			{
				values[i] += (new_data[i] - this[i]) * ratio;
			}
		}

		//Create a cross matrix from a 3 value vector.
		public Matrix create_cross_matrix()
		{
			Vector axis = this;

			double[] vals = {0, -axis[2], axis[1],
								axis[2], 0, -axis[0],
								-axis[1], axis[0], 0};

			return new Matrix(3, 3, vals);
		}

		//Create a projection matrix from a vector.
		public Matrix create_projection_matrix()
		{
			Matrix rot = new Matrix(Length, Length);

			for (int i = 0; i < Length; i++)
			{
				for (int j = 0; j < Length; j++)
				{
					rot[i, j] = this[i] * this[j];
				}
			}

			return rot;
		}

		//Create a rotation matrix from an axis of rotation, the magnitude of the axis is the angle.
		public Matrix rotation_matrix_from_axis()
		{
			Vector axis = this;
			double angle = axis.norm();
			Matrix Identity = Matrix.Identity(3);

			// The zero-angle check keeps the division by the norm below from happening when the
			// norm is zero.
			if (angle == 0)
			{
				return Identity;
			}

			// Uses R = cos(a)I + sin(a)[k]x + (1-cos(a))kk^T with the unit axis k. For example,
			// (0,0,pi/2) turns x onto y around z.
			axis /= angle;

			//Algorithm found in a Wikipedia article on Rotation matrix
			//Combine the 3 processed entities.
			Identity = Math.Cos(angle) * Identity
			           + Math.Sin(angle) * axis.create_cross_matrix()
			           + (1 - Math.Cos(angle)) * axis.create_projection_matrix();

			return Identity;
		}

		//Parse string (;, )
		public static Vector Parse(string vectorString)
		{
			List<double> values = new List<double>();
			// Empty entries are dropped, so "1, 2;;3" gives (1,2,3) and "" gives a vector of
			// length 0. double.Parse uses the invariant culture and throws on text that is not a
			// number.
			string[] valuesString = vectorString.Split(new char[] { ';', ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);

			foreach (string val in valuesString)
			{
				values.Add(double.Parse(val, CultureInfo.InvariantCulture));
			}

			return new Vector(values.ToArray());
		}

		//Vector norm of any vector (double).
		public static double norm(double[] vector)
		{
			double sum = 0;

			for (int i = 0; i < vector.Length; i++)
			{
				sum += vector[i] * vector[i];
			}

			return (double)System.Math.Sqrt(sum);
		}

		//Print vector onto console
		public void print()
		{
			for (int i = 0; i < Length; i++)
			{
				Console.Write(string.Format("  {0:0.0000}", values[i]));

				Console.Write("\t");
			}

			Console.WriteLine();
		}

		//Vector norm of any vector (float).
		public static float norm(float[] vector)
		{
			// Sums in float, so precision is lower than in the double overload.
			float sum = 0;

			for (int i = 0; i < vector.Length; i++)
			{
				sum += vector[i] * vector[i];
			}

			return (float)System.Math.Sqrt(sum);
		}

		//Shortcuts for 3 or more dimensional vectors.
		public double x
		{
			get { return values[0]; }
			set { values[0] = value; }
		}
		public double y
		{
			get { return values[1]; }
			set { values[1] = value; }
		}
		public double z
		{
			get { return values[2]; }
			set { values[2] = value; }
		}

		public override string ToString()
		{
			string ret = "";

			for (int i = 0; i < Length; i++)
			{
				ret += values[i].ToString(CultureInfo.InvariantCulture);
				ret += ",";
			}

			// Drops the trailing comma. The output uses the invariant culture, so Parse reads it
			// back under any culture.
			return ret.Length > 0 ? ret.Remove(ret.Length - 1) : ret;
		}

		public Vector copyVector()
		{
			Vector returnVect = Zeros(Length);

			for (int i = 0; i < Length; i++)
			{
				returnVect[i] = values[i];
			}

			return returnVect;
		}
	}
}
