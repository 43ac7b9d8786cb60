/*
 * Enumeration naming scene layer kinds, declared from Background through to Modifiers.
 */
namespace Ixsarel.Core.Rendering.Scene;

public enum LayerType
{
    Background,
    Gridlines,
    Series,
    Axes,
    Annotations,
    Modifiers,
}
