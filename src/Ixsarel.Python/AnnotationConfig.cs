/*
 * Holds one annotation's settings as a mutable set of properties that each start from a default,
 * so a caller assigns only what differs; nothing here validates or converts the values.
 */
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;

namespace Ixsarel.Python;

public sealed class AnnotationConfig
{
    public string Type { get; set; } = "hline";
    /// <summary>
    /// When unassigned, all four coordinates start at zero.
    /// </summary>
    public double X1 { get; set; }
    public double Y1 { get; set; }
    public double X2 { get; set; }
    public double Y2 { get; set; }
    public string? Text { get; set; }
    public string? Label { get; set; }
    public ChartColor StrokeColor { get; set; } = ChartColor.FromRgb(255, 100, 50);
    public ChartColor FillColor { get; set; } = ChartColor.Transparent;
    public double StrokeThickness { get; set; } = 1.0;
    public double FontSize { get; set; } = 12.0;
    public DashStyle DashStyle { get; set; }
    public string? FontFamily { get; set; }
    public double Opacity { get; set; } = 1.0;
    public double Size { get; set; } = 12.0;
    public bool UseDataCoordinates { get; set; } = true;
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
}
