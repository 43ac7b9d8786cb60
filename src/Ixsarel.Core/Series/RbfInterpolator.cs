/*
 * Interpolates scattered (x, z, value) samples onto a regular grid of gridRows by gridCols points
 * spanning [xMin, xMax] by [zMin, zMax], returning one array per row. Interpolate validates the
 * input and chooses a method by sample count. Below BilinearFallbackThreshold it fits
 * thin-plate-spline weights through SolveLinearSystem and sums the kernel over all samples at each
 * grid point. At or above the threshold, each point takes an inverse-squared-distance blend of its
 * four nearest samples. Both paths map rows to z and columns to x with the same spacing rule.
 */
namespace Ixsarel.Core.Series;

using Math = System.Math;

/// <summary>
/// Radial Basis Function interpolation with automatic fallback for large N.
/// RBF: solves A*w=b where A[i,j]=r²*ln(r) (thin plate spline), then evaluates on a grid.
/// Fallback for N ≥ 10,000: inverse-distance weighting of the 4 nearest data points per grid cell.
/// </summary>
public sealed class RbfInterpolator
{
    /// <summary>
    /// Sample count at which Interpolate switches away from the spline fit. The spline's n by n
    /// matrix grows quadratically: 10,000 samples would need 10,000² doubles, about 800 MB.
    /// </summary>
    public const int BilinearFallbackThreshold = 10_000;

    public static double[][] Interpolate(
        ReadOnlySpan<double> xCoords, ReadOnlySpan<double> zCoords, ReadOnlySpan<double> values,
        int gridRows, int gridCols,
        double xMin, double xMax, double zMin, double zMax)
    {
        // Mismatched lengths, an empty sample set and a grid smaller than 1×1 are all rejected
        // before either path runs. Both methods can therefore assume n ≥ 1 and at least one output
        // cell.
        if (xCoords.Length != zCoords.Length || xCoords.Length != values.Length)
            throw new ArgumentException("All input arrays must have the same length.");
        if (xCoords.Length == 0)
            throw new ArgumentException("At least one data point is required.");
        if (gridRows < 1 || gridCols < 1)
            throw new ArgumentException("Grid dimensions must be at least 1×1.");

        if (xCoords.Length >= BilinearFallbackThreshold)
            return InterpolateInverseDistance(xCoords, zCoords, values, gridRows, gridCols, xMin, xMax, zMin, zMax);

        return InterpolateRbf(xCoords, zCoords, values, gridRows, gridCols, xMin, xMax, zMin, zMax);
    }

    private static double[][] InterpolateRbf(
        ReadOnlySpan<double> xCoords, ReadOnlySpan<double> zCoords, ReadOnlySpan<double> values,
        int gridRows, int gridCols,
        double xMin, double xMax, double zMin, double zMax)
    {
        int n = xCoords.Length;

        // Build RBF matrix A[i,j] = φ(r_ij) = r²*ln(r)
        var a = new double[n, n];
        for (int i = 0; i < n; i++)
        {
            // Only the upper triangle is computed and then mirrored. The diagonal keeps its
            // default 0, which equals φ(0), so the matrix has a zero diagonal and depends on the
            // pivoting in SolveLinearSystem.
            for (int j = i + 1; j < n; j++)
            {
                double dx = xCoords[i] - xCoords[j];
                double dz = zCoords[i] - zCoords[j];
                double r = Math.Sqrt(dx * dx + dz * dz);
                // φ(0) is taken as 0, the limit of r²·ln r. Math.Log(0) is negative infinity, and
                // 0 times that would be NaN.
                double val = r > 0 ? r * r * Math.Log(r) : 0.0;
                a[i, j] = val;
                a[j, i] = val;
            }
        }

        // Solve for RBF weights
        var weights = SolveLinearSystem(a, values);

        // Evaluate on grid
        var result = new double[gridRows][];
        // The step places the first and last columns exactly on xMin and xMax. For example, 5
        // columns over 0..10 give a step of 2.5 and points 0, 2.5, 5, 7.5 and 10. A single column
        // or row gets step 0 and sits at the minimum.
        double dxStep = gridCols > 1 ? (xMax - xMin) / (gridCols - 1) : 0.0;
        double dzStep = gridRows > 1 ? (zMax - zMin) / (gridRows - 1) : 0.0;

        for (int row = 0; row < gridRows; row++)
        {
            result[row] = new double[gridCols];
            double gz = zMin + row * dzStep;
            for (int col = 0; col < gridCols; col++)
            {
                double gx = xMin + col * dxStep;
                double val = 0.0;
                // Each grid point sums the weighted kernel over all n samples, so evaluation costs
                // gridRows·gridCols·n kernel evaluations.
                for (int i = 0; i < n; i++)
                {
                    double dx = gx - xCoords[i];
                    double dz = gz - zCoords[i];
                    double r = Math.Sqrt(dx * dx + dz * dz);
                    double phi = r > 0 ? r * r * Math.Log(r) : 0.0;
                    val += weights[i] * phi;
                }
                result[row][col] = val;
            }
        }

        return result;
    }

    /// <summary>
    /// For every grid point this scans all samples and keeps the four smallest squared distances in
    /// a sorted buffer. It then averages their values with weights of 1 over the squared distance.
    /// </summary>
    private static double[][] InterpolateInverseDistance(
        ReadOnlySpan<double> xCoords, ReadOnlySpan<double> zCoords, ReadOnlySpan<double> values,
        int gridRows, int gridCols,
        double xMin, double xMax, double zMin, double zMax)
    {
        var result = new double[gridRows][];
        double dxStep = gridCols > 1 ? (xMax - xMin) / (gridCols - 1) : 0.0;
        double dzStep = gridRows > 1 ? (zMax - zMin) / (gridRows - 1) : 0.0;
        int n = xCoords.Length;

        const int K = 4;
        // The buffers are stack-allocated once and reset for each cell. Rank 0 holds the closest
        // sample, and unfilled ranks keep MaxValue with index -1.
        Span<double> distBest4 = stackalloc double[K];
        Span<int> idxBest4 = stackalloc int[K];

        for (int row = 0; row < gridRows; row++)
        {
            result[row] = new double[gridCols];
            double gz = zMin + row * dzStep;
            double[] resultRow = result[row];

            for (int col = 0; col < gridCols; col++)
            {
                double gx = xMin + col * dxStep;
                distBest4.Fill(double.MaxValue);
                idxBest4.Fill(-1);

                for (int i = 0; i < n; i++)
                {
                    double dx = gx - xCoords[i];
                    double dz = gz - zCoords[i];
                    double dist = dx * dx + dz * dz;
                    // Insert in sorted order: rank 0 = closest
                    for (int k = 0; k < K; k++)
                    {
                        // The new distance goes into the first rank it beats. Worse ranks shift
                        // down one slot and the old fourth is dropped. On a tie the earlier sample
                        // stays ahead.
                        if (dist < distBest4[k])
                        {
                            for (int p = K - 1; p > k; p--)
                            {
                                distBest4[p] = distBest4[p - 1];
                                idxBest4[p] = idxBest4[p - 1];
                            }
                            distBest4[k] = dist;
                            idxBest4[k] = i;
                            break;
                        }
                    }
                }

                // Inverse-distance weighting: weight = 1/distance²
                double sumW = 0.0, sumWV = 0.0;
                for (int k = 0; k < K; k++)
                {
                    int i = idxBest4[k];
                    if (i >= 0)
                    {
                        // Squared distances are stored, so the root taken here is squared again
                        // and the weight is 1/(squared distance). For example, neighbours at
                        // distances 1 and 2 with values 10 and 20 get weights 1 and 0.25, which
                        // blend to 15/1.25 = 12.
                        double dist = Math.Sqrt(distBest4[k]);
                        // A sample within 1e-12 of the grid point replaces any sums built so far
                        // and its value is used unchanged. This also avoids dividing by a zero
                        // distance.
                        if (dist < 1e-12)
                        {
                            sumW = 1.0;
                            sumWV = values[i];
                            break;
                        }
                        double w = 1.0 / (dist * dist);
                        sumW += w;
                        sumWV += w * values[i];
                    }
                }

                // The result is 0.0 when no neighbour was recorded for this cell.
                resultRow[col] = sumW > 0.0 ? sumWV / sumW : 0.0;
            }
        }

        return result;
    }

    /// <summary>Solve Ax = b using Gaussian elimination with partial pivoting and back substitution.</summary>
    internal static double[] SolveLinearSystem(double[,] a, ReadOnlySpan<double> b)
    {
        // n comes from b, and a must be at least n by n. The matrix a is reduced in place to
        // upper-triangular form, while b is copied so the caller's span is left unchanged.
        int n = b.Length;
        double[] x = new double[n];
        double[] bCopy = b.ToArray();

        // Forward elimination with partial pivoting
        for (int col = 0; col < n; col++)
        {
            // Partial pivoting swaps up the row at or below col with the largest absolute entry in
            // this column. This keeps every multiplier f at most 1 in size and lets the
            // zero-diagonal spline matrix be eliminated.
            int maxRow = col;
            double maxVal = Math.Abs(a[col, col]);
            for (int row = col + 1; row < n; row++)
            {
                double v = Math.Abs(a[row, col]);
                if (v > maxVal) { maxVal = v; maxRow = row; }
            }
            // Entries left of col are already zero in both rows, so the swap starts at col.
            if (maxRow != col)
            {
                // Swap rows
                for (int k = col; k < n; k++)
                {
                    (a[col, k], a[maxRow, k]) = (a[maxRow, k], a[col, k]);
                }
                (bCopy[col], bCopy[maxRow]) = (bCopy[maxRow], bCopy[col]);
            }

            // A pivot below 1e-15 marks the column as effectively singular, so elimination for it
            // is skipped. Back substitution later sets that unknown to 0 by the same test.
            if (Math.Abs(a[col, col]) < 1e-15)
            {
                x[col] = 0.0;
                continue;
            }

            for (int row = col + 1; row < n; row++)
            {
                double f = a[row, col] / a[col, col];
                for (int k = col + 1; k < n; k++)
                    a[row, k] -= f * a[col, k];
                bCopy[row] -= f * bCopy[col];
                // The eliminated entry is set to exactly 0 instead of computed, because the inner
                // loop starts at col + 1.
                a[row, col] = 0;
            }
        }

        // Back substitution
        for (int row = n - 1; row >= 0; row--)
        {
            // Works from the last row upward, and each unknown uses the ones already solved to its
            // right.
            double val = bCopy[row];
            for (int col = row + 1; col < n; col++)
                val -= a[row, col] * x[col];
            x[row] = Math.Abs(a[row, row]) > 1e-15 ? val / a[row, row] : 0.0;
        }

        return x;
    }
}
