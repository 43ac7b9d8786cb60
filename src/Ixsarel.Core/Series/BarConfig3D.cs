using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Series;

/// <summary>Configuration for <see cref="BarSeries3D"/> rendering.</summary>
public sealed record BarConfig3D
{
    /// <summary>Overall opacity multiplier. Default 1.0.</summary>
    public float Opacity { get; init; } = 1f;

    /// <summary>Bar extent along X in world units. Default 0.8.</summary>
    public float BarWidth { get; init; } = 0.8f;

    /// <summary>Bar extent along Z in world units. Default 0.8.</summary>
    public float BarDepth { get; init; } = 0.8f;

    /// <summary>Color of bars without a per-bar color. Default steel blue.</summary>
    public ChartColor DefaultColor { get; init; } = ChartColor.FromRgb(70, 130, 230);
}
