/*
 * Immutable, init-only settings for a 3D polar surface: mode, palette, height scale, opacity,
 * wireframe toggle and default color.
 */
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Series;

public sealed record PolarSurfaceConfig3D
{
    public PolarMode3D Mode { get; init; }
    public HeatmapPalette3D Palette { get; init; }
    /// <summary>
    /// When not set, HeightScale and Opacity are both 1.
    /// </summary>
    public float HeightScale { get; init; } = 1.0f;
    public float Opacity { get; init; } = 1.0f;
    public bool ShowWireframe { get; init; } = false;
    public ChartColor DefaultColor { get; init; } = new(100, 149, 237, 255);
}
