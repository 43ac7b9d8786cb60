/*
 * Holds the data and appearance settings for a donut chart, with segments that carry a value, a
 * fill and per-segment selection state. The label placement is stored as the integer value of a
 * DonutLabelPlacement member.
 */
#pragma warning disable CS1591
namespace Ixsarel.Core.Series;

using Ixsarel.Core.Primitives;

public sealed class DonutSegment
{
    public required string Label { get; init; }
    public required double Value { get; init; }
    public required ChartColor Fill { get; init; }
    public ChartColor HighlightFill { get; init; }
    public bool IsSelected { get; set; }
}

public sealed class DonutConfig
{
    public required DonutSegment[] Segments { get; init; }
    public double OuterRadiusFraction { get; set; } = 0.42;
    public double InnerRadiusFraction { get; set; } = 0.55;
    public double GapDeg { get; set; } = 1.5;
    public double ExplodeDistance { get; set; } = 12;
    public int LabelPlacement { get; set; } = (int)DonutLabelPlacement.Outside;
    public ChartColor BackgroundColor { get; set; } = ChartColor.FromRgb(24, 24, 37);
    public ChartColor StrokeColor { get; set; } = ChartColor.FromRgb(24, 24, 37);
    public double StrokeThickness { get; set; } = 1.5;
    /// <summary>
    /// Defaults to -1, which matches no array index.
    /// </summary>
    public int HoveredIndex { get; set; } = -1;
    public double FontSize { get; set; } = 12;
    public ChartColor LabelColor { get; set; } = ChartColor.FromRgb(205, 214, 244);
    public bool ShowPercentage { get; set; } = true;
}
