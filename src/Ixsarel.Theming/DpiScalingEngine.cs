using Ixsarel.Core.Primitives;

namespace Ixsarel.Theming;

/// <summary>
/// Handles DPI-aware scaling for logical coordinates.
/// </summary>
public sealed class DpiScalingEngine
{
    /// <summary>
    /// Current DPI setting (e.g. 96 for 100%, 120 for 125%).
    /// </summary>
    public double Dpi { get; set; } = 96.0;

    /// <summary>
    /// Application scaling override scale (1.0 default).
    /// </summary>
    public double UserScaleFactor { get; set; } = 1.0;

    /// <summary>
    /// Combined effective scaling factor.
    /// </summary>
    public double EffectiveScale => (Dpi / 96.0) * UserScaleFactor;

    /// <summary>
    /// Converts a logical pixel length to physical device pixels.
    /// </summary>
    public double Scale(double logicalValue) => logicalValue * EffectiveScale;

    /// <summary>
    /// Calculates the scaled font size based on the base theme typography and current scaling state.
    /// </summary>
    public double ScaleFont(double baseFontSize, double typographyScale = 1.0) => baseFontSize * typographyScale * EffectiveScale;

    /// <summary>
    /// Calculates the scaled stroke thickness.
    /// </summary>
    public double ScaleStroke(double logicalThickness) => logicalThickness * EffectiveScale;

    /// <summary>
    /// Scales an entire logical rectangle boundary.
    /// </summary>
    public Rect ScaleRect(Rect logicalRect)
    {
        // The factor is read once so all four edges use the same value. For example, 144 dpi with
        // a user factor of 1.25 gives 1.5 × 1.25 = 1.875, and a rectangle (10, 20, 100, 40)
        // becomes (18.75, 37.5, 187.5, 75).
        var s = EffectiveScale;
        // Width and height are scaled independently of the origin. A Dpi or user factor of 0
        // collapses the rectangle to zero size at the origin.
        return new Rect(
            logicalRect.X * s,
            logicalRect.Y * s,
            logicalRect.Width * s,
            logicalRect.Height * s);
    }
}
