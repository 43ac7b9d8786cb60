namespace Ixsarel.Core.Rendering;

/// <summary>
/// Chromatic aberration post-process effect.
///
/// Splits R, G, B channels by a small offset along the edge normal,
/// producing a prismatic fringe at geometry edges and point borders.
///
/// Applied as a final stylistic pass — disabled by default.
/// Best used with AcesFilmic tone mapping for a cinematic look.
/// </summary>
public sealed class ChromaticAberrationEffect3D : IPostProcessEffect3D
{
    /// <inheritdoc />
    public string Name => "ChromaticAberration";

    /// <inheritdoc />
    public bool Enabled { get; set; } = false;

    /// <inheritdoc />
    public int Order => 400;

    /// <summary>
    /// Maximum channel offset in UV space.
    /// Default 0.02 — subtle. 0.05+ = heavy stylistic effect.
    /// </summary>
    public float Strength { get; set; } = 0.02f;
}
