/*
 * Immutable record of volumetric heatmap settings, set only through initializers or a
 * with-expression; defaults are 256 steps, quarter render scale, a 0 to 1 value range, Inferno
 * palette and unit axis scales.
 */
namespace Ixsarel.Core.Series;

/// <summary>Configuration for volumetric 3D heatmaps using ray-marching.</summary>
public sealed record VolumetricHeatmapConfig3D
{
    public int MaxSteps { get; init; } = 256;
    public float RenderScale { get; init; } = 0.25f;
    public double MinValue { get; init; } = 0.0;
    public double MaxValue { get; init; } = 1.0;
    public float Opacity { get; init; } = 1.0f;
    public HeatmapPalette3D Palette { get; init; } = HeatmapPalette3D.Inferno;
    public float ScaleX { get; init; } = 1.0f;
    public float ScaleY { get; init; } = 1.0f;
    public float ScaleZ { get; init; } = 1.0f;
}
