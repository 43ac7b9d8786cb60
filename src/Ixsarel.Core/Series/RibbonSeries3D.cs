using System.Numerics;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;

namespace Ixsarel.Core.Series;

using Math = System.Math;

/// <summary>
/// A 3D series that renders one or more ribbon (triangle strip) channels.
/// Each ribbon is defined by a polyline of 3D points and a user-configured half-width
/// (in world units).  The ribbon surface is coloured from the supplied palette or a
/// single uniform colour.
/// <para>
/// Each ribbon channel is geometry-cached: calling <see cref="AddChannel"/> marks the
/// series dirty so the strip is rebuilt on the next frame.
/// </para>
/// </summary>
public sealed class RibbonSeries3D : I3DRenderableSeries
{
    // -------------------------------------------------------------------------
    // Per-channel state
    // -------------------------------------------------------------------------

    private readonly record struct RibbonChannel(Vector3[] Points, ChartColor? Color);

    /// <summary>
    /// Channels and the four cache lists below are kept parallel by index: AddChannel appends to
    /// all five and ClearChannels clears all five, so entry ch in every list belongs to the same
    /// channel.
    /// </summary>
    private readonly List<RibbonChannel> _channels = [];

    // Per-channel geometry caches (parallel to _channels list).
    private readonly List<float[]?> _vertexCaches = [];
    private readonly List<uint[]?> _indexCaches = [];
    /// <summary>
    /// Counts, not array lengths, bound the live data, because a reused cache array may be longer
    /// than the current geometry needs.
    /// </summary>
    private readonly List<int> _vertexCounts = [];   // number of live vertices
    private readonly List<int> _indexCounts = [];     // number of live uints

    // -------------------------------------------------------------------------
    // State
    // -------------------------------------------------------------------------

    private bool _dirty = true;
    /// <summary>
    /// Replacing the whole config through the setter is what marks the series dirty; changing
    /// fields on the current config object does not, so callers must then call Invalidate.
    /// </summary>
    private RibbonConfig3D _config = new();

    /// <summary>Floats per ribbon vertex: pos(3) + normal(3) + color(4) + uv(2).</summary>
    private const int kFloatsPerVertex = 12;

    // -------------------------------------------------------------------------
    // I3DRenderableSeries
    // -------------------------------------------------------------------------

    /// <inheritdoc/>
    public string SeriesId { get; set; } = "Ribbon3D";

    /// <inheritdoc/>
    public bool IsVisible { get; set; } = true;

    /// <summary>Ribbon-specific configuration.</summary>
    public RibbonConfig3D Config
    {
        get => _config;
        set
        {
            _config = value;
            _dirty = true;
        }
    }

    /// <summary>Whether the series geometry has changed since the last render.</summary>
    public bool IsDirty => _dirty;

    /// <summary>Number of ribbon channels currently registered.</summary>
    public int ChannelCount => _channels.Count;

    // -------------------------------------------------------------------------
    // Channel management
    // -------------------------------------------------------------------------

    /// <summary>
    /// Adds a new ribbon channel.
    /// </summary>
    /// <param name="points">Ordered polyline of 3D points (at least two points required).</param>
    /// <param name="color">
    /// Optional solid colour for this channel.  When <see langword="null"/> the palette
    /// is used to assign colours based on the channel index.
    /// </param>
    public void AddChannel(Vector3[] points, ChartColor? color = null)
    {
        // A null point array is rejected here, while arrays shorter than two points are accepted
        // and simply produce no geometry on rebuild.
        ArgumentNullException.ThrowIfNull(points);
        _channels.Add(new RibbonChannel(points, color));
        _vertexCaches.Add(null);
        _indexCaches.Add(null);
        _vertexCounts.Add(0);
        _indexCounts.Add(0);
        _dirty = true;
    }

    /// <summary>Removes all ribbon channels.</summary>
    public void ClearChannels()
    {
        _channels.Clear();
        _vertexCaches.Clear();
        _indexCaches.Clear();
        _vertexCounts.Clear();
        _indexCounts.Clear();
        _dirty = true;
    }

    // -------------------------------------------------------------------------
    // Invalidation & cache inspection
    // -------------------------------------------------------------------------

    /// <summary>Marks every cached strip as stale so all will be rebuilt on the next frame.</summary>
    public void Invalidate() => _dirty = true;

    /// <summary>Number of cached vertices for the channel at <paramref name="channelIndex"/>.</summary>
    public int GetCachedVertexCount(int channelIndex) =>
        channelIndex >= 0 && channelIndex < _vertexCounts.Count ? _vertexCounts[channelIndex] : 0;

    /// <summary>Number of cached index uints for the channel at <paramref name="channelIndex"/>.</summary>
    public int GetCachedIndexCount(int channelIndex) =>
        channelIndex >= 0 && channelIndex < _indexCounts.Count ? _indexCounts[channelIndex] : 0;

    // -------------------------------------------------------------------------
    // OnDraw3D
    // -------------------------------------------------------------------------

    /// <inheritdoc/>
    public void OnDraw3D(RenderCommandList3D commands, RenderPassData3D passData)
    {
        // With no channels the dirty flag stays set, so the first frame after channels are added
        // still rebuilds.
        if (!IsVisible || _channels.Count == 0) return;

        // Rebuild any dirty channels.
        if (_dirty)
        {
            // Every channel is rebuilt, not just the new one, because palette colours depend on
            // the total channel count and shift when a channel is added.
            RebuildAllChannels();
            _dirty = false;
        }

        // Emit a DrawMesh command per ribbon channel that has geometry.
        int channelCount = _channels.Count;
        for (int ch = 0; ch < channelCount; ch++)
        {
            // Channels with fewer than two points have zero counts and are skipped, which also
            // keeps the null-forgiving cache reads below from seeing a null array.
            if (_vertexCounts[ch] == 0 || _indexCounts[ch] == 0) continue;

            // SeriesIndex is the channel's position in the list, so it changes for later channels
            // if the list is cleared and rebuilt in a different order.
            commands.Add(new RenderCommand3D
            {
                Type = RenderCommandType3D.DrawMesh,
                VertexData = _vertexCaches[ch]!,
                VertexCount = _vertexCounts[ch],
                Indices = _indexCaches[ch]!,
                IndexCount = _indexCounts[ch],
                ModelMatrix = Matrix4x4.Identity,
                SeriesIndex = ch
            });
        }
    }

    // -------------------------------------------------------------------------
    // Ribbon strip builder
    // -------------------------------------------------------------------------

    /// <summary>
    /// Rebuilds all ribbon channel meshes.
    /// </summary>
    private void RebuildAllChannels()
    {
        int channelCount = _channels.Count;
        float opacity = Math.Clamp(_config.Opacity, 0f, 1f);
        // The offset is applied on both sides of the centre line, so the full ribbon width is
        // twice this value; for example, 0.5 gives a ribbon one unit wide.
        float halfWidth = _config.RibbonWidth; // RibbonWidth is the half-width

        for (int ch = 0; ch < channelCount; ch++)
        {
            RibbonChannel channel = _channels[ch];
            Vector3[] points = channel.Points;

            // Zero counts are written, not left over from an earlier build, so a channel never
            // draws stale geometry; its cache arrays are kept for reuse.
            if (points.Length < 2)
            {
                _vertexCounts[ch] = 0;
                _indexCounts[ch] = 0;
                continue;
            }

            int pointCount = points.Length;
            // For 5 points: 10 vertices, 120 floats, and 4 segments times 6 = 24 indices.
            int vertexCount = pointCount * 2;   // two vertices per cross-section
            int indexCount = (pointCount - 1) * 6; // two triangles per segment

            int floatLength = vertexCount * kFloatsPerVertex;

            // ---- Ensure cache arrays are large enough ----
            float[]? vCache = _vertexCaches[ch];
            // Caches only grow; a shorter polyline reuses the larger array and relies on the live
            // counts.
            if (vCache is null || vCache.Length < floatLength)
            {
                vCache = new float[floatLength];
                _vertexCaches[ch] = vCache;
            }

            uint[]? iCache = _indexCaches[ch];
            if (iCache is null || iCache.Length < indexCount)
            {
                iCache = new uint[indexCount];
                _indexCaches[ch] = iCache;
            }

            // ---- Resolve per-channel colour ----
            ChartColor color;
            if (channel.Color.HasValue)
            {
                color = channel.Color.Value;
            }
            else if (channelCount > 1)
            {
                // With several channels, palette positions spread evenly from 0 to 1, for example
                // 0, 0.5 and 1 for three channels; the 0.5 fallback is never reached because this
                // branch requires more than one channel.
                double t = channelCount > 1 ? (double)ch / (channelCount - 1) : 0.5;
                color = SurfaceMesh3DBuilder.PaletteColor3D(_config.Palette, t);
            }
            else
            {
                // A lone channel without its own colour uses DefaultColor rather than a palette
                // end.
                color = _config.DefaultColor;
            }

            float cr = color.R * (1f / 255f);
            float cg = color.G * (1f / 255f);
            float cb = color.B * (1f / 255f);
            // Opacity only scales alpha; RGB are the colour bytes mapped to 0..1.
            float ca = color.A * (1f / 255f) * opacity;

            // ---- Build vertex data ----
            int fo = 0;
            for (int i = 0; i < pointCount; i++)
            {
                // Tangent: direction along the ribbon
                Vector3 tangent;
                // End points use a one-sided difference and interior points a central difference;
                // consecutive duplicate points give a zero vector, and normalising it yields NaN
                // components.
                if (i == 0)
                    tangent = Vector3.Normalize(points[1] - points[0]);
                else if (i == pointCount - 1)
                    tangent = Vector3.Normalize(points[i] - points[i - 1]);
                else
                    tangent = Vector3.Normalize(points[i + 1] - points[i - 1]);

                // Perpendicular: cross tangent with an up vector, then re-cross to get
                // a stable ribbon surface normal.
                Vector3 perp = Vector3.Cross(tangent, s_worldUp);
                // A tangent parallel to world up gives a near-zero cross product, so the Z axis is
                // used instead to keep a usable side direction.
                if (perp.LengthSquared() < 1e-8f)
                    perp = Vector3.Cross(tangent, Vector3.UnitZ);
                perp = Vector3.Normalize(perp) * halfWidth;

                // Ribbon surface normal (half-width offset normal)
                Vector3 surfaceNormal = Vector3.Normalize(Vector3.Cross(perp, tangent));

                Vector3 pt = points[i];
                // U runs from 0 at the first point to 1 at the last, spaced by point index rather
                // than by distance along the line; V is 0 on the bottom edge and 1 on the top.
                float u = pointCount > 1 ? (float)i / (pointCount - 1) : 0f;

                // Bottom vertex (index i*2)
                Vector3 bottom = pt - perp;
                // Bottom is written before top so vertex 2i is bottom and 2i+1 is top, which the
                // index loop depends on.
                WriteVertex(vCache, ref fo,
                    bottom.X, bottom.Y, bottom.Z,
                    surfaceNormal.X, surfaceNormal.Y, surfaceNormal.Z,
                    cr, cg, cb, ca,
                    u, 0f);

                // Top vertex (index i*2+1)
                Vector3 top = pt + perp;
                WriteVertex(vCache, ref fo,
                    top.X, top.Y, top.Z,
                    surfaceNormal.X, surfaceNormal.Y, surfaceNormal.Z,
                    cr, cg, cb, ca,
                    u, 1f);
            }

            // ---- Build index data ----
            int io = 0;
            for (int i = 0; i < pointCount - 1; i++)
            {
                // Each segment joins cross-sections i and i+1, so for i = 1 the quad uses vertices
                // 2, 3, 4 and 5.
                uint b0 = (uint)(i * 2);
                uint t0 = (uint)(i * 2 + 1);
                uint b1 = (uint)(i * 2 + 2);
                uint t1 = (uint)(i * 2 + 3);

                // Two triangles per ribbon segment
                iCache[io++] = b0;
                // Both triangles share the b1 to t0 diagonal and follow the same winding order.
                iCache[io++] = t0;
                iCache[io++] = b1;
                iCache[io++] = b1;
                iCache[io++] = t0;
                iCache[io++] = t1;
            }

            // Counts are set only after the arrays are filled, so OnDraw3D reads finished
            // geometry.
            _vertexCounts[ch] = vertexCount;
            _indexCounts[ch] = indexCount;
        }
    }

    /// <summary>Writes one 12-float vertex into the cache at the given offset and advances it.</summary>
    private static void WriteVertex(float[] buf, ref int offset,
        float x, float y, float z,
        float nx, float ny, float nz,
        float r, float g, float b, float a,
        float u, float v)
    {
        // The write order must match the layout in kFloatsPerVertex: position, normal, RGBA, UV.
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

    private static readonly Vector3 s_worldUp = Vector3.UnitY;
}
