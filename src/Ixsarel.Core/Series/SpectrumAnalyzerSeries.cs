/*
 * Draws an FFT magnitude bar chart from dB values the caller stores in `SpectrumAnalyzerConfig`.
 * `OnDraw` fills the background, then draws horizontal grid lines and dB labels every 20 dB from
 * MinDb. It then draws one bar per `Magnitudes` entry across equal-width slots, shaded by
 * `LerpColor` from BarColor toward BarTopColor as height rises. Short peak-hold ticks go on top.
 * Every value maps to height through the same clamp to MinDb..MaxDb and normalisation.
 */
using System.Linq;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Math;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>
/// Configuration for <see cref="SpectrumAnalyzerSeries"/> rendering.
/// </summary>
public sealed class SpectrumAnalyzerConfig
{
    public AmplitudeUnit AmplitudeUnit { get; init; }
    public FrequencyScale FrequencyScale { get; init; } = FrequencyScale.Logarithmic;
    public double ReferenceLevel { get; init; } = 1.0;
    public double MinDb { get; init; } = -120.0;
    /// <summary>
    /// MaxDb has no initializer, so it defaults to 0, giving a default display range of −120..0 dB.
    /// </summary>
    public double MaxDb { get; init; }
    public double MinFreqHz { get; init; } = 20.0;
    public double MaxFreqHz { get; init; } = 20000.0;
    public WindowFunction Window { get; init; } = WindowFunction.Hann;
    /// <summary>
    /// The length of this array sets the bar count, and its entries are read as dB. Unlike the
    /// init-only settings, it can be replaced after construction.
    /// </summary>
    public double[] Magnitudes { get; set; } = System.Array.Empty<double>();
    /// <summary>
    /// Only the first min(PeakHoldValues.Length, Magnitudes.Length) entries are drawn.
    /// </summary>
    public double[] PeakHoldValues { get; set; } = System.Array.Empty<double>();
    public double PeakDecayDbPerSec { get; init; } = 15.0;
    public ChartColor BarColor { get; init; } = ChartColor.FromRgb(0, 180, 255);
    public ChartColor BarTopColor { get; init; } = ChartColor.FromRgb(255, 60, 0);
    public ChartColor PeakColor { get; init; } = ChartColor.FromRgb(255, 255, 255);
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(15, 15, 15);
    public ChartColor GridColor { get; init; } = ChartColor.FromRgb(50, 50, 50);
    /// <summary>
    /// This fraction of each slot is left empty, split equally on both sides of the bar.
    /// </summary>
    public double BarGapFraction { get; init; } = 0.15;
    public double LabelFontSize { get; init; } = 9.0;
    public ChartColor LabelColor { get; init; } = ChartColor.FromRgb(160, 160, 160);
}

/// <summary>
/// A specialized series that draws an FFT spectrum bar chart.
/// Each bar represents a frequency bin's magnitude (in dB).
/// </summary>
public sealed class SpectrumAnalyzerSeries : IRenderableSeries
{
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public IDataSeries DataSeries { get; set; } = null!;

    /// <summary>Spectrum configuration.</summary>
    public SpectrumAnalyzerConfig Config { get; set; } = new();

    /// <inheritdoc />
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var cfg = Config;
        var sr = passData.SeriesRect; // series area in logical pixels

        // Background
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = sr,
            FillColor = cfg.BackgroundColor
        });
        
        // Draw grid lines (horizontal)
        DrawGrid(commands, sr, cfg);
        
        // Draw y labels
        DrawLabels(commands, sr, cfg);

        // With no magnitudes the method returns after the background, grid and labels are already
        // queued.
        int count = cfg.Magnitudes.Length;
        if (count == 0) return;

        // For a 640 px wide area and 64 bins, each slot is 10 px, the gap is 1.5 px, the bar is
        // 8.5 px wide and it starts 0.75 px into its slot.
        double slotWidth = sr.Width / count;
        double gap = slotWidth * cfg.BarGapFraction;
        double barWidth = slotWidth - gap;
        // MinDb must not exceed MaxDb, because Math.Clamp throws when its minimum is above its
        // maximum. A zero range makes every norm 0.
        double range = cfg.MaxDb - cfg.MinDb;

        for (int i = 0; i < count; i++)
        {
            // With the default −120..0 range, a value of −30 dB gives norm 0.75, so the bar fills
            // three quarters of the height. Values outside the range are pinned to the edges.
            double db = System.Math.Clamp(cfg.Magnitudes[i], cfg.MinDb, cfg.MaxDb);
            double norm = range != 0 ? (db - cfg.MinDb) / range : 0.0;
            double barH = norm * sr.Height;
            double bx = sr.X + i * slotWidth + gap / 2.0;
            // Bars grow upward from the bottom edge, so the top is the area's bottom minus the bar
            // height.
            double by = sr.Y + sr.Height - barH;

            // Color from bar color to bar top color based on height
            var color = LerpColor(cfg.BarColor, cfg.BarTopColor, norm);

            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.FillRect,
                Bounds = new Rect(bx, by, barWidth, barH),
                FillColor = color
            });
        }

        // Peak-hold line
        if (cfg.PeakHoldValues.Length > 0)
        {
            int peakCount = System.Math.Min(cfg.PeakHoldValues.Length, count);
            for (int i = 0; i < peakCount; i++)
            {
                // Peaks use the same clamp and normalisation as the bars, so a tick at the bar's
                // top means the peak equals the current value.
                double db = System.Math.Clamp(cfg.PeakHoldValues[i], cfg.MinDb, cfg.MaxDb);
                double norm = range != 0 ? (db - cfg.MinDb) / range : 0.0;
                double py = sr.Y + sr.Height - norm * sr.Height;
                // px matches the bar's left edge, so each tick spans exactly its bar's width.
                double px = sr.X + i * slotWidth + gap / 2.0;

                commands.Add(new RenderCommand
                {
                    Type = RenderCommandType.DrawLine,
                    P1 = new Vec2(px, py),
                    P2 = new Vec2(px + barWidth, py),
                    StrokeColor = cfg.PeakColor,
                    StrokeThickness = 2.0
                });
            }
        }
    }
    
    /// <summary>
    /// Steps from MinDb upward by 20 while at or below MaxDb; −120..0 gives 7 lines, from the
    /// bottom edge to the top edge. If the range is not a multiple of 20, no line is drawn at
    /// MaxDb.
    /// </summary>
    private static void DrawGrid(RenderCommandList commands, Rect sr, SpectrumAnalyzerConfig cfg)
    {
        double range = cfg.MaxDb - cfg.MinDb;
        
        // Horizontal grid lines at 20 dB steps
        for (double db = cfg.MinDb; db <= cfg.MaxDb; db += 20)
        {
            double norm = range != 0 ? (db - cfg.MinDb) / range : 0.0;
            double y = sr.Y + sr.Height - norm * sr.Height;

            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = new Vec2(sr.X, y),
                P2 = new Vec2(sr.X + sr.Width, y),
                StrokeColor = cfg.GridColor,
                StrokeThickness = 0.5
            });
        }
    }
        
    /// <summary>
    /// Uses the same 20 dB steps and y positions as `DrawGrid`, so each label sits on its grid
    /// line, 2 px in from the left and formatted without decimals.
    /// </summary>
    private static void DrawLabels(RenderCommandList commands, Rect sr, SpectrumAnalyzerConfig cfg)
    {
        double range = cfg.MaxDb - cfg.MinDb;
        
        // dB labels at 20 dB steps
        for (double db = cfg.MinDb; db <= cfg.MaxDb; db += 20)
        {
            double norm = range != 0 ? (db - cfg.MinDb) / range : 0.0;
            double y = sr.Y + sr.Height - norm * sr.Height;

            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawText,
                P1 = new Vec2(sr.X + 2, y),
                Text = $"{db:F0}",
                StrokeColor = cfg.LabelColor,
                FontSize = cfg.LabelFontSize
            });
        }
    }

    /// <summary>Linearly interpolates between two colors.</summary>
    public static ChartColor LerpColor(ChartColor a, ChartColor b, double t)
    {
        // t is clamped, and each channel, including alpha, is interpolated and then truncated by
        // the byte cast; for example, red from 0 to 255 at t = 0.5 gives 127.
        t = System.Math.Clamp(t, 0.0, 1.0);
        byte r = (byte)(a.R + (b.R - a.R) * t);
        byte g = (byte)(a.G + (b.G - a.G) * t);
        byte bb = (byte)(a.B + (b.B - a.B) * t);
        byte aa = (byte)(a.A + (b.A - a.A) * t);
        return ChartColor.FromArgb(aa, r, g, bb);
    }
}
