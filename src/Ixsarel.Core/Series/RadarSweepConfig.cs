/*
 * Holds the data and styling for a radar sweep display: targets placed by normalized range and a
 * bearing in degrees, shaded warning sectors between a start and an end bearing, and colours for
 * the background, range rings, sweep, targets, crosshair and labels. The sweep angle, targets and
 * sectors can be replaced after construction, while the ring count, sweep length, colours and font
 * size are init-only.
 */
using System;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Rendering;

namespace Ixsarel.Core.Series;

public sealed class RadarTarget
{
    public double RangeNormalized { get; init; }
    public double BearingDeg { get; init; }
    public double Intensity { get; init; } = 1.0f;
}

public sealed class WarningSector
{
    public double StartBearingDeg { get; init; }
    public double EndBearingDeg { get; init; }
    public ChartColor Color { get; init; } = ChartColor.FromArgb(40, 255, 0, 0);
}

public sealed class RadarSweepConfig
{
    public double SweepAngleDeg { get; set; } = 0;
    public RadarTarget[] Targets { get; set; } = Array.Empty<RadarTarget>();
    public WarningSector[] WarningSectors { get; set; } = Array.Empty<WarningSector>();
    public int RangeRingCount { get; init; } = 4;
    public double SweepLengthDeg { get; init; } = 30;
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(5, 15, 5);
    public ChartColor RingColor { get; init; } = ChartColor.FromRgb(0, 60, 0);
    public ChartColor SweepColor { get; init; } = ChartColor.FromArgb(100, 0, 255, 0);
    public ChartColor TargetColor { get; init; } = ChartColor.FromRgb(0, 255, 0);
    public ChartColor CrosshairColor { get; init; } = ChartColor.FromRgb(0, 60, 0);
    public ChartColor LabelColor { get; init; } = ChartColor.FromRgb(0, 180, 0);
    public double LabelFontSize { get; init; } = 9f;
}
