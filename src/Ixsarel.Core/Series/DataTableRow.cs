namespace Ixsarel.Core.Series;

/// <summary>Represents a single row in the data table series with timestamp, value, change delta, and rate.</summary>
public sealed class DataTableRow
{
    /// <summary>Timestamp of the data point.</summary>
    public DateTime Timestamp { get; init; }
    /// <summary>Current value at this timestamp.</summary>
    public double Value { get; init; }
    /// <summary>Change from the previous value (value - previous).</summary>
    public double Delta { get; init; }
    /// <summary>Rate of change (delta / time diff).</summary>
    public double Rate { get; init; }
}
