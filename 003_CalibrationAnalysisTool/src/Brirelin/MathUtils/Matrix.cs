/*
 * Implements a dense matrix of doubles backed by a two-dimensional array, with linear-algebra
 * operations and helpers for 3D rotation work: axis-angle, quaternion and Euler conversions, row
 * orthogonalization and eigenvalues of symmetric 3x3 matrices. Every member shares the backing
 * array, Rows and Cols, and assigning Values is what keeps the three consistent. The single-index
 * indexer maps a flat row-major index onto them, so one piece of code serves row vectors, column
 * vectors and full matrices. For XML, Rows and Cols are attributes and the numbers travel as one
 * text element, whose setter needs Rows and Cols to be set before it runs. Most operations return
 * a new Matrix; swap_row, swap_col, setRow, setColumn and orthogonalizeMatrix change a matrix in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Xml.Serialization;

namespace Brirelin.MathUtils
{
    /// <summary>
    /// For readability, Matrix is stored in either :
    /// double[Rows, Cols]
    /// double[Numbers, Datapoints]
    /// double[FeatureVectors, Dimensions]
    /// </summary>
    public class Matrix
    {
        /// <summary>
        /// Multiplying radians by 180/pi gives degrees, so pi/2 becomes 90.
        /// </summary>
        private const double rad_2_deg = 180 / Math.PI;

        /// <summary>
        /// XmlSerializer cannot write a multidimensional array, so the array is hidden from XML and
        /// carried instead by ValuesSingle together with the Rows and Cols attributes.
        /// </summary>
        [XmlIgnore]
        public double[,] Values
        {
            get { return values; }
            // Rows and Cols are read back from the assigned array, so after this setter they
            // always match it; code that writes the values field directly does not update them.
            set { values = value; Rows = values.GetLength(0); Cols = values.GetLength(1); }
        }

        [XmlElement("Values")]
        public string ValuesSingle
        {
            // Text is row-major: commas separate columns and a semicolon ends each row, so a 2x2
            // matrix of 1,2,3,4 becomes "1,2;3,4;". Numbers are written with the invariant culture,
            // as the matching parse in the setter also uses it.
            get { string rets = ""; for (int r = 0; r < Rows; r++) for (int c = 0; c < Cols; c++) { rets += Values[r, c].ToString(CultureInfo.InvariantCulture); if (c < Cols - 1) rets += ","; else rets += ";"; } return rets; }
            set 
            {
                // Both separators are treated alike, so row boundaries in the text are lost and
                // the shape comes only from Rows and Cols. Null text counts as empty, and
                // double.Parse throws on any entry that is not a number.
                double[] vals = (value??"").Split(new char[]{',', ';'}, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                // The numbers are used only when Rows and Cols are both non-zero and their product
                // equals the count. For example, Rows=2 and Cols=3 with "1,2,3;4,5,6;" gives 6
                // numbers, and vals[1*3+2]=6 lands at [1,2]. On any mismatch the array is left as
                // it was.
                if (Rows != 0 && Cols != 0 && Rows * Cols == vals.Length)
                {
                    // Assigning through Values sets Rows and Cols again to the same numbers and
                    // replaces any earlier array.
                    Values = new double[Rows, Cols];
                    for (int r = 0; r < Rows; r++) for (int c = 0; c < Cols; c++) Values[r, c] = vals[r * Cols + c];
                }
            }
        }

        /// <summary>
        /// A public setter that does not resize the array; the flat indexer and every loop here
        /// assume Rows and Cols match it.
        /// </summary>
        [XmlAttribute("Rows")]
        public int Rows { get; set; }

        [XmlAttribute("Cols")]
        public int Cols { get; set; }

        /// <summary>
        /// The element count, used by == to walk both matrices through the flat indexer.
        /// </summary>
        public int Length { get { return Rows * Cols; } }

        /// <summary>
        /// Stays null until a constructor, Values or a matching ValuesSingle assignment sets it.
        /// </summary>
        double[,] values;

        /// <summary>
        /// For xml serialization ONLY! Please - Use the other constructors!
        /// </summary>
        public Matrix() { }

        /// <summary>
        /// Returns an identity matrix
        /// </summary>
        /// <param name="identitySize"></param>
        public Matrix(int identitySize)
        {
            // Identity builds a fresh matrix, so this instance takes over an array that nothing
            // else holds.
            Values = Identity(identitySize).values;
        }

        public Matrix(int rows, int cols)
        {
            Values = new double[rows, cols];
        }

        public Matrix(Vector vec)
        {
            // A vector becomes an n x 1 column; with Cols equal to 1, the flat index i maps to [i,
            // 0].
            Values = new double[vec.Length, 1];
            for (int i = 0; i < vec.Length; i++)
            {
                this[i] = vec[i];
            }
        }

        public static Matrix Identity(int size)
        {
            // New .NET arrays are zero-filled, so only the diagonal needs writing.
            Matrix identity = new Matrix(size, size);

            for (int i = 0; i < size; i++)
            {
                identity[i, i] = 1;
            }

            return identity;
        }

        public static Matrix Diagonal(int size, double value)
        {
            // Diagonal(3, 2) gives 2 on the diagonal and 0 everywhere else.
            Matrix diagonalMat = new Matrix(size, size);

            for (int i = 0; i < size; i++)
            {
                diagonalMat[i, i] = value;
            }

            return diagonalMat;
        }

        public static Matrix crossMatrix(Vector p, double diag)
        {
            // Identity only supplies the 3x3 shape, since all three diagonal entries are
            // overwritten next. With diag 0, multiplying the result by a column v gives v × p, the
            // negative of what create_cross_matrix(p) gives.
            Matrix result = Matrix.Identity(3);
            result[0, 0] = diag;
            result[1, 1] = diag;
            result[2, 2] = diag;

            result[0, 1] = p.z;
            result[1, 0] = -p.z;

            result[0, 2] = -p.y;
            result[2, 0] = p.y;

            result[1, 2] = p.x;
            result[2, 1] = -p.x;

            return result;
        }

        public Matrix removeAt(int numOfFiledToRemove, int rowNum)
        {
            // The result is one column narrower. offsetFlag becomes 1 once the removed column is
            // passed, shifting later columns left: with 4 columns and column 1 removed, source
            // columns 0, 2 and 3 go to 0, 1 and 2.
            Matrix result = new Matrix(this.Rows, this.Cols - 1);
            int offsetFlag = 0;
            // The loop writes only row rowNum-1, which is 1-based; all other
            // rows of the result stay zero.
            for (int i = 0; i < this.Cols; i++)
            {
                if (i == numOfFiledToRemove)
                {
                    offsetFlag = 1;
                }
                else
                {
                    result.values[rowNum - 1, i - offsetFlag] = this.values[rowNum - 1, i];
                }
            }
            return result;
        }

        /// <summary>
        /// Create a new Matrix From Serial Data (wrapping rows)
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Matrix(int rows, int cols, double[] data)
        {
            // Data is read row-major through the flat indexer: with rows=2 and cols=3, data[4]
            // goes to [1,1]. Data needs at least rows*cols entries, and any extra entries are
            // ignored.
            Values = new double[rows, cols];
            for (int i = 0; i < rows * cols; i++)
            {
                this[i] = data[i];
            }
        }

        public Matrix(double[,] data)
        {
            // Values are copied into a new array, so later changes to data do not reach this
            // matrix.
            Values = new double[data.GetLength(0), data.GetLength(1)];
            for (int j = 0; j < Cols; j++)
                for (int i = 0; i < Rows; i++)
                    values[i, j] = data[i, j];
        }

        /// <summary>
        /// Horizontal Vector (Row Vector) -> (1, x)
        /// </summary>
        /// <param name="data"></param> 
        /// <returns></returns>
        public Matrix(params double[] data)
        {
            // Overload resolution decides which constructor runs. Two int arguments pick the
            // (rows, cols) constructor and one int picks the identity constructor, so a row vector
            // from literals needs double arguments or three or more ints.
            Values = new double[1, data.Length];
            for (int j = 0; j < Cols; j++)
                values[0, j] = data[j];
        }

        /// <summary>
        /// Convert Quaternion to rotation matrix. From :
        /// http://www.euclideanspace.com/maths/geometry/rotations/conversions/quaternionToMatrix/index.htm
        /// </summary>
        /// <param name="q"></param>
        public Matrix(Quaternion q)
        {
            // These are the unit-quaternion formulas, so a non-unit q yields a scaled,
            // non-orthogonal matrix. With qw=cos45° and qz=sin45°, qzz and qzw are both 1, giving
            // [0,0]=0, [0,1]=-1 and [1,0]=1, a 90° turn about z.
            Values = new double[3, 3];
            double qxx = 2 * q.qx * q.qx;
            double qxy = 2 * q.qx * q.qy;
            double qyy = 2 * q.qy * q.qy;
            double qyw = 2 * q.qy * q.qw;
            double qzz = 2 * q.qz * q.qz;
            double qzw = 2 * q.qz * q.qw;
            double qxz = 2 * q.qx * q.qz;
            double qyz = 2 * q.qy * q.qz;
            double qxw = 2 * q.qx * q.qw;

            values[0, 0] = 1 - qyy - qzz;
            values[0, 1] = qxy - qzw;
            values[0, 2] = qxz + qyw;

            values[1, 0] = qxy + qzw;
            values[1, 1] = 1 - qxx - qzz;
            values[1, 2] = qyz - qxw;

            values[2, 0] = qxz - qyw;
            values[2, 1] = qyz + qxw;
            values[2, 2] = 1 - qxx - qyy;
        }

        /// <summary>
        /// Create a new Row Matrix from a vector
        /// </summary>
        /// <param name="vec"></param>
        /// <returns></returns>
        public Matrix(Vector[] inVectors)
        {
            // The shape comes from the array count and the first vector's length. The loop stops
            // at the first vector of a different length, leaving that row and every later row
            // zero.
            Values = new double[inVectors.Length, inVectors[0].Length];
            for (int i = 0; i < inVectors.Length; i++)
            {
                if (inVectors[i].Length != Cols)
                    break;
                else
                    setRow(inVectors[i], i);
            }
        }

        /// <summary>
        /// Parse Mathematica Matrix
        /// </summary>
        /// <param name="matrixString"></param>
        /// <returns></returns>
        public static Matrix Parse(string matrixString)
        {
            List<double> values = new List<double>();
            // Brackets, semicolons and commas all split the text into row groups, and spaces then
            // split each group into numbers. "[1 2;3 4]" gives the groups "1 2" and "3 4".
            string[] rows = matrixString.Split(new char[] { ';', '[', ']', ',' }, StringSplitOptions.RemoveEmptyEntries);
            string[] cols = null;
            foreach (string row in rows)
            {
                cols = row.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string item in cols)
                {
                    // double.Parse uses the current culture. ToString also writes with it and uses
                    // commas between rows, so text produced by ToString parses back only where the
                    // decimal separator is not a comma.
                    values.Add(double.Parse(item));
                }
            }
            // The row count is the number of groups and the column count is taken from the last
            // group; the numbers are then laid out row-major.
            return new Matrix(rows.Length, cols.Length, values.ToArray());
        }

        /// <summary>
        /// Columns are separated by a space and rows by a comma, with no brackets, so [1,2;3,4]
        /// prints as "1 2,3 4" and Parse reads it back.
        /// </summary>
        public override string ToString()
        {
            string str = "";
            for (int i = 0; i < Rows; i++)
            {
                for (int j = 0; j < Cols; j++)
                {
                    if (j > 0)
                        str += " ";
                    str += values[i, j];
                }
                if (i < Rows - 1)
                    str += ",";
            }
            return str;
        }

        public double this[int row, int col]
        {
            // Goes straight to the array, so an index outside the array throws
            // IndexOutOfRangeException.
            get { return values[row, col]; }
            set { values[row, col] = value; } // Not checked (for perf)
        }

        public double this[int index]
        {
            // The flat index is row-major: in a 2x3 matrix, index 4 is [4/3, 4%3] = [1,1]. A row
            // vector maps i to [0,i] and a column vector maps it to [i,0]. A matrix with zero
            // columns throws DivideByZeroException.
            get { return values[index / Cols, index % Cols]; }
            set { values[index / Cols, index % Cols] = value; }
        }

        public Matrix copyMatrix()
        {
            // The copy owns a new array, so changes to it do not affect this matrix.
            Matrix mat = new Matrix(Rows, Cols);
            for (int i = 0; i < Rows; i++)
            {
                for (int j = 0; j < Cols; j++)
                {
                    mat[i, j] = values[i, j];
                }
            }
            return mat;
        }

        /// <summary>
        /// Get a new Matrix Horizontal line
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public Matrix getRow(int row)
        {
            // Returns a 1 x Cols copy of the row, not a view.
            Matrix result = new Matrix(1, Cols);
            for (int i = 0; i < Cols; i++)
            {
                result[0, i] = values[row, i];
            }
            return result;
        }

        /// <summary>
        /// Get a new Vector Horizontal line
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public Vector getVectorRow(int row)
        {
            // Copies the row element by element, so the vector does not share storage with the
            // matrix.
            Vector result = new Vector(Cols);
            for (int i = 0; i < Cols; i++)
            {
                result[i] = values[row, i];
            }
            return result;
        }

        public Matrix Round(int precision)
        {
            // Math.Round defaults to banker's rounding, so 0.125 rounded to 2 digits gives 0.12.
            Matrix result = new Matrix(Rows, Cols);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Cols; j++)
                    result[i, j] = Math.Round(this[i, j], precision);
            return result;
        }

        /// <summary>
        /// Get the row values of the first row. For a vector, returns the values.
        /// </summary>
        /// <returns></returns>
        public double[] getFirstRowValues()
        {
            // Reads row 0 only, so for an n x 1 column matrix it returns a single element.
            return getRowValues(0);
        }

        /// <summary>
        /// Get the values of a specific row, ignore other rows.
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public double[] getRowValues(int row)
        {
            double[] result = new double[Cols];
            for (int i = 0; i < Cols; i++)
            {
                result[i] = values[row, i];
            }
            return result;
        }

        /// <summary>
        /// Get a 1D array of all data in RowMajor Format : 
        /// { r1c1, r1c2, r1c3, r2c1, r2c2, r2c3 }
        /// </summary>
        /// <returns></returns>
        public double[] getValuesArrayRowMajor()
        {
            // For [1,2,3;4,5,6] this gives {1,2,3,4,5,6}, the same order the flat indexer uses.
            double[] result = new double[Cols * Rows];
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Cols; j++)
                    result[i * Cols + j] = this.values[i, j];
            return result;
        }

        /// <summary>
        /// Get a 1D array of all data in ColumnMajor Format : 
        /// { r1c1, r2c1, r3c1, r1c2, r2c2, r3c2 }
        /// </summary>
        /// <returns></returns>
        public double[] getValuesArrayColumnMajor()
        {
            // For [1,2,3;4,5,6] this gives {1,4,2,5,3,6}.
            double[] result = new double[Cols * Rows];
            for (int i = 0; i < Cols; i++)
                for (int j = 0; j < Rows; j++)
                    result[i * Rows + j] = this.values[j, i];
            return result;
        }

        /// <summary>
        /// Get a new Matrix Rectangle line
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public Matrix getCol(int col)
        {
            // Returns a Rows x 1 copy of the column.
            Matrix result = new Matrix(this.Rows, 1);
            for (int i = 0; i < this.Rows; i++)
            {
                result[i, 0] = values[i, col];
            }
            return result;
        }

        /// <summary>
        /// Get the maximum value over the whole matrix
        /// </summary>
        public double getAbsMaxValue()
        {
            // Comparing squares ignores sign while the signed value is kept, so Abs is applied
            // only at the end. With the strict comparison, the first of equal magnitudes wins, and
            // an all-zero matrix gives 0.
            double result = 0;
            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Cols; c++)
                    if (this.values[r, c] * this.values[r, c] > result * result)
                        result = this.values[r, c];
            return Math.Abs(result);
        }

        /// <summary>
        /// Returns the row-major flat index of the entry with the largest magnitude; ties keep the
        /// first, and an all-zero matrix gives 0. For [1,-5;3,2] the result is 1.
        /// </summary>
        public int getAbsMaxIndex()
        {
            double result = 0;
            int retIndex = 0;
            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Cols; c++)
                    if (this.Values[r, c] * this.Values[r, c] > result * result)
                    {
                        result = this.Values[r, c];
                        retIndex = r * Cols + c;
                    }
            return retIndex;
        }

        /// <summary>
        /// Get the RMS (absolute) of values
        /// </summary>
        public double getRmsOfValues()
        {
            // Square root of the mean square: [3,4] gives sqrt(25/2) ≈ 3.54. An empty matrix gives
            // 0/0, which is NaN.
            double rms = 0;
            for (int i = 0; i < Rows; i++)
            {
                for (int j = 0; j < Cols; j++)
                {
                    rms += this.values[i, j] * this.values[i, j];
                }
            }
            return Math.Sqrt(rms / (Rows * Cols));
        }

        /// <summary>
        /// vec is read through the flat indexer, so a row or column matrix works if it has at least
        /// Cols elements.
        /// </summary>
        public void setRow(Matrix vec, int rowNum)
        {
            for (int i = 0; i < Cols; i++)
            {
                values[rowNum, i] = vec[i];
            }
        }

        public void setRow(Vector vec, int rowNum)
        {
            // vec needs at least Cols elements; any beyond Cols are ignored.
            for (int i = 0; i < Cols; i++)
            {
                values[rowNum, i] = vec[i];
            }
        }

        /// <summary>
        /// Input a column vector
        /// </summary>
        /// <param name="vec"></param>
        /// <param name="columnNum"></param>
        public void setColumn(Matrix vec, int columnNum)
        {
            // vec is read through the flat indexer, so it may be a row or a column matrix with at
            // least Rows elements.
            for (int i = 0; i < Rows; i++)
            {
                this[i, columnNum] = vec[i];
            }
        }

        /// <summary>
        /// Input a column vector
        /// </summary>
        /// <param name="vec"></param>
        /// <param name="columnNum"></param>
        public void setColumn(Vector vec, int columnNum)
        {
            // Writes vec[0..Rows-1] down the column; vec needs at least Rows elements.
            for (int i = 0; i < Rows; i++)
                this[i, columnNum] = vec[i];
        }

        /// <summary>
        /// Returns the sum of squares of all values
        /// </summary>
        /// <returns></returns>
        public double SumOfSquares()
        {
            // Also what innerProduct() gives, since that walks the same elements.
            double sum = 0;
            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Cols; c++)
                    sum += this.values[r, c] * this.values[r, c];
            return sum;
        }

        public double norm()
        {
            // The Frobenius norm; for a vector it is the Euclidean length, so [3,4] gives 5.
            return Math.Sqrt(SumOfSquares());
        }

        /// <summary>
        /// Create a new normalized matrix. Don't Use if matrix is very large.
        /// </summary>
        /// <returns></returns>
        public static Matrix Normalized(Matrix original)
        {
            // The original is copied while the sum of squares is gathered in the same pass.
            Matrix result = new Matrix(original.Rows, original.Cols);
            double sumAll = 0;
            for (int i = 0; i < result.Rows; i++)
            {
                for (int j = 0; j < result.Cols; j++)
                {
                    double val = original.values[i, j];
                    result.values[i, j] = val;
                    sumAll += val * val;
                }
            }

            // An all-zero matrix is returned as a zero copy, which avoids dividing by zero below.
            if (sumAll == 0)
                return result;

            // Multiplying by the reciprocal square root scales the norm to 1: [3,4] has a sum of
            // 25 and becomes [0.6,0.8].
            sumAll = 1.0 / Math.Sqrt(sumAll);
            return result * sumAll;
        }

        public Matrix Vector3CrossProduct(Matrix vecB)
        {
            // Both inputs are read through the flat indexer, so a 1x3 or a 3x1 shape works, and
            // the result is always a 3x1 column. (1,0,0) × (0,1,0) gives (0,0,1).
            Matrix result = new Matrix(3, 1);
            Matrix vecA = this;

            result[0] = (vecA[1] * vecB[2]) - (vecA[2] * vecB[1]);
            result[1] = (vecA[2] * vecB[0]) - (vecA[0] * vecB[2]);
            result[2] = (vecA[0] * vecB[1]) - (vecA[1] * vecB[0]);
            return result;
        }

        public static double VectorAngle(Matrix vecA, Matrix vecB)
        {
            // The result is in radians, within [0, pi]: (1,0) and (0,1) give cos 0 and pi/2. A
            // zero-length input gives 0/0, which is NaN.
            double cosTheta = vecA.innerProduct(vecB) / (vecA.norm() * vecB.norm());

            if (Math.Abs(cosTheta) > 1) cosTheta = Math.Sign(cosTheta); // Fix rounding errors

            return Math.Acos(cosTheta);
        }

        /// <summary>
        /// Usually used after transpose()
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public double innerProduct(Matrix b)
        {
            double result = 0;
            // The loop runs over b's element count through the flat indexer, so a 1x3 and a 3x1
            // give their dot product whatever their orientation; this must hold at least as many
            // elements as b.
            for (int i = 0; i < b.Cols * b.Rows; i++)
            {
                result += this[i] * b[i];
            }
            return result;
        }

        public double innerAbsSum()
        {
            double sum = 0;
            // Sum of absolute values of all elements, taken in row-major order.
            for (int i = 0; i < this.Cols * this.Rows; i++)
                sum += Math.Abs(this[i]);
            return sum;
        }

        public double innerSum()
        {
            double sum = 0;
            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Cols; c++)
                    sum += values[r, c];
            return sum;
        }

        public double innerProduct()
        {
            // The dot product with itself, equal to SumOfSquares.
            return innerProduct(this);
        }

        public Matrix transpose()
        {
            // Returns a new Cols x Rows matrix and leaves this one unchanged.
            Matrix result = new Matrix(Cols, Rows);
            for (int i = 0; i < Rows; i++)
            {
                for (int j = 0; j < Cols; j++)
                {
                    result[j, i] = values[i, j];
                }
            }
            return result;
        }

        public static bool isPositiveSemidefinite(Matrix m, double tolerance)
        {
            // Each diagonal entry must be non-negative; this test is exact, with no tolerance.
            for (int i = 0; i < m.Rows; i++)
            {
                if (m[i, i] < 0)
                {
                    return false;
                }
            }
            // Then each mirrored off-diagonal pair may differ by at most tolerance. For example,
            // [1,0.3;0.3001,2] with tolerance 1e-3 returns true.
            for (int i = 0; i < m.Rows; i++)
            {
                for (int j = i + 1; j < m.Rows; j++)
                {
                    if (Math.Abs(m[i, j] - m[j, i]) > tolerance)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public double determinant3x3()
        {
            // Expands along the first row, and the cyclic indices supply the cofactor signs. The
            // i=1 term is a01·(a12·a20 − a10·a22). Only the top-left 3x3 block is read.
            double result = 0;
            for (int i = 0; i < 3; i++)
            {
                result += values[0, i] * ((values[1, (i + 1) % 3] * values[2, (i + 2) % 3]) - (values[1, (i + 2) % 3] * values[2, (i + 1) % 3]));
            }
            return result;
        }

        public Matrix Invert3x3()
        {
            Matrix result = new Matrix(3, 3);
            double det = determinant3x3();
            // Only an exactly zero determinant returns null; a nearly singular matrix returns very
            // large entries.
            if (det == 0)
            {
                return null;
            }
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    // The cyclic indices give the signed cofactor of (i,j), and writing it to
                    // [j,i] transposes it into the adjugate. For diag(2,4,5), det is 40 and [0,0]
                    // = 4·5/40 = 0.5.
                    result[j, i] = ((values[(i + 1) % 3, (j + 1) % 3] * values[(i + 2) % 3, (j + 2) % 3] - values[(i + 1) % 3, (j + 2) % 3] * values[(i + 2) % 3, (j + 1) % 3])
                        / det);
                }
            }

            return result;
        }

        public double GetTrace()
        {
            double result = 0.0;
            // Summing over min(Rows, Cols) lets non-square matrices have a trace too.
            int max = Math.Min(Rows, Cols);
            for (int i = 0; i < max; i++)
            {
                result += values[i, i];
            }
            return result;
        }

        public static double GetTrace(Matrix mat)
        {
            return mat.GetTrace();
        }

        public Matrix getRect(int sRow, int sCol, int eRow, int eCol)
        {
            // Bounds are half-open, so rows sRow..eRow-1 and columns sCol..eCol-1 are copied;
            // getRect(1,1,3,3) of a 3x3 returns its bottom-right 2x2.
            int colNum = eCol - sCol;
            Matrix result = new Matrix(eRow - sRow, colNum);
            for (int i = sRow; i < eRow; i++)
            {
                for (int j = sCol; j < eCol; j++)
                {
                    result[i - sRow, j - sCol] = values[i, j];
                }
            }
            return result;
        }

        public static Matrix getRect(Matrix mat, int sRow, int sCol, int eRow, int eCol)
        {
            return mat.getRect(sRow, sCol, eRow, eCol);
        }

        public void print()
        {
            for (int i = 0; i < this.Rows; i++)
            {
                for (int j = 0; j < this.Cols; j++)
                {
                    // Four decimals per entry, formatted with the current culture.
                    System.Console.Write(string.Format("  {0:0.0000}", values[i, j]));
                    System.Console.Write("\t");
                }
                System.Console.WriteLine();
            }
        }

        public static Matrix MatrixMultiply(Matrix m1, Matrix m2)
        {
            return m1 * m2;
        }

        /// <summary>
        /// Instance method whose result depends only on its two arguments, not on this.
        /// </summary>
        public Matrix MatrixAdd(Matrix m1, Matrix m2)
        {
            return m1 + m2;
        }

        /// <summary>
        /// Instance method whose result depends only on its two arguments, not on this.
        /// </summary>
        public Matrix MatrixSubstruct(Matrix m1, Matrix m2)
        {
            return m1 - m2;
        }

        public static Matrix operator -(Matrix m1, Matrix m2)
        {
            // Works element by element through the flat indexer, with the result shaped like m1.
            // m2 needs at least as many elements, and its shape is not compared.
            Matrix result = new Matrix(m1.Rows, m1.Cols);
            for (int i = 0; i < m1.Rows * m1.Cols; i++)
            {
                result[i] = m1[i] - m2[i];
            }
            return result;
        }

        public static Matrix operator +(Matrix m1, Matrix m2)
        {
            // Element-wise through the flat indexer, shaped like m1, with the same element-count
            // need on m2.
            Matrix result = new Matrix(m1.Rows, m1.Cols);
            for (int i = 0; i < m1.Rows * m1.Cols; i++)
            {
                result[i] = m1[i] + m2[i];
            }
            return result;
        }

        public static Matrix element_multiplication(Matrix m1, Matrix m2)
        {
            // The element-wise (Hadamard) product, shaped like m1.
            Matrix result = new Matrix(m1.Rows, m1.Cols);
            for (int i = 0; i < m1.Rows * m1.Cols; i++)
            {
                result[i] = m1[i] * m2[i];
            }
            return result;
        }

        public static Matrix operator *(Matrix m1, Matrix m2)
        {
            // The result starts at zero from array creation, which the += below relies on. m1.Cols
            // must equal m2.Rows: a 1x3 times a 3x1 gives a 1x1 holding their dot product.
            Matrix result = new Matrix(m1.Rows, m2.Cols);

            for (int i = 0; i < m1.Rows; i++)
            {
                for (int j = 0; j < m2.Cols; j++)
                {
                    for (int k = 0; k < m1.Cols; k++)
                    {
                        result[i, j] += m1[i, k] * m2[k, j];
                    }
                }
            }

            return result;
        }

        public static Matrix operator *(double m1, Matrix m2)
        {
            // Scalar multiplication commutes, so this forwards to the Matrix * double operator.
            return m2 * m1;
        }

        public static Matrix operator *(Matrix m2, double m1)
        {
            Matrix result = new Matrix(m2.Rows, m2.Cols);

            for (int i = 0; i < m2.Rows; i++)
            {
                for (int j = 0; j < m2.Cols; j++)
                {
                    result[i, j] = m2[i, j] * m1;
                }
            }
            return result;
        }

        public static Matrix operator /(Matrix m2, double m1)
        {
            // Multiplies by the reciprocal. Dividing by 0 makes it infinity, so non-zero entries
            // become ±infinity and zero entries become NaN; no exception is thrown.
            return m2 * (1 / m1);
        }

        public static bool operator ==(Matrix m1, Matrix m2)
        {
            // The reference check makes two nulls equal; the casts below use object comparison, so
            // they do not call this operator again.
            if (ReferenceEquals(m1, m2))
                return true;

            //If one is null, but not both, return false.
            if (((object)m1 == null) || ((object)m2 == null))
            {
                return false;
            }

            // Return true if the fields match:
            for (int i = 0; i < m1.Length; i++)
            {
                if (m1[i] != m2[i])
                    return false;
            }

            return true;
        }

        public static bool operator !=(Matrix m1, Matrix m2)
        {
            return !(m1 == m2);
        }

        /// <summary>
        /// Make from vector product A VECTOR CROSS a matrix multiplication (vectors are in row form)
        /// </summary>
        /// <param name="v"></param>
        /// <returns>  0 -v3  v2</returns>
        ///          /v3   0 -v1\      \0  v1  v3/
        /// short from : V/x/ = /-v1   0  v1/* /v2   0 -v1/
        ///          \-v2  v1   0/      \v3 -v2  0/
        /// </returns>
        public static Matrix create_cross_matrix(Vector v)
        {
            // Row-major, this is [0,-v2,v1; v2,0,-v0; -v1,v0,0], and multiplying it by a column u
            // gives v × u. For v=(0,0,1) and u=(1,0,0) the product is (0,1,0).
            double[] vec = { 0, -v[2], v[1], v[2], 0, -v[0], -v[1], v[0], 0 };
            return new Matrix(3, 3, vec);
        }

        /// <summary>
        /// Create a projection matrix by multiplying vec.transpose * vec
        /// </summary>
        /// <param name="vec"></param>
        /// <returns></returns>
        public static Matrix create_projection_matrix(Vector vec)
        {
            int length = vec.Length;
            // The outer product vec·vecᵀ; for a unit vec it projects onto vec, so (1,0,0) gives 1
            // at [0,0] and zeros elsewhere.
            Matrix result = new Matrix(length, length);
            for (int i = 0; i < length; i++)
            for (int j = 0; j < length; j++)
            {
                result[i, j] = vec[i] * vec[j];
            }
            return result;
        }

        /// <summary>
        /// Create a rotation matrix by a rotation vector
        /// </summary>
        /// <param name="theta"></param>
        /// <returns>Matrix</returns>
        public static Matrix rotation_matrix_from_axis(Vector axis)
        {
            // The vector's length is the angle in radians and its direction is the axis. A zero
            // vector returns the identity, which also avoids dividing by zero.
            double theta = axis.norm();
            Matrix I = Matrix.Identity(3);
            if (theta == 0)
                return I;
            axis = axis / theta;
            // Rodrigues' formula, cosθ·I + sinθ·K + (1−cosθ)·aaᵀ. For axis (0,0,pi/2), θ is pi/2
            // and the result is [0,-1,0;1,0,0;0,0,1], a 90° turn about z.
            I = Math.Cos(theta) * I + Math.Sin(theta) * create_cross_matrix(axis) + (1 - Math.Cos(theta)) * create_projection_matrix(axis);
            return I;
        }

        public static Matrix rotation_matrix_from_axis(Matrix axis)
        {
            // The matrix is converted to a Vector first, and the Vector overload does the work.
            return rotation_matrix_from_axis(new Vector(axis));
        }

        /// <summary>
        /// Apply a real rotation to a transformation matrix. Always returns a transformation matrix.
        /// </summary>
        /// <param name="vec3"></param>
        /// <returns></returns>
        public Matrix apply_real_rotation(Vector vec3)
        {
            // Right-multiplies by the rotation, so this must have 3 columns; the result is a new
            // matrix.
            Matrix Rot = rotation_matrix_from_axis(vec3);
            return this * Rot;
        }

        /// <summary>
        /// AMA, but refers to the vector as a 3D rotation vector
        /// </summary>
        /// <param name="vec3"></param>
        /// <returns></returns>
        public Matrix apply_approximate_rotation(Vector rotationVector)
        {
            // The rows of this are taken as the X, Y and Z axes. X and Y are nudged by the
            // small-angle term, then rebuilt as an orthonormal set and returned as the rows of a
            // new matrix, leaving this unchanged.
            Matrix tM = Matrix.Identity(3);

            #region Rwork =  [Rprojected * Rref*Rsensor'];

            #region SRef=[Rref(:,1)-cross(Vr,Rref(:,1)),Rref(:,2)-cross(Vr,Rref(:,2)),Rref(:,3)-cross(Vr,Rref(:,3))];

            Vector vecRefX = getVectorRow(0);
            Vector vecRefY = getVectorRow(1);
            Vector vecRefZ = getVectorRow(2);

            // First-order rotation: each axis loses the cross product of the rotation vector with
            // it. Z is not updated here because it is rebuilt from X and Y below.
            vecRefX -= rotationVector.Vector3CrossProduct(vecRefX);
            vecRefY -= rotationVector.Vector3CrossProduct(vecRefY);

            #endregion

            #region SRef[:,2] -= (SRef[:,1].transpose *SRef[:,2]) * SRef[:,1];

            // Gram-Schmidt step: Y loses its component along X, measured with X at its current
            // length.
            double xZprojectionMagnitude = vecRefX.innerProduct(vecRefY);

            Vector vectAux = vecRefX.copyVector();
            vecRefY -= xZprojectionMagnitude * vectAux;

            #endregion

            #region SRef[:,3] = cross(SRef[:,1], SRef[:,2]);

            // Rebuilding Z as X × Y makes it perpendicular to both; the order X then Y fixes the
            // handedness.
            vecRefZ = vecRefX.Vector3CrossProduct(vecRefY);

            #endregion

            #region SRef = SRef*((ones(3,1)*(1./sqrt(sum(SRef.^2)))).*eye(3));

            // Normalizing all three rows brings their lengths back to 1; a zero-length row would
            // turn into NaN.
            vecRefX /= vecRefX.norm();
            vecRefY /= vecRefY.norm();
            vecRefZ /= vecRefZ.norm();

            #endregion

            #endregion

            #region SRef = SRef*Rsensor'

            tM.setRow(vecRefX, 0);
            tM.setRow(vecRefY, 1);
            tM.setRow(vecRefZ, 2);
            #endregion

            #region Rwork;


            #endregion

            return tM;
        }

        public static double orthogonalizeMatrix(ref Matrix rotMat, double fixSensitivity)
        {
            // The first two rows are compared through their dot product, DZ, which is 0 when they
            // are orthogonal.
            Matrix Res = rotMat.getRow(0);
            Matrix Z1 = rotMat.getRow(1);
            double DZ = Res.innerProduct(Z1);
            #region SRef = SRef*Rsensor'

            // Only when |DZ| exceeds the threshold is rotMat changed, in place. The return value
            // is always the DZ measured before any correction.
            if (Math.Abs(DZ) > fixSensitivity)
            {
                Matrix X2 = rotMat.getRow(2);
                // Z1 is corrected with the first row as it was before its own correction, kept in
                // Aux.
                Matrix Aux = Res.copyMatrix();
                // Each row loses half the overlap along the other. Rows (1,0.02,0) and (0.02,1,0)
                // give DZ=0.04, both become 0.9996 along their own axis, and normalizing gives
                // (1,0,0) and (0,1,0).
                Res -= 0.5 * DZ * Z1;
                Z1 -= 0.5 * DZ * Aux;

                Res /= Res.norm();
                Z1 /= Z1.norm();
                // The third row is only rescaled to unit length; its direction is kept.
                X2 /= X2.norm();

                rotMat.setRow(Res, 0);
                rotMat.setRow(Z1, 1);
                rotMat.setRow(X2, 2);
            }
            #endregion
            return DZ;
        }

        public static void rotation_matrix_to_euler_angles_simple(Matrix rotationMatrix , out double yaw, out double pitch, out double roll)
        {
            // Yaw is atan2(-r10, r00) in degrees, moved into [0,360), with values above 359.99
            // snapped to 0. A 90° turn about z, [0,-1,0;1,0,0;0,0,1], gives -90 and then 270.
            yaw = Math.Atan2(-rotationMatrix[1, 0], rotationMatrix[0, 0] ) * rad_2_deg;
            if (yaw < 0) yaw = 360 + yaw;
            if (yaw > 359.99) yaw = 0;
            // Asin of -r21 gives pitch in degrees, within [-90, 90].
            pitch = Math.Asin(-rotationMatrix[2, 1]) * rad_2_deg;
            if (pitch > 179.99) pitch = -180;
            // Flat indices 6 and 8 are [2,0] and [2,2], which holds only for a 3-column matrix.
            roll = Math.Atan2(rotationMatrix[6], rotationMatrix[8]) *  rad_2_deg ;
            // Roll is folded into [-90, 90]: 120 becomes -60 and -120 becomes 60. A result above
            // 89.99 then maps to -90.
            if (roll > 90)
                roll = -180 + roll;
            else if (roll < -90)
                roll = 180 + roll;
            if (roll > 89.99) roll = -90;

        }

        public static void rotation_matrix_to_euler_angles(Matrix rotationMatrix, out double yaw, out double pitch, out double roll)
        {
            rotationMatrix.transpose();
             // r is the matrix's own backing array, read directly; nothing below writes to it.
             double[,] r = rotationMatrix.values;
            double thetaZ;
            double thetaY;
            double thetaX = 0.0;

            // Asin returns a value in [-pi/2, pi/2], so cos(thetaY) is never negative.
            thetaY = Math.Asin(r[2, 1]);
            double psi;
            double epsilon = 5e-4;
            double toDeg = rad_2_deg;

            // When r21 is within 5e-4 of -1 or +1, cos(thetaY) is near zero, so yaw is taken from
            // the first row and roll stays 0, avoiding the division below.
            if (Math.Abs(r[2, 1] + 1) < epsilon)
                psi = (-1*Math.Atan2(r[0,2],r[0,0]));//should be  -1 * ,but it says the horizon is off.
            else if (Math.Abs(r[2, 1] - 1) < epsilon)
                psi = Math.Atan2(r[0, 2], r[0, 0]);
            else
            {

                // C is non-negative, so dividing both atan2 arguments by it leaves each angle's
                // quadrant unchanged.
                var C = Math.Cos(thetaY);
                thetaX = -r[2, 0] / C;
                var xx = r[2, 2] / C;
                thetaX = Math.Atan2(thetaX, xx);
                psi = Math.Atan2(-r[0, 1] / C, r[1, 1] / C);
            }
            thetaZ = psi;

            yaw = thetaZ * toDeg;
            pitch = thetaY * toDeg;
            roll = thetaX * toDeg;

            // This uses roll before it is folded below, so the two steps depend on their order.
            // Roll -120 skips this branch, yet it would be taken if the fold to -60 ran first.
            // When taken, yaw turns by 180 and pitch 30 becomes 150, pitch -30 becomes -150.
            if (roll > -90)
            {      // THE ORDER HERE IS CRUCIAL? (why?)
                yaw = yaw + 180;
                if (pitch > 0)       //up
                    pitch = 180 - pitch;
                else
                    pitch = -180 - pitch;

            }

            // Roll in (90,180] becomes 180 − roll, so 120 gives 60; roll in [-180,-90) becomes
            // −180 − roll, so −120 gives −60.
            if (roll > 90 && roll <=180)
                roll = 180 - roll;
            else if (-90 - roll > 0 && (roll + 180) >= 0)
                roll =  -180 - roll;
                

            // Adding a full turn makes most yaws positive, and normalize_angle then brings the
            // value into [0,360).
            yaw = yaw + 360;

            yaw = normalize_angle(yaw);

        }

        public static double normalize_angle(double degrees)
        {
            // The cast applies to degrees before the division, so whole turns are counted with
            // truncation toward zero. 725 gives 1 and leaves 5; -390 gives -1 and leaves -30.
            int toRet = (int)degrees / 360;
            double newDeg = degrees - (360 * toRet);
            // A negative remainder gets one more turn, so -30 becomes 330; the result is always in
            // [0,360).
            if (newDeg < 0)
                newDeg = newDeg + 360;

            return newDeg;
        }

        public static double matrix3x3_multiply_row_column(Matrix a, Matrix b, int indexRow, int indexColumn)
        {
            // Entry (indexRow, indexColumn) of a·b over the first three terms only, which matches
            // a full product for 3x3 inputs.
            return a[indexRow, 0] * b[0, indexColumn] + a[indexRow, 1] * b[1, indexColumn] + a[indexRow, 2] * b[2, indexColumn];
        }

        public Matrix swap_row(int i, int j)
        {
            // getRow returns a copy, so row i survives the first setRow. The swap is in place and
            // this is returned for chaining.
            Matrix temp = this.getRow(i);
            this.setRow(this.getRow(j), i);
            this.setRow(temp, j);
            return this;
        }

        public Matrix swap_col(int i, int j)
        {
            // getCol copies column i before it is overwritten; the swap is in place.
            Matrix temp = this.getCol(i);
            this.setColumn(this.getCol(j), i);
            this.setColumn(temp, j);
            return this;
        }

        /// <summary>
        /// Inverse matrix via Gauss method! Some in eigen_vector and inverse_Matrix
        /// </summary>
        /// <param name="original"></param>
        /// <returns></returns>
        public static Matrix inverse_matrix(Matrix original)
        {
            // Gauss-Jordan elimination with full pivoting, carried out in place on a copy. A
            // non-square input returns null.
            int N = original.Rows;
            if (N != original.Cols) return null;

            // Multiplying by the identity makes a new matrix, so original is never modified.
            Matrix mCopy = new Matrix(N) * original;
            int[] irow = new int[N];
            int[] icol = new int[N];
            double pivot;

            for (int i = 0; i < N; i++)
            {
                // The pivot is the largest-magnitude entry of the lower-right block from (i,i).
                // Its flat index in that (N−i)-wide block is mapped back: with N=3 and i=1, index
                // 3 gives row 2 and column 2.
                int maxIndex = mCopy.getRect(i, i, N, N).getAbsMaxIndex();
                irow[i] = maxIndex / (N - i) + i;
                icol[i] = maxIndex % (N - i) + i;
                if (irow[i] != i)
                    mCopy.swap_row(i, irow[i]);
                if (icol[i] != i)
                    mCopy.swap_col(i, icol[i]);

                // Flat index i*N+i is [i,i]. A zero pivot gives infinity and no null is returned.
                pivot = 1 / mCopy[i * N + i];
                // Scaling the pivot row makes the pivot 1; the other rows are then reduced with
                // the scaled row.
                mCopy.setRow(mCopy.getRow(i) * pivot, i);
                for (int j = 0; j < N; j++)
                {
                    if (j != i)
                        for (int k = 0; k < N; k++)
                        {
                            if (k != i)
                                mCopy[j * N + k] = mCopy[j * N + k] - mCopy[j * N + i] * mCopy[i * N + k];
                        }
                }

                // The in-place scheme stores the inverse in the same array: the pivot column
                // becomes −a/p and the pivot cell becomes 1/p.
                mCopy.setColumn(mCopy.getCol(i) * -pivot, i);

                mCopy[i * N + i] = pivot;
            }

            // Permutations are undone in reverse order: each recorded column swap is reversed as a
            // row swap and each row swap as a column swap.
            for (int i = N - 1; i >= 0; i--)
            {
                if (icol[i] != i)
                    mCopy.swap_row(icol[i], i);
                if (irow[i] != i)
                    mCopy.swap_col(i, irow[i]);
            }

            return mCopy;
        }

        /// <summary>
        /// Assumes one of the eigen values is 0 (thus taking the eigen vector)
        /// </summary>
        /// <param name="m1"></param>
        /// <returns></returns>
        public static double[] eigen_value(Matrix m1)
        {
            // Only 3x3 matrices are accepted, and they must be symmetric: the squared differences
            // of mirrored entries, at flat indices 1/3, 2/6 and 5/7, must sum to at most 1e-7.
            // Otherwise null is returned.
            if (m1.Rows != m1.Cols || m1.Rows != 3)
                return null;
            else if ((m1[1] - m1[3]) * (m1[1] - m1[3]) + (m1[2] - m1[6]) * (m1[2] - m1[6]) + (m1[5] - m1[7]) * (m1[5] - m1[7]) > 1e-7)//epsilon is 1E-7
                return null;

            double offDiagonalNorm = m1[1] * m1[1] + m1[2] * m1[2] + m1[5] * m1[5];
            if (offDiagonalNorm == 0)
            {   // special case: rotation matrix is diagonal
                // With zero off-diagonal entries the diagonal is returned in its own order,
                // unsorted.
                return new double[] { m1[0], m1[4], m1[8] };
            }

            // Closed-form trigonometric solution: b is the mean eigenvalue and c the spread scale,
            // and the shifted matrix (A − bI)/c has half-determinant r = cos(3φ).
            double b = m1.GetTrace() / 3.0f;
            double c = Math.Sqrt(
                (Math.Pow((m1[0, 0] - b), 2) + Math.Pow((m1[1, 1] - b), 2) + Math.Pow((m1[2, 2] - b), 2) +
                 2 * offDiagonalNorm)
                     / 6.0);

            Matrix RR = (1 / c) * (m1 - b * new Matrix(3));

            double r = RR.determinant3x3() / 2;
            double fi;
            // r is clamped so Acos stays defined: [2,1,0;1,2,0;0,0,3] gives b=7/3, c=2/3 and r=-1,
            // so φ=pi/3.
            if (r <= -1)
                fi = Math.PI / 3;
            else if (r >= 1)
                fi = 0;
            else
                fi = Math.Acos(r) / 3;

            double[] eigenvalue = new double[3];
            // The largest eigenvalue is stored at index 2 and the smallest at index 0. The middle
            // one follows from the trace, so the example gives {1,3,3}.
            eigenvalue[2] = (double)(b + 2.0 * c * Math.Cos(fi));
            eigenvalue[0] = (double)(b + 2.0 * c * Math.Cos(fi + (2 * Math.PI / 3)));

            eigenvalue[1] = (double)(3 * b - eigenvalue[0] - eigenvalue[2]);

            return eigenvalue;
        }

        public Vector Eigen3x3()
        {
            Vector ret = new Vector(3);
            double D_MEANOFEIGVALUE, D_TEMPORARY;
            Matrix MATRIX_EIGVECTORS;
            // A multiple of the identity passes IsDiagonal, so it returns here before D_TEMPORARY
            // could be 0.
            if (IsDiagonal())
            {
                for (int i = 0; i < 3; i++) ret[i] = Values[i, i];
                return ret;
            }
            // The same closed form as eigen_value: for a symmetric matrix, trace(AUX²)/6 equals
            // the squared spread scale used there. The matrix must be 3x3 and symmetry is not
            // checked.
            D_MEANOFEIGVALUE = GetTrace() / 3.0f;
            Matrix MATRIX_AUX = this - D_MEANOFEIGVALUE * Matrix.Identity(3);
            D_TEMPORARY = Math.Sqrt(GetTrace(MATRIX_AUX * MATRIX_AUX / 6));
            MATRIX_EIGVECTORS = MATRIX_AUX / (D_TEMPORARY);
            for (int i = 0; i < 3; i++)
            {
                // The half-determinant is clamped into [-1, 1] as in eigen_value: two equal
                // eigenvalues put it at +-1, where rounding can push it outside and Acos gives NaN.
                double aux = 2 * Math.Cos(1.0 / 3.0 * Math.Acos(Math.Max(-1, Math.Min(1, MATRIX_EIGVECTORS.determinant3x3() / 2))) + ((Math.PI * i) * 2 / 3.0f));
                ret[i] = (double)((D_TEMPORARY) * aux + D_MEANOFEIGVALUE);
            }
            // The loop yields the roots at φ, φ+2pi/3 and φ+4pi/3, which come out in no fixed
            // order, so they are sorted before returning.
            ret.Sort();

            return ret;
        }

        /// <summary>
        /// Calculate the eigen vector for a known eigen value.
        /// </summary>
        /// <param name="m1"></param>
        /// <param name="eig"></param>
        /// <returns></returns>
        public static Matrix eigen_vector(Matrix m1, double eig)
        {
            // x is fixed as (1,a,b). For a symmetric matrix the code solves rows 1 and 2 of (A −
            // eig·I)x = 0 for a and b through the inverse of this 2x2 block.
            Matrix temp = new Matrix(2);
            temp[0, 0] = m1[1, 1] - eig;
            temp[1, 0] = m1[2, 1];
            temp[0, 1] = m1[1, 2];
            temp[1, 1] = m1[2, 2] - eig;

            Matrix Hermit = inverse_matrix(temp);
            if (Hermit == null) return null;

            double a, b;

            // Indexing Hermit as [k,i] uses its transpose; this equals the plain inverse when the
            // block is symmetric, as it is for a symmetric m1.
            a = Hermit[0, 0] * -m1[0, 1] + Hermit[1, 0] * -m1[0, 2];
            b = Hermit[0, 1] * -m1[0, 1] + Hermit[1, 1] * -m1[0, 2];
            // Dividing by r gives unit length, and the first component 1/r is always positive.
            double r = Math.Sqrt(a * a + b * b + 1);

            Matrix EigenCandidate = new Matrix(new double[] { 1, a, b });

            // The 1x3 row is transposed, so a 3x1 column is returned.
            return EigenCandidate.transpose() / r;
        }

        public Vector eigen_vector(double eig)
        {
            // The column result is wrapped as a Vector.
            return new Vector(eigen_vector(this, eig));
        }

        public Vector rotation_matrix_to_rotation_axis()
        {
            double EPSILON = 0.0001;   // margin to allow for rounding errors

            // margins to calculate whether angle is 0 or 180 deg;
            double costh = this.GetTrace();

            // The skew-symmetric part gives 2·sinθ times the unit axis.
            Vector result = new Vector(new double[] { this[2, 1] - this[1, 2], this[0, 2] - this[2, 0], this[1, 0] - this[0, 1] });
            double normIn = result.norm();

            // A tiny skew part means sinθ is near 0, so θ is 0 or 180° and the axis cannot be read
            // from it.
            if (normIn < EPSILON)   // angle is 0 or 180
            {
                if (Math.Abs(costh - 3) < EPSILON)  // angle is 0
                {
                    return Vector.Zeros(3);
                }
                else // angle is 180
                {
                    int inAbs = this.getAbsMaxIndex(); //We need the signe3 or -e3
                    // The flat index divided by 3 gives the row of the largest-magnitude entry.
                    // That basis direction becomes the axis, with length pi.
                    inAbs /= 3;
                    result = Vector.Zeros(3);
                    result[inAbs] = Math.PI;
                    return result;
                }
            }
            result.normalize();
            if (Math.Abs(costh) > 3)
                costh = 3 * Math.Sign(costh);
            // θ = acos((trace − 1)/2). For a 90° turn about z the trace is 1, so θ is pi/2, and
            // the skew vector is (0,0,2).
            double theta = Math.Acos((costh - 1) / 2);
            // normalize() returns a normalized copy and leaves result as it is, so result keeps
            // the 2*sin(theta) length of the unnormalized axis; the angle over twice its sine
            // makes the stored length theta.
            theta = theta / (2 * Math.Sin(theta));

            // In that example θ/(2·sinθ) is pi/4, and (0,0,2)·pi/4 gives (0,0,pi/2), the angle
            // along the axis.
            result *= theta;
            return result;
        }

        public bool IsDiagonal()
        {
            // Each off-diagonal entry must be at least 1e10 times smaller in magnitude than the
            // smallest diagonal entry. With a minimum of 2, an off-diagonal 1e-11 gives a ratio of
            // 2e11 and passes, while 1e-9 gives 2e9 and fails.
            double TOLERANCE = Math.Pow(10, 10);
            if (Rows != Cols)
                return false;
            double min = this.Values[0, 0];
            for (int i = 1; i < Rows; i++)
                if (min > Values[i, i])
                    min = Values[i, i];
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Rows; j++)
                    if ((i != j) && (Math.Abs(min / Values[i, j]) < TOLERANCE))
                        return false;
            return true;
        }

        /// <summary>
        /// returns null if the matrix is not square
        /// </summary>
        public Vector Diag()
        {
            if (this.Rows != this.Cols)
                return null;
            // Copies the main diagonal into a new vector of length Rows.
            Vector ret = Vector.Zeros(Rows);
            for (int i = 0; i < Rows; i++) ret[i] = Values[i, i];
            return ret;
        }
    }
}
