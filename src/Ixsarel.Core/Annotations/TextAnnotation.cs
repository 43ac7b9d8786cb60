using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Annotations;

/// <summary>
/// A text label attached to a data point or screen position.
/// </summary>
public sealed class TextAnnotation : AnnotationBase
{
    public override string AnnotationType => "Text";
    public double X { get; set; }
    public double Y { get; set; }
    /// <summary>
    /// Offset in screen units from the anchor point, 10 right and 10 up by default if Y grows
    /// downward.
    /// </summary>
    public Vec2 ScreenOffset { get; set; } = new(10, -10);
}
