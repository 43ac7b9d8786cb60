/*
 * Draws one segmented bar for each channel, with bars placed side by side and each bar split into
 * SegmentCount equal rectangles. A channel's value, as a fraction of the range, sets how many
 * segments from the bar's start are lit. Lit segments take a colour from SegmentColors according
 * to their position; the rest use OffColor. In vertical orientation the bars sit across the width
 * and fill from the bottom up. In horizontal orientation they stack down the height and fill from
 * left to right.
 */
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

using Math = System.Math;

public sealed class SegmentedBarChannel
{
    public double Value { get; set; }
    public string? Label { get; init; }
}

public sealed class SegmentedBarConfig
{
    public double MinValue { get; init; } = 0.0;
    public double MaxValue { get; init; } = 100.0;
    public int SegmentCount { get; init; } = 20;
    public double SegmentGap { get; init; } = 2.0;
    public LinearGaugeOrientation Orientation { get; init; } = LinearGaugeOrientation.Vertical;
    public ChartColor OffColor { get; init; } = ChartColor.FromRgb(40, 40, 40);

    /// <summary>
    /// Fractions are segment start positions, with the start inclusive and the end exclusive. With
    /// 20 segments, the defaults colour segments 0 to 11 green, 12 to 15 yellow and 16 to 19 red.
    /// </summary>
    public IReadOnlyList<SegmentColorRange> SegmentColors { get; init; } =
    [
        new SegmentColorRange { StartFraction = 0.0, EndFraction = 0.6, Color = ChartColor.FromRgb(0, 200, 0) },
        new SegmentColorRange { StartFraction = 0.6, EndFraction = 0.8, Color = ChartColor.FromRgb(255, 200, 0) },
        new SegmentColorRange { StartFraction = 0.8, EndFraction = 1.0, Color = ChartColor.FromRgb(255, 0, 0) }
    ];

    /// <summary>
    /// The default single channel has value 0, so its bar draws fully off.
    /// </summary>
    public IReadOnlyList<SegmentedBarChannel> Channels { get; init; } = [new SegmentedBarChannel()];
    public double BarSpacing { get; init; } = 8.0;
}

public sealed class SegmentColorRange
{
    public double StartFraction { get; init; }
    public double EndFraction { get; init; }
    public ChartColor Color { get; init; }
}

public sealed class SegmentedBarSeries : IRenderableSeries
{
    public IDataSeries DataSeries { get; set; }
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public SegmentedBarConfig Config { get; set; } = new();

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var cfg = Config;
        var bounds = passData.SeriesRect;
        int channelCount = cfg.Channels.Count;
        // With no channels or segments there is nothing to lay out, and nothing is drawn.
        if (channelCount == 0 || cfg.SegmentCount < 1) return;

        bool isVertical = cfg.Orientation == LinearGaugeOrientation.Vertical;
        // totalBarLength is the span shared across all bars, while barCrossLength is the length of
        // each bar along its fill direction.
        double totalBarLength = isVertical ? bounds.Width * 0.8 : bounds.Height * 0.8;
        double barCrossLength = isVertical ? bounds.Height * 0.85 : bounds.Width * 0.85;

        // Example: a width of 200 gives a span of 160; two channels with spacing 8 get (160 - 8) /
        // 2 = 76 each. The minimum of 1 keeps crowded bars visible.
        double barWidth = (totalBarLength - (channelCount - 1) * cfg.BarSpacing) / channelCount;
        if (barWidth < 1.0) barWidth = 1.0;

        double baseX = isVertical
            ? bounds.X + (bounds.Width - totalBarLength) / 2.0
            : bounds.Y + (bounds.Height - totalBarLength) / 2.0;

        double baseY = isVertical
            ? bounds.Y + (bounds.Height - barCrossLength) / 2.0
            : bounds.X + (bounds.Width - barCrossLength) / 2.0;

        // Example: a height of 200 gives 170 along the bar; 20 segments with gap 2 are each (170 -
        // 38) / 20 = 6.6 long.
        double segmentLength = (barCrossLength - (cfg.SegmentCount - 1) * cfg.SegmentGap) / cfg.SegmentCount;

        for (int ch = 0; ch < channelCount; ch++)
        {
            double barOffset = baseX + ch * (barWidth + cfg.BarSpacing);
            double valueRange = cfg.MaxValue - cfg.MinValue;
            double fraction = valueRange != 0.0
                ? Math.Clamp((cfg.Channels[ch].Value - cfg.MinValue) / valueRange, 0.0, 1.0)
                : 0.0;
            // Rounds to the nearest whole segment; value 42 on a 0 to 100 scale lights 8.4,
            // rounding to 8 of 20. A zero-width range lights none.
            int litSegments = (int)Math.Round(fraction * cfg.SegmentCount);

            for (int seg = 0; seg < cfg.SegmentCount; seg++)
            {
                // Colour depends on the segment's position in the bar, not on the channel's value.
                double segFraction = (double)seg / cfg.SegmentCount;
                ChartColor segColor = seg < litSegments
                    ? GetSegmentColor(segFraction, cfg)
                    : cfg.OffColor;

                double segX = baseY + seg * (segmentLength + cfg.SegmentGap);

                Rect segRect;
                if (isVertical)
                {
                    // Counts up from the bottom edge, so segment 0 occupies baseY + 163.4 to baseY
                    // + 170 in the example above.
                    double segY = baseY + barCrossLength - (seg + 1) * (segmentLength + cfg.SegmentGap) + cfg.SegmentGap;
                    segRect = new Rect(barOffset, segY, barWidth, segmentLength);
                }
                else
                {
                    // segX is used only here; horizontal bars fill from the left.
                    segRect = new Rect(segX, barOffset, segmentLength, barWidth);
                }

                commands.Add(new RenderCommand
                {
                    Type = RenderCommandType.FillRect,
                    Bounds = segRect,
                    FillColor = segColor
                });
            }
        }
    }

    /// <summary>
    /// The first matching range wins. A fraction outside every range falls back to the last range's
    /// colour, and an empty list yields white.
    /// </summary>
    private static ChartColor GetSegmentColor(double fraction, SegmentedBarConfig cfg)
    {
        foreach (var range in cfg.SegmentColors)
        {
            if (fraction >= range.StartFraction && fraction < range.EndFraction)
                return range.Color;
        }
        if (cfg.SegmentColors.Count > 0)
            return cfg.SegmentColors[^1].Color;
        return ChartColor.FromRgb(255, 255, 255);
    }
}
