using System;

namespace Phoneword
{
    /// <summary>
    /// Weighted least squares: y[i] ≈ Σk c[k]·x[k, i], each row of x one regressor, each point
    /// weighted by weights[i]. Solves the normal equations by Gaussian elimination.
    /// </summary>
    public class LinearRegression
    {
        /// <summary>
        /// Gives the coefficients, one per row of x, or null when the rows are linearly dependent.
        /// </summary>
        public double[] Regress(double[] y, double[,] x, double[] weights)
        {
            int m = x.GetLength(0);
            int n = y.Length;
            double[,] a = new double[m, m + 1];
            for (int j = 0; j < m; j++)
            {
                for (int k = 0; k < m; k++)
                {
                    for (int i = 0; i < n; i++)
                    {
                        a[j, k] += weights[i] * x[j, i] * x[k, i];
                    }
                }
                for (int i = 0; i < n; i++)
                {
                    a[j, m] += weights[i] * x[j, i] * y[i];
                }
            }
            for (int col = 0; col < m; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < m; row++)
                {
                    if (Math.Abs(a[row, col]) > Math.Abs(a[pivot, col])) pivot = row;
                }
                if (Math.Abs(a[pivot, col]) < 1e-12) return null;
                for (int k = 0; k <= m; k++)
                {
                    double t = a[col, k]; a[col, k] = a[pivot, k]; a[pivot, k] = t;
                }
                for (int row = 0; row < m; row++)
                {
                    if (row == col) continue;
                    double f = a[row, col] / a[col, col];
                    for (int k = col; k <= m; k++) a[row, k] -= f * a[col, k];
                }
            }
            double[] c = new double[m];
            for (int j = 0; j < m; j++) c[j] = a[j, m] / a[j, j];
            return c;
        }
    }
}
