using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

using Math = System.Math;

/// <summary>Configuration for octave band display.</summary>
public sealed class OctaveBandConfig
{
    /// <summary>Minimum amplitude in dB (bottom of display).</summary>
    public double MinDb { get; init; } = -80.0;

    /// <summary>Maximum amplitude in dB (top of display).</summary>
    public double MaxDb { get; init; }

    /// <summary>Current amplitude values per octave band (in dB).
    /// Array length should match OctaveBands.CenterFrequencies.Length. Mutable for dynamic updates.</summary>
    public double[] BandLevels { get; set; } = [];

    /// <summary>Weighting curve type.</summary>
    public WeightingCurve Weighting { get; init; }

    /// <summary>Bar color.</summary>
    public ChartColor BarColor { get; init; } = ChartColor.FromRgb(0, 180, 100);

    /// <summary>Background color.</summary>
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(15, 15, 15);

    /// <summary>Grid line color.</summary>
    public ChartColor GridColor { get; init; } = ChartColor.FromRgb(50, 50, 50);

    /// <summary>Gap between bars as fraction of bar width.</summary>
    public double BarGapFraction { get; init; } = 0.15;

    /// <summary>Frequency label font size.</summary>
    public double LabelFontSize { get; init; } = 8.0;

    /// <summary>Frequency label color.</summary>
    public ChartColor LabelColor { get; init; } = ChartColor.FromRgb(160, 160, 160);
}

/// <summary>IEC 61260 standard nominal octave band center frequencies.</summary>
public static class OctaveBands
{
    /// <summary>Nominal center frequencies for 1/3 octave bands (Hz), 20 Hz to 20 kHz.</summary>
    public static readonly double[] CenterFrequencies =
    [
        20.0, 25.0, 31.5, 40.0, 50.0, 63.0, 80.0, 100.0, 125.0, 160.0,
        200.0, 250.0, 315.0, 400.0, 500.0, 630.0, 800.0, 1000.0, 1250.0, 1600.0,
        2000.0, 2500.0, 3150.0, 4000.0, 5000.0, 6300.0, 8000.0, 10000.0, 12500.0, 16000.0,
        20000.0,
    ];

    /// <summary>Formats a frequency for display.</summary>
    public static string FormatFrequency(double hz)
    {
        // Values of 1000 Hz and up are shown in kHz with general formatting, so 1250 becomes
        // "1.25k" and 31.5 stays "31.5".
        return hz >= 1000 ? $"{hz / 1000:G}k" : $"{hz:G}";
    }
}

/// <summary>Octave band spectrum analyzer display.
/// Renders a fixed-grid bar chart of amplitude vs ISO center frequencies.</summary>
public sealed class OctaveBandAnalyzerSeries : IRenderableSeries
{
    /// <summary>Data series (not used directly — band levels in config).</summary>
    public IDataSeries DataSeries { get; set; } = null!;

    /// <summary>X axis ID.</summary>
    public string XAxisId { get; set; } = "DefaultXAxis";

    /// <summary>Y axis ID.</summary>
    public string YAxisId { get; set; } = "DefaultYAxis";

    /// <summary>Configuration.</summary>
    public OctaveBandConfig Config { get; set; } = new();

    /// <inheritdoc />
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var cfg = Config;
        var sr = passData.SeriesRect;

        // Background
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = sr,
            FillColor = cfg.BackgroundColor
        });

        // Grid lines (horizontal)
        DrawGrid(commands, sr, cfg);

        // Bars
        int bandCount = cfg.BandLevels.Length;
        // With no band levels only the background and grid are drawn; returning here also keeps
        // slotWidth from dividing by zero.
        if (bandCount == 0) return;

        double dbRange = cfg.MaxDb - cfg.MinDb;
        double slotWidth = sr.Width / bandCount;
        // The gap width is BarGapFraction of the slot, split evenly on both sides of the bar.
        double gapWidth = slotWidth * cfg.BarGapFraction;
        // What is left of the slot is the bar itself. With a 620 px rect, 31 bands and 0.15, the
        // slot is 20 px, the gap 3 px and the bar 17 px.
        double barWidth = slotWidth - gapWidth;

        for (int i = 0; i < bandCount; i++)
        {
            // Levels outside the range are pinned to the bottom or top, so a bar never grows below
            // the baseline or above the rect. The bounds are ordered, so an inverted range does
            // not throw.
            double db = Math.Clamp(cfg.BandLevels[i], Math.Min(cfg.MinDb, cfg.MaxDb), Math.Max(cfg.MinDb, cfg.MaxDb));
            // When MinDb equals MaxDb the range is zero and every bar gets zero height instead of
            // dividing by zero.
            double frac = dbRange != 0 ? (db - cfg.MinDb) / dbRange : 0;
            double barHeight = frac * sr.Height;

            // Shifting by half the gap centres the bar in its slot.
            double x = sr.X + i * slotWidth + gapWidth / 2;
            double y = sr.Y + sr.Height - barHeight;

            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.FillRect,
                Bounds = new Rect(x, y, barWidth, barHeight),
                FillColor = cfg.BarColor
            });
        }

        // Frequency labels at bottom
        DrawFrequencyLabels(commands, sr, cfg, bandCount);
    }

    private static void DrawGrid(RenderCommandList commands, Rect sr, OctaveBandConfig cfg)
    {
        double dbRange = cfg.MaxDb - cfg.MinDb;
        const double step = 20.0; // 20 dB per grid line

        // Lines start at MinDb and step up 20 dB, so the top line appears only when the range is a
        // multiple of 20. With MinDb -80 and MaxDb 0 that gives five lines, at -80, -60, -40, -20
        // and 0. If MaxDb is below MinDb, no lines are drawn.
        for (double db = cfg.MinDb; db <= cfg.MaxDb; db += step)
        {
            double frac = dbRange != 0 ? (db - cfg.MinDb) / dbRange : 0;
            double y = sr.Y + sr.Height - frac * sr.Height;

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

    private static void DrawFrequencyLabels(RenderCommandList commands, Rect sr, OctaveBandConfig cfg, int bandCount)
    {
        double slotWidth = sr.Width / bandCount;
        // Integer division thins the labels. With 31 bands the step is 3, so 11 labels are drawn,
        // at indexes 0, 3, …, 30.
        int step = Math.Max(1, bandCount / 10); // Show ~10 labels max

        // Labels come from the fixed frequency table by index, so any band past its 31 entries
        // gets no label.
        for (int i = 0; i < bandCount && i < OctaveBands.CenterFrequencies.Length; i += step)
        {
            // The label is centred on the slot, not on the bar.
            double x = sr.X + (i + 0.5) * slotWidth;
            string label = OctaveBands.FormatFrequency(OctaveBands.CenterFrequencies[i]);

            // The label sits just inside the bottom of the series rect, over the bars; below the
            // rect the plot clip would hide it.
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawText,
                P1 = new Vec2(x, sr.Y + sr.Height - cfg.LabelFontSize - 2),
                Text = label,
                TextAlignment = TextAlignment.Center,
                FontSize = cfg.LabelFontSize,
                StrokeColor = cfg.LabelColor
            });
        }
    }
}
