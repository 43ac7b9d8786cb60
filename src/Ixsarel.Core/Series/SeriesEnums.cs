/*
 * Enumerations of options for specialised series, covering alarms, audio, tables, gauges, maps,
 * measurements, surfaces, spectrograms, triggering and windowing. No member has an explicit value,
 * so members count up from zero in declared order, and a default-initialised field takes the first
 * member.
 */
namespace Ixsarel.Core.Series;

public enum AlarmState
{
    /// <summary>
    /// Normal is 0, so an uninitialised AlarmState field reads as Normal.
    /// </summary>
    Normal,
    Active,
    Acknowledged,
}

public enum AlarmSeverity
{
    /// <summary>
    /// Info, Warning and Critical are 0, 1 and 2, so numeric comparisons rank them in that order.
    /// </summary>
    Info,
    Warning,
    Critical,
}

public enum AmplitudeUnit
{
    DbFs,
    DbSpl,
}

public enum AnnotationShape {
    /// <summary>
    /// None is 0 and so is the default AnnotationShape.
    /// </summary>
    None,
    Circle,
    Rectangle,
    Arrow,
}

public enum ControlInputType {
    Slider,
    Toggle,
    Dial,
}

public enum DataTableColumn {
    Timestamp,
    Value,
    Delta,
    Rate,
}

public enum DataTableSortOrder {
    Ascending,
    Descending,
}

public enum FrequencyScale {
    Linear,
    Logarithmic,
}

public enum GnssConstellation
{
    Gps,
    Glonass,
    Galileo,
    BeiDou,
}

public enum HeatmapPalette
{
    Thermal,
    Rainbow,
    Viridis,
    Inferno,
    Diverging,
}

/// <summary>
/// Indicates the current trend direction of a sparkline data series. Down, Stable and Up are 0, 1
/// and 2, so numeric comparisons follow that order.
/// </summary>
public enum TrendDirection {
    Down,
    Stable,
    Up,
}

public enum LinearGaugeFillDirection {
    StartToEnd,
    CenterOut,
}

public enum LinearGaugeOrientation {
    Horizontal,
    Vertical,
}

public enum MapProjection
{
    Mercator,
    Equirectangular,
}

public enum MathOp {
    Add,
    Subtract,
    Multiply,
    Fft,
}

public enum MeasurementKind {
    Vpp,
    Rms,
    Frequency,
    Period,
    DutyCycle,
    RiseTime,
}

public enum SurfaceRenderMode
{
    Wireframe,
    Solid,
    WireframeAndSolid,
}

public enum SurfaceConnectivity
{
    Grid,
    Delaunay,
    RbfInterpolated,
}

public enum SpectrogramPalette
{
    Rainbow,
    Grayscale,
    Thermal,
    BlueHot,
}

public enum TriggerMode {
    Auto,
    Normal,
    Single,
}

public enum TriggerSlope {
    Rising,
    Falling,
}

public enum WeightingCurve {
    /// <summary>
    /// None is 0 and so is the default WeightingCurve.
    /// </summary>
    None,
    A,
    C,
}

public enum WindowFunction {
    /// <summary>
    /// None is 0 and so is the default WindowFunction.
    /// </summary>
    None,
    Hann,
    Hamming,
    Blackman,
}
