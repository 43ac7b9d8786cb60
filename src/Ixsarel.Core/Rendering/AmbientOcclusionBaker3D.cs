using System.Numerics;
using System.Runtime.CompilerServices;

namespace Ixsarel.Core.Rendering;

using Math = System.Math;

/// <summary>
/// CPU-side ambient occlusion baker — hemisphere sampling + raycast visibility.
/// Reads mesh normals and computes per-vertex occlusion (0.0 = fully occluded, 1.0 = unoccluded).
/// Results are returned as a float array in the same order as positions/normals.
///
/// Algorithm:
///   For each vertex:
///     1. Sample N hemisphere directions aligned to the vertex normal
///     2. Raycast each direction against the mesh triangles (Möller–Trumbore)
///     3. Visibility = unoccluded rays / N
/// </summary>
public static class AmbientOcclusionBaker3D
{
    /// <summary>
    /// Bake ambient occlusion for a set of mesh vertices.
    /// </summary>
    /// <param name="positions">Vertex positions in mesh coordinates.</param>
    /// <param name="normals">Vertex normals in mesh coordinates (unit vectors).</param>
    /// <param name="indices">Triangle indices (3 per triangle).</param>
    /// <param name="config">Bake configuration.</param>
    /// <returns>
    /// Per-vertex occlusion values — one float per vertex in [0.0, 1.0].
    /// 0.0 = fully occluded, 1.0 = unoccluded. Values between represent partial occlusion.
    /// </returns>
    public static float[] Bake(
        ReadOnlySpan<Vector3> positions,
        ReadOnlySpan<Vector3> normals,
        ReadOnlySpan<uint> indices,
        AoBakeConfig? config = null)
    {
        // Empty positions are rejected here, so an empty vertex set never reaches the per-vertex
        // loop.
        if (positions.IsEmpty)
            throw new ArgumentException("Positions must not be empty.", nameof(positions));
        if (normals.Length != positions.Length)
            throw new ArgumentException("Normals count must match positions count.", nameof(normals));
        // Index values are not range checked; an index at or beyond positions.Length throws while
        // reading positions.
        if (indices.Length % 3 != 0)
            throw new ArgumentException("Index count must be a multiple of 3.", nameof(indices));

        // Each call to Default creates a new record, so callers cannot change a shared default.
        config ??= AoBakeConfig.Default;

        int vertexCount = positions.Length;
        int triangleCount = indices.Length / 3;
        var result = new float[vertexCount];

        // Pre-generate hemisphere sample directions
        var hemisphereDirections = GenerateHemisphereDirections(config.RayCount);

        // The cost is vertices × rays × triangles; the defaults with 10,000 vertices and 20,000
        // triangles give about 12.8 billion ray tests.
        for (int vi = 0; vi < vertexCount; vi++)
        {
            // Offset origin slightly off the surface to avoid self-intersection.
            Vector3 origin = positions[vi] + normals[vi] * kSurfaceBias;
            // The normal is used as given; the basis built from it is orthonormal only when it has
            // unit length.
            Vector3 normal = normals[vi];

            int unoccludedRays = 0;

            for (int dir = 0; dir < hemisphereDirections.Length; dir++)
            {
                // Align sample direction with vertex normal
                Vector3 rayDir = AlignToNormal(hemisphereDirections[dir], normal);

                // Ensure ray goes in the same hemisphere as the normal
                if (Vector3.Dot(rayDir, normal) < 0f)
                    rayDir = -rayDir;

                // Raycast against all triangles
                bool hit = false;
                // The loop stops at the first hit, since a single occluder is enough to count the
                // ray as blocked.
                for (int ti = 0; ti < triangleCount && !hit; ti++)
                {
                    int i0 = (int)indices[ti * 3];
                    int i1 = (int)indices[ti * 3 + 1];
                    int i2 = (int)indices[ti * 3 + 2];

                    // Skip triangles that include this vertex (self-intersection)
                    if (i0 == vi || i1 == vi || i2 == vi) continue;

                    hit = RayTriangleIntersect(
                        origin, rayDir,
                        positions[i0], positions[i1], positions[i2],
                        config.MaxDistance);
                }

                if (!hit) unoccludedRays++;
            }

            // Occlusion = visible / total (1.0 = unoccluded, 0.0 = fully occluded)
            result[vi] = (float)unoccludedRays / hemisphereDirections.Length;
        }

        return result;
    }

    /// <summary>
    /// Async version — runs bake on a background thread.
    /// </summary>
    public static Task<float[]> BakeAsync(
        Vector3[] positions,
        Vector3[] normals,
        uint[] indices,
        AoBakeConfig? config = null,
        CancellationToken cancellationToken = default)
    {
        // Null checks run on the calling thread, so bad arguments throw right away and do not come
        // back as a faulted task.
        ArgumentNullException.ThrowIfNull(positions);
        ArgumentNullException.ThrowIfNull(normals);
        ArgumentNullException.ThrowIfNull(indices);

        return Task.Run(() =>
        {
            // The token is checked only once, before the bake starts; a bake already running
            // cannot be stopped.
            cancellationToken.ThrowIfCancellationRequested();
            return Bake(positions, normals, indices, config);
        }, cancellationToken);
    }

    // ── Hemisphere Sampling ─────────────────────────────────────────

    /// <summary>Generate N hemisphere directions using stratified low-discrepancy sampling.</summary>
    internal static Vector3[] GenerateHemisphereDirections(int count)
    {
        // A zero count would divide by zero in the u term and in the final visibility ratio.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(count);

        var directions = new Vector3[count];

        for (int i = 0; i < count; i++)
        {
            // Uniform hemisphere sampling (cos(phi) evenly spaced)
            float u = (float)i / count;
            // Pairing i/count with a base-2 radical inverse spreads the samples over the
            // hemisphere. For example, i=1 gives v=0.5, and i=2 gives v=0.25.
            float v = RadicalInverse(i);

            // u stays below 1, so cos(phi) = 1 − u lies in (0, 1] and every direction has a
            // positive Z.
            float phi = MathF.Acos(1f - u);
            float theta = 2f * MathF.PI * v;

            float sinPhi = MathF.Sin(phi);
            directions[i] = new Vector3(
                sinPhi * MathF.Cos(theta),
                sinPhi * MathF.Sin(theta),
                MathF.Cos(phi));
        }

        return directions;
    }

    // ── Möller–Trumbore Ray-Triangle Intersection ───────────────────

    /// <summary>
    /// Test if a ray hits a triangle using Möller–Trumbore algorithm.
    /// Returns true if the ray hits within maxDistance.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static bool RayTriangleIntersect(
        Vector3 origin, Vector3 direction,
        Vector3 v0, Vector3 v1, Vector3 v2,
        float maxDistance)
    {
        const float kEpsilon = 1e-6f;

        Vector3 edge1 = v1 - v0;
        Vector3 edge2 = v2 - v0;
        Vector3 h = Vector3.Cross(direction, edge2);
        float a = Vector3.Dot(edge1, h);

        // Ray parallel to triangle
        if (a > -kEpsilon && a < kEpsilon) return false;

        float f = 1f / a;
        Vector3 s = origin - v0;
        float u = f * Vector3.Dot(s, h);

        if (u < 0f || u > 1f) return false;

        Vector3 q = Vector3.Cross(s, edge1);
        float v = f * Vector3.Dot(direction, q);

        if (v < 0f || u + v > 1f) return false;

        // Ray intersects, compute t — must be positive and within distance
        float t = f * Vector3.Dot(edge2, q);
        // The t > epsilon test rejects hits at or behind the origin, including the surface the ray
        // starts from.
        return t > kEpsilon && t <= maxDistance;
    }

    /// <summary>
    /// Tiny displacement along the normal to avoid self-intersection.
    /// Too small → floating-point noise; too large → visible AO offset on steep geometry.
    /// </summary>
    private const float kSurfaceBias = 0.001f;

    /// <summary>Rotate a hemisphere direction so it aligns with the given normal.</summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static Vector3 AlignToNormal(Vector3 hemisphereDir, Vector3 normal)
    {
        // Build an orthonormal basis around the normal
        Vector3 up = Math.Abs(normal.Y) < 0.999f ? Vector3.UnitY : Vector3.UnitX;
        // UnitX is used once the normal is almost parallel to UnitY, because their cross product
        // would be close to zero and normalizing it would not give a usable tangent.
        Vector3 tangent = Vector3.Normalize(Vector3.Cross(up, normal));
        Vector3 bitangent = Vector3.Cross(normal, tangent);

        return Vector3.Normalize(tangent * hemisphereDir.X + bitangent * hemisphereDir.Y + normal * hemisphereDir.Z);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static float RadicalInverse(int n)
    {
        // Van der Corput radical inverse base 2 (32-bit reversal)
        uint v = (uint)n;
        // Swapping the halves and then ever smaller bit groups reverses all 32 bits. For example,
        // 1 becomes 0x80000000, which maps to 0.5.
        v = (v << 16) | (v >> 16);
        v = ((v & 0x55555555u) << 1) | ((v & 0xAAAAAAAAu) >> 1);
        v = ((v & 0x33333333u) << 2) | ((v & 0xCCCCCCCCu) >> 2);
        v = ((v & 0x0F0F0F0Fu) << 4) | ((v & 0xF0F0F0F0u) >> 4);
        v = ((v & 0x00FF00FFu) << 8) | ((v & 0xFF00FF00u) >> 8);
        // The division uses 2^32 and not uint.MaxValue, so the result stays below 1 in exact
        // arithmetic.
        return v * (1.0f / 0x100000000L);
    }

    // ── Bake Configuration ────────────────────────────────────────────

    /// <summary>
    /// Configuration for the ambient occlusion baking process.
    /// </summary>
    /// <param name="RayCount">Number of hemisphere sample rays per vertex. Default 64.</param>
    /// <param name="MaxDistance">Maximum ray distance — beyond this, ray is considered unoccluded.
    /// Default 10.0 in unit-mesh coordinates.</param>
    public sealed record AoBakeConfig
    {
        public int RayCount { get; init; } = DefaultRayCount;
        public float MaxDistance { get; init; } = DefaultMaxDistance;

        public static AoBakeConfig Default => new();
    }

    public const int DefaultRayCount = 64;
    public const float DefaultMaxDistance = 10f;
}
