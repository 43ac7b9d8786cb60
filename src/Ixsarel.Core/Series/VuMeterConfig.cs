/*
 * Holds the settings and current levels for a VU meter series: the dB scale, warning and clip
 * levels, timing values, orientation, colours and label font size.
 */
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Series;

/// <summary>Configuration for VU Meter series.</summary>
public sealed class VuMeterConfig
{
    public double ReferenceDb { get; init; } = 0.0;
    /// <summary>
    /// RmsLevel and PeakLevel are the only settable members. Every other property is init-only, so
    /// the levels can be updated after construction while the rest stays fixed.
    /// </summary>
    public double RmsLevel { get; set; }
    public double PeakLevel { get; set; }
    /// <summary>
    /// ClipDb has no initializer, so it defaults to 0.0.
    /// </summary>
    public double ClipDb { get; init; }
    /// <summary>
    /// The default scale runs from −60 to +6 dB, a 66 dB span.
    /// </summary>
    public double MinDb { get; init; } = -60.0;
    public double MaxDb { get; init; } = 6.0;

    /// <summary>Attack time in ms.</summary>
    public double AttackTimeMs { get; init; } = 300.0;
    /// <summary>Release time in ms.</summary>
    public double ReleaseTimeMs { get; init; } = 300.0;
    /// <summary>Peak hold time in ms.</summary>
    public double PeakHoldTimeMs { get; init; } = 1500.0;

    /// <summary>Meter orientation (default: Vertical).</summary>
    public LinearGaugeOrientation Orientation { get; init; } = LinearGaugeOrientation.Vertical;

    public ChartColor NormalColor { get; init; } = ChartColor.FromRgb(0, 200, 0);
    public ChartColor WarningColor { get; init; } = ChartColor.FromRgb(255, 200, 0);
    public ChartColor ClipColor { get; init; } = ChartColor.FromRgb(255, 0, 0);
    public double WarningDb { get; init; } = -6.0;
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(30, 30, 30);
    public ChartColor PeakMarkerColor { get; init; } = ChartColor.FromRgb(255, 255, 255);
    public ChartColor ReferenceLevelColor { get; init; } = ChartColor.FromRgb(200, 200, 0);
    public double LabelFontSize { get; init; } = 9.0;
    public ChartColor LabelColor { get; init; } = ChartColor.FromRgb(180, 180, 180);
}
