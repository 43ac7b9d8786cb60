namespace Ixsarel.Core.Commands;

/// <summary>Horizontal alignment of committed text.</summary>
public enum TextAlignment
{
    /// <summary>Text is left-aligned to the origin.</summary>
    Left,

    /// <summary>Text is centered horizontally on the origin.</summary>
    Center,

    /// <summary>Text is right-aligned to the origin.</summary>
    Right,
}
