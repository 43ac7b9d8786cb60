/*
 * Holds settings for a minimap overview and contains no drawing code of its own. DataMin and
 * DataMax give the full data range. ViewportStart and ViewportEnd mark the visible span in the
 * same units, and the defaults show the whole 0–100 range. OverviewValues, the colours and the
 * line thicknesses set how the overview and the viewport rectangle look.
 */
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Rendering;
using Ixsarel.Core.Math;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>
/// Configuration for the chart minimap overview.
/// </summary>
public sealed class MiniMapConfig
{
    public double DataMin { get; init; }
    public double DataMax { get; init; } = 100;
    /// <summary>
    /// The viewport bounds are the only settable fields, so the visible span can move while the
    /// data range and styling stay fixed after construction.
    /// </summary>
    public double ViewportStart { get; set; }
    public double ViewportEnd { get; set; } = 100;
    public double[] OverviewValues { get; init; } = [];
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(15, 15, 20);
    public ChartColor OverviewColor { get; init; } = ChartColor.FromRgb(60, 100, 160);
    public ChartColor ViewportRectColor { get; init; } = ChartColor.FromRgb(255, 255, 255);
    public ChartColor ViewportFillColor { get; init; } = ChartColor.FromArgb(40, 100, 160, 255);
    public double OverviewThickness { get; init; } = 1;
    public double ViewportBorderThickness { get; init; } = 1.5;
}
