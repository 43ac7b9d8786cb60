using System.Numerics;
using System.Runtime.CompilerServices;

namespace Ixsarel.Core.Rendering;

/// <summary>
/// Back-face culling utilities for 3D mesh rendering.
/// Validates and enforces counter-clockwise (CCW) triangle winding order.
/// Transparent surfaces bypass culling — they need double-sided inspection.
///
/// Winding detection uses the signed area of the triangle projected onto the XZ plane:
///   CCW → non-negative signed area (front face) → visible from outside
///   CW  → negative signed area (back face) → culled
/// </summary>
public static class BackFaceCulling
{
    /// <summary>
    /// Opacity below which a surface is considered transparent.
    /// Transparent surfaces disable back-culling since both faces must be visible.
    /// </summary>
    public const float TransparentAlphaThreshold = 1.0f;

    /// <summary>
    /// Check if vertex indices represent counter-clockwise triangles from the +Y viewpoint.
    /// Projects to the XZ plane (top-down view) and checks the signed area.
    /// </summary>
    public static bool ValidateCcwWinding(ReadOnlySpan<float> vertexData, ReadOnlySpan<uint> indices)
    {
        // Any trailing indices that do not form a full triangle are ignored.
        int triangleCount = indices.Length / 3;

        for (int t = 0; t < triangleCount; t++)
        {
            // Each vertex has 12 floats: X is at offset 0 and Z at offset 2. Y is ignored because
            // the projection is onto the XZ plane.
            int i0 = (int)indices[t * 3]     * 12;
            int i1 = (int)indices[t * 3 + 1] * 12;
            int i2 = (int)indices[t * 3 + 2] * 12;

            // An index outside the buffer makes the check fail, whereas EnsureCcwWinding skips
            // that triangle instead.
            if (i0 + 12 > vertexData.Length || i1 + 12 > vertexData.Length || i2 + 12 > vertexData.Length)
                return false;

            // Project to XZ plane and take the signed area
            float area = SignedArea2D(
                vertexData[i0], vertexData[i0 + 2],
                vertexData[i1], vertexData[i1 + 2],
                vertexData[i2], vertexData[i2 + 2]);

            // A zero area counts as CCW, so triangles that are degenerate or vertical in XZ always
            // pass.
            if (area < 0f) return false; // CW winding
        }

        return true;
    }

    /// <summary>
    /// Convert CW-wound indices to CCW by swapping the last two indices of each triangle.
    /// Only modifies indices that represent CW triangles; CCW triangles are left untouched.
    /// Returns the number of triangles that were flipped.
    /// </summary>
    public static int EnsureCcwWinding(ReadOnlySpan<float> vertexData, Span<uint> indices)
    {
        int triangleCount = indices.Length / 3;
        int flipped = 0;

        for (int t = 0; t < triangleCount; t++)
        {
            int offset = t * 3;
            int i0 = (int)indices[offset]     * 12;
            int i1 = (int)indices[offset + 1] * 12;
            int i2 = (int)indices[offset + 2] * 12;

            // Triangles out of range are left unchanged and are not counted as flipped.
            if (i0 + 12 > vertexData.Length || i1 + 12 > vertexData.Length || i2 + 12 > vertexData.Length) continue;

            float area = SignedArea2D(
                vertexData[i0], vertexData[i0 + 2],
                vertexData[i1], vertexData[i1 + 2],
                vertexData[i2], vertexData[i2 + 2]);

            // Zero-area triangles are never flipped, so the result depends only on the XZ
            // projection.
            if (area < 0f)
            {
                // Swap indices 1 and 2 to flip winding
                (indices[offset + 1], indices[offset + 2]) = (indices[offset + 2], indices[offset + 1]);
                flipped++;
            }
        }

        return flipped;
    }

    /// <summary>
    /// Create a new index array of the same length in which every triangle
    /// has its winding reversed (last two indices swapped).
    /// </summary>
    public static uint[] CreateReversedWindingIndices(ReadOnlySpan<uint> indices)
    {
        if (indices.Length % 3 != 0)
            throw new ArgumentException("Index count must be a multiple of 3.", nameof(indices));

        var result = new uint[indices.Length];
        int triangleCount = indices.Length / 3;

        for (int t = 0; t < triangleCount; t++)
        {
            int offset = t * 3;
            result[offset]     = indices[offset];
            result[offset + 1] = indices[offset + 2]; // swap 1↔2
            result[offset + 2] = indices[offset + 1];
        }

        return result;
    }

    /// <summary>
    /// Determine if a batch of vertices represents a transparent surface.
    /// Checks AlphaF (color alpha) against the threshold.
    /// </summary>
    public static bool IsTransparent(ReadOnlySpan<float> vertexData, int vertexCount)
    {
        // AlphaF is at float index 9 within each 12-float vertex
        for (int v = 0; v < vertexCount; v++)
        {
            int alphaIndex = v * 12 + 9; // AlphaF within color block
            // With the threshold at 1.0, every alpha below full opacity counts as transparent. The
            // alphaIndex bound means a short buffer is checked only up to its end.
            if (alphaIndex < vertexData.Length && vertexData[alphaIndex] < TransparentAlphaThreshold)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Determine the effective cull mode based on transparency and user override.
    /// </summary>
    public static CullMode3D ResolveCullMode(bool isDoubleSided, bool isTransparent)
    {
        // Double-sided explicitly requested → disable culling
        if (isDoubleSided)
            return CullMode3D.None;

        // Transparent surfaces need both faces visible
        if (isTransparent)
            return CullMode3D.None;

        // Default: cull back faces
        return CullMode3D.Back;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static float SignedArea2D(float x0, float z0, float x1, float z1, float x2, float z2)
    {
        // This is twice the signed area, as a cross product. For example, (0,0), (1,0), (0,1)
        // gives 1, and swapping the last two vertices gives −1.
        return (x1 - x0) * (z2 - z0) - (x2 - x0) * (z1 - z0);
    }
}
