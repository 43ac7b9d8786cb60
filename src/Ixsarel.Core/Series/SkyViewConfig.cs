/*
 * Holds the satellite list and the display settings for a sky view. ConstellationColor gives each
 * constellation its dot colour.
 */
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>
/// One satellite's position on the sky as azimuth and elevation in degrees, along with its
/// signal-to-noise ratio in dB.
/// </summary>
public sealed class SatelliteInfo
{
    public int Prn { get; init; }
    public GnssConstellation Constellation { get; init; }
    public double AzimuthDeg { get; init; }
    public double ElevationDeg { get; init; }
    public double SnrDb { get; init; }
}

public sealed class SkyViewConfig
{
    /// <summary>
    /// Settable, unlike the init-only style values, so the list can be replaced after construction.
    /// </summary>
    public SatelliteInfo[] Satellites { get; set; } = [];
    /// <summary>
    /// SkyViewSeries scales each satellite dot from MinSatSize to MaxSatSize as its SNR rises from 0
    /// to MaxSnr.
    /// </summary>
    public double MaxSnr { get; init; } = 50.0;
    /// <summary>
    /// MinSatSize and MaxSatSize are the two ends of the SNR-based dot scale described by MaxSnr.
    /// </summary>
    public double MinSatSize { get; init; } = 6.0;
    public double MaxSatSize { get; init; } = 16.0;
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(10, 15, 25);
    public ChartColor RingColor { get; init; } = ChartColor.FromRgb(40, 50, 70);
    public ChartColor CrosshairColor { get; init; } = ChartColor.FromRgb(40, 50, 70);
    public ChartColor LabelColor { get; init; } = ChartColor.FromRgb(160, 160, 160);
    public double LabelFontSize { get; init; } = 9.0;

    /// <summary>
    /// Constellations without their own entry share a neutral grey.
    /// </summary>
    public static ChartColor ConstellationColor(GnssConstellation c) => c switch
    {
        GnssConstellation.Gps => ChartColor.FromRgb(0, 200, 0),
        GnssConstellation.Glonass => ChartColor.FromRgb(255, 80, 80),
        GnssConstellation.Galileo => ChartColor.FromRgb(80, 140, 255),
        GnssConstellation.BeiDou => ChartColor.FromRgb(255, 200, 0),
        _ => ChartColor.FromRgb(180, 180, 180)
    };
}
