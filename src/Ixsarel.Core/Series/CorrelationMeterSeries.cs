using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

using Math = System.Math;

/// <summary>Configuration for correlation/phase meter.</summary>
public sealed class CorrelationMeterConfig
{
    /// <summary>Left channel sample buffer.</summary>
    public double[] LeftSamples { get; set; } = [];

    /// <summary>Right channel sample buffer.</summary>
    public double[] RightSamples { get; set; } = [];

    /// <summary>Dot color.</summary>
    public ChartColor DotColor { get; init; } = ChartColor.FromRgb(0, 255, 128);

    /// <summary>Background color.</summary>
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(10, 10, 10);

    /// <summary>Crosshair color.</summary>
    public ChartColor CrosshairColor { get; init; } = ChartColor.FromRgb(40, 40, 40);

    /// <summary>Dot size in pixels.</summary>
    public double DotSize { get; init; } = 2.0;
}

/// <summary>Correlation and phase meter.
/// Lissajous-style display: x = (L+R)/2, y = (L-R)/2.</summary>
public sealed class CorrelationMeterSeries : IRenderableSeries
{
    /// <summary>Data series (not used directly).</summary>
    public IDataSeries DataSeries { get; set; } = null!;

    /// <summary>X axis ID.</summary>
    public string XAxisId { get; set; } = "DefaultXAxis";

    /// <summary>Y axis ID.</summary>
    public string YAxisId { get; set; } = "DefaultYAxis";

    /// <summary>Configuration.</summary>
    public CorrelationMeterConfig Config { get; set; } = new();

    /// <inheritdoc />
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var cfg = Config;
        var sr = passData.SeriesRect;

        // This is the full side of a square plot area, the smaller of width and height, centred
        // in the series rect. Later code halves it.
        double side = Math.Min(sr.Width, sr.Height);
        double cx = sr.X + sr.Width / 2;
        double cy = sr.Y + sr.Height / 2;

        // Background
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = new Rect(cx - side / 2, cy - side / 2, side, side),
            FillColor = cfg.BackgroundColor
        });

        // Crosshair
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = new Vec2(cx - side / 2, cy),
            P2 = new Vec2(cx + side / 2, cy),
            StrokeColor = cfg.CrosshairColor,
            StrokeThickness = 0.5
        });
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = new Vec2(cx, cy - side / 2),
            P2 = new Vec2(cx, cy + side / 2),
            StrokeColor = cfg.CrosshairColor,
            StrokeThickness = 0.5
        });

        // Only sample pairs that exist in both buffers are plotted, so extra samples in the longer
        // buffer are ignored.
        int count = Math.Min(cfg.LeftSamples.Length, cfg.RightSamples.Length);
        if (count == 0) return;

        // A unit input maps to half the square's side from the centre. For example, L = R = 1
        // gives xCorr 1, which lands on the right edge. Samples beyond ±1 are not clamped and are
        // drawn outside the square.
        double scale = side / 2;

        for (int i = 0; i < count; i++)
        {
            double l = cfg.LeftSamples[i];
            double r = cfg.RightSamples[i];

            // Correlation: x = (L+R)/2, y = (L-R)/2
            double xCorr = (l + r) / 2;
            // In-phase (mono) signals make y zero and fall on the horizontal axis. Out-of-phase
            // signals give x zero and fall on the vertical axis.
            double yCorr = (l - r) / 2;

            double px = cx + xCorr * scale;
            // Screen Y grows downward, so the term is subtracted to put positive values above the
            // centre.
            double py = cy - yCorr * scale; // Y inverted

            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.FillEllipse,
                Bounds = new Rect(px - cfg.DotSize / 2, py - cfg.DotSize / 2, cfg.DotSize, cfg.DotSize),
                FillColor = cfg.DotColor
            });
        }
    }
}
