namespace Ixsarel.Core.Rendering;

/// <summary>
/// FXAA (Fast Approximate Anti-Aliasing) post-process effect.
///
/// Single-pass edge detection + blend.
/// Improves point edge and line aliasing in
/// scatter plots and surface wireframes.
///
/// Should run last in the stack (after tone mapping, on LDR output).
/// </summary>
public sealed class FxaaEffect3D : IPostProcessEffect3D
{
    /// <inheritdoc />
    public string Name => "FXAA";

    /// <inheritdoc />
    public bool Enabled { get; set; } = true;

    /// <inheritdoc />
    public int Order => 300;

    /// <summary>
    /// Edge detection threshold. Lower = more edges detected = more blur.
    /// Default 0.166 is the standard FXAA quality setting.
    /// </summary>
    public float EdgeThreshold { get; set; } = 0.166f;

    /// <summary>
    /// Minimum contrast threshold. Pixels with lower contrast
    /// than this are not anti-aliased (avoids blurring noise).
    /// </summary>
    public float EdgeThresholdMin { get; set; } = 0.0625f;
}
