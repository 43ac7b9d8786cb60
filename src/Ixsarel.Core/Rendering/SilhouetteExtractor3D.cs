using System.Numerics;
using System.Runtime.CompilerServices;

namespace Ixsarel.Core.Rendering;

using Math = System.Math;

/// <summary>
/// CPU-side silhouette edge extraction algorithm for manifold meshes.
///
/// <para><b>Algorithm:</b></para>
/// <list type="number">
///   <item>Build an edge adjacency graph from the triangle index buffer.</item>
///   <item>For each edge, classify triangles as front-facing or back-facing
///         with respect to the current camera position.</item>
///   <item>An edge is a silhouette edge if exactly one of its adjacent triangles
///         is front-facing and the other is back-facing (dot(normal, viewDir)
///         sign differs), OR if it is a boundary edge with a front-facing adjacent
///         triangle.</item>
///   <item>Silhouette edges are emitted as a line vertex buffer suitable for
///         rendering via a separate line draw of the same mesh geometry.</item>
/// </list>
///
/// <para><b>Determinism guarantee:</b></para>
/// <para>
/// The algorithm is deterministic: given the same positions, indices, and camera,
/// the output edge list is always identical.  No floating-point non-determinism
/// is introduced by reordering (we use strict outer-loop-over-triangles iteration).
/// </para>
///
/// <para><b>Performance notes:</b></para>
/// <para>
/// Edge hashing uses a canonical form (min, max vertex index pair) stored in
/// a <see cref="Dictionary{TKey,TValue}"/> with <see cref="Edge"/> as key.
/// </para>
/// </summary>
public static class SilhouetteExtractor3D
{
    // ── Configuration ──────────────────────────────────────────────────────

    /// <summary>
    /// Silhouette extraction configuration.
    /// </summary>
    public sealed record SilhouetteConfig3D
    {
        /// <summary>Whether silhouette extraction is enabled.</summary>
        public bool Enabled { get; init; } = true;

        /// <summary>Line thickness in pixels.</summary>
        public float Thickness { get; init; } = 1.5f;

        /// <summary>
        /// Silhouette line color (RGBA 0–1).
        /// </summary>
        public Vector4 Color { get; init; } = new(0.1f, 0.1f, 0.1f, 1f);

        /// <summary>
        /// If true, silhouette is rendered only for the selected object (future use).
        /// </summary>
        public bool OnlyWhenSelected { get; init; } = false;

        /// <summary>
        /// Each access builds a new instance, so callers never share one object.
        /// </summary>
        public static SilhouetteConfig3D Default => new();
    }

    // ── Edge ───────────────────────────────────────────────────────────────

    /// <summary>
    /// Canonical representation of a mesh edge: always stores (min, max) index pair
    /// to make hashing direction-agnostic.
    /// </summary>
    public readonly struct Edge : IEquatable<Edge>
    {
        public readonly int V0;
        public readonly int V1;

        /// <summary>Creates a canonical edge with min index first.</summary>
        public Edge(int a, int b)
        {
            V0 = Math.Min(a, b);
            V1 = Math.Max(a, b);
        }

        public bool Equals(Edge other) => V0 == other.V0 && V1 == other.V1;
        public override bool Equals(object? obj) => obj is Edge e && Equals(e);
        public override int GetHashCode() => HashCode.Combine(V0, V1);
        public static bool operator ==(Edge left, Edge right) => left.Equals(right);
        public static bool operator !=(Edge left, Edge right) => !left.Equals(right);
    }

    // ── Adjacency ──────────────────────────────────────────────────────────

    /// <summary>
    /// Edge adjacency record: one or two adjacent triangle indices.
    /// <see cref="Triangle1"/> is -1 if the edge is on a boundary.
    /// </summary>
    private readonly struct EdgeAdjacency
    {
        public readonly int Triangle0;
        public readonly int Triangle1;

        /// <summary>
        /// Starts as a boundary edge; AddEdge fills in the second triangle if one turns up.
        /// </summary>
        public EdgeAdjacency(int t0)
        {
            Triangle0 = t0;
            Triangle1 = -1;
        }

        public EdgeAdjacency(int t0, int t1)
        {
            Triangle0 = t0;
            Triangle1 = t1;
        }

        /// <summary>
        /// Only a single-constructor record has a negative Triangle1, because triangle numbers are
        /// never negative.
        /// </summary>
        public bool IsBoundary => Triangle1 < 0;
    }

    // ── Public API ─────────────────────────────────────────────────────────

    /// <summary>
    /// Builds an edge adjacency dictionary from a triangle index buffer.
    /// Each key is a canonical <see cref="Edge"/>; the value holds
    /// the triangle indices that share that edge.
    /// </summary>
    /// <param name="indices">Triangle index buffer (must be triangles, multiple of 3).</param>
    public static Dictionary<Edge, (int Triangle0, int Triangle1)> BuildAdjacencyGraph(ReadOnlySpan<uint> indices)
    {
        // A trailing partial triangle is rejected rather than ignored.
        if (indices.Length % 3 != 0)
        {
            throw new ArgumentException("Index count must be a multiple of 3.", nameof(indices));
        }

        int triangleCount = indices.Length / 3;
        // Three edges per triangle is an upper bound; on a closed mesh most edges are shared, so
        // the count ends up near half of this.
        var adjacency = new Dictionary<Edge, EdgeAdjacency>(capacity: triangleCount * 3);

        for (int t = 0; t < triangleCount; t++)
        {
            // Indices are cast to int, so each must be at most int.MaxValue. Here they are only
            // used as keys and are never checked against any position count.
            int v0 = (int)indices[t * 3];
            int v1 = (int)indices[t * 3 + 1];
            int v2 = (int)indices[t * 3 + 2];

            AddEdge(adjacency, new Edge(v0, v1), t);
            AddEdge(adjacency, new Edge(v1, v2), t);
            AddEdge(adjacency, new Edge(v2, v0), t);
        }

        // This copies the private records into public tuples. A boundary edge shows up as
        // Triangle1 == -1.
        var graph =  new Dictionary<Edge, (int Triangle0, int Triangle1)>(adjacency.Count);
        foreach (var kvp in adjacency)
        {
            graph[kvp.Key] = (kvp.Value.Triangle0, kvp.Value.Triangle1);
        }

        return graph;
    }

    /// <summary>
    /// Extracts silhouette edges from a mesh given camera position.
    /// </summary>
    /// <param name="positions">Vertex positions (X,Y,Z).</param>
    /// <param name="indices">Triangle index buffer.</param>
    /// <param name="cameraPosition">World-space camera position.</param>
    /// <returns>
    /// Array of silhouette edges.  Each <see cref="Edge"/> can be converted to
    /// a 2-vertex line segment by looking up its endpoint positions.
    /// </returns>
    public static Edge[] ExtractSilhouetteEdges(
        ReadOnlySpan<Vector3> positions,
        ReadOnlySpan<uint> indices,
        Vector3 cameraPosition)
    {
        // An empty mesh is an error here, not an empty result.
        if (positions.IsEmpty)
        {
            throw new ArgumentException("Positions must not be empty.", nameof(positions));
        }

        if (indices.Length % 3 != 0)
        {
            throw new ArgumentException("Index count must be a multiple of 3.", nameof(indices));
        }

        int triangleCount = indices.Length / 3;

        // Compute face normals and front-facing status.
        var isFrontFacing = new bool[triangleCount];
        var faceNormals = new Vector3[triangleCount];

        for (int t = 0; t < triangleCount; t++)
        {
            // Every index must be below positions.Length, or the span lookup throws.
            int i0 = (int)indices[t * 3];
            int i1 = (int)indices[t * 3 + 1];
            int i2 = (int)indices[t * 3 + 2];

            var p0 = positions[i0];
            var p1 = positions[i1];
            var p2 = positions[i2];

            var edge1 = p1 - p0;
            var edge2 = p2 - p0;
            // The normal is left unnormalised because only the sign of the dot product is used.
            // With the right-handed cross product, counter-clockwise winding as seen from the
            // camera counts as front-facing. For example, p0=(0,0,0), p1=(1,0,0), p2=(0,1,0) gives
            // normal (0,0,1). A camera at (0,0,5) then gives dot 5, so the triangle is front.
            var normal = Vector3.Cross(edge1, edge2);
            faceNormals[t] = normal;

            // View direction: from surface point toward camera.
            var viewDir = cameraPosition - p0;
            float dot = Vector3.Dot(normal, viewDir);
            // The test is strict, so edge-on and zero-area triangles (dot == 0) count as
            // back-facing.
            isFrontFacing[t] = dot > 0f;
        }

        // Build adjacency graph.
        var adjacency = new Dictionary<Edge, EdgeAdjacency>(triangleCount * 3);
        // This pass mirrors BuildAdjacencyGraph but keeps the private record, so IsBoundary can be
        // used directly.
        for (int t = 0; t < triangleCount; t++)
        {
            int i0 = (int)indices[t * 3];
            int i1 = (int)indices[t * 3 + 1];
            int i2 = (int)indices[t * 3 + 2];

            AddEdge(adjacency, new Edge(i0, i1), t);
            AddEdge(adjacency, new Edge(i1, i2), t);
            AddEdge(adjacency, new Edge(i2, i0), t);
        }

        // Identify silhouette edges.
        var edges = new List<Edge>();
        // The output order is the dictionary's enumeration order, not sorted by vertex index.
        foreach (var kvp in adjacency)
        {
            var edgeAdj = kvp.Value;
            if (edgeAdj.IsBoundary)
            {
                // Boundary edge: silhouette if adjacent triangle is front-facing.
                if (isFrontFacing[edgeAdj.Triangle0])
                {
                    edges.Add(kvp.Key);
                }
            }
            else
            {
                // Interior edge: silhouette if one adjacent triangle is front-facing
                // and the other is back-facing.
                bool f0 = isFrontFacing[edgeAdj.Triangle0];
                bool f1 = isFrontFacing[edgeAdj.Triangle1];
                // On a non-manifold edge, only the first and the last triangle seen are compared,
                // as AddEdge keeps.
                if (f0 != f1)
                {
                    edges.Add(kvp.Key);
                }
            }
        }

        return edges.ToArray();
    }

    /// <summary>
    /// Converts silhouette edges to a line vertex buffer for rendering.
    /// Each edge becomes 2 vertices: endpoints with the same normal and color.
    /// </summary>
    /// <param name="edges">Silhouette edges to convert.</param>
    /// <param name="positions">Original vertex positions.</param>
    /// <param name="color">Line color (RGBA).</param>
    public static float[] EdgesToLineVertices(
        ReadOnlySpan<Edge> edges,
        ReadOnlySpan<Vector3> positions,
        Vector4 color)
    {
        // Each vertex: Pos(3) + Normal(3) + Color(4) + Reserved(2) = 12 floats.
        var buffer = new float[edges.Length * 2 * 12];

        for (int i = 0; i < edges.Length; i++)
        {
            var edge = edges[i];
            // Edge i occupies floats [24i, 24i+24). For example, edge 1 writes its vertices at
            // offsets 24 and 36.
            WriteLineVertex(buffer, i * 2 * 12, positions[edge.V0], color);
            WriteLineVertex(buffer, (i * 2 + 1) * 12, positions[edge.V1], color);
        }

        return buffer;
    }

    // ── Helpers ────────────────────────────────────────────────────────────

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteLineVertex(float[] buffer, int offset, Vector3 pos, Vector4 color)
    {
        // This layout must stay in step with the 12-float stride used in EdgesToLineVertices.
        buffer[offset] = pos.X;
        buffer[offset + 1] = pos.Y;
        buffer[offset + 2] = pos.Z;
        buffer[offset + 3] = 0f; // normal X
        buffer[offset + 4] = 1f; // normal Y (arbitrary; lines don't use normals)
        buffer[offset + 5] = 0f; // normal Z
        buffer[offset + 6] = color.X;
        buffer[offset + 7] = color.Y;
        buffer[offset + 8] = color.Z;
        buffer[offset + 9] = color.W;
        buffer[offset + 10] = 0f; // reserved
        buffer[offset + 11] = 0f; // reserved
    }

    private static void AddEdge(Dictionary<Edge, EdgeAdjacency> adjacency, Edge edge, int triangle)
    {
        // A third or later triangle on the same edge replaces Triangle1, so middle sharers are
        // dropped. Only the first triangle is always kept.
        if (adjacency.TryGetValue(edge, out var existing))
        {
            // If further triangles share the same edge (non-manifold),
            // we keep the first and the most recent one.
            adjacency[edge] = new EdgeAdjacency(existing.Triangle0, triangle);
        }
        else
        {
            adjacency[edge] = new EdgeAdjacency(triangle);
        }
    }
}
