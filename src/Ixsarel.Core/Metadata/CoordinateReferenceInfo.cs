namespace Ixsarel.Core.Metadata;

/// <summary>
/// Immutable description of a <see href="https://epsg.io/">EPSG</see> coordinate reference system (CRS).
/// Used for geospatial rendering groundwork and coordinate transformation.
/// </summary>
public sealed record CoordinateReferenceInfo
{
    /// <summary>
    /// EPSG code identifying this CRS (e.g., 4326 for WGS 84 geographic).
    /// Set to <c>0</c> for "unknown" or "projected/local grid" reference systems that lack a formal EPSG code.
    /// </summary>  
    public int EpsgCode { get; init; }

    /// <summary>
    /// Human-readable name of the coordinate reference system.
    /// </summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// Well-Known Text (WKT) representation of the CRS definition.
    /// Empty string indicates unknown or auto-detection needed.
    /// </summary>
    public string Wkt { get; init; } = string.Empty;

    /// <summary>
    /// Whether this CRS uses geographic coordinates (latitude/longitude) or projected grid coordinates (easting/northing).
    /// </summary>
    public bool IsGeographic { get; init; }

    /// <summary>
    /// Horizontal unit for coordinate values when not geographic. Defaults to metres.
    /// </summary>
    public UnitDescriptor HorizontalUnit { get; init; } = UnitDescriptor.Meters;

    /// <summary>
    /// Vertical unit - typically elevation/depth.
    /// </summary>
    public UnitDescriptor VerticalUnit { get; init; } = UnitDescriptor.Meters;

    /// <summary>
    /// Whether this CRS has a known EPSG code (non-zero).
    /// </summary>
    public bool HasEpsgCode => EpsgCode > 0;

    /// <summary>
    /// Shared default with EpsgCode 0, so HasEpsgCode is false and ToString gives just "None". Its
    /// Wkt is empty, IsGeographic is false and both units are metres. It is one instance for every
    /// caller, so build variants with a with-expression.
    /// </summary>
    public static CoordinateReferenceInfo None { get; } = new()
    {
        Name = "None"
    };

    /// <summary>
    /// ToString gives "EPSG:4326 (WGS 84)". Coordinates are geographic, so the horizontal unit is
    /// degrees (radians in SI) while heights stay in metres.
    /// </summary>
    public static CoordinateReferenceInfo Wgs84 { get; } = new()
    {
        EpsgCode = 4326,
        Name = "WGS 84",
        IsGeographic = true,
        HorizontalUnit = new UnitDescriptor { Symbol = "°", Name = "degrees", QuantityType = "Angle", ToSiFactor = System.Math.PI / 180.0 },
        VerticalUnit = UnitDescriptor.Meters
    };

    /// <summary>
    /// Returns a human-readable summary.
    /// </summary>
    public override string ToString() => HasEpsgCode ? $"EPSG:{EpsgCode} ({Name})" : Name;
}
