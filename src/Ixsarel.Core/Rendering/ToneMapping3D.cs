using System.Numerics;
using System.Runtime.CompilerServices;

namespace Ixsarel.Core.Rendering;

using Math = System.Math;

/// <summary>
/// CPU-side tone mapping operators for HDR → LDR conversion.
///
/// These run on the float HDR buffer after bloom compositing,
/// before the final byte conversion.
///
/// All operators are pure value-type computations —
/// no allocations, no virtual dispatch, fully inlinable.
/// </summary>
public static class ToneMapping3D
{
    /// <summary>
    /// Reinhard tone mapping: <c>L_out = L_in / (1 + L_in)</c>
    ///
    /// Simple, stable, preserves relative luminance.
    /// Fast — 3 divisions, no exp/log.
    /// Good default for most chart backgrounds.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector3 Reinhard(Vector3 hdrColor)
    {
        // Each channel is mapped on its own. 1 maps to 0.5 and 3 maps to 0.75, and the output
        // approaches 1 but never reaches it for positive input.
        return new Vector3(
            hdrColor.X / (1.0f + hdrColor.X),
            hdrColor.Y / (1.0f + hdrColor.Y),
            hdrColor.Z / (1.0f + hdrColor.Z));
    }

    /// <summary>
    /// ACES Filmic tone mapping (Narkowicz 2015 approximation).
    /// Produces higher contrast and more saturated highlights than Reinhard.
    /// Slightly more expensive than Reinhard.
    /// Ideal when bloom is present — preserves bloom glow without
    /// over-clipping bright areas.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector3 AcesFilmic(Vector3 hdrColor)
    {
        // Narkowicz approximation: ACES = (x*(2.51x+0.03)) / (x*(2.43x+0.59)+0.14)
        return new Vector3(
            Math.Clamp(AcesChannel(hdrColor.X, 2.51f, 0.03f, 2.43f, 0.59f, 0.14f), 0f, 1f),
            Math.Clamp(AcesChannel(hdrColor.Y, 2.51f, 0.03f, 2.43f, 0.59f, 0.14f), 0f, 1f),
            Math.Clamp(AcesChannel(hdrColor.Z, 2.51f, 0.03f, 2.43f, 0.59f, 0.14f), 0f, 1f));
    }

    /// <summary>
    /// Luminance extraction for bloom thresholding.
    /// Standard BT.709 coefficients — correct for display-referred colour space.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Luminance(Vector3 color) =>
        0.2126f * color.X + 0.7152f * color.Y + 0.0722f * color.Z;

    /// <summary>
    /// Extracts HDR pixels above the bloom threshold.
    /// Pixels below threshold map to (0,0,0) — no bloom contribution.
    /// Uses a smooth soft-knee rolloff rather than a hard cut to avoid aliasing.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector3 ExtractBloom(Vector3 color, float threshold)
    {
        float lum = Luminance(color);
        // Luminance exactly at the threshold returns zero, so the scaled output below starts from
        // zero with no jump.
        if (lum <= threshold) return Vector3.Zero;
        // Soft knee: scale factor rises linearly above threshold
        float scale = (lum - threshold) / Math.Max(lum, 1e-5f);
        return color * scale;
    }

    // ── Private ───────────────────────────────────────────────────────────────

    /// <summary>
    /// Narkowicz ACES channel formula.
    /// Called 3× per pixel; the caller clamps the result to [0, 1].
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static float AcesChannel(float x, float a, float b, float c, float d, float e)
        => (x * (a * x + b)) / (x * (c * x + d) + e);
}
