/*
 * Draws a logic-analyser style view in which each lane shows a boolean sample array as a square
 * wave. Any protocol annotations are drawn as labelled bars over their lanes. OnDraw splits the
 * series rect into equal-height lanes separated by LaneSpacing and draws dividers and labels. It
 * then delegates each lane's waveform to DrawSquareWave. Sample positions are spread evenly across
 * the full rect width per lane and do not use the axis calculators. Annotations reuse the same
 * lane geometry and per-lane sample spacing, so their bars line up with the waves.
 */
namespace Ixsarel.Core.Series;

using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

public sealed class DigitalLane
{
    public required string Label { get; init; }
    public bool[] Samples { get; set; } = Array.Empty<bool>();
    public ChartColor Color { get; init; } = ChartColor.FromRgb(0, 255, 0);
}

public sealed class ProtocolAnnotation
{
    public required string Text { get; init; }
    /// <summary>
    /// StartSample and EndSample are sample indices within the lane's Samples array and are mapped
    /// to x using that lane's spacing.
    /// </summary>
    public int StartSample { get; init; }
    public int EndSample { get; init; }
    /// <summary>
    /// Index into DigitalSignalConfig.Lanes. Annotations whose index is out of range are skipped
    /// when drawing.
    /// </summary>
    public int Lane { get; init; }
    public ChartColor Color { get; init; } = ChartColor.FromRgb(100, 180, 255);
}

public sealed class DigitalSignalConfig
{
    public DigitalLane[] Lanes { get; init; } = Array.Empty<DigitalLane>();
    public ProtocolAnnotation[] Annotations { get; init; } = Array.Empty<ProtocolAnnotation>();
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(0, 0, 0);
    public ChartColor GridColor { get; init; } = ChartColor.FromRgb(30, 30, 30);
    public double LabelFontSize { get; init; } = 10;
    public ChartColor LabelColor { get; init; } = ChartColor.FromRgb(180, 180, 180);
    public double LaneSpacing { get; init; } = 4;
    public double AnnotationFontSize { get; init; } = 8;
}

public sealed class DigitalSignalSeries : IRenderableSeries
{
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public IDataSeries? DataSeries { get; set; }
    public DigitalSignalConfig Config { get; set; } = new DigitalSignalConfig();

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        DigitalSignalConfig cfg = Config;
        Rect sr = passData.SeriesRect;
        commands.Add(new RenderCommand { Type = RenderCommandType.FillRect, Bounds = sr, FillColor = cfg.BackgroundColor });
        int laneCount = cfg.Lanes.Length;
        if (laneCount == 0)
            return;
        // Gaps only lie between lanes. With 3 lanes, a height of 100 and spacing 4, the spacing
        // totals 8, each lane is about 30.67 high, and lanes start at offsets 0, 34.67 and 69.33.
        double totalSpacing = (laneCount - 1) * cfg.LaneSpacing;
        double laneHeight = (sr.Height - totalSpacing) / laneCount;

        for (int laneIdx = 0; laneIdx < laneCount; laneIdx++)
        {
            DigitalLane lane = cfg.Lanes[laneIdx];
            double laneTop = sr.Y + laneIdx * (laneHeight + cfg.LaneSpacing);

            if (laneIdx > 0)
            {
                // The divider runs through the middle of the gap above the lane.
                double dividerY = laneTop - cfg.LaneSpacing / 2;
                commands.Add(new RenderCommand { Type = RenderCommandType.DrawLine, P1 = new Vec2(sr.X, dividerY), P2 = new Vec2(sr.X + sr.Width, dividerY), StrokeColor = cfg.GridColor, StrokeThickness = 0.5 });
            }

            commands.Add(new RenderCommand { Type = RenderCommandType.DrawText, P1 = new Vec2(sr.X + 4, laneTop + laneHeight / 2), Text = lane.Label, FontSize = cfg.LabelFontSize, StrokeColor = cfg.LabelColor });
            DrawSquareWave(commands, sr, lane, laneTop, laneHeight);
        }

        foreach (ProtocolAnnotation ann in cfg.Annotations)
        {
            if (ann.Lane < 0 || ann.Lane >= laneCount)
                continue;

            DigitalLane lane = cfg.Lanes[ann.Lane];
            if (lane.Samples.Length == 0)
                continue;

            double laneTop = sr.Y + ann.Lane * (laneHeight + cfg.LaneSpacing);
            // Spreads the samples so the first sits at the left edge and the last at the right
            // edge. Max(..., 1) avoids dividing by zero when a lane has a single sample.
            double dx = sr.Width / System.Math.Max(lane.Samples.Length - 1, 1);
            double x1 = sr.X + ann.StartSample * dx;
            double x2 = sr.X + ann.EndSample * dx;
            // The bar covers the top 30% of the lane, and its text is centred at half that height.
            commands.Add(new RenderCommand { Type = RenderCommandType.FillRect, Bounds = new Rect(x1, laneTop, x2 - x1, laneHeight * 0.3), FillColor = ann.Color });
            commands.Add(new RenderCommand { Type = RenderCommandType.DrawText, P1 = new Vec2((x1 + x2) / 2, laneTop + laneHeight * 0.15), Text = ann.Text, TextAlignment = TextAlignment.Center, FontSize = cfg.AnnotationFontSize, StrokeColor = ChartColor.FromRgb(255, 255, 255) });
        }
    }

    private static void DrawSquareWave(RenderCommandList commands, Rect sr, DigitalLane lane, double laneTop, double laneHeight)
    {
        bool[] samples = lane.Samples;
        if (samples.Length == 0)
            return;
        double dx = sr.Width / System.Math.Max(samples.Length - 1, 1);
        // High is drawn 15% down from the lane top and low 85% down, which leaves a margin inside
        // the lane.
        double yHigh = laneTop + laneHeight * 0.15;
        double yLow = laneTop + laneHeight * 0.85;
        // Each segment is drawn at the level of its left sample. A vertical edge is added at the
        // right end only where the next sample differs. A lane with a single sample draws nothing.
        for (int i = 0; i < samples.Length - 1; i++)
        {
            double x1 = sr.X + i * dx;
            double x2 = sr.X + (i + 1) * dx;
            double y = samples[i] ? yHigh : yLow;
            double yNext = samples[i + 1] ? yHigh : yLow;
            commands.Add(new RenderCommand { Type = RenderCommandType.DrawLine, P1 = new Vec2(x1, y), P2 = new Vec2(x2, y), StrokeColor = lane.Color, StrokeThickness = 1.5 });
            if (samples[i] != samples[i + 1])
                commands.Add(new RenderCommand { Type = RenderCommandType.DrawLine, P1 = new Vec2(x2, y), P2 = new Vec2(x2, yNext), StrokeColor = lane.Color, StrokeThickness = 1.5 });
        }
    }
}
