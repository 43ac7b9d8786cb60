#if SKIA_BACKEND || !UNITY_ENGINE
using System.Numerics;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;

namespace Ixsarel.Core.Series;

/// <summary>
/// 3D bar chart series. Renders any number of bars using GPU instancing:
/// one unit-cube mesh is rendered N times with per-instance position,
/// scale, and color encoded in a shared instance buffer.
/// </summary>
public sealed class BarSeries3D : I3DRenderableSeries
{
    #region Constants

    private const int kFloatsPerVertex = 12;
    private const int kBoxVertexCount  = 24; // 6 faces × 4 verts
    private const int kBoxIndexCount   = 36; // 6 faces × 2 tris × 3 indices
    private const int kFloatsPerInstance = 10; // pos(3) + scale(3) + color(4)

    #endregion

    #region Properties

    public string SeriesId { get; set; } = "Bar3D";
    public bool IsVisible  { get; set; } = true;

    private BarConfig3D _config = new();
    public  BarConfig3D  Config
    {
        get => _config;
        set { _config = value; _dirty = true; }
    }

    public bool IsDirty => _dirty;
    private bool _dirty = true;

    public int BarCount      => _barCount;
    public int CachedInstanceCount => _cachedInstanceCount;

    #endregion

    #region Data

    private double[]       _xData;
    private double[]       _yData;
    private double[]       _zData;
    private ChartColor[]   _perBarColors;
    private int            _barCount;

    /// <summary>Set all bar data. Arrays must have equal length.</summary>
    public void SetData(double[] x, double[] y, double[] z)
    {
        ValidateArrayLengths(x, y, z);
        _xData        = x;
        _yData        = y;
        _zData        = z;
        _perBarColors = null;
        _barCount     = x.Length;
        _dirty        = true;
    }

    /// <summary>Set bar data with per-bar colors.</summary>
    public void SetData(double[] x, double[] y, double[] z, ChartColor[] colors)
    {
        ValidateArrayLengths(x, y, z);
        if (colors.Length != x.Length)
            throw new System.ArgumentException("Colors array length must match X/Y/Z length.", nameof(colors));
        _xData        = x;
        _yData        = y;
        _zData        = z;
        _perBarColors = colors;
        _barCount     = x.Length;
        _dirty        = true;
    }

    /// <summary>Trigger cache rebuild on next frame (e.g. after config change).</summary>
    public void Invalidate() => _dirty = true;

    #endregion

    #region Rendering

    public void OnDraw3D(RenderCommandList3D commands, RenderPassData3D passData)
    {
        if (!IsVisible || _barCount == 0) return;

        if (!_boxBuilt)
        {
            BuildUnitBox();
            _boxBuilt = true;
        }

        if (_dirty)
        {
            RebuildInstanceData();
            _dirty = false;
        }

        if (_cachedInstanceCount == 0) return;

        commands.Add(new RenderCommand3D
        {
            Type        = RenderCommandType3D.DrawInstances,
            VertexData  = _boxVertexCache,
            VertexCount = kBoxVertexCount,
            Indices     = _boxIndexCache,
            IndexCount  = kBoxIndexCount,
            ParticleData  = _instanceCache,
            ParticleCount = _cachedInstanceCount,
            ModelMatrix = Matrix4x4.Identity
        });
    }

    #endregion

    #region Unit Box Mesh

    /// <summary>
    /// Build a unit cube centered at the origin: [-0.5, 0.5]³.
    /// The renderer scales it per-instance to produce each bar.
    /// </summary>
    private void BuildUnitBox()
    {
        _boxVertexCache = new float[kBoxVertexCount * kFloatsPerVertex];
        _boxIndexCache  = new uint[kBoxIndexCount];

        int vi = 0;
        uint ii = 0;

        // Each face: 4 vertices, 2 triangles
        // +Z face (front)
        AddFace(ref vi, ref ii,
            0, 0, 1,    -0.5f, -0.5f,  0.5f, -0.5f,  0.5f,  0.5f,  0.5f, 0.5f, 0.5f,   0.5f, -0.5f, 0.5f);
        // -Z face (back)
        AddFace(ref vi, ref ii,
            0, 0, -1,    0.5f, -0.5f, -0.5f,  0.5f,  0.5f, -0.5f, -0.5f, 0.5f, -0.5f,  -0.5f, -0.5f, -0.5f);
        // +X face (right)
        AddFace(ref vi, ref ii,
            1, 0, 0,     0.5f, -0.5f,  0.5f,  0.5f,  0.5f,  0.5f,  0.5f, 0.5f, -0.5f,   0.5f, -0.5f, -0.5f);
        // -X face (left)
        AddFace(ref vi, ref ii,
           -1, 0, 0,    -0.5f, -0.5f, -0.5f, -0.5f,  0.5f, -0.5f, -0.5f, 0.5f,  0.5f,  -0.5f, -0.5f,  0.5f);
        // +Y face (top)
        AddFace(ref vi, ref ii,
            0, 1, 0,    -0.5f,  0.5f,  0.5f, -0.5f,  0.5f, -0.5f,  0.5f, 0.5f, -0.5f,   0.5f,  0.5f, 0.5f);
        // -Y face (bottom)
        AddFace(ref vi, ref ii,
            0, -1, 0,   -0.5f, -0.5f, -0.5f, -0.5f, -0.5f,  0.5f,  0.5f, -0.5f,  0.5f,  0.5f, -0.5f, -0.5f);
    }

    private void AddFace(ref int vi, ref uint ii,
        float nx, float ny, float nz,
        float x0, float y0, float z0,
        float x1, float y1, float z1,
        float x2, float y2, float z2,
        float x3, float y3, float z3)
    {
        float[] vbuf = _boxVertexCache;
        uint[]  ibuf = _boxIndexCache;
        uint    baseVertex = (uint)(vi / kFloatsPerVertex);

        WriteBoxVertex(vbuf, ref vi, x0, y0, z0, nx, ny, nz, 0f, 0f);
        WriteBoxVertex(vbuf, ref vi, x1, y1, z1, nx, ny, nz, 0f, 1f);
        WriteBoxVertex(vbuf, ref vi, x2, y2, z2, nx, ny, nz, 1f, 1f);
        WriteBoxVertex(vbuf, ref vi, x3, y3, z3, nx, ny, nz, 1f, 0f);

        ibuf[ii++] = baseVertex;
        ibuf[ii++] = baseVertex + 1;
        ibuf[ii++] = baseVertex + 2;
        ibuf[ii++] = baseVertex;
        ibuf[ii++] = baseVertex + 2;
        ibuf[ii++] = baseVertex + 3;
    }

    private static void WriteBoxVertex(float[] buf, ref int offset,
        float x, float y, float z, float nx, float ny, float nz, float u, float v)
    {
        buf[offset++] = x;   buf[offset++] = y;  buf[offset++] = z;
        buf[offset++] = nx;  buf[offset++] = ny; buf[offset++] = nz;
        buf[offset++] = 1f;  buf[offset++] = 1f; buf[offset++] = 1f; buf[offset++] = 1f;
        buf[offset++] = u;   buf[offset++] = v;
    }

    #endregion

    #region Instance Data

    private float[] _boxVertexCache;
    private uint[]  _boxIndexCache;
    private float[] _instanceCache;
    private int     _cachedInstanceCount;
    private bool    _boxBuilt;

    private void RebuildInstanceData()
    {
        int n = _barCount;
        if (n == 0)
        {
            _cachedInstanceCount = 0;
            return;
        }

        var xData = _xData;
        var yData = _yData;
        var zData = _zData;

        if (xData == null || yData == null || zData == null)
        {
            _cachedInstanceCount = 0;
            return;
        }

        int floats = n * kFloatsPerInstance;
        if (_instanceCache == null || _instanceCache.Length < floats)
            _instanceCache = new float[floats];

        float opacity  = System.Math.Clamp(_config.Opacity, 0f, 1f);
        float barWidth = _config.BarWidth;
        float barDepth = _config.BarDepth;

        if (_perBarColors != null)
        {
            WriteInstancesWithColors(xData, yData, zData, _perBarColors, barWidth, barDepth, opacity, n);
        }
        else
        {
            WriteInstancesWithDefaultColor(xData, yData, zData, barWidth, barDepth, opacity, n);
        }

        _cachedInstanceCount = n;
    }

    private void WriteInstancesWithColors(
        double[] x, double[] y, double[] z, ChartColor[] colors,
        float barWidth, float barDepth, float opacity, int count)
    {
        float[] inst = _instanceCache;
        const float inv255 = 1f / 255f;

        for (int i = 0; i < count; i++)
        {
            int o = i * kFloatsPerInstance;
            float yf = (float)y[i];
            var col  = colors[i];
            inst[o]   = (float)x[i];
            inst[o+1] = yf * 0.5f;
            inst[o+2] = (float)z[i];
            inst[o+3] = barWidth;
            inst[o+4] = System.Math.Abs(yf);
            inst[o+5] = barDepth;
            inst[o+6] = col.R * inv255;
            inst[o+7] = col.G * inv255;
            inst[o+8] = col.B * inv255;
            inst[o+9] = col.A * inv255 * opacity;
        }
    }

    private void WriteInstancesWithDefaultColor(
        double[] x, double[] y, double[] z,
        float barWidth, float barDepth, float opacity, int count)
    {
        float[] inst = _instanceCache;
        const float inv255 = 1f / 255f;
        var defaultColor = _config.DefaultColor;
        float r = defaultColor.R * inv255;
        float g = defaultColor.G * inv255;
        float b = defaultColor.B * inv255;
        float a = defaultColor.A * inv255 * opacity;

        for (int i = 0; i < count; i++)
        {
            int o = i * kFloatsPerInstance;
            float yf = (float)y[i];
            inst[o]   = (float)x[i];
            inst[o+1] = yf * 0.5f;
            inst[o+2] = (float)z[i];
            inst[o+3] = barWidth;
            inst[o+4] = System.Math.Abs(yf);
            inst[o+5] = barDepth;
            inst[o+6] = r;
            inst[o+7] = g;
            inst[o+8] = b;
            inst[o+9] = a;
        }
    }

    #endregion

    #region Validation

    private static void ValidateArrayLengths(double[] x, double[] y, double[] z)
    {
        if (x == null) throw new System.ArgumentNullException(nameof(x));
        if (y == null) throw new System.ArgumentNullException(nameof(y));
        if (z == null) throw new System.ArgumentNullException(nameof(z));
        if (x.Length != y.Length || x.Length != z.Length)
            throw new System.ArgumentException("X, Y, Z arrays must be the same length.");
    }

    #endregion
}
#endif
