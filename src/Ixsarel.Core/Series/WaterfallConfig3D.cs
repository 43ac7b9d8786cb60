/*
 * Immutable record of waterfall settings, set only through initializers; defaults span -120 to 0
 * dB, keep 100 rows spaced 0.1 apart, with Thermal palette and full opacity.
 */
namespace Ixsarel.Core.Series;

/// <summary>Configuration for 3D spectrogram waterfall visualization.</summary>
public sealed record WaterfallConfig3D
{
    public double MinDb { get; init; } = -120.0;
    public double MaxDb { get; init; } = 0.0;
    public HeatmapPalette3D Palette { get; init; } = HeatmapPalette3D.Thermal;
    public int MaxRows { get; init; } = 100;
    public float FrameSpacing { get; init; } = 0.1f;
    public float HeightScale { get; init; } = 1.0f;
    public float Opacity { get; init; } = 1.0f;
}
