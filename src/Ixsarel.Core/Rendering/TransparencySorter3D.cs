using System.Numerics;
using System.Runtime.CompilerServices;

namespace Ixsarel.Core.Rendering;

using Math = System.Math;

/// <summary>
/// Rendering-level transparency sorter for 3D meshes.
///
/// <para>
/// This is a DEDICATED sorter for the 3D scene package only.
/// It provides back-to-front triangle centroid sorting with
/// per-triangle depth computed as the squared distance from the camera.
/// </para>
/// </summary>
public static class TransparencySorter3D
{
    /// <summary>
    /// Sorts triangle centroids by distance from the camera (far to near).
    /// Indices are remapped so the returned order is back-to-front.
    /// </summary>
    /// <param name="centroids">World-space triangle centroids.</param>
    /// <param name="cameraPosition">World-space camera eye position.</param>
    /// <returns>
    /// Array of indices into <paramref name="centroids"/>, sorted
    /// farthest-first (back-to-front).
    /// </returns>
    public static int[] SortBackToFront(
        ReadOnlySpan<Vector3> centroids,
        Vector3 cameraPosition)
    {
        // Unlike PartitionByAlpha, an empty input throws here.
        if (centroids.IsEmpty)
        {
            throw new ArgumentException("Centroids must not be empty.", nameof(centroids));
        }

        // Create index list and compute squared distances (avoid sqrt for perf).
        var indices = new int[centroids.Length];
        var distances = new float[centroids.Length];

        for (int i = 0; i < centroids.Length; i++)
        {
            indices[i] = i;
            // The square root is skipped because squaring preserves order for non-negative
            // distances.
            distances[i] = Vector3.DistanceSquared(centroids[i], cameraPosition);
        }

        // Sort indices by distance in descending order (back-to-front).
        // .NET's Array.Sort with companion array sorts the first array (distances)
        // and applies the same permutation to the second (indices).
        Array.Sort(distances, indices);

        // Array.Sort sorts in ascending order, so reverse the indices.
        Array.Reverse(indices);

        return indices;
    }

    /// <summary>
    /// Computes depth weight for weighted-blended OIT.
    ///
    /// <para>
    /// Higher weight = closer to camera = receives more color.
    /// Formula: w = alpha × max(0.01, 3000 × (1 - depth)³).
    /// Includes safety clamping to prevent overflow / NaN.
    /// </para>
    /// </summary>
    /// <param name="depth">Normalized depth [0, 1] where 0 = near, 1 = far.</param>
    /// <param name="alpha">Fragment alpha [0, 1].</param>
    /// <returns>
    /// Clamped weight suitable for use as R16F texture output value.
    /// Range: [0.01, 3000].
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float ComputeWboitWeight(float depth, float alpha)
    {
        // Clamp inputs.
        float clampedDepth = Math.Clamp(depth, 0.00001f, 1f);
        // Alpha 0 is raised to 0.00001, so a fully clear fragment still gets a tiny nonzero weight
        // instead of zero.
        float clampedAlpha = Math.Clamp(alpha, 0.00001f, 1f);

        // Cube falloff: heavily favors near-camera fragments.
        float oneMinusDepth = 1f - clampedDepth;
        // For example, depth 0.5 gives 0.125, so 3000 × 0.125 = 375, and with alpha 0.5 the weight
        // is 187.5. At depth 0 the clamp leaves about 0.99997, giving nearly 3000.
        float cubed = oneMinusDepth * oneMinusDepth * oneMinusDepth;

        // The inner max applies before alpha, so far fragments can drop below 0.01. For example,
        // depth 1 with alpha 0.5 gives 0.005.
        float weight = clampedAlpha * Math.Max(0.01f, 3000f * cubed);

        // Prevent overflow / NaN (safety cap).
        return Math.Clamp(weight, 0.01f, 3000f);
    }

    /// <summary>
    /// Computes the final composite color from accumulated WBOIT passes.
    ///
    /// <para>
    /// Formula: color = accumColor / accumA, alpha = 1 - reveal,
    /// where reveal = product of (1 - alpha_i) for all fragments.
    /// All components are clamped to [0, 1].
    /// </para>
    /// </summary>
    /// <param name="accumR">Accumulated premultiplied color R.</param>
    /// <param name="accumG">Accumulated premultiplied color G.</param>
    /// <param name="accumB">Accumulated premultiplied color B.</param>
    /// <param name="accumA">Accumulated weighted alpha.</param>
    /// <param name="reveal">Product of (1 - alpha_i).</param>
    /// <returns>
    /// The final composited RGBA color.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector4 CompositeWboit(
        float accumR, float accumG, float accumB, float accumA,
        float reveal)
    {
        // An empty pixel returns transparent black (alpha 0) instead of dividing by zero.
        if (accumA < 0.00001f)
        {
            // No transparent geometry at this pixel.
            return Vector4.Zero;
        }

        // After the check above, the Max never changes accumA; it only keeps the divisor away from
        // zero.
        float invAccumA = 1f / Math.Max(accumA, 0.00001f);
        // This divides the weighted colour by the weighted alpha sum to get an average colour. For
        // example, accumR 0.6 with accumA 1.2 gives 0.5.
        float r = accumR * invAccumA;
        float g = accumG * invAccumA;
        float b = accumB * invAccumA;

        // reveal 1 means nothing covered the pixel, giving alpha 0. reveal 0 gives fully opaque.
        float alpha = 1f - reveal;

        return new Vector4(
            Math.Clamp(r, 0f, 1f),
            Math.Clamp(g, 0f, 1f),
            Math.Clamp(b, 0f, 1f),
            Math.Clamp(alpha, 0f, 1f));
    }

    /// <summary>
    /// Partitions triangle indices into opaque and transparent sets.
    /// Opaque triangles (alpha >= 1) should be rendered without
    /// depth sorting or blending.
    /// </summary>
    /// <param name="alphas">Per-triangle alpha values.</param>
    /// <returns>
    /// A pair of (opaque indices, transparent indices).
    /// </returns>
    public static (int[] Opaque, int[] Transparent) PartitionByAlpha(
        ReadOnlySpan<float> alphas)
    {
        var opaque = new List<int>();
        var transparent = new List<int>();

        for (int i = 0; i < alphas.Length; i++)
        {
            // Alphas above 1 also count as opaque. NaN fails the comparison, so it lands in the
            // transparent set. An empty span yields two empty arrays.
            if (alphas[i] >= 1.0f)
            {
                opaque.Add(i);
            }
            else
            {
                transparent.Add(i);
            }
        }

        // Both arrays keep the input indices in ascending order.
        return (opaque.ToArray(), transparent.ToArray());
    }
}
