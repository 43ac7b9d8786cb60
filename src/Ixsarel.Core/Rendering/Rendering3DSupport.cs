/*
 * Holds 3D chart value types, namely a selection key and transparency and SSAO settings, plus a
 * static helper that builds SSAO sample data and smooths an occlusion buffer. The config records
 * are immutable, and each preset property returns a fresh instance built from init-only overrides.
 * The kernel and noise generators use fixed seeds, so repeated calls give identical arrays.
 * BilateralBlur reads row-major occlusion and depth buffers of width*height values and writes its
 * result to a new array.
 */
namespace Ixsarel.Core.Rendering;

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Numerics;

/// <summary>
/// Identifies a selected element of a 3D chart by series, data point and triangle.
/// </summary>
public readonly record struct SelectionKey(
    int SeriesIndex,
    int DataIndex,
    int TriangleIndex);

/// <summary>
/// Configures a 3D series' transparency mode.
/// </summary>
public sealed record TransparencyConfig3D
{
    /// <summary>
    /// Opaque by default. The Oit preset changes only Mode and keeps this default threshold.
    /// </summary>
    public TransparencyMode3D Mode { get; init; } = TransparencyMode3D.Opaque;
    public float AlphaTestThreshold { get; init; } = 0.01f;

    public static TransparencyConfig3D Default => new();
    public static TransparencyConfig3D Oit => new() { Mode = TransparencyMode3D.WeightedBlended };
}

/// <summary>
/// Configures screen-space ambient occlusion for a 3D chart.
/// </summary>
public sealed record SsaoConfig3D
{
    public bool Enabled { get; init; } = true;
    public int SampleCount { get; init; } = 8;
    public float Radius { get; init; } = 0.5f;
    public float Bias { get; init; } = 0.025f;
    public float Intensity { get; init; } = 1.0f;
    public int BlurRadius { get; init; } = 2;

    public static SsaoConfig3D Default => new();
    /// <summary>
    /// Overrides only sample count and radius; Enabled, bias, intensity and blur radius keep their
    /// defaults.
    /// </summary>
    public static SsaoConfig3D HighQuality => new()
    {
        SampleCount = 32,
        Radius = 0.4f,
    };
    public static SsaoConfig3D Disabled => new() { Enabled = false };
}

/// <summary>
/// Generates a 16-point noise pattern and per-sample kernel for SSAO.
/// </summary>
public static class SsaoKernelGenerator
{
    public const int NoiseDimension = 4;

    /// <summary>
    /// Throws for zero or negative counts. Each sample is a normalised direction with non-negative
    /// z, scaled by 0.1 + 0.9 * (i/n)^2, so early samples sit near the origin. With 8 samples, i=0
    /// has length 0.1 and i=4 has length 0.325.
    /// </summary>
    public static Vector3[] GenerateKernel(int sampleCount)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(sampleCount);
        var result = new Vector3[sampleCount];
        var rng = new Random(42);
        for (int i = 0; i < sampleCount; i++)
        {
            // Hemisphere pointing along +Z.
            float x = (float)(rng.NextDouble() * 2 - 1);
            float y = (float)(rng.NextDouble() * 2 - 1);
            float z = (float)rng.NextDouble();
            var sample = Vector3.Normalize(new Vector3(x, y, z));
            // Bias towards the centre.
            float scale = (float)i / sampleCount;
            scale = Lerp(0.1f, 1.0f, scale * scale);
            result[i] = sample * scale;
        }
        return result;
    }

    /// <summary>
    /// Builds NoiseDimension squared (16) vectors with x and y in [-1, 1) and z zero. They are not
    /// normalised.
    /// </summary>
    public static Vector3[] GenerateNoiseTexture()
    {
        var noise = new Vector3[NoiseDimension * NoiseDimension];
        var rng = new Random(7);
        for (int i = 0; i < noise.Length; i++)
        {
            float x = (float)(rng.NextDouble() * 2 - 1);
            float y = (float)(rng.NextDouble() * 2 - 1);
            noise[i] = new Vector3(x, y, 0f);
        }
        return noise;
    }

    public static float[] BilateralBlur(
        ReadOnlySpan<float> occlusion,
        ReadOnlySpan<float> depth,
        int width,
        int height,
        int radius)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(width);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(height);
        ArgumentOutOfRangeException.ThrowIfNegative(radius);
        int n = width * height;
        if (occlusion.Length < n)
            throw new ArgumentException("Occlusion buffer too small.", nameof(occlusion));
        if (depth.Length < n)
            throw new ArgumentException("Depth buffer too small.", nameof(depth));

        var output = new float[n];
        // A zero radius returns a plain copy of the first n occlusion values.
        if (radius == 0)
        {
            occlusion[..n].CopyTo(output);
            return output;
        }

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int idx = y * width + x;
                float centerDepth = depth[idx];
                float sum = 0, weight = 0;
                // The window is clamped to the buffer, so a corner pixel with radius 2 averages at
                // most a 3x3 block rather than 5x5.
                int y0 = Math.Max(0, y - radius);
                int y1 = Math.Min(height - 1, y + radius);
                int x0 = Math.Max(0, x - radius);
                int x1 = Math.Min(width - 1, x + radius);
                for (int sy = y0; sy <= y1; sy++)
                {
                    for (int sx = x0; sx <= x1; sx++)
                    {
                        int sIdx = sy * width + sx;
                        float d = depth[sIdx];
                        // A neighbour counts only when its depth is within 0.01 of the centre's.
                        // Because weights are 0 or 1, the result is a plain mean over the matching
                        // pixels.
                        float w = Math.Abs(centerDepth - d) < 0.01f ? 1f : 0f;
                        weight += w;
                        sum += occlusion[sIdx] * w;
                    }
                }
                // The centre matches itself unless its depth is NaN. In that case no weight is
                // gathered and the original value is kept.
                output[idx] = weight > 0 ? sum / weight : occlusion[idx];
            }
        }
        return output;
    }

    /// <summary>
    /// Linear interpolation from a to b. Values of t outside 0 to 1 are not clamped.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static float Lerp(float a, float b, float t) => a + (b - a) * t;
}
