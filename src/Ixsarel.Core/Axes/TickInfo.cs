namespace Ixsarel.Core.Axes;

/// <summary>
/// Information about a single tick mark on an axis.
/// </summary>
public readonly struct TickInfo
{
    /// <summary>The data-space value of the tick.</summary>
    public double DataValue { get; }

    /// <summary>The formatted label to display.</summary>
    public string Label { get; }

    /// <summary>True if this is a major tick (gets a label and larger mark).</summary>
    public bool IsMajor { get; }

    /// <summary>
    /// Label may be empty for minor ticks; this type does not check it.
    /// </summary>
    public TickInfo(double dataValue, string label, bool isMajor)
    {
        DataValue = dataValue;
        Label = label;
        IsMajor = isMajor;
    }
}
