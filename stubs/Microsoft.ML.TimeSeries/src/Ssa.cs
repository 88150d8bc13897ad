// Stand-in for part of Microsoft.ML.TimeSeries (not served): the singular spectrum analysis (SSA)
// model that the spike detector and the forecaster below share, written plainly.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.ML.Transforms.TimeSeries
{
    internal static class Ssa
    {
        /// <summary>
        /// Fits an SSA model with the given window on the series and returns its linear recurrence
        /// R: the next value is the sum of R[j] times the j-th of the last window - 1 values,
        /// oldest first.
        /// </summary>
        public static double[] FitRecurrence(IList<double> series, int windowSize)
        {
            int L = windowSize, K = series.Count - windowSize + 1;
            if (L < 2 || K < 1)
                throw new ArgumentException($"The series needs at least {windowSize} points for a window of {windowSize}.");

            // Lag-covariance matrix of the trajectory matrix.
            var S = new double[L, L];
            for (int i = 0; i < L; i++)
                for (int j = i; j < L; j++)
                {
                    double s = 0;
                    for (int k = 0; k < K; k++) s += series[i + k] * series[j + k];
                    S[i, j] = S[j, i] = s;
                }
            Jacobi(S, out var values, out var vectors);
            var order = Enumerable.Range(0, L).OrderByDescending(i => values[i]).ToArray();

            // The rank is where the eigenvalues drop the most (largest ratio of neighbours) among the
            // leading half of the window; components whose recurrence would be undefined
            // (verticality coefficient near 1) are left out.
            int maxRank = Math.Min(L - 1, Math.Max(1, L / 2)), rank = 1;
            double floor = Math.Max(values[order[0]], 1e-300) * 1e-300, bestDrop = 0;
            for (int i = 0; i < maxRank; i++)
            {
                double drop = Math.Max(values[order[i]], floor) / Math.Max(values[order[i + 1]], floor);
                if (drop > bestDrop) { bestDrop = drop; rank = i + 1; }
            }
            double nu2 = 0;
            var components = new List<int>();
            foreach (var c in order.Take(rank))
            {
                double last = vectors[L - 1, c];
                if (nu2 + last * last >= 0.999) break;
                components.Add(c);
                nu2 += last * last;
            }

            var R = new double[L - 1];
            foreach (var c in components)
                for (int j = 0; j < L - 1; j++)
                    R[j] += vectors[L - 1, c] * vectors[j, c] / (1 - nu2);
            return R;
        }

        /// <summary>Applies the recurrence to the last R.Length values.</summary>
        public static double Next(IList<double> previous, double[] R)
        {
            double x = 0;
            int offset = previous.Count - R.Length;
            for (int j = 0; j < R.Length; j++) x += R[j] * previous[offset + j];
            return x;
        }

        // Eigenvalues and eigenvectors (columns) of a symmetric matrix by cyclic Jacobi rotations.
        static void Jacobi(double[,] a, out double[] values, out double[,] vectors)
        {
            int n = a.GetLength(0);
            var m = (double[,])a.Clone();
            vectors = new double[n, n];
            for (int i = 0; i < n; i++) vectors[i, i] = 1;
            for (int sweep = 0; sweep < 100; sweep++)
            {
                double off = 0;
                for (int p = 0; p < n; p++)
                    for (int q = p + 1; q < n; q++) off += m[p, q] * m[p, q];
                if (off < 1e-20) break;
                for (int p = 0; p < n; p++)
                    for (int q = p + 1; q < n; q++)
                    {
                        if (Math.Abs(m[p, q]) < 1e-300) continue;
                        double theta = (m[q, q] - m[p, p]) / (2 * m[p, q]);
                        double t = Math.Sign(theta == 0 ? 1 : theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                        double c = 1 / Math.Sqrt(t * t + 1), s = t * c;
                        for (int k = 0; k < n; k++)
                        {
                            double kp = m[k, p], kq = m[k, q];
                            m[k, p] = c * kp - s * kq;
                            m[k, q] = s * kp + c * kq;
                        }
                        for (int k = 0; k < n; k++)
                        {
                            double pk = m[p, k], qk = m[q, k];
                            m[p, k] = c * pk - s * qk;
                            m[q, k] = s * pk + c * qk;
                        }
                        for (int k = 0; k < n; k++)
                        {
                            double kp = vectors[k, p], kq = vectors[k, q];
                            vectors[k, p] = c * kp - s * kq;
                            vectors[k, q] = s * kp + c * kq;
                        }
                    }
            }
            values = new double[n];
            for (int i = 0; i < n; i++) values[i] = m[i, i];
        }
    }
}
