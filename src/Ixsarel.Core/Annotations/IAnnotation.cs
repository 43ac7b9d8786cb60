using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Annotations;

/// <summary>
/// Common contract for chart annotations.
/// </summary>
public interface IAnnotation
{
    string Id { get; }
    string Text { get; set; }
    bool IsVisible { get; set; }
    /// <summary>
    /// This value is the discriminator written to JSON and matched on load.
    /// </summary>
    string AnnotationType { get; }
    object? Tag { get; set; }
}
