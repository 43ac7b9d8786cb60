using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

using Math = System.Math;

/// <summary>
/// Single point on a Bode plot.
/// </summary>
public sealed class BodePoint
{
    /// <summary>Frequency in Hz (log scale on x axis).</summary>
    public double FrequencyHz { get; init; }
    /// <summary>Magnitude in dB.</summary>
    public double MagnitudeDb { get; init; }
    /// <summary>Phase in degrees.</summary>
    public double PhaseDeg { get; init; }
}

/// <summary>Configuration for Bode plot.</summary>
public sealed class BodePlotConfig
{
    /// <summary>Array of frequency-domain points sorted by frequency.</summary>
    public BodePoint[] Points { get; set; } = [];
    /// <summary>Minimum frequency in Hz (log scale).</summary>
    public double MinFreqHz { get; init; } = 1.0;
    /// <summary>Maximum frequency in Hz (log scale).</summary>
    public double MaxFreqHz { get; init; } = 100_000;
    /// <summary>Minimum magnitude in dB.</summary>
    public double MinMagnitudeDb { get; init; } = -60.0;
    /// <summary>Maximum magnitude in dB.</summary>
    public double MaxMagnitudeDb { get; init; } = 40.0;
    /// <summary>Minimum phase in degrees.</summary>
    public double MinPhaseDeg { get; init; } = -180.0;
    /// <summary>Maximum phase in degrees.</summary>
    public double MaxPhaseDeg { get; init; }
    /// <summary>Color for magnitude curve.</summary>
    public ChartColor MagnitudeColor { get; init; } = ChartColor.FromRgb(0, 200, 255);
    /// <summary>Color for phase curve.</summary>
    public ChartColor PhaseColor { get; init; } = ChartColor.FromRgb(255, 150, 0);
    /// <summary>Grid major line color.</summary>
    public ChartColor GridColor { get; init; } = ChartColor.FromRgb(40, 40, 50);
    /// <summary>Background color.</summary>
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(15, 15, 20);
    /// <summary>Number of Y grid lines per panel.</summary>
    public int GridLinesY { get; init; } = 4;
    /// <summary>Axis label text color.</summary>
    public ChartColor LabelColor { get; init; } = ChartColor.FromRgb(160, 160, 160);
    /// <summary>Font size for labels (in pixels).</summary>
    public double LabelFontSize { get; init; } = 8.0;
}

/// <summary>
/// Bode plot widget for frequency response analysis.
/// Displays magnitude (dB) and phase (deg) vs frequency in log scale.
/// </summary>
public sealed class BodePlotSeries : IRenderableSeries
{
    /// <summary>Reference to the data series.</summary>
    public IDataSeries? DataSeries { get; set; }
    /// <summary>Id of X axis.</summary>
    public string XAxisId { get; set; } = "DefaultXAxis";
    /// <summary>Id of Y axis.</summary>
    public string YAxisId { get; set; } = "DefaultYAxis";
    /// <summary>Configuration.</summary>
    public BodePlotConfig Config { get; set; } = new();

    /// <summary>Convert log10 frequency to X coordinate on screen.</summary>
    public static double FreqToX(Rect rect, double minHz, double maxHz, double freqHz)
    {
        // When the range is empty or inverted, or the frequency is zero or negative, the point
        // collapses to the left edge instead of producing a NaN or infinite coordinate from the
        // logarithm.
        if (maxHz <= minHz || freqHz <= 0) return rect.X;
        // The bounds are floored at 1e-10 so that Log10 always receives a positive argument.
        double logMin = Math.Log10(Math.Max(minHz, 1e-10));
        double logMax = Math.Log10(Math.Max(maxHz, 1e-10));
        // Position is taken on the log axis: with the range 1..100000 Hz, a frequency of 100 Hz
        // gives t = 2/5 = 0.4. Frequencies outside the range give t below 0 or above 1 and are not
        // clipped.
        double t = (Math.Log10(freqHz) - logMin) / (logMax - logMin);
        return rect.X + t * rect.Width;
    }

    /// <summary>Convert linear value to Y coordinate with inversion.</summary>
    public static double LinearToY(Rect rect, double min, double max, double value)
    {
        // An empty or inverted range maps every value to the top edge.
        if (max <= min) return rect.Y;
        double t = (value - min) / (max - min);
        // Screen Y grows downward, so the maximum value maps to the top of the rectangle and the
        // minimum to the bottom.
        return rect.Y + rect.Height * (1.0 - t);
    }

    /// <inheritdoc />
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        Rect rect = passData.SeriesRect;
        var cfg = Config;

        // The area is split into two equal panels: magnitude on top and phase below.
        double halfHeight = rect.Height / 2.0;
        var magRect = new Rect(rect.X, rect.Y, rect.Width, halfHeight);
        var phaseRect = new Rect(rect.X, rect.Y + halfHeight, rect.Width, halfHeight);

        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = magRect,
            FillColor = cfg.BackgroundColor,
        });
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = phaseRect,
            FillColor = cfg.BackgroundColor,
        });

        // The grids are drawn after the backgrounds and before the curves, so they sit underneath
        // the traces.
        DrawGrid(commands, magRect, cfg);
        DrawGrid(commands, phaseRect, cfg);

        // This line marks the boundary between the two panels.
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = new Vec2(rect.X, rect.Y + halfHeight),
            P2 = new Vec2(rect.X + rect.Width, rect.Y + halfHeight),
            StrokeColor = cfg.GridColor,
            StrokeThickness = 1.0,
        });

        // At least two points are needed to form a segment; with fewer, only the backgrounds and
        // grids are drawn.
        if (cfg.Points.Length < 2) return;

        // Segments join consecutive points in array order, so the points must be sorted by
        // frequency for the curve to read left to right.
        for (int i = 0; i < cfg.Points.Length - 1; i++)
        {
            BodePoint p1 = cfg.Points[i];
            BodePoint p2 = cfg.Points[i + 1];

            double x1 = FreqToX(magRect, cfg.MinFreqHz, cfg.MaxFreqHz, p1.FrequencyHz);
            double x2 = FreqToX(magRect, cfg.MinFreqHz, cfg.MaxFreqHz, p2.FrequencyHz);
            double y1 = LinearToY(magRect, cfg.MinMagnitudeDb, cfg.MaxMagnitudeDb, p1.MagnitudeDb);
            double y2 = LinearToY(magRect, cfg.MinMagnitudeDb, cfg.MaxMagnitudeDb, p2.MagnitudeDb);

            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = new Vec2(x1, y1),
                P2 = new Vec2(x2, y2),
                StrokeColor = cfg.MagnitudeColor,
                StrokeThickness = 1.5,
            });
        }

        for (int i = 0; i < cfg.Points.Length - 1; i++)
        {
            BodePoint p1 = cfg.Points[i];
            BodePoint p2 = cfg.Points[i + 1];

            double x1 = FreqToX(phaseRect, cfg.MinFreqHz, cfg.MaxFreqHz, p1.FrequencyHz);
            double x2 = FreqToX(phaseRect, cfg.MinFreqHz, cfg.MaxFreqHz, p2.FrequencyHz);
            // With the default phase range of -180..0, a phase of -90 degrees lands in the
            // vertical middle of the phase panel.
            double y1 = LinearToY(phaseRect, cfg.MinPhaseDeg, cfg.MaxPhaseDeg, p1.PhaseDeg);
            double y2 = LinearToY(phaseRect, cfg.MinPhaseDeg, cfg.MaxPhaseDeg, p2.PhaseDeg);

            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = new Vec2(x1, y1),
                P2 = new Vec2(x2, y2),
                StrokeColor = cfg.PhaseColor,
                StrokeThickness = 1.5,
            });
        }
    }

    private static void DrawGrid(RenderCommandList commands, Rect rect, BodePlotConfig cfg)
    {
        // This draws GridLinesY + 1 lines, which includes both panel edges. A GridLinesY of 0
        // makes t NaN, because 0/0 is NaN in floating point.
        for (int i = 0; i <= cfg.GridLinesY; i++)
        {
            double t = (double)i / cfg.GridLinesY;
            double y = rect.Y + rect.Height * t;
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = new Vec2(rect.X, y),
                P2 = new Vec2(rect.X + rect.Width, y),
                StrokeColor = cfg.GridColor,
                StrokeThickness = 0.5,
            });
        }
    }
}
