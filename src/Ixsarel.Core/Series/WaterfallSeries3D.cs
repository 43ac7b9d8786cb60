using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using System.Numerics;

namespace Ixsarel.Core.Series;

using Math = System.Math;

/// <summary>
/// A 3D waterfall (sonogram history) render series. Stores a rolling 2‑D window of
/// frequency-magnitude rows and converts them into a mesh of colored quads.
///
/// Rows are stored in Z (newest at Z=0). The X axis is frequency, Y axis is magnitude.
/// The mesh is rebuilt lazily when new rows are pushed (dirty-flag on vertex cache).
/// </summary>
public sealed class WaterfallSeries3D : I3DRenderableSeries
{
    public string SeriesId { get; set; } = "Waterfall3D";
    public bool IsVisible { get; set; } = true;

    private WaterfallConfig3D _config = new();
    public WaterfallConfig3D Config
    {
        get => _config;
        // Changing MaxRows here does not reorder or trim _rows; RowCount caps what gets drawn.
        set { _config = value; _dirty = true; }
    }

    /// <summary>Ring buffer of magnitude rows (each row is a frequency-bin array).</summary>
    private readonly List<double[]> _rows = new();

    /// <summary>Index of the slot after the newest row (head of the ring buffer).</summary>
    private int _head;

    /// <summary>Dirty flag — set when rows change.</summary>
    private bool _dirty = true;

    /// <summary>Cached vertex stream, rebuilt on change.
    /// Floats per vertex: pos(3) + normal(3) + color(4) + texcoord(2) = 12</summary>
    private float[]? _vertexCache;

    /// <summary>Cached index buffer.</summary>
    private uint[]? _indexCache;

    /// <summary>Vertex count in the current vertex cache.</summary>
    private int _cachedVertexCount;

    /// <summary>Index count in the current index cache.</summary>
    private int _cachedIndexCount;

    /// <summary>Row count that produced the current cache.</summary>
    private int _cachedRowCount;

    private const int kFloatsPerVertex = 12;

    /// <summary>Pushes a new magnitude frame. Uses ring buffer to avoid GC pressure on large histories.</summary>
    /// <param name="magnitudes">Magnitude values (dB or linear) — length must match bin count.</param>
    public void PushFrame(double[] magnitudes)
    {
        ArgumentNullException.ThrowIfNull(magnitudes);
        // MaxRows must be positive; zero throws below while no row is stored.
        var max = _config.MaxRows;

        if (_rows.Count < max)
        {
            // Until the list first fills, _head equals the count, so this appends; after MaxRows
            // grows, inserting at the head keeps the ring order.
            _rows.Insert(_head, (double[])magnitudes.Clone());
        }
        else
        {
            // Overwrite the oldest slot (ring buffer wrap-around).
            _rows[_head] = (double[])magnitudes.Clone();
        }
        // If MaxRows shrinks below _rows.Count, _head still wraps at the stored count, as the row
        // lookup in RebuildMesh does.
        _head = (_head + 1) % Math.Max(max, _rows.Count);
        _dirty = true;
    }

    /// <summary>Clears all stored rows and forces a mesh rebuild.</summary>
    public void Clear()
    {
        _rows.Clear();
        _head = 0;
        _dirty = true;
    }

    /// <summary>Gets the count of populated rows (capped by MaxRows).</summary>
    public int RowCount => Math.Min(_rows.Count, _config.MaxRows);

    /// <summary>Whether the series needs a mesh rebuild.</summary>
    public bool IsDirty => _dirty;

    /// <summary>Gets the cached vertex count (for testing).</summary>
    public int CachedVertexCount => _cachedVertexCount;

    /// <summary>Gets the cached index count (for testing).</summary>
    public int CachedIndexCount => _cachedIndexCount;

    public void OnDraw3D(RenderCommandList3D commands, RenderPassData3D passData)
    {
        if (!IsVisible)
        {
            return;
        }

        // This can be less than _rows.Count after MaxRows is reduced, in which case only the
        // newest rows are meshed.
        var count = RowCount;
        if (count == 0)
        {
            return;
        }

        if (_dirty)
        {
            RebuildMesh(count);
            _dirty = false;
        }

        // Covers a first row with fewer than two bins: RebuildMesh emits nothing and the draw is
        // skipped.
        if (_cachedVertexCount == 0)
        {
            return;
        }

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

    private void RebuildMesh(int rowCount)
    {
        // Reached only through OnDraw3D, which already returns when there are no rows; this is
        // kept as a guard.
        if (rowCount == 0 || _rows.Count == 0)
        {
            _cachedVertexCount = 0;
            _cachedIndexCount = 0;
            _cachedRowCount = 0;
            return;
        }

        var firstRow = _rows[0];
        // Every row's mesh layout is sized from the first stored row's length, and shorter rows
        // write fewer vertices.
        var binCount = firstRow.Length;
        if (binCount < 2)
        {
            _cachedVertexCount = 0;
            _cachedIndexCount = 0;
            // _cachedRowCount is left as it was here, unlike in the empty case above.
            return;
        }

        // Each frame → binCount * 2 vertices (top + bottom per bin, interleaved).
        // Each quad between neighbouring bins: 2 triangles = 6 indices.
        // Frames produce: rowCount * (binCount - 1) * 6 indices.
        var vertsPerFrame = binCount * 2;
        // For 5 bins, each frame has 10 vertices and 24 indices.
        var indicesPerFrame = (binCount - 1) * 6;

        var totalVerts = rowCount * vertsPerFrame;
        var totalIndices = rowCount * indicesPerFrame;

        var vertEstimate = totalVerts * kFloatsPerVertex;
        // The caches only grow, so they can be longer than the counts passed in the draw command.
        if (_vertexCache is null || _vertexCache.Length < vertEstimate)
        {
            _vertexCache = new float[vertEstimate];
        }

        if (_indexCache is null || _indexCache.Length < totalIndices)
        {
            _indexCache = new uint[totalIndices];
        }

        var spacing = _config.FrameSpacing;
        var heightScale = _config.HeightScale;
        var minDb = _config.MinDb;
        var dbRange = _config.MaxDb - minDb;
        // An inverted or empty dB range falls back to a span of 1 to avoid dividing by zero.
        if (dbRange <= 0.0)
        {
            dbRange = 1.0;
        }

        float opacity = Math.Clamp(_config.Opacity, 0f, 1f);
        var vertOffset = 0;
        var idxOffset = 0;
        for (var f = 0; f < rowCount; f++)
        {
            // Row index in ring buffer: newest is at _head - 1.
            var rowIdx = (_head - 1 - f + _rows.Count * 2) % _rows.Count;
            if (rowIdx < 0 || rowIdx >= _rows.Count)
            {
                continue;
            }

            var row = _rows[rowIdx];
            var front = f * spacing; // Z increases for older frames
            // binCount is at least 2 here, so X always spans from 0 to 1 across the bins.
            var xStep = binCount > 1 ? 1f / (binCount - 1) : 1f;
            // Each frame starts where the previous one stopped writing, so indices stay valid even
            // if the previous row wrote fewer vertices.
            var vBase = (uint)(vertOffset / kFloatsPerVertex);

            // Bin 0..binCount-1: normalize dB to [0,1], clamp, apply heightScale.
            int binsToUse = Math.Min(row.Length, binCount);
            for (int j = 0; j < binsToUse; j++)
            {
                var x = j * xStep;
                double rawDb = row[j];
                double t = (rawDb - minDb) / dbRange;
                // Height is clamped, but the palette receives the unclamped t, so values outside
                // the dB range reach PaletteColor3D as is.
                var height = (float)Math.Clamp(t, 0.0, 1.0) * heightScale;

                var color = SurfaceMesh3DBuilder.PaletteColor3D(_config.Palette, t);
                float cr = color.R * (1f / 255f);
                float cg = color.G * (1f / 255f);
                float cb = color.B * (1f / 255f);
                float ca = color.A * (1f / 255f) * opacity;

                // Top vertex
                WriteVertex(_vertexCache, ref vertOffset,
                    x, height, front,
                    0f, 1f, 0f, cr, cg, cb, ca,
                    x, 0f);

                // Bottom vertex (Y=0 always)
                WriteVertex(_vertexCache, ref vertOffset,
                    x, 0f, front,
                    0f, 1f, 0f, cr, cg, cb, ca,
                    x, 1f);
            }

            // Triangles: for bin j, quad with verts [j*2, j*2+1, j*2+2, j*2+3]
            for (int j = 0; j < binsToUse - 1; j++)
            {
                var i0 = vBase + (uint)(j * 2);
                var i1 = vBase + (uint)(j * 2 + 1);
                var i2 = vBase + (uint)(j * 2 + 2);
                var i3 = vBase + (uint)(j * 2 + 3);

                _indexCache![idxOffset++] = i0;
                _indexCache![idxOffset++] = i1;
                _indexCache![idxOffset++] = i2;
                // Triangles (i0,i1,i2) and (i2,i1,i3) join top and bottom vertices across
                // neighbouring bins j and j+1.
                _indexCache![idxOffset++] = i2;
                _indexCache![idxOffset++] = i1;
                _indexCache![idxOffset++] = i3;
            }
        }

        // Counts the vertices actually written, which is lower than totalVerts when some rows are
        // shorter than the first.
        _cachedVertexCount = vertOffset / kFloatsPerVertex;
        _cachedIndexCount = idxOffset;
        _cachedRowCount = rowCount;
    }

    private static void WriteVertex(
        float[] buf, ref int offset,
        float x, float y, float z,
        float nx, float ny, float nz,
        float cr, float cg, float cb, float ca,
        float u, float v)
    {
        buf[offset++] = x;
        buf[offset++] = y;
        buf[offset++] = z;
        buf[offset++] = nx;
        buf[offset++] = ny;
        buf[offset++] = nz;
        buf[offset++] = cr;
        buf[offset++] = cg;
        buf[offset++] = cb;
        buf[offset++] = ca;
        buf[offset++] = u;
        buf[offset++] = v;
    }

    /// <summary>Forces the next OnDraw3D call to rebuild the mesh.</summary>
    public void Invalidate() => _dirty = true;
}
