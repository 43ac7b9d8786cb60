/*
 * Immutable, init-only settings for a 3D bubble series, covering palette, weight range, color,
 * opacity, radius and optional pulse.
 */
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Series;

public sealed record BubbleConfig3D
{
    public HeatmapPalette3D Palette { get; init; }
    /// <summary>
    /// When neither is set, MinW is 0 and MaxW is 1, giving a weight range of 0 to 1.
    /// </summary>
    public double MinW { get; init; }
    public double MaxW { get; init; } = 1.0;
    public ChartColor DefaultColor { get; init; } = new(70, 130, 180, 255);
    public float Opacity { get; init; } = 1.0f;
    public float DefaultRadius { get; init; } = 0.05f;
    public bool EnablePulse { get; init; } = false;
    public float PulseFrequency { get; init; } = 1.0f;
    public float PulseAmplitude { get; init; } = 0.1f;
}
