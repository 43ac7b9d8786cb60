/*
 * Holds what every annotation shares: an identity fixed at construction, visibility, an opaque Tag
 * and default styling. Subclasses add geometry and supply the AnnotationType string that
 * AnnotationSerializer switches on.
 */
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Annotations;

/// <summary>
/// Base class for all chart annotations.
/// </summary>
public abstract class AnnotationBase : IAnnotation
{
    /// <summary>
    /// Generated once per instance as 32 hex digits without hyphens; with no setter it cannot be
    /// reassigned.
    /// </summary>
    public string Id { get; } = Guid.NewGuid().ToString("N");
    public string Text { get; set; } = string.Empty;
    public bool IsVisible { get; set; } = true;
    public object? Tag { get; set; }
    public abstract string AnnotationType { get; }
    public ChartColor TextColor { get; set; } = ChartColor.White;
    public ChartColor BackgroundColor { get; set; } = ChartColor.FromArgb(200, 40, 40, 40);
    public ChartColor BorderColor { get; set; } = ChartColor.FromArgb(200, 100, 100, 100);
    public double FontSize { get; set; } = 11;
    public double Padding { get; set; } = 6;
}
