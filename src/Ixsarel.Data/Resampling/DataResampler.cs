/*
 * Reduces parallel x and y spans to fewer points for plotting. Resample picks one of three
 * bucketing strategies by mode. It returns a full copy instead when the input already fits, when
 * targetPoints is below 2, or when the mode is None or unrecognised. MinMax, LTTB and Average are
 * also public, and each checks its own pass-through bound. Every result is a new array; the input
 * spans are only read, and ys must be at least as long as xs.
 */
using System;

namespace Ixsarel.Data.Resampling;

public readonly struct ResampledPoint
{
    public ResampledPoint(double x, double y)
    {
        X = x;
        Y = y;
    }

    public double X { get; }
    public double Y { get; }
}

public static class DataResampler
{
    public static ResampledPoint[] Resample(
        ReadOnlySpan<double> xs,
        ReadOnlySpan<double> ys,
        int targetPoints,
        ResamplingMode mode)
    {
        var n = xs.Length;
        if (n <= targetPoints || targetPoints < 2 || mode == ResamplingMode.None)
        {
            return CopyAll(xs, ys, n);
        }

        return mode switch
        {
            ResamplingMode.MinMax => MinMax(xs, ys, targetPoints),
            ResamplingMode.LargestTriangleThreeBuckets => LTTB(xs, ys, targetPoints),
            ResamplingMode.Average => Average(xs, ys, targetPoints),
            _ => CopyAll(xs, ys, n)
        };
    }

    private static ResampledPoint[] CopyAll(ReadOnlySpan<double> xs, ReadOnlySpan<double> ys, int count)
    {
        var result = new ResampledPoint[count];
        for (int i = 0; i < count; i++)
            result[i] = new ResampledPoint(xs[i], ys[i]);
        return result;
    }

    /// <summary>
    /// MinMax resampling algorithm. Preserves the visual shape by keeping the minimum
    /// and maximum values of each bucket.
    /// </summary>
    public static ResampledPoint[] MinMax(
        ReadOnlySpan<double> xs,
        ReadOnlySpan<double> ys,
        int targetPoints)
    {
        var n = xs.Length;

        // Output is two points per bucket, so reduction only shrinks the data when n exceeds twice
        // targetPoints. Through Resample, this means an n between targetPoints and 2 *
        // targetPoints is returned whole.
        if (n <= targetPoints * 2)
            return CopyAll(xs, ys, n);

        // Buckets have fractional width and are cut by truncation: n 1000 and targetPoints 100
        // give width 10, so bucket 3 spans indices 30 to 39. Width is above 2 here, so no bucket
        // is empty.
        double bucketSize = (double)n / targetPoints;
        var result = new ResampledPoint[targetPoints * 2];
        var resultIndex = 0;

        for (int i = 0; i < targetPoints; i++)
        {
            int rangeStart = (int)(i * bucketSize);
            int rangeEnd = (int)((i + 1) * bucketSize);
            if (rangeEnd > n)
                rangeEnd = n;

            double minY = double.MaxValue;
            double maxY = double.MinValue;
            int minIndex = rangeStart;
            int maxIndex = rangeStart;

            for (int j = rangeStart; j < rangeEnd; j++)
            {
                if (ys[j] < minY)
                {
                    minY = ys[j];
                    minIndex = j;
                }

                if (ys[j] > maxY)
                {
                    maxY = ys[j];
                    maxIndex = j;
                }
            }

            // Min and max are emitted in index order so the input's x order is kept; a flat bucket
            // yields the same point twice because both indices stay at rangeStart.
            if (minIndex <= maxIndex)
            {
                result[resultIndex++] = new ResampledPoint(xs[minIndex], ys[minIndex]);
                result[resultIndex++] = new ResampledPoint(xs[maxIndex], ys[maxIndex]);
            }
            else
            {
                result[resultIndex++] = new ResampledPoint(xs[maxIndex], ys[maxIndex]);
                result[resultIndex++] = new ResampledPoint(xs[minIndex], ys[minIndex]);
            }
        }

        if (resultIndex < result.Length)
            Array.Resize(ref result, resultIndex);

        return result;
    }

    /// <summary>
    /// Implementation of the Largest-Triangle-Three-Buckets (LTTB) algorithm.
    /// Effectively downsamples a large dataset while preserving the visual shape of the data.
    /// </summary>
    public static ResampledPoint[] LTTB(
        ReadOnlySpan<double> xs,
        ReadOnlySpan<double> ys,
        int targetPoints)
    {
        int n = xs.Length;
        if (n <= targetPoints)
        {
            return CopyAll(xs, ys, n);
        }

        var sampled = new ResampledPoint[targetPoints];

        // Always keep first point
        sampled[0] = new ResampledPoint(xs[0], ys[0]);
        // Always keep last point
        sampled[targetPoints - 1] = new ResampledPoint(xs[n - 1], ys[n - 1]);

        // First and last points are fixed, so only the n - 2 inner points are split among
        // targetPoints - 2 buckets. With n 102 and targetPoints 12 the width is 10: bucket 1
        // covers 1 to 10 and looks ahead to 11 to 20, while the last inner bucket, 91 to 100,
        // looks ahead only to point 101.
        double bucketSize = (double)(n - 2) / (targetPoints - 2);

        // Point A of each triangle is the point chosen for the previous bucket, starting at the
        // fixed first point.
        int prevSelectedIndex = 0;

        for (int i = 1; i < targetPoints - 1; i++)
        {
            int rangeStart = (int)((i - 1) * bucketSize) + 1;
            int rangeEnd = (int)(i * bucketSize) + 1;
            if (rangeEnd > n - 1)
                rangeEnd = n - 1;

            // Average of next bucket; clamped to n, so for the last inner bucket it is the last
            // data point alone.
            int nextRangeStart = rangeEnd;
            int nextRangeEnd = (int)((i + 1) * bucketSize) + 1;
            if (nextRangeEnd > n)
                nextRangeEnd = n;

            double avgX = 0, avgY = 0;
            int nextBucketCount = nextRangeEnd - nextRangeStart;
            // The divisor is held at 1 so nothing divides by zero should the next bucket be empty.
            if (nextBucketCount <= 0)
                nextBucketCount = 1;

            for (int j = nextRangeStart; j < nextRangeEnd; j++)
            {
                avgX += xs[j];
                avgY += ys[j];
            }

            avgX /= nextBucketCount;
            avgY /= nextBucketCount;

            double maxArea = -1;
            int maxIndex = rangeStart;

            double pointAx = xs[prevSelectedIndex];
            double pointAy = ys[prevSelectedIndex];

            for (int j = rangeStart; j < rangeEnd; j++)
            {
                double pointBx = xs[j];
                double pointBy = ys[j];

                // Area of triangle equation using points A, B, and C
                double area = Math.Abs(
                    (pointAx - avgX) * (pointBy - pointAy) -
                    (pointAx - pointBx) * (avgY - pointAy)
                );

                // The cross product is twice the triangle area, which ranks candidates the same
                // way. Starting maxArea at -1 makes the first candidate win even at zero area, and
                // ties keep the earliest index.
                if (area > maxArea)
                {
                    maxArea = area;
                    maxIndex = j;
                }
            }

            sampled[i] = new ResampledPoint(xs[maxIndex], ys[maxIndex]);
            prevSelectedIndex = maxIndex;
        }

        return sampled;
    }

    public static ResampledPoint[] Average(
        ReadOnlySpan<double> xs,
        ReadOnlySpan<double> ys,
        int targetPoints)
    {
        int n = xs.Length;
        if (n <= targetPoints)
        {
            return CopyAll(xs, ys, n);
        }

        // The width n / targetPoints exceeds 1 here, so every bucket holds at least one point and
        // count is never zero. With n 10 and targetPoints 4, width 2.5 gives buckets [0,2), [2,5),
        // [5,7) and [7,10).
        double bucketSize = (double)n / targetPoints;
        var sampled = new ResampledPoint[targetPoints];

        for (int i = 0; i < targetPoints; i++)
        {
            int rangeStart = (int)(i * bucketSize);
            int rangeEnd = (int)((i + 1) * bucketSize);
            if (rangeEnd > n)
                rangeEnd = n;

            double sumX = 0;
            double sumY = 0;
            int count = rangeEnd - rangeStart;

            for (int j = rangeStart; j < rangeEnd; j++)
            {
                sumX += xs[j];
                sumY += ys[j];
            }

            sampled[i] = new ResampledPoint(sumX / count, sumY / count);
        }

        return sampled;
    }
}
