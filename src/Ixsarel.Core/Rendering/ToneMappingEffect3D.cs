namespace Ixsarel.Core.Rendering;

/// <summary>
/// HDR → LDR tone mapping operator selection.
/// </summary>
public enum ToneMappingOperator
{
    /// <summary>Simple Reinhard — fast, good default for most scenes.</summary>
    Reinhard,

    /// <summary>ACES Filmic — higher contrast, cinematic look.</summary>
    AcesFilmic
}

/// <summary>
/// Tone mapping post-process effect.
/// Converts the HDR render target to LDR (0-1) output.
/// Must run after bloom (consumes HDR, produces LDR).
/// </summary>
public sealed class ToneMappingEffect3D : IPostProcessEffect3D
{
    /// <inheritdoc />
    public string Name => "ToneMapping";

    /// <inheritdoc />
    public bool Enabled { get; set; } = true;

    /// <inheritdoc />
    public int Order => 200;

    /// <summary>Tone mapping operator to apply.</summary>
    public ToneMappingOperator Operator { get; set; } = ToneMappingOperator.AcesFilmic;

    /// <summary>Exposure multiplier applied before tone mapping.</summary>
    public float Exposure { get; set; } = 1.0f;
}
