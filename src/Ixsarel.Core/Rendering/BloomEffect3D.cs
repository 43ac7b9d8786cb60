namespace Ixsarel.Core.Rendering;

/// <summary>
/// HDR bloom effect — extracts bright pixels above the threshold,
/// progressively downsamples and blurs them, then adds back the glow
/// at the configured intensity.
///
/// Produces movie-quality "electric" glow when applied behind
/// atmospheric scatter points.
/// </summary>
public sealed class BloomEffect3D : IPostProcessEffect3D
{
    /// <inheritdoc />
    public string Name => "Bloom";

    /// <inheritdoc />
    public bool Enabled { get; set; } = true;

    /// <inheritdoc />
    public int Order => 100;   // early — before tone mapping

    /// <summary>
    /// Luminance threshold for bloom extraction.
    /// Only pixels brighter than this contribute to the glow.
    /// Default 0.9 — bright HDR values only.
    /// Lower values = more bloom on dark backgrounds.
    /// </summary>
    public float Threshold { get; set; } = 0.9f;

    /// <summary>
    /// Bloom glow intensity multiplier applied when compositing.
    /// 0.0 = no bloom. 1.0 = intense. Default 0.5.
    /// </summary>
    public float Intensity { get; set; } = 0.5f;

    /// <summary>
    /// Number of blur passes (downsample + gaussian blur per pass).
    /// Higher = wider glow radius.
    /// Default 4 (good default for dashboard power users).
    /// </summary>
    public int BlurLevels { get; set; } = 4;
}
