/*
 * Turns point arrays into a flat particle buffer with one 8-float record per bubble, and submits
 * it as a single draw-particles command per frame. SetData stores the arrays and marks the series
 * dirty. OnDraw3D advances an animation clock from the frame's elapsed time and calls
 * RebuildParticles only when dirty, which is every frame while the pulse is enabled. A bubble's
 * colour comes from its per-bubble colour if given, else from W mapped through the palette, else
 * from the default colour. Its radius is scaled by a sine pulse.
 */
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using System.Numerics;

namespace Ixsarel.Core.Series;

using Math = System.Math;

/// <summary>
/// 4-dimensional bubble series with animated pulse effect.
/// X, Y, Z position + W sized/colored dimension.
/// Emits <see cref="RenderCommandType3D.DrawParticles"/> commands.
/// </summary>
public sealed class BubbleSeries3D : I3DRenderableSeries
{
    // ── Fields ──

    private BubbleConfig3D _config = new();
    /// <summary>
    /// Set by SetData and the Config setter, and also by ResetTime and every draw while the pulse
    /// is on; it is cleared only after RebuildParticles has run.
    /// </summary>
    private bool _dirty = true;
    /// <summary>
    /// Record layout: offsets 0 to 2 hold position, 3 to 6 colour with alpha, and 7 the radius.
    /// </summary>
    private const int kFloatsPerBubble = 8; // PosXYZ + ColorRGBA + RadiusPx

    /// <summary>
    /// These stay null until the first SetData call; OnDraw3D checks _xData for that case.
    /// </summary>
    private double[] _xData = null!;
    private double[] _yData = null!;
    private double[] _zData = null!;     // "height" à la 3D Map bubble, or arbitrary
    private double[]? _wData;            // 4th dimension
    private float[]? _radii;             // per-bubble radius override
    private ChartColor[]? _colors;        // per-bubble color override
    private int _pointCount;

    /// <summary>
    /// The buffer grows but never shrinks, so it may hold more than _cachedParticleCount records;
    /// the command passes that count so consumers read only the valid part.
    /// </summary>
    private float[]? _particleCache;
    private int _cachedParticleCount;
    /// <summary>
    /// Accumulated seconds that set the pulse phase; only ResetTime sets it back to zero.
    /// </summary>
    private double _elapsedSeconds;

    // ── ISeries ──

    public string SeriesId { get; set; } = "Bubble3D";
    public bool IsVisible { get; set; } = true;

    public BubbleConfig3D Config
    {
        get => _config;
        set { _config = value; _dirty = true; }
    }

    public bool IsDirty => _dirty;
    public int PointCount => _pointCount;
    public int CachedParticleCount => _cachedParticleCount;
    public double ElapsedSeconds => _elapsedSeconds;

    // ── Data ──

    public void SetData(double[] x, double[] y, double[] z)
    {
        ValidateArrays(x, y, z);
        // The arrays are kept by reference, not copied. W, colours and radii from an earlier call
        // are cleared, so this overload draws every bubble with the default colour and default
        // radius.
        _xData = x;
        _yData = y;
        _zData = z;
        _wData = null;
        _colors = null;
        _radii = null;
        _pointCount = x.Length;
        _dirty = true;
    }

    public void SetData(double[] x, double[] y, double[] z, double[] w, float[] radii)
    {
        ValidateArrays(x, y, z);
        if (w.Length != x.Length) throw new ArgumentException("w must match x length.", nameof(w));
        if (radii.Length != x.Length) throw new ArgumentException("radii must match x length.", nameof(radii));
        // Pairing W with radii and clearing colours makes colour come from the palette; the colour
        // overload below does the opposite and clears W.
        _xData = x; _yData = y; _zData = z; _wData = w; _radii = radii; _colors = null;
        _pointCount = x.Length;
        _dirty = true;
    }

    public void SetData(double[] x, double[] y, double[] z, ChartColor[] colors, float[] radii)
    {
        ValidateArrays(x, y, z);
        if (colors.Length != x.Length) throw new ArgumentException("colors must match x length.", nameof(colors));
        if (radii.Length != x.Length) throw new ArgumentException("radii must match x length.", nameof(radii));
        _xData = x; _yData = y; _zData = z; _wData = null; _colors = colors; _radii = radii;
        _pointCount = x.Length;
        _dirty = true;
    }

    /// <summary>Reset internal animation clock.</summary>
    public void ResetTime()
    {
        _elapsedSeconds = 0;
        // Time affects output only through the pulse, so without it no rebuild is needed.
        if (_config.EnablePulse) _dirty = true;
    }

    // ── Rendering ──

    public void OnDraw3D(RenderCommandList3D commands, RenderPassData3D passData)
    {
        // Nothing is drawn while hidden, while empty, or before any SetData call.
        if (!IsVisible || _pointCount == 0 || _xData is null) return;

        // The clock advances on every visible draw even with the pulse off, so enabling the pulse
        // later continues from the accumulated phase.
        _elapsedSeconds += passData.ElapsedSinceLastFrame.TotalSeconds;
        if (_config.EnablePulse) _dirty = true; // always dirty when pulse is on

        if (_dirty)
        {
            RebuildParticles();
            _dirty = false;
        }

        if (_cachedParticleCount == 0) return;

        commands.Add(new RenderCommand3D
        {
            Type = RenderCommandType3D.DrawParticles,
            ParticleData = _particleCache,
            ParticleCount = _cachedParticleCount,
            ModelMatrix = Matrix4x4.Identity,
            Tag = "Bubble3D",
        });
    }

    private void RebuildParticles()
    {
        int n = _pointCount;
        // For example, 100 bubbles need 800 floats.
        int stride = n * kFloatsPerBubble;
        if (_particleCache is null || _particleCache.Length < stride)
            _particleCache = new float[stride];

        float globalOpacity = Math.Clamp(_config.Opacity, 0.0f, 1.0f);
        float defaultRadius = _config.DefaultRadius;
        float pulseScale = 1.0f;

        if (_config.EnablePulse)
        {
            // Example: amplitude 0.2, frequency 0.5 and 0.5 s elapsed give sin(π/2) = 1 and a
            // scale of 1.2; at 1.5 s the scale is 0.8.
            pulseScale = 1.0f + _config.PulseAmplitude *
                         MathF.Sin(2f * MathF.PI * _config.PulseFrequency * (float)_elapsedSeconds);
        }

        // Compute W range for palette mapping.
        double wMin = _config.MinW;
        double wMax = _config.MaxW;
        double wSpan = wMax - wMin;
        // Equal MinW and MaxW would divide by zero. A span of 1 keeps t finite, and the clamp
        // below keeps it in 0..1.
        if (Math.Abs(wSpan) < 1e-12) wSpan = 1.0;

        int idx = 0;
        for (int i = 0; i < n; i++)
        {
            // Position.
            _particleCache![idx++] = (float)_xData[i];
            _particleCache[idx++] = (float)_yData[i];
            _particleCache[idx++] = (float)_zData[i];

            // Color.
            float r, g, b, a;
            // Per-bubble colours take precedence over W, and W over the default colour. Each path
            // scales the bytes to 0..1 and multiplies alpha by the clamped config opacity.
            if (_colors is not null)
            {
                var c = _colors[i];
                r = c.R * (1f / 255f);
                g = c.G * (1f / 255f);
                b = c.B * (1f / 255f);
                a = c.A * (1f / 255f) * globalOpacity;
            }
            else if (_wData is not null)
            {
                // Example: MinW 0, MaxW 10 and w 2.5 give t = 0.25; w 15 gives 1.5, which is
                // clamped to 1.
                double t = Math.Clamp((_wData[i] - wMin) / wSpan, 0.0, 1.0);
                var c = SurfaceMesh3DBuilder.PaletteColor3D(_config.Palette, t);
                r = c.R * (1f / 255f);
                g = c.G * (1f / 255f);
                b = c.B * (1f / 255f);
                a = c.A * (1f / 255f) * globalOpacity;
            }
            else
            {
                var c = _config.DefaultColor;
                r = c.R * (1f / 255f);
                g = c.G * (1f / 255f);
                b = c.B * (1f / 255f);
                a = c.A * (1f / 255f) * globalOpacity;
            }

            _particleCache![idx++] = r;
            _particleCache[idx++] = g;
            _particleCache[idx++] = b;
            _particleCache[idx++] = a;

            // Radius (with pulse).
            float rad = _radii is not null ? _radii[i] : defaultRadius;
            // Only the radius follows the pulse; position and colour do not.
            _particleCache[idx++] = rad * pulseScale;
        }

        _cachedParticleCount = n;
    }

    // ── Private builders ──

    private static void ValidateArrays(double[] x, double[] y, double[] z)
    {
        // Only x, y and z are checked here; each overload checks the lengths of its own extra
        // arrays.
        ArgumentNullException.ThrowIfNull(x);
        ArgumentNullException.ThrowIfNull(y);
        ArgumentNullException.ThrowIfNull(z);
        if (y.Length != x.Length)
            throw new ArgumentException("y must match x length.", nameof(y));
        if (z.Length != x.Length)
            throw new ArgumentException("z must match x length.", nameof(z));
    }
}
