using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Numerics;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;

namespace Ixsarel.Core.Series;

using Math = System.Math;

/// <summary>
/// A real-time 3D streaming line series with circular buffer and tube mesh generation.
/// </summary>
public sealed class StreamingLineSeries3D : I3DRenderableSeries
{
    private const int kFloatsPerVertex = 12;
    private static readonly Vector3 s_worldUp = Vector3.UnitY;
    private readonly ConcurrentQueue<Vector3> _incoming = new();
    private readonly List<Vector3> _points = new();
    private int _head;
    private bool _dirty = true;
    
    // Cached tube geometry
    private float[]? _vertexCache;
    private uint[]? _indexCache;
    private int _cachedVertexCount;
    private int _cachedIndexCount;

    /// <inheritdoc />
    public string SeriesId { get; set; } = "StreamingLine3D";

    /// <inheritdoc />
    public bool IsVisible { get; set; } = true;

    private StreamingLineConfig3D _config = new();
    
    /// <summary>
    /// Gets or sets the 3D streaming line configuration.
    /// Setting a new value marks the mesh as dirty.
    /// </summary>
    public StreamingLineConfig3D Config
    {
        get => _config;
        set
        {
            _config = value;
            _dirty = true;
        }
    }

    /// <summary>
    /// Gets whether the cached mesh needs rebuilding.
    /// </summary>
    public bool IsDirty => _dirty;

    /// <summary>
    /// Gets the current number of visible points (up to MaxHistory).
    /// </summary>
    public int PointCount => Math.Min(_points.Count, _config.MaxHistory);

    /// <summary>
    /// Gets the number of vertices in the cached tube mesh.
    /// </summary>
    public int CachedVertexCount => _cachedVertexCount;

    /// <summary>
    /// Gets the number of indices in the cached tube mesh.
    /// </summary>
    public int CachedIndexCount => _cachedIndexCount;

    /// <summary>
    /// Queues a new 3D point to be added to the streaming line.
    /// Thread-safe — can be called from any thread.
    /// </summary>
    /// <param name="point">The 3D point to add to the series.</param>
    public void Enqueue(Vector3 point)
    {
        _incoming.Enqueue(point);
    }

    /// <summary>
    /// Adds a 3D point to the circular buffer, maintaining the maximum history length.
    /// Not thread-safe — intended to be called from the render thread.
    /// </summary>
    /// <param name="point">The 3D point to add to the series.</param>
    public void AddPoint(Vector3 point)
    {
        int cap = _config.MaxHistory;
        if (_points.Count < cap)
        {
            _points.Insert(_head, point);
        }
        else
        {
            _points[_head] = point;
        }
        // The head always points at the slot the next point overwrites, which is also the oldest
        // point once the buffer is full. Inserting at the head keeps that order when MaxHistory
        // grows, and wrapping at the stored count matches the ring lookup when it shrinks. A
        // MaxHistory of zero on an empty buffer makes this modulo throw.
        _head = (_head + 1) % Math.Max(cap, _points.Count);
        _dirty = true;
    }

    /// <summary>
    /// Clears all points from the series.
    /// </summary>
    public void Clear()
    {
        // Drain concurrent queue
        while (_incoming.TryDequeue(out _)) { }
        _points.Clear();
        _head = 0;
        _dirty = true;
    }

    /// <summary>
    /// Forces the series to rebuild its tube mesh on the next render pass.
    /// Call this when you change MaxHistory without adding new points.
    /// </summary>
    public void Invalidate()
    {
        _dirty = true;
    }

    /// <inheritdoc />
    public void OnDraw3D(RenderCommandList3D commands, RenderPassData3D passData)
    {
        // Drain incoming queue into circular buffer
        while (_incoming.TryDequeue(out var pt))
        {
            // Queued points take the same insertion as AddPoint, so both paths keep one order.
            AddPoint(pt);
        }

        if (!IsVisible) return;

        // PointCount caps at MaxHistory, so a MaxHistory lowered below the stored count shows
        // only the newest points.
        int count = PointCount;
        // A tube needs at least one segment; with fewer than two points nothing is drawn and the
        // dirty flag stays set.
        if (count < 2) return;

        // Rebuild tube mesh if dirty
        if (_dirty)
        {
            RebuildTubeMesh(count);
            _dirty = false;
        }

        // The cache arrays can be larger than the live counts, so the command carries explicit
        // vertex and index counts.
        if (_cachedVertexCount == 0) return;

        // Emit as a single triangle mesh command
        commands.Add(new RenderCommand3D
        {
            Type = RenderCommandType3D.DrawMesh,
            VertexData = _vertexCache!,
            VertexCount = _cachedVertexCount,
            Indices = _indexCache!,
            IndexCount = _cachedIndexCount,
            ModelMatrix = Matrix4x4.Identity
        });
    }

    /// <summary>
    /// Rebuilds the cached tube mesh from the current point collection.
    /// </summary>
    /// <param name="pointCount">The number of visible points.</param>
    private void RebuildTubeMesh(int pointCount)
    {
        int sides = Math.Max(_config.TubeSides, 3);
        float radius = _config.TubeRadius;

        // Each point generates a ring of vertices
        int vertsPerRing = sides;
        int totalRingVerts = pointCount * vertsPerRing;
        // Each segment between two consecutive rings is a band of sides quads of two triangles
        // each. Example: 4 points and 8 sides give 3 * 8 * 6 = 144 indices.
        int totalIndices = (pointCount - 1) * sides * 6;

        int needed = totalRingVerts * kFloatsPerVertex;
        // Buffers only grow, so a shrinking history reuses the larger arrays without reallocating.
        if (_vertexCache == null || _vertexCache.Length < needed)
            _vertexCache = new float[needed];

        if (_indexCache == null || _indexCache.Length < totalIndices)
            _indexCache = new uint[totalIndices];

        float alpha = Math.Clamp(_config.Opacity, 0f, 1f);
        ChartColor c = _config.Color;
        float cr = c.R * (1f / 255f);
        float cg = c.G * (1f / 255f);
        float cb = c.B * (1f / 255f);
        // The configured opacity multiplies the colour's own alpha instead of replacing it.
        float ca = c.A * (1f / 255f) * alpha;

        // Build rings around each point
        int vi = 0;
        float angleStep = (2f * MathF.PI) / sides;
        Vector3 lastTangent = Vector3.UnitX;

        for (int p = 0; p < pointCount; p++)
        {
            // Ring p maps to the p-th oldest visible point; adding twice the count keeps the
            // dividend non-negative before the modulo. Example: with 5 stored points, head 2 and
            // pointCount 5, p = 0 reads index (2 - 5 + 0 + 10) % 5 = 2, the oldest entry.
            int dataIdx = (_head - pointCount + p + _points.Count * 2) % _points.Count;
            Vector3 center = _points[dataIdx];

            // Compute tangent direction
            Vector3 tangent;
            if (p == 0 && pointCount > 1)
            {
                int nextIdx = (_head - pointCount + 1 + _points.Count * 2) % _points.Count;
                // End points use one-sided differences and inner points a central difference.
                tangent = Vector3.Normalize(_points[nextIdx] - center);
            }
            else if (p == pointCount - 1 && pointCount > 1)
            {
                int prevIdx = (_head - pointCount + p - 1 + _points.Count * 2) % _points.Count;
                tangent = Vector3.Normalize(center - _points[prevIdx]);
            }
            else if (pointCount > 2)
            {
                int prevIdx = (_head - pointCount + p - 1 + _points.Count * 2) % _points.Count;
                int nextIdx = (_head - pointCount + p + 1 + _points.Count * 2) % _points.Count;
                tangent = Vector3.Normalize(_points[nextIdx] - _points[prevIdx]);
            }
            else
            {
                tangent = Vector3.UnitX;
            }
            // Equal points give a zero difference, which normalizes to NaN; the ring then keeps
            // the previous ring's direction.
            if (float.IsNaN(tangent.X))
                tangent = lastTangent;
            lastTangent = tangent;

            // Build a local coordinate frame
            Vector3 up = s_worldUp;
            Vector3 right = Vector3.Cross(tangent, up);
            // If the tangent is parallel to world up the cross product vanishes, so Z becomes the
            // fallback reference axis.
            if (right.LengthSquared() < 1e-8f)
                right = Vector3.Cross(tangent, Vector3.UnitZ);
            right = Vector3.Normalize(right);
            Vector3 bitangent = Vector3.Normalize(Vector3.Cross(tangent, right));

            // Normalized position along the line [0, 1]
            float v = pointCount > 1 ? (float)p / (pointCount - 1) : 0f;

            for (int s = 0; s < sides; s++)
            {
                float angle = s * angleStep;
                float cos = MathF.Cos(angle);
                float sin = MathF.Sin(angle);

                // The offset is a unit vector in the ring plane and is also written as the outward
                // normal.
                Vector3 offset = right * cos + bitangent * sin;
                Vector3 pos = center + offset * radius;

                // Normalized cross-section angle
                float u = (float)s / sides;

                // The parameter order puts v (position along the line) in the first UV slot and u
                // (angle around the ring) in the second.
                WriteVertex(_vertexCache!, ref vi,
                    pos.X, pos.Y, pos.Z,
                    offset.X, offset.Y, offset.Z,
                    cr, cg, cb, ca,
                    v, u);
            }
        }

        // Generate indices
        int ii = 0;
        for (int p = 0; p < pointCount - 1; p++)
        {
            uint baseA = (uint)(p * sides);
            uint baseB = (uint)((p + 1) * sides);

            for (int s = 0; s < sides; s++)
            {
                uint a0 = (uint)s;
                // The last side wraps back to vertex 0 of the ring, closing the tube without a
                // duplicated seam vertex.
                uint a1 = (uint)((s + 1) % sides);

                _indexCache![ii++] = baseA + a0;
                _indexCache[ii++] = baseA + a1;
                _indexCache[ii++] = baseB + a0;

                _indexCache[ii++] = baseB + a0;
                _indexCache[ii++] = baseA + a1;
                _indexCache[ii++] = baseB + a1;
            }
        }

        _cachedVertexCount = totalRingVerts;
        _cachedIndexCount = totalIndices;
    }

    /// <summary>
    /// The layout is position, normal, RGBA, UV, twelve floats in all, matching kFloatsPerVertex.
    /// </summary>
    private static void WriteVertex(float[] buf, ref int offset,
        float x, float y, float z,
        float nx, float ny, float nz,
        float r, float g, float b, float a,
        float u, float v)
    {
        buf[offset++] = x;
        buf[offset++] = y;
        buf[offset++] = z;
        buf[offset++] = nx;
        buf[offset++] = ny;
        buf[offset++] = nz;
        buf[offset++] = r;
        buf[offset++] = g;
        buf[offset++] = b;
        buf[offset++] = a;
        buf[offset++] = u;
        buf[offset++] = v;
    }
}
