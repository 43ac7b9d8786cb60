/*
 * Builds a closed radial surface from a grid of radius samples. The first index is the angle
 * around the vertical axis; the second is either height (cylindrical) or polar angle from the top
 * pole (spherical). RebuildMesh runs on the first draw after SetData or a Config change. It writes
 * 12-float vertices coloured by radius through the palette, calls ComputeNormals to accumulate
 * face normals into them, and fills the triangle indices. If enabled, it then calls
 * BuildWireframe, which reads positions back out of the vertex buffer. OnDraw3D emits a mesh
 * command and an optional line command from these cached buffers.
 */
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using System.Numerics;

namespace Ixsarel.Core.Series;

using Math = System.Math;

/// <summary>
/// Radial surface plot (spherical or cylindrical coordinates).
/// Data array values define the radius at each (angle, height) grid point.
/// Emits a DrawMesh command + optional wireframe overlay.
/// </summary>
public sealed class PolarSurface3D : I3DRenderableSeries
{
    // ── Fields ──

    private PolarSurfaceConfig3D _config = new();
    /// <summary>
    /// Set by SetData and the Config setter, and cleared after RebuildMesh.
    /// </summary>
    private bool _dirty = true;
    /// <summary>
    /// Vertex layout: 0 to 2 position, 3 to 5 normal, 6 to 9 RGBA, 10 to 11 UV. WriteVertex,
    /// ReadPosition, AddNormal and CopyPositionAsLineVertex all assume these offsets.
    /// </summary>
    private const int kFloatsPerVertex = 12;

    /// <summary>
    /// Held by reference. The outer length is the angle count and the inner length the height
    /// count.
    /// </summary>
    private double[][]? _data;           // [angleSteps][heightSteps] radius values
    private float[]? _vertexCache;
    private uint[]? _indexCache;
    /// <summary>
    /// Line vertices in the same 12-float layout, two per segment.
    /// </summary>
    private float[]? _wireframeCache;

    /// <summary>
    /// The caches only grow, so these counts, not the array lengths, say how much of each buffer is
    /// valid.
    /// </summary>
    private int _cachedVertexCount;
    private int _cachedIndexCount;
    private int _wireframeVertexCount;

    // ── ISeries ──

    public string SeriesId { get; set; } = "PolarSurface3D";
    public bool IsVisible { get; set; } = true;

    public PolarSurfaceConfig3D Config
    {
        get => _config;
        set { _config = value; _dirty = true; }
    }

    public bool IsDirty => _dirty;
    public int Rows => _data?.Length ?? 0;
    /// <summary>
    /// Reads only the first row; SetData ensures all rows match it.
    /// </summary>
    public int Cols => _data is { Length: > 0 } ? _data[0].Length : 0;
    public int CachedVertexCount => _cachedVertexCount;
    public int CachedIndexCount => _cachedIndexCount;

    // ── Data ──

    public void SetData(double[][] data)
    {
        ArgumentNullException.ThrowIfNull(data);
        // An empty outer array is accepted and simply draws nothing.
        if (data.Length > 0)
        {
            int cols = data[0].Length;
            for (int i = 1; i < data.Length; i++)
            {
                if (data[i].Length != cols)
                    throw new ArgumentException("All rows must have equal length.", nameof(data));
            }
        }
        _data = data;
        _dirty = true;
    }

    // ── Rendering ──

    public void OnDraw3D(RenderCommandList3D commands, RenderPassData3D passData)
    {
        if (!IsVisible) return;
        // At least 2 by 2 samples are needed for one quad; this also keeps the (n - 1) divisors in
        // RebuildMesh nonzero.
        if (_data is null || _data.Length < 2 || _data[0].Length < 2) return;

        if (_dirty)
        {
            RebuildMesh();
            _dirty = false;
        }

        if (_cachedVertexCount == 0) return;

        // Surface mesh.
        commands.Add(new RenderCommand3D
        {
            Type = RenderCommandType3D.DrawMesh,
            VertexData = _vertexCache,
            VertexCount = _cachedVertexCount,
            Indices = _indexCache,
            IndexCount = _cachedIndexCount,
            ModelMatrix = Matrix4x4.Identity,
        });

        // Wireframe overlay.
        if (_config.ShowWireframe && _wireframeVertexCount > 0)
        {
            commands.Add(new RenderCommand3D
            {
                Type = RenderCommandType3D.DrawLines3D,
                VertexData = _wireframeCache,
                VertexCount = _wireframeVertexCount,
                ModelMatrix = Matrix4x4.Identity,
            });
        }
    }

    // ── Mesh builder ──

    private void RebuildMesh()
    {
        int angleSteps = _data!.Length;
        int heightSteps = _data[0].Length;

        int totalVerts = angleSteps * heightSteps;
        // Example: 3 angles by 4 heights give 12 vertices and 2 × 3 quads × 6 = 36 indices.
        int totalIndices = (angleSteps - 1) * (heightSteps - 1) * 6;

        int vertStride = totalVerts * kFloatsPerVertex;
        if (_vertexCache is null || _vertexCache.Length < vertStride)
            _vertexCache = new float[vertStride];
        if (_indexCache is null || _indexCache.Length < totalIndices)
            _indexCache = new uint[totalIndices];

        float opacity = Math.Clamp(_config.Opacity, 0.0f, 1.0f);
        float heightScale = _config.HeightScale;

        // Find radius range for palette mapping.
        double rMin = double.MaxValue, rMax = double.MinValue;
        for (int a = 0; a < angleSteps; a++)
            for (int h = 0; h < heightSteps; h++)
            {
                double v = _data[a][h];
                if (v < rMin) rMin = v;
                if (v > rMax) rMax = v;
            }
        double rSpan = rMax - rMin;
        // If all radii are equal, the span would be zero. With a span of 1, every t is 0 or
        // negligibly above, so the whole surface takes the palette colour at t = 0.
        if (rSpan < 1e-12) rSpan = 1.0;

        // Generate vertices.
        int vi = 0;
        bool cylindrical = _config.Mode == PolarMode3D.Cylindrical;

        for (int ai = 0; ai < angleSteps; ai++)
        {
            // Dividing by angleSteps - 1 puts the last row at 2π, the same direction as the first,
            // so the seam closes with duplicated vertices; 5 angles give 0, π/2, π, 3π/2 and 2π.
            double theta = 2.0 * Math.PI * ai / (angleSteps - 1);
            float cosT = (float)Math.Cos(theta);
            float sinT = (float)Math.Sin(theta);

            for (int hi = 0; hi < heightSteps; hi++)
            {
                double radius = _data[ai][hi];
                float x, y, z;

                if (cylindrical)
                {
                    // Height runs linearly from 0 to HeightScale. The heightSteps > 1 test always
                    // passes here, because OnDraw3D requires two columns.
                    float h = heightSteps > 1 ? heightScale * hi / (heightSteps - 1) : 0f;
                    x = (float)radius * cosT;
                    y = h;
                    z = (float)radius * sinT;
                }
                else // Spherical
                {
                    // Phi runs from 0 at the top pole (y = +r) to π at the bottom pole. In this
                    // mode HeightScale multiplies the radius instead of setting a height.
                    double phi = Math.PI * hi / (heightSteps - 1);
                    float sinP = (float)Math.Sin(phi);
                    float cosP = (float)Math.Cos(phi);
                    float r = (float)radius * heightScale;
                    x = r * sinP * cosT;
                    y = r * cosP;
                    z = r * sinP * sinT;
                }

                // Color from palette using radius.
                double t = (radius - rMin) / rSpan;
                var col = SurfaceMesh3DBuilder.PaletteColor3D(_config.Palette, t);

                // Normals placeholder – will be computed after all vertices generated.
                float nx = 0f, ny = 0f, nz = 0f;

                // UV spans 0..1 across the grid; for example, angle index 1 of 3 angles gives u =
                // 0.5.
                WriteVertex(_vertexCache, ref vi,
                    x, y, z, nx, ny, nz,
                    col.R * (1f / 255f), col.G * (1f / 255f), col.B * (1f / 255f),
                    col.A * (1f / 255f) * opacity,
                    (float)ai / (angleSteps - 1), (float)hi / (heightSteps - 1));
            }
        }

        // Compute normals from triangle faces.
        ComputeNormals(angleSteps, heightSteps, _vertexCache, totalVerts, cylindrical);

        // Generate indices (triangle grid).
        int ii = 0;
        for (int ai = 0; ai < angleSteps - 1; ai++)
        {
            for (int hi = 0; hi < heightSteps - 1; hi++)
            {
                uint i00 = (uint)(ai * heightSteps + hi);
                uint i10 = (uint)((ai + 1) * heightSteps + hi);
                uint i01 = (uint)(ai * heightSteps + hi + 1);
                uint i11 = (uint)((ai + 1) * heightSteps + hi + 1);
                // Each quad is split into triangles (i00, i10, i01) and (i01, i10, i11). Swapping
                // i10 and i01 in cylindrical mode reverses the winding and matches the same swap
                // in ComputeNormals, so index order and normals agree.
                if (cylindrical) (i10, i01) = (i01, i10);

                _indexCache[ii++] = i00;
                _indexCache[ii++] = i10;
                _indexCache[ii++] = i01;
                _indexCache[ii++] = i01;
                _indexCache[ii++] = i10;
                _indexCache[ii++] = i11;
            }
        }

        // The wireframe step below has to come after the vertices are written, because it copies
        // positions out of _vertexCache.
        _cachedVertexCount = totalVerts;
        _cachedIndexCount = totalIndices;

        // Wireframe.
        if (_config.ShowWireframe)
            BuildWireframe(angleSteps, heightSteps);
        else
            _wireframeVertexCount = 0;
    }

    /// <summary>
    /// Compute per-vertex normals by summing adjacent triangle normals.
    /// </summary>
    private static void ComputeNormals(int rows, int cols, float[] verts, int totalVerts, bool cylindrical)
    {
        // Zero out normals.
        for (int v = 0; v < totalVerts; v++)
        {
            // AddNormal only adds, so these slots must start at zero on each rebuild of the reused
            // buffer.
            int off = v * kFloatsPerVertex;
            verts[off + 3] = 0f;
            verts[off + 4] = 0f;
            verts[off + 5] = 0f;
        }

        // For each quad, compute two triangle normals and add to the 4 vertices.
        for (int r = 0; r < rows - 1; r++)
        {
            for (int c = 0; c < cols - 1; c++)
            {
                int a = r * cols + c;       // top-left
                int b = (r + 1) * cols + c; // bottom-left
                int d = r * cols + c + 1;   // top-right
                // Cylindrical height runs up where phi runs down: swap to keep faces outward.
                if (cylindrical) (b, d) = (d, b);

                // The cross products are left unnormalised, so larger triangles weigh more in each
                // vertex's summed normal.
                Vector3 pa = ReadPosition(verts, a);
                Vector3 pb = ReadPosition(verts, b);
                Vector3 pd = ReadPosition(verts, d);

                // Triangle 1: a, b, d
                Vector3 n1 = Vector3.Cross(pb - pa, pd - pa);
                AddNormal(verts, a, n1);
                AddNormal(verts, b, n1);
                AddNormal(verts, d, n1);

                // Triangle 2: d, b, e
                int e = (r + 1) * cols + c + 1;
                Vector3 pe = ReadPosition(verts, e);
                // Triangle d, b, e matches the index order (i01, i10, i11) and uses the same
                // winding as triangle 1, so both faces of a quad point the same way.
                Vector3 n2 = Vector3.Cross(pb - pd, pe - pd);
                AddNormal(verts, d, n2);
                AddNormal(verts, b, n2);
                AddNormal(verts, e, n2);
            }
        }

        // Normalize all normals.
        for (int v = 0; v < totalVerts; v++)
        {
            int off = v * kFloatsPerVertex + 3;
            var n = new Vector3(verts[off], verts[off + 1], verts[off + 2]);
            float len = n.Length();
            // A vertex whose summed normal is near zero gets +Y rather than the NaN that dividing
            // by its length would produce.
            if (len > 1e-8f)
            {
                n /= len;
                verts[off] = n.X;
                verts[off + 1] = n.Y;
                verts[off + 2] = n.Z;
            }
            else
            {
                verts[off] = 0f;
                verts[off + 1] = 1f;
                verts[off + 2] = 0f;
            }
        }
    }

    private static Vector3 ReadPosition(float[] verts, int vertIndex)
    {
        // Position occupies the first three floats of each vertex record.
        int off = vertIndex * kFloatsPerVertex;
        return new Vector3(verts[off], verts[off + 1], verts[off + 2]);
    }

    private static void AddNormal(float[] verts, int vertIndex, Vector3 n)
    {
        // Offset 3 skips the position to reach the normal slots. Adding rather than setting lets
        // every neighbouring triangle contribute.
        int off = vertIndex * kFloatsPerVertex + 3;
        verts[off] += n.X;
        verts[off + 1] += n.Y;
        verts[off + 2] += n.Z;
    }

    /// <summary>
    /// Build wireframe line data from grid edges.
    /// </summary>
    private void BuildWireframe(int rows, int cols)
    {
        // Horizontal lines: rows × (cols - 1) + vertical lines: (rows - 1) × cols
        int horizontalLines = rows * (cols - 1);
        // Example: 3 rows by 4 columns give 9 + 8 = 17 segments and 34 line vertices.
        int verticalLines = (rows - 1) * cols;
        int totalLineVertices = (horizontalLines + verticalLines) * 2; // 2 vertices per line
        int stride = totalLineVertices * kFloatsPerVertex;

        if (_wireframeCache is null || _wireframeCache.Length < stride)
            _wireframeCache = new float[stride];

        int w = 0;

        // Color for wireframe: opaque light gray.
        float wr = 200f / 255f, wg = 200f / 255f, wb = 200f / 255f, wa = 255f / 255f;

        // Horizontal lines (along angle direction at fixed height).
        for (int r = 0; r < rows; r++)
        {
            // This pass joins consecutive height samples within each angle row.
            for (int c = 0; c < cols - 1; c++)
            {
                CopyPositionAsLineVertex(_vertexCache!, r * cols + c, _wireframeCache, ref w, wr, wg, wb, wa);
                CopyPositionAsLineVertex(_vertexCache!, r * cols + c + 1, _wireframeCache, ref w, wr, wg, wb, wa);
            }
        }

        // Vertical lines (along height direction at fixed angle).
        for (int r = 0; r < rows - 1; r++)
        {
            // This pass joins the same height sample across consecutive angle rows.
            for (int c = 0; c < cols; c++)
            {
                CopyPositionAsLineVertex(_vertexCache!, r * cols + c, _wireframeCache, ref w, wr, wg, wb, wa);
                CopyPositionAsLineVertex(_vertexCache!, (r + 1) * cols + c, _wireframeCache, ref w, wr, wg, wb, wa);
            }
        }

        _wireframeVertexCount = totalLineVertices;
    }

    private static void CopyPositionAsLineVertex(float[] src, int srcVertIndex,
        float[] dst, ref int dstOffset,
        float r, float g, float b, float a)
    {
        // Only position is copied; normal and UV are zeroed, colour is the given constant, and
        // dstOffset advances by one full 12-float record.
        int off = srcVertIndex * kFloatsPerVertex;
        dst[dstOffset++] = src[off];     // x
        dst[dstOffset++] = src[off + 1]; // y
        dst[dstOffset++] = src[off + 2]; // z
        dst[dstOffset++] = 0f;           // nx
        dst[dstOffset++] = 0f;           // ny
        dst[dstOffset++] = 0f;           // nz
        dst[dstOffset++] = r;
        dst[dstOffset++] = g;
        dst[dstOffset++] = b;
        dst[dstOffset++] = a;
        dst[dstOffset++] = 0f;           // u
        dst[dstOffset++] = 0f;           // v
    }

    private static void WriteVertex(float[] buf, ref int offset, float x, float y, float z,
        float nx, float ny, float nz, float r, float g, float b, float a,
        float u, float v)
    {
        // The write order here defines the layout that the other offset helpers read back.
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
