/*
 * Each of the four measurement tools computes Value from its own coordinates on every read, so
 * changing a coordinate updates Value and FormattedResult without a recalculation step.
 * FormattedResult shows four decimals and appends Unit only when Unit is non-empty.
 */
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Annotations;

using Math = System.Math;

/// <summary>
/// A 2D distance measurement between two points.
/// </summary>
public sealed class DistanceMeasurement : IMeasurementTool
{
    public string Name => "Distance";
    public string MeasurementType => "Distance";
    public double X1 { get; set; }
    public double Y1 { get; set; }
    public double X2 { get; set; }
    public double Y2 { get; set; }
    /// <summary>
    /// Euclidean distance: for example, (0,0) to (3,4) gives 5, shown as "5.0000 m" when Unit is
    /// "m".
    /// </summary>
    public double Value
    {
        get
        {
            double dx = X2 - X1;
            double dy = Y2 - Y1;
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
    /// <summary>
    /// Signed, unlike Value, so direction is kept: swapping the two points flips the sign.
    /// </summary>
    public double DeltaX => X2 - X1;
    public double DeltaY => Y2 - Y1;
    public string Unit { get; set; } = "";
    public string FormattedResult => string.IsNullOrEmpty(Unit) ? $"{Value:F4}" : $"{Value:F4} {Unit}";
}

/// <summary>
/// An area measurement of a rectangle in data space.
/// </summary>
public sealed class AreaMeasurement : IMeasurementTool
{
    public string Name => "Area";
    public string MeasurementType => "Area";
    public double X1 { get; set; }
    public double Y1 { get; set; }
    public double X2 { get; set; }
    public double Y2 { get; set; }
    /// <summary>
    /// Absolute, so corner order does not matter: (4,3) and (1,1) give 3 × 2 = 6, formatted as
    /// "6.0000 m²" when Unit is "m".
    /// </summary>
    public double Value => Math.Abs((X2 - X1) * (Y2 - Y1));
    public double Width => Math.Abs(X2 - X1);
    public double Height => Math.Abs(Y2 - Y1);
    public string Unit { get; set; } = "";
    public string FormattedResult => string.IsNullOrEmpty(Unit) ? $"{Value:F4}" : $"{Value:F4} {Unit}²";
}

/// <summary>
/// A point measurement — displays coordinates at a clicked point.
/// </summary>
public sealed class PointMeasurement : IMeasurementTool
{
    public string Name => "Point";
    public string MeasurementType => "Point";
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }
    /// <summary>
    /// Value reports Y. Z is stored but used by neither Value nor FormattedResult.
    /// </summary>
    public double Value => Y;
    public int DataIndex { get; set; } = -1;
    public string Unit { get; set; } = "";
    public string FormattedResult => string.IsNullOrEmpty(Unit)
        ? $"({X:F4}, {Y:F4})"
        : $"({X:F4}, {Y:F4}) {Unit}";
}

/// <summary>
/// A profile measurement — extracts a 1D slice through a 2D dataset.
/// </summary>
public sealed class ProfileMeasurement : IMeasurementTool
{
    public string Name => "Profile";
    public string MeasurementType => "Profile";
    public double StartX { get; set; }
    public double StartY { get; set; }
    public double EndX { get; set; }
    public double EndY { get; set; }
    public double ProfileLength
    {
        get
        {
            double dx = EndX - StartX;
            double dy = EndY - StartY;
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
    /// <summary>
    /// Value is the straight-line length between the end points. Samples are assigned by the
    /// caller, and only their count reaches FormattedResult.
    /// </summary>
    public double Value => ProfileLength;
    /// <summary>Sample values along the profile as (X, Y) pairs.</summary>
    public IReadOnlyList<(double X, double Y)> Samples { get; set; } = [];
    public string Unit { get; set; } = "";
    public string FormattedResult => string.IsNullOrEmpty(Unit)
        ? $"Profile: {ProfileLength:F4} ({Samples.Count} samples)"
        : $"Profile: {ProfileLength:F4} {Unit} ({Samples.Count} samples)";
}
