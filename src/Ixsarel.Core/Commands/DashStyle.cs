namespace Ixsarel.Core.Commands;

/// <summary>Stroke pattern for drawn shapes.</summary>
public enum DashStyle
{
    /// <summary>A solid, continuous stroke.</summary>
    Solid,

    /// <summary>A dashed pattern.</summary>
    Dash,

    /// <summary>A dotted pattern.</summary>
    Dot,

    /// <summary>An alternating dash and dot pattern.</summary>
    DashDot,

    /// <summary>A dash, dot, dot pattern.</summary>
    DashDotDot,
}
