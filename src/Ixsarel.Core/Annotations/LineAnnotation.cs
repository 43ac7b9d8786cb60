/*
 * A two-point segment in data coordinates. Its "Line" type string and default thickness of 2 match
 * AnnotationSerializer's case and fallback, but LineColor is not serialized.
 */
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Annotations;

/// <summary>
/// A line segment annotation connecting two points.
/// </summary>
public sealed class LineAnnotation : AnnotationBase
{
    public override string AnnotationType => "Line";
    public double X1 { get; set; }
    public double Y1 { get; set; }
    public double X2 { get; set; }
    public double Y2 { get; set; }
    public ChartColor LineColor { get; set; } = ChartColor.FromArgb(255, 137, 180, 250);
    public double LineThickness { get; set; } = 2;
}
