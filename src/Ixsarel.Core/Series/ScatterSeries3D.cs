using System.Numerics;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;

namespace Ixsarel.Core.Series;

using Math = System.Math;

/// <summary>
/// A 3D series that renders N sphere/cube meshes instanced over (x, y, z) data points.
/// Optionally maps a W data channel to the colour palette.
/// </summary>
public sealed class ScatterSeries3D : I3DRenderableSeries
{
    /// <summary>
    /// The arrays are stored by reference, not copied, so a caller that changes them afterwards
    /// must call Invalidate for the change to appear.
    /// </summary>
    private double[]? _xData;
    private double[]? _yData;
    private double[]? _zData;
    private double[]? _wData;
    private ChartColor[]? _perPointColors;
    /// <summary>
    /// Zero points is valid and makes OnDraw3D return before rebuilding.
    /// </summary>
    private int _pointCount;

    private bool _dirty = true;
    private ScatterConfig3D _config = new() { Palette = HeatmapPalette3D.Rainbow };

    // -------------------------------------------------------------------------
    // I3DRenderableSeries
    // -------------------------------------------------------------------------

    /// <inheritdoc/>
    public string SeriesId { get; set; } = "Scatter3D";

    /// <inheritdoc/>
    public bool IsVisible { get; set; } = true;

    /// <summary>Scatter-specific configuration.</summary>
    public ScatterConfig3D Config
    {
        get => _config;
        set { _config = value; _dirty = true; }
    }

    /// <summary>Whether the series data has changed since the last render.</summary>
    public bool IsDirty => _dirty;

    /// <summary>Number of data points in the series.</summary>
    public int PointCount => _pointCount;

    /// <summary>
    /// Number of instances currently stored in the instance cache (only meaningful after OnDraw3D).
    /// Each instance: posX, posY, posZ, dirX, dirY, dirZ, r, g, b, a, (size YZ), (size XZ) = 12 floats.
    /// </summary>
    public int CachedParticleCount => _cachedParticleCount;
    /// <summary>
    /// This is only updated on rebuild, so after SetData it keeps the previous value until the next
    /// draw.
    /// </summary>
    private int _cachedParticleCount;

    /// <summary>The per-instance flat buffer built by the last OnDraw3D call.</summary>
    private float[]? _particleCache;

    // -------------------------------------------------------------------------
    // Data setter methods
    // -------------------------------------------------------------------------

    /// <summary>
    /// Supplies data without colour mapping. Every point receives <see cref="ScatterConfig3D.DefaultColor"/>.
    /// </summary>
    /// <param name="x">X position array.</param>
    /// <param name="y">Y position array.</param>
    /// <param name="z">Z position array.</param>
    public void SetData(double[] x, double[] y, double[] z)
    {
        // Each overload replaces the whole colouring mode: the W and per-point colour fields not
        // supplied are cleared, so only one mode is active at a time.
        ValidateArrayLengths(x, y, z);
        _xData = x;
        _yData = y;
        _zData = z;
        _wData = null;
        _perPointColors = null;
        _pointCount = x.Length;
        _dirty = true;
    }

    /// <summary>
    /// Supplies data with a W channel that is mapped to the palette using
    /// <see cref="ScatterConfig3D.MinW"/> and <see cref="ScatterConfig3D.MaxW"/>.
    /// </summary>
    /// <param name="x">X position array.</param>
    /// <param name="y">Y position array.</param>
    /// <param name="z">Z position array.</param>
    /// <param name="w">Intensity/magnitude values mapped to the colour palette.</param>
    public void SetData(double[] x, double[] y, double[] z, double[] w)
    {
        ValidateArrayLengths(x, y, z);
        // The w array is dereferenced without a null check, so a null w throws
        // NullReferenceException instead of ArgumentNullException.
        if (w.Length != x.Length)
            throw new ArgumentException("W array length must match X/Y/Z length.", nameof(w));

        _xData = x;
        _yData = y;
        _zData = z;
        _wData = w;
        _perPointColors = null;
        _pointCount = x.Length;
        _dirty = true;
    }

    /// <summary>
    /// Supplies data with explicit per-point colours. Palette and W mapping are bypassed.
    /// </summary>
    /// <param name="x">X position array.</param>
    /// <param name="y">Y position array.</param>
    /// <param name="z">Z position array.</param>
    /// <param name="colors">Per-point colours — must have the same length as the position arrays.</param>
    public void SetData(double[] x, double[] y, double[] z, ChartColor[] colors)
    {
        ValidateArrayLengths(x, y, z);
        if (colors.Length != x.Length)
            throw new ArgumentException("Colors array length must match X/Y/Z length.", nameof(colors));

        _xData = x;
        _yData = y;
        _zData = z;
        _wData = null;
        _perPointColors = colors;
        _pointCount = x.Length;
        _dirty = true;
    }

    // -------------------------------------------------------------------------
    // Invalidation helpers
    // -------------------------------------------------------------------------

    /// <summary>Mark the series as needing a cache rebuild on the next render.</summary>
    public void Invalidate() => _dirty = true;

    // -------------------------------------------------------------------------
    // OnDraw3D
    // -------------------------------------------------------------------------

    /// <inheritdoc/>
    public void OnDraw3D(RenderCommandList3D commands, RenderPassData3D passData)
    {
        if (!IsVisible || _pointCount == 0) return;

        if (_dirty)
        {
            RebuildParticleBuffer();
            _dirty = false;
        }

        // Guards against a rebuild that found no position data, which leaves the buffer unusable.
        if (_cachedParticleCount == 0) return;

        commands.Add(new RenderCommand3D
        {
            Type = RenderCommandType3D.DrawParticles,
            ParticleData = _particleCache!,   // non-null when _cachedParticleCount > 0
            ParticleCount = _cachedParticleCount,
            ModelMatrix = Matrix4x4.Identity
        });
    }

    // -------------------------------------------------------------------------
    // Private helpers
    // -------------------------------------------------------------------------

    /// <summary>
    /// Rebuilds the per-instance flat float buffer from cached data.
    /// Each instance occupies <see cref="kFloatsPerParticle"/> floats:
    /// <c>[posX, posY, posZ, dirX, dirY, dirZ, r, g, b, a, sizeYZ, sizeXZ]</c>
    /// </summary>
    private void RebuildParticleBuffer()
    {
        int count = _pointCount;
        if (count == 0)
        {
            _cachedParticleCount = 0;
            return;
        }

        int floatLength = count * kFloatsPerParticle;
        // The buffer only grows; a smaller point count reuses it and ParticleCount bounds what is
        // read.
        if (_particleCache is null || _particleCache.Length < floatLength)
            _particleCache = new float[floatLength];

        double[]? xd = _xData;
        double[]? yd = _yData;
        double[]? zd = _zData;
        if (xd is null || yd is null || zd is null)
        {
            _cachedParticleCount = 0;
            return;
        }

        float opacity = Math.Clamp(_config.Opacity, 0f, 1f);

        // Write per-instance data: [posX, posY, posZ, dirX, dirY, dirZ, r, g, b, a, sizeYZ, sizeXZ]

        if (_perPointColors is not null)
        {
            WriteWithPerPointColors(xd, yd, zd, _perPointColors, opacity, count);
        }
        else if (_wData is not null)
        {
            WriteWithPaletteMapping(xd, yd, zd, _wData, opacity, count);
        }
        else
        {
            WriteWithDefaultColor(xd, yd, zd, opacity, count);
        }

        _cachedParticleCount = count;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private void WriteWithPerPointColors(double[] x, double[] y, double[] z,
        ChartColor[] colors, float opacity, int count)
    {
        var buf = _particleCache!;
        for (int i = 0; i < count; i++)
        {
            int off = i * kFloatsPerParticle;
            var c = colors[i];
            buf[off] = (float)x[i]; buf[off + 1] = (float)y[i]; buf[off + 2] = (float)z[i];
            // Every instance gets the fixed +Y direction and zero sizes; these slots are never
            // filled from data.
            buf[off + 3] = 0f; buf[off + 4] = 1f; buf[off + 5] = 0f; // +Y up
            buf[off + 6] = c.R * (1f / 255f); buf[off + 7] = c.G * (1f / 255f);
            buf[off + 8] = c.B * (1f / 255f); buf[off + 9] = (c.A * (1f / 255f)) * opacity;
            buf[off + 10] = 0f; buf[off + 11] = 0f; // size defaults to 0
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private void WriteWithPaletteMapping(double[] x, double[] y, double[] z,
        double[] w, float opacity, int count)
    {
        var buf = _particleCache!;
        double wRange = _config.MaxW - _config.MinW;
        // A zero or inverted W range falls back to 1, so t becomes w minus MinW with no division
        // by zero.
        if (wRange <= 0.0) wRange = 1.0;

        for (int i = 0; i < count; i++)
        {
            int off = i * kFloatsPerParticle;
            // t is not clamped here; for example, MinW 0, MaxW 10 and w 15 gives t = 1.5, so range
            // handling is left to PaletteColor3D.
            double t = (w[i] - _config.MinW) / wRange;
            var c = SurfaceMesh3DBuilder.PaletteColor3D(_config.Palette, t);
            buf[off] = (float)x[i]; buf[off + 1] = (float)y[i]; buf[off + 2] = (float)z[i];
            buf[off + 3] = 0f; buf[off + 4] = 1f; buf[off + 5] = 0f; // +Y up
            buf[off + 6] = c.R * (1f / 255f); buf[off + 7] = c.G * (1f / 255f);
            buf[off + 8] = c.B * (1f / 255f); buf[off + 9] = (c.A * (1f / 255f)) * opacity;
            buf[off + 10] = 0f; buf[off + 11] = 0f;
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private void WriteWithDefaultColor(double[] x, double[] y, double[] z,
        float opacity, int count)
    {
        var buf = _particleCache!;
        var dc = _config.DefaultColor;
        // The default colour is converted once, outside the loop, because it is the same for every
        // point.
        float cr = dc.R * (1f / 255f), cg = dc.G * (1f / 255f);
        float cb = dc.B * (1f / 255f), ca = (dc.A * (1f / 255f)) * opacity;

        for (int i = 0; i < count; i++)
        {
            int off = i * kFloatsPerParticle;
            buf[off] = (float)x[i]; buf[off + 1] = (float)y[i]; buf[off + 2] = (float)z[i];
            buf[off + 3] = 0f; buf[off + 4] = 1f; buf[off + 5] = 0f; // +Y up
            buf[off + 6] = cr; buf[off + 7] = cg; buf[off + 8] = cb; buf[off + 9] = ca;
            buf[off + 10] = 0f; buf[off + 11] = 0f;
        }
    }

    /// <summary>Floats per instance: posX/Y/Z (3) + dirX/Y/Z (3) + r/g/b/a (4) + sizeYZ/XZ (2) = 12.</summary>
    private const int kFloatsPerParticle = 12;

    private static void ValidateArrayLengths(double[] x, double[] y, double[] z)
    {
        ArgumentNullException.ThrowIfNull(x);
        ArgumentNullException.ThrowIfNull(y);
        ArgumentNullException.ThrowIfNull(z);
        // Only X, Y and Z are checked here; each overload checks its extra array against x
        // separately.
        if (x.Length != y.Length || x.Length != z.Length)
            throw new ArgumentException("X, Y, Z arrays must be the same length.");
    }
}
