using Ixsarel.Core.Commands;
using Ixsarel.Core.Math;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>Represents an eye-mask polygon point in normalized time [0,1] and amplitude units.</summary>
public sealed class EyeMaskPoint
{
    /// <summary>Normalized time position within the unit interval [0,1].</summary>
    public double NormalizedTime { get; init; }
    /// <summary>Upper amplitude boundary of the forbidden mask zone.</summary>
    public double Upper { get; init; }
    /// <summary>Lower amplitude boundary of the forbidden mask zone.</summary>
    public double Lower { get; init; }
}

/// <summary>
/// Display configuration for the eye diagram series.
/// </summary>
public sealed class EyeDiagramConfig
{
    /// <summary>Filtered signal amplitude samples from which to derive the eye trace.</summary>
    public double[] Samples { get; set; } = [];

    /// <summary>Number of samples that constitute one symbol period.</summary>
    public int SamplesPerSymbol { get; init; } = 100;

    /// <summary>Lower end of the amplitude range mapped to the series rectangle.</summary>
    public double MinAmplitude { get; init; } = -1.5;
    /// <summary>Upper end of the amplitude range mapped to the series rectangle.</summary>
    public double MaxAmplitude { get; init; } = 1.5;

    /// <summary>Optional forbidden mask polygon points in normalized coordinates.</summary>
    public EyeMaskPoint[] MaskPoints { get; set; } = [];

    /// <summary>Fill color for the eye diagram background.</summary>
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(10, 10, 15);
    /// <summary>Color of individual waveform traces across symbol periods.</summary>
    public ChartColor TraceColor { get; init; } = ChartColor.FromArgb(60, 0, 200, 255);
    /// <summary>Fill color for the forbidden mask zone rectangle.</summary>
    public ChartColor MaskColor { get; init; } = ChartColor.FromArgb(80, 255, 0, 0);
    /// <summary>Color of horizontal and vertical grid reference lines.</summary>
    public ChartColor GridColor { get; init; } = ChartColor.FromRgb(30, 30, 40);
    /// <summary>Color of center crosshair lines.</summary>
    public ChartColor CrosshairColor { get; init; } = ChartColor.FromRgb(30, 30, 40);
}

/// <summary>
/// Renders a digital-communications eye diagram by overlapping symbol-period waveform traces.
/// A forbidden <b>mask</b> polygon defines an amplitude-time region that signals must avoid;
/// traces that fall inside the mask indicate inter-symbol interference (ISI) or noise.
/// </summary>
/// <remarks>
/// <para>
/// <b>Mask violation detection</b>: Each symbol period of <c>SamplesPerSymbol</c> samples is examined.
/// For each mask point (a normalized time coordinate and upper/lower amplitude bounds), the signal amplitude
/// at the corresponding sample index is checked against the band. If any sample falls strictly within
/// the band, the entire eye is flagged as a mask violation.
/// </para>
/// <para>
/// <b>Mask point format</b>: <c>NormalizedTime</c> ∈ [0,1] maps to a sample index:
/// <c>(int)(normalized_time * (SamplesPerSymbol - 1))</c>. <c>Upper</c> and <c>Lower</c> bound the
/// forbidden band; samples exactly on these boundaries are not considered within the mask.
/// </para>
/// </remarks>
public sealed class EyeDiagramSeries : IRenderableSeries
{
    /// <inheritdoc />
    public string XAxisId { get; set; } = "DefaultXAxis";
    /// <inheritdoc />
    public string YAxisId { get; set; } = "DefaultYAxis";

    /// <summary>Data series binding (used by the renderable pipeline to locate this series' data).</summary>
    public IDataSeries? DataSeries { get; set; }

    /// <summary>Visual configuration including background, traces, mask, grid, and sample/amplitude settings.</summary>
    public EyeDiagramConfig Config { get; set; } = new();

    /// <summary>Checks whether any mask-region signal cross occurs, indicating inter-symbol interference or noise margin violation.</summary>
    public static bool MaskViolation(double[] samples, int samplesPerSymbol, EyeMaskPoint[] mask, double minAmp, double maxAmp)
    {
        // A single symbol period is needed. Trailing samples that do not fill a whole period are
        // never checked.
        if (mask.Length == 0 || samples.Length < samplesPerSymbol) return false;
        int symbolCount = samples.Length / samplesPerSymbol;
        double ampRange = maxAmp - minAmp;
        // minAmp and maxAmp only serve this guard. The mask bounds are compared in raw amplitude
        // units.
        if (ampRange <= 0) return false;

        for (int s = 0; s < symbolCount; s++)
        {
            int offset = s * samplesPerSymbol;
            foreach (EyeMaskPoint pt in mask)
            {
                // NormalizedTime 0 maps to the first sample and 1 maps to the last. For 100
                // samples per symbol, 0.5 gives index 49 because the cast truncates. Points
                // outside [0,1] are skipped.
                int sampleIdx = (int)(pt.NormalizedTime * (samplesPerSymbol - 1));
                if (sampleIdx < 0 || sampleIdx >= samplesPerSymbol) continue;

                double val = samples[offset + sampleIdx];
                // The comparisons are strict, so a sample exactly on Upper or Lower is not a
                // violation. The method returns on the first hit across all symbols.
                if (val > pt.Lower && val < pt.Upper)
                    return true;
            }
        }
        return false;
    }

    /// <summary>Renders background, crosshair, mask rectangles, and waveform trace lines fitted to the series rectangle.</summary>
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        Rect rect = passData.SeriesRect;
        EyeDiagramConfig cfg = Config;

        // Background
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = rect,
            FillColor = cfg.BackgroundColor,
        });

        double cx = rect.X + rect.Width / 2.0;
        double cy = rect.Y + rect.Height / 2.0;

        // Crosshair lines
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = new Vec2(rect.X, cy),
            P2 = new Vec2(rect.X + rect.Width, cy),
            StrokeColor = cfg.CrosshairColor,
            StrokeThickness = 0.5,
        });
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = new Vec2(cx, rect.Y),
            P2 = new Vec2(cx, rect.Y + rect.Height),
            StrokeColor = cfg.CrosshairColor,
            StrokeThickness = 0.5,
        });

        // Mask region
        foreach (EyeMaskPoint pt in cfg.MaskPoints)
        {
            // Each mask point is drawn as a 4 px wide bar at its normalized time. The points are
            // not joined into a polygon.
            double px = rect.X + pt.NormalizedTime * rect.Width;
            double upperY = MapAmplitude(rect, cfg.MinAmplitude, cfg.MaxAmplitude, pt.Upper);
            double lowerY = MapAmplitude(rect, cfg.MinAmplitude, cfg.MaxAmplitude, pt.Lower);
            double maskH = System.Math.Abs(lowerY - upperY);
            double maskTop = System.Math.Min(upperY, lowerY);
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.FillRect,
                Bounds = new Rect(px - 2, maskTop, 4, maskH),
                FillColor = cfg.MaskColor,
            });
        }

        // Eye traces
        int samplesPerSym = cfg.SamplesPerSymbol;
        // Fewer than two samples per symbol would make the timeScale division by zero, so traces
        // are not drawn. The background and mask have already been emitted.
        if (samplesPerSym < 2 || cfg.Samples.Length < samplesPerSym) return;

        int symbolCount = cfg.Samples.Length / samplesPerSym;
        // The samples of each symbol span the full rect width. For 100 samples on a 495 px rect,
        // each step is 5 px.
        double timeScale = rect.Width / (samplesPerSym - 1);

        // Every symbol period is redrawn over the same X range, which overlays them into the eye.
        // Trailing partial periods are dropped.
        for (int s = 0; s < symbolCount; s++)
        {
            int offset = s * samplesPerSym;
            for (int i = 0; i < samplesPerSym - 1; i++)
            {
                double x0 = rect.X + i * timeScale;
                double y0 = MapAmplitude(rect, cfg.MinAmplitude, cfg.MaxAmplitude, cfg.Samples[offset + i]);
                double x1 = rect.X + (i + 1) * timeScale;
                double y1 = MapAmplitude(rect, cfg.MinAmplitude, cfg.MaxAmplitude, cfg.Samples[offset + i + 1]);

                commands.Add(new RenderCommand
                {
                    Type = RenderCommandType.DrawLine,
                    P1 = new Vec2(x0, y0),
                    P2 = new Vec2(x1, y1),
                    StrokeColor = cfg.TraceColor,
                    StrokeThickness = 0.5,
                });
            }
        }
    }

    private static double MapAmplitude(Rect rect, double min, double max, double value)
    {
        double range = max - min;
        // A zero or inverted amplitude range puts every value on the vertical center, so there is
        // no division by zero.
        if (range <= 0) return rect.Y + rect.Height / 2.0;
        double normalized = (value - min) / range;
        // Y is inverted, so MaxAmplitude maps to the top edge and MinAmplitude to the bottom.
        // Values outside the range fall outside the rect and are not clamped.
        return rect.Y + rect.Height * (1.0 - normalized);
    }
}
