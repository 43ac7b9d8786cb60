using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Styling;

/// <summary>
/// Defines the visual style of a series.
/// </summary>
public sealed class SeriesStyle
{
    /// <summary>Line/stroke color.</summary>
    public ChartColor Stroke { get; set; } = ChartColor.FromRgb(79, 195, 247);

    /// <summary>Fill color (area, bar).</summary>
    public ChartColor Fill { get; set; } = ChartColor.Transparent;

    /// <summary>Stroke thickness in pixels.</summary>
    public double StrokeThickness { get; set; } = 1.5;

    /// <summary>Dash pattern for the line (solid, dash, etc.).</summary>
    public DashStyle DashStyle { get; set; }

    /// <summary>Overall opacity multiplier (0-1).</summary>
    public double Opacity { get; set; } = 1;

    /// <summary>Marker style for scatter/line series.</summary>
    public MarkerStyle? Marker { get; set; }
}

/// <summary>
/// Marker style for point series.
/// </summary>
public sealed class MarkerStyle
{
    /// <summary>Marker shape.</summary>
    public MarkerType Type { get; set; }

    /// <summary>Marker size in pixels.</summary>
    public double Size { get; set; } = 8;

    /// <summary>Marker fill color.</summary>
    public ChartColor Fill { get; set; } = ChartColor.FromRgb(79, 195, 247);

    /// <summary>Marker stroke color.</summary>
    public ChartColor Stroke { get; set; } = ChartColor.Transparent;

    /// <summary>Marker stroke thickness.</summary>
    public double StrokeThickness { get; set; } = 1;
}
