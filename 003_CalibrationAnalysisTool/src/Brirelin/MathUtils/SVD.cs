using System;
using Brirelin.MathUtils;



namespace Brirelin.MathUtils
{
    /// <summary>
    /// SVD of a 3x3 matrix only; for any other size U, V and Sigma stay zero matrices.
    /// </summary>
    public class SVD
    {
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
            }

            // Sigma first holds 1/sqrt(eigenvalue) so that V = input^T*U*Sigma^-1, and then it is
            // overwritten with the singular values.
            Sigma = Matrix.Identity(3);
            for (int i = 0; i < 3; i++)
            {
                if (Eigen[i] <= 0)
                {
                    Sigma[i, i] = 0;
                }
                else
                {
                    Sigma[i, i] = 1 / Math.Sqrt(Eigen[i]);
                }
            }


            V = input.transpose() * U * Sigma;
            for (int i = 0; i < 3; i++)
            {
                Sigma[i, i] = Math.Sqrt(Eigen[i]);
            }

        }



    }


  
}
