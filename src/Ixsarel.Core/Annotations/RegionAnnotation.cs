/*
 * A rectangle in data coordinates given by two corners. "Region" and the default StrokeThickness
 * of 1 match AnnotationSerializer's type string and fallback, but FillColor and StrokeColor are
 * not serialized.
 */
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Annotations;

/// <summary>
/// A shaded rectangular region in data space.
/// </summary>
public sealed class RegionAnnotation : AnnotationBase
{
    public override string AnnotationType => "Region";
    public double X1 { get; set; }
    public double Y1 { get; set; }
    public double X2 { get; set; }
    public double Y2 { get; set; }
    public ChartColor FillColor { get; set; } = ChartColor.FromArgb(60, 137, 180, 250);
    public ChartColor StrokeColor { get; set; } = ChartColor.FromArgb(180, 137, 180, 250);
    public double StrokeThickness { get; set; } = 1;
}
