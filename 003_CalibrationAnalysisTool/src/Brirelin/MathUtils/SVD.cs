using System;
using Brirelin.MathUtils;



namespace Brirelin.MathUtils
{
    /// <summary>
    /// SVD of a 3x3 matrix only; for any other size U, V and Sigma stay zero matrices.
    /// </summary>
    public class SVD
    {
        // Eigenvalues closer than this fraction of the largest count as equal, and smaller ones
        // as zero; rounding in Eigen3x3 splits two equal eigenvalues by about 1e-8 of it.
        private const double EIGEN_TOLERANCE = 1e-6;

        public Matrix U;
        public Matrix V;
        public Matrix Sigma;

        public SVD(Matrix input)
        {
            // U gets the column count and V the row count; the roles are swapped compared with the
            // usual input = U*Sigma*V^T.
            this.U = new Matrix(input.Cols, input.Cols);
            this.V = new Matrix(input.Rows, input.Rows);
            this.Sigma = new Matrix(input.Rows, input.Cols);

            if (input.Rows == 3 && input.Cols == 3)
            {
                svd3x3(input);
            }


        }

        private void svd3x3(Matrix input)
        {
            Matrix C = input * input.transpose();

            // Eigenvalues of input*input^T are the squares of the singular values, and its
            // eigenvectors become the columns of U.
            Vector Eigen = C.Eigen3x3();

            if (C.IsDiagonal())
            {
                U = Matrix.Identity(3);
            }
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    U.setColumn(C.eigen_vector(Eigen[i]),i);
                }
                // Two equal eigenvalues (sorted ascending here) leave their eigenvectors free in a
                // plane, so the distinct eigenvector d is kept and the pair is rebuilt at right
                // angles to it; its first component is never 0, so its cross with y is never zero.
                int d = Eigen[1] - Eigen[0] < EIGEN_TOLERANCE * Eigen[2] ? 2 : Eigen[2] - Eigen[1] < EIGEN_TOLERANCE * Eigen[2] ? 0 : -1;
                if (d >= 0)
                {
                    U.setColumn(Matrix.Normalized(U.getCol(d).Vector3CrossProduct(new Matrix(0.0, 1.0, 0.0))), (d + 1) % 3);
                    U.setColumn(U.getCol(d).Vector3CrossProduct(U.getCol((d + 1) % 3)), (d + 2) % 3);
                }
            }

            // Sigma first holds 1/sqrt(eigenvalue) so that V = input^T*U*Sigma^-1, and then it is
            // overwritten with the singular values. A zero eigenvalue (rank-deficient input) is set
            // to exactly 0 and leaves its column of V zero; that column is completed below.
            Sigma = Matrix.Identity(3);
            int zero = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Eigen[i] <= EIGEN_TOLERANCE * Eigen.Max())
                {
                    Sigma[i, i] = 0;
                    Eigen[i] = 0;
                    zero = i;
                }
                else
                {
                    Sigma[i, i] = 1 / Math.Sqrt(Eigen[i]);
                }
            }


            V = input.transpose() * U * Sigma;
            // The missing column is the cross product of the next two in cyclic order, signed by
            // det(U) so that det(V) = det(U) and U*V^T is a proper rotation.
            if (zero >= 0)
            {
                V.setColumn(V.getCol((zero + 1) % 3).Vector3CrossProduct(V.getCol((zero + 2) % 3)) * U.determinant3x3(), zero);
            }
            for (int i = 0; i < 3; i++)
            {
                Sigma[i, i] = Math.Sqrt(Eigen[i]);
            }

        }



    }


  
}
