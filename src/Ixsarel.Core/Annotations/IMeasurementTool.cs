namespace Ixsarel.Core.Annotations;

/// <summary>
/// Common contract for measurement tools that produce a value and a formatted result.
/// </summary>
public interface IMeasurementTool
{
    string Name { get; }
    string MeasurementType { get; }
    string FormattedResult { get; }
    /// <summary>
    /// Value's meaning differs by tool: length, area, the Y coordinate, or profile length.
    /// </summary>
    double Value { get; }
    string Unit { get; }
}
