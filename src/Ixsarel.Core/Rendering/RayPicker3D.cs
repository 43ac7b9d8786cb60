using System.Numerics;
using System.Runtime.CompilerServices;

namespace Ixsarel.Core.Rendering;

/// <summary>
/// Mouse-to-3D ray picking system.
///
/// <para>
/// Provides:
/// <list type="bullet">
///   <item>Screen-to-world ray unprojection.</item>
///   <item>Ray vs. AABB tree mesh intersection (O(log n)).</item>
///   <item>Ray vs. sphere scatter point intersection (O(n) scan).</item>
/// </list>
/// </para>
///
/// <para>
/// <b>BVH Construction (SAH):</b>
/// The BVH is built lazily on the first <see cref="PickMesh"/> after <see cref="SetMesh"/>,
/// using Surface Area Heuristic. Leaf nodes store ≤ 8 triangle indices.
/// Traversal is recursive, visiting left then right children.
/// </para>
///
/// <para>
/// <b>Usage:</b>
/// Call <see cref="SetMesh"/> after scene updates. Call <see cref="PickMesh"/>
/// or <see cref="PickScatter"/> on mouse input. The picker itself is stateless
/// between calls — the BVH is persistent.
/// </para>
/// </summary>
public sealed class RayPicker3D
{
    internal const int BvhLeafSize = 8;
    /// <summary>
    /// Shared tolerance for parallel-ray tests and for the minimum accepted hit distance.
    /// </summary>
    private const float kEpsilon = 1e-6f;

    private Vector3[]? _vertices;
    private int[]?     _indices;
    private BvhNode?   _bvhRoot;
    /// <summary>
    /// Starts dirty so the first PickMesh builds the tree.
    /// </summary>
    private bool       _bvhDirty = true;

    private Vector3[]? _scatterPositions;
    private float      _scatterRadius = 0.05f;

    // ── Configuration ─────────────────────────────────────────────────────────

    /// <summary>
    /// Registers a triangle mesh for picking.
    /// Marks the BVH for rebuild on the next <see cref="PickMesh"/>.
    /// </summary>
    public void SetMesh(Vector3[] vertices, int[] indices)
    {
        ArgumentNullException.ThrowIfNull(vertices);
        ArgumentNullException.ThrowIfNull(indices);
        if (indices.Length % 3 != 0)
            throw new ArgumentException("Index count must be a multiple of 3.", nameof(indices));

        // The arrays are held by reference. Changing their contents later requires MarkBvhDirty,
        // or picks run against stale bounds.
        _vertices  = vertices;
        _indices   = indices;
        _bvhDirty  = true;
        _bvhRoot   = null;
    }

    /// <summary>
    /// Registers scatter point positions for sphere picking.
    /// </summary>
    /// <param name="positions">World-space point positions.</param>
    /// <param name="radius">Pick sphere radius per point (world space). Default 0.05.</param>
    public void SetScatterPoints(Vector3[] positions, float radius = 0.05f)
    {
        ArgumentNullException.ThrowIfNull(positions);
        if (radius <= 0) throw new ArgumentOutOfRangeException(nameof(radius), "Radius must be positive.");
        _scatterPositions = positions;
        _scatterRadius = radius;
    }

    /// <summary>
    /// Explicitly marks the BVH as dirty (rebuild on next <see cref="PickMesh"/>).
    /// Call after mutating the shared vertex/index arrays outside SetMesh.
    /// </summary>
    public void MarkBvhDirty() => _bvhDirty = true;

    // ── Pick convenience ──────────────────────────────────────────────────────

    /// <summary>
    /// Performs a 3D pick using a camera and screen coordinates.
    /// Converts pixel space → NDC → world ray via Camera3D.Unproject.
    /// </summary>
    public PickResult3D Pick(Camera3D camera,
                              float pixelX, float pixelY,
                              float viewportWidth, float viewportHeight,
                              int seriesIndex = 0,
                              PickMode pickMode = PickMode.Mesh)
    {
        ArgumentNullException.ThrowIfNull(camera);

        // Pixel 0 maps to -1 and pixel viewportWidth maps to +1. Y is flipped because pixel rows
        // grow downward, so row 0 maps to +1.
        float ndcX =  2f * pixelX / viewportWidth  - 1f;
        float ndcY =  1f - 2f * pixelY / viewportHeight;

        var origin    = camera.Position;
        // The direction is used as returned. RaySphereIntersect drops the quadratic's a term,
        // which assumes a unit-length direction.
        var direction = camera.Unproject(ndcX, ndcY);

        return pickMode switch
        {
            PickMode.Mesh    => PickMesh(origin, direction, seriesIndex),
            PickMode.Scatter => PickScatter(origin, direction, seriesIndex),
            PickMode.All     => PickAll(origin, direction, seriesIndex),
            _                => PickResult3D.None
        };
    }

    // ── Mesh picking ──────────────────────────────────────────────────────────

    /// <summary>
    /// Intersects a world-space ray against the registered mesh BVH.
    /// Returns the closest hit, or <see cref="PickResult3D.None"/> on miss.
    /// </summary>
    public PickResult3D PickMesh(Vector3 rayOrigin, Vector3 rayDirection, int seriesIndex = 0)
    {
        // Fewer than 3 indices means there is no whole triangle to test.
        if (_vertices is null || _indices is null || _indices.Length < 3)
            return PickResult3D.None;

        if (_bvhDirty || _bvhRoot is null)
        {
            _bvhRoot = BuildBvh(_vertices, _indices);
            _bvhDirty = false;
        }

        float  closestT        = float.MaxValue;
        int    closestTriangle = -1;

        TraverseBvh(_bvhRoot, rayOrigin, rayDirection, _vertices, _indices,
                    ref closestT, ref closestTriangle);

        if (closestTriangle < 0)
            return PickResult3D.None;

        // DataIndex is the first vertex index of the hit triangle. For example, triangle 4 reports
        // indices[12].
        int baseIdx  = closestTriangle * 3;
        return new PickResult3D
        {
            SeriesIndex   = seriesIndex,
            DataIndex     = _indices[baseIdx],
            HitPosition   = rayOrigin + rayDirection * closestT,
            TriangleIndex = closestTriangle,
            Distance      = closestT
        };
    }

    // ── Scatter picking ───────────────────────────────────────────────────────

    /// <summary>
    /// Intersects a world-space ray against registered scatter points.
    /// Returns the closest point by sphere intersection.
    /// </summary>
    public PickResult3D PickScatter(Vector3 rayOrigin, Vector3 rayDirection, int seriesIndex = 0)
    {
        if (_scatterPositions is null || _scatterPositions.Length == 0)
            return PickResult3D.None;

        float closestT    = float.MaxValue;
        int   closestIdx  = -1;

        for (int i = 0; i < _scatterPositions.Length; i++)
        {
            // Strict < means the lowest index wins when two points are hit at the same distance.
            if (RaySphereIntersect(rayOrigin, rayDirection,
                                   _scatterPositions[i], _scatterRadius, out float t)
                && t < closestT
                && t > 0f)
            {
                closestT   = t;
                closestIdx = i;
            }
        }

        if (closestIdx < 0) return PickResult3D.None;

        return new PickResult3D
        {
            SeriesIndex   = seriesIndex,
            DataIndex     = closestIdx,
            HitPosition   = rayOrigin + rayDirection * closestT,
            TriangleIndex = -1,
            Distance      = closestT
        };
    }

    // ── Ray-triangle intersection (Möller–Trumbore) ───────────────────────────

    /// <summary>
    /// Möller–Trumbore ray-triangle intersection.
    /// Returns true and sets t (distance along ray) if intersection exists.
    /// Both front- and back-facing triangles are hit.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static bool RayTriangleIntersect(
        Vector3 rayOrigin, Vector3 rayDir,
        Vector3 v0, Vector3 v1, Vector3 v2, out float t)
    {
        t = 0f;
        var edge1 = v1 - v0;
        var edge2 = v2 - v0;
        var h     = Vector3.Cross(rayDir, edge2);
        // a is the determinant. Near zero, the ray runs parallel to the triangle's plane.
        float a   = Vector3.Dot(edge1, h);

        // Parallel to plane
        if (a > -kEpsilon && a < kEpsilon) return false;

        float f = 1f / a;
        var s   = rayOrigin - v0;
        float u = f * Vector3.Dot(s, h);
        // u and v are barycentric coordinates. Values outside the triangle reject the hit.
        if (u < 0f || u > 1f) return false;

        var q = Vector3.Cross(s, edge1);
        float v = f * Vector3.Dot(rayDir, q);
        if (v < 0f || u + v > 1f) return false;

        t = f * Vector3.Dot(edge2, q);
        // Rejects hits behind the origin or within kEpsilon of it.
        return t > kEpsilon;
    }

    // ── Ray-sphere intersection ───────────────────────────────────────────────

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static bool RaySphereIntersect(
        Vector3 rayOrigin, Vector3 rayDir,
        Vector3 center, float radius, out float t)
    {
        t = 0f;
        var oc = rayOrigin - center;
        float b    = Vector3.Dot(oc, rayDir);
        float c    = Vector3.Dot(oc, oc) - radius * radius;
        // With a unit direction, this is the quarter discriminant, and t = -b ± sqrt(disc).
        float disc = b * b - c;
        if (disc < 0f) return false;

        float sqrtDisc = MathF.Sqrt(disc);
        float t0 = -b - sqrtDisc;
        float t1 = -b + sqrtDisc;

        // The nearer root is tried first. When the origin is inside the sphere, t0 is negative and
        // the exit point t1 is returned.
        if (t0 > kEpsilon) { t = t0; return true; }
        if (t1 > kEpsilon) { t = t1; return true; }
        return false;
    }

    // ── BVH construction (SAH) ────────────────────────────────────────────────

    internal sealed class BvhNode
    {
        public Vector3 Min;
        public Vector3 Max;

        // Leaf node: triangle indices in this node
        public int[]? LeafTriangles;

        // Interior node: children
        public BvhNode? Left;
        public BvhNode? Right;

        /// <summary>
        /// Interior nodes always set Left and Right together, so checking Left alone is enough.
        /// </summary>
        public bool IsLeaf => Left is null;
    }

    internal static BvhNode BuildBvh(Vector3[] vertices, int[] indices)
    {
        int triangleCount = indices.Length / 3;
        var triIndices    = new int[triangleCount];
        var centroids     = new Vector3[triangleCount];

        for (int i = 0; i < triangleCount; i++)
        {
            triIndices[i] = i;
            int b0 = indices[i * 3];
            int b1 = indices[i * 3 + 1];
            int b2 = indices[i * 3 + 2];
            // Centroids are used only to order triangles along an axis when splitting.
            centroids[i] = (vertices[b0] + vertices[b1] + vertices[b2]) * (1f / 3f);
        }

        return BuildBvhRecursive(vertices, indices, triIndices, centroids, 0, triangleCount);
    }

    private static BvhNode BuildBvhRecursive(
        Vector3[] vertices, int[] indices,
        int[] triIndices, Vector3[] centroids,
        int start, int count)
    {
        var node = new BvhNode();

        // Compute AABB for this node
        var aabbMin = new Vector3(float.MaxValue);
        // float.MinValue is the most negative float, so the first Max replaces it.
        var aabbMax = new Vector3(float.MinValue);

        for (int i = start; i < start + count; i++)
        {
            int tri = triIndices[i];
            int b0 = indices[tri * 3];
            int b1 = indices[tri * 3 + 1];
            int b2 = indices[tri * 3 + 2];

            aabbMin = Vector3.Min(aabbMin, vertices[b0]);
            aabbMin = Vector3.Min(aabbMin, vertices[b1]);
            aabbMin = Vector3.Min(aabbMin, vertices[b2]);
            aabbMax = Vector3.Max(aabbMax, vertices[b0]);
            aabbMax = Vector3.Max(aabbMax, vertices[b1]);
            aabbMax = Vector3.Max(aabbMax, vertices[b2]);
        }

        node.Min = aabbMin;
        node.Max = aabbMax;

        // Leaf node
        if (count <= BvhLeafSize)
        {
            node.LeafTriangles = new int[count];
            for (int i = 0; i < count; i++)
                node.LeafTriangles[i] = triIndices[start + i];
            return node;
        }

        // SAH split search — try all 3 axes
        float  bestCost = float.MaxValue;
        int    bestAxis = 0;
        // Midpoint fallback, kept if no computed cost is below float.MaxValue.
        int    bestSplit = start + count / 2;

        float parentSA = SurfaceArea(aabbMin, aabbMax);

        for (int axis = 0; axis < 3; axis++)
        {
            int ax = axis; // capture

            // Sort triangles by centroid on this axis
            Array.Sort(triIndices, start, count,
                Comparer<int>.Create((a, b) =>
                    GetComponent(centroids[a], ax).CompareTo(
                    GetComponent(centroids[b], ax))));

            // Build prefix/suffix AABB arrays
            var leftMin  = new Vector3(float.MaxValue);
            var leftMax  = new Vector3(float.MinValue);
            var rightMin = new Vector3(float.MaxValue);
            var rightMax = new Vector3(float.MinValue);

            // Filled by the backward scan. Index i holds the bounds of triangles i through
            // count-1.
            var suffixMin = new Vector3[count];
            var suffixMax = new Vector3[count];

            // Right suffix scan
            rightMin = new Vector3(float.MaxValue);
            rightMax = new Vector3(float.MinValue);
            for (int i = count - 1; i >= 0; i--)
            {
                int tri = triIndices[start + i];
                int b0 = indices[tri * 3];
                int b1 = indices[tri * 3 + 1];
                int b2 = indices[tri * 3 + 2];
                rightMin = Vector3.Min(rightMin, vertices[b0]);
                rightMin = Vector3.Min(rightMin, vertices[b1]);
                rightMin = Vector3.Min(rightMin, vertices[b2]);
                rightMax = Vector3.Max(rightMax, vertices[b0]);
                rightMax = Vector3.Max(rightMax, vertices[b1]);
                rightMax = Vector3.Max(rightMax, vertices[b2]);
                suffixMin[i] = rightMin;
                suffixMax[i] = rightMax;
            }

            // Left scan — find best split
            leftMin = new Vector3(float.MaxValue);
            leftMax = new Vector3(float.MinValue);

            // Stops at count-1 so the right side always keeps at least one triangle.
            for (int i = 0; i < count - 1; i++)
            {
                int tri = triIndices[start + i];
                int b0 = indices[tri * 3];
                int b1 = indices[tri * 3 + 1];
                int b2 = indices[tri * 3 + 2];
                leftMin = Vector3.Min(leftMin, vertices[b0]);
                leftMin = Vector3.Min(leftMin, vertices[b1]);
                leftMin = Vector3.Min(leftMin, vertices[b2]);
                leftMax = Vector3.Max(leftMax, vertices[b0]);
                leftMax = Vector3.Max(leftMax, vertices[b1]);
                leftMax = Vector3.Max(leftMax, vertices[b2]);

                int nl = i + 1;
                int nr = count - nl;

                float leftSA  = SurfaceArea(leftMin, leftMax);
                float rightSA = SurfaceArea(suffixMin[i + 1], suffixMax[i + 1]);
                // Example: parent area 10, left area 4 with 3 triangles, right area 6 with 5
                // triangles gives cost (12+30)/10 = 4.2.
                float cost    = (leftSA * nl + rightSA * nr) / parentSA;

                if (cost < bestCost)
                {
                    bestCost  = cost;
                    bestAxis  = axis;
                    bestSplit = start + nl;
                }
            }
        }

        // Re-sort on best axis if needed
        if (bestAxis != 2) // 2 = Z was last sorted
        {
            int ax = bestAxis;
            Array.Sort(triIndices, start, count,
                Comparer<int>.Create((a, b) =>
                    GetComponent(centroids[a], ax).CompareTo(
                    GetComponent(centroids[b], ax))));
        }

        int leftCount  = bestSplit - start;
        int rightCount = count - leftCount;

        // Handle degenerate splits
        if (leftCount == 0 || rightCount == 0)
        {
            node.LeafTriangles = new int[count];
            for (int i = 0; i < count; i++)
                node.LeafTriangles[i] = triIndices[start + i];
            return node;
        }

        node.Left  = BuildBvhRecursive(vertices, indices, triIndices, centroids, start, leftCount);
        node.Right = BuildBvhRecursive(vertices, indices, triIndices, centroids, bestSplit, rightCount);
        return node;
    }

    // ── BVH traversal (recursive, left then right) ───────────────────────────

    private static void TraverseBvh(
        BvhNode node, Vector3 rayOrigin, Vector3 rayDir,
        Vector3[] vertices, int[] indices,
        ref float closestT, ref int closestTriangle)
    {
        // AABB intersection test — early exit on miss
        if (!RayAabbIntersect(rayOrigin, rayDir, node.Min, node.Max, closestT))
            return;

        if (node.IsLeaf)
        {
            foreach (int tri in node.LeafTriangles!)
            {
                int b0 = indices[tri * 3];
                int b1 = indices[tri * 3 + 1];
                int b2 = indices[tri * 3 + 2];

                if (RayTriangleIntersect(rayOrigin, rayDir,
                        vertices[b0], vertices[b1], vertices[b2], out float t)
                    && t < closestT)
                {
                    closestT        = t;
                    closestTriangle = tri;
                }
            }
            return;
        }

        // Interior node — left then right
        TraverseBvh(node.Left!,  rayOrigin, rayDir, vertices, indices, ref closestT, ref closestTriangle);
        // Both children are visited, and the order affects only how much gets pruned, not which
        // hit is found.
        TraverseBvh(node.Right!, rayOrigin, rayDir, vertices, indices, ref closestT, ref closestTriangle);
    }

    // ── AABB-Ray intersection (slab method) ───────────────────────────────────

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static bool RayAabbIntersect(
        Vector3 rayOrigin, Vector3 rayDir,
        Vector3 aabbMin, Vector3 aabbMax, float maxT)
    {
        // Starting at 0 ignores box sections behind the ray origin.
        float tMin = 0f;
        float tMax = maxT;

        for (int a = 0; a < 3; a++)
        {
            float origin = GetComponent(rayOrigin, a);
            float dir    = GetComponent(rayDir, a);
            float min    = GetComponent(aabbMin, a);
            float max    = GetComponent(aabbMax, a);

            if (MathF.Abs(dir) < kEpsilon)
            {
                // Ray parallel to slab — check if origin is inside
                if (origin < min || origin > max) return false;
                continue;
            }

            float invDir = 1f / dir;
            float t1 = (min - origin) * invDir;
            float t2 = (max - origin) * invDir;
            // Swapping handles negative direction components.
            if (t1 > t2) { float tmp = t2; t2 = t1; t1 = tmp; }

            tMin = t1 > tMin ? t1 : tMin;
            tMax = t2 < tMax ? t2 : tMax;

            if (tMin > tMax) return false;
        }

        return true;
    }

    // ── Helpers ───────────────────────────────────────────────────────────────

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static float SurfaceArea(Vector3 min, Vector3 max)
    {
        var e = max - min;
        // Example: extents 1×2×3 give 2·(2+6+3) = 22.
        return 2f * (e.X * e.Y + e.Y * e.Z + e.Z * e.X);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static float GetComponent(Vector3 v, int axis) => axis switch { 0 => v.X, 1 => v.Y, _ => v.Z };

    private PickResult3D PickAll(
        Vector3 rayOrigin,
        Vector3 rayDirection,
        int seriesIndex)
    {
        PickResult3D meshHit
            = PickMesh(rayOrigin, rayDirection, seriesIndex);

        PickResult3D scatterHit
            = PickScatter(rayOrigin, rayDirection, seriesIndex);

        if (!meshHit.IsHit)
            return scatterHit;

        if (!scatterHit.IsHit)
            return meshHit;

        // On equal distance the mesh hit wins.
        return meshHit.Distance <= scatterHit.Distance
            ? meshHit
            : scatterHit;
    }
}
