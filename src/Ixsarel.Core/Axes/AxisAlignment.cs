namespace Ixsarel.Core.Axes;

/// <summary>Side of the plot area an axis is attached to.</summary>
public enum AxisAlignment
{
    /// <summary>
    /// The explicit values fix each side's number, so reordering members does not change stored
    /// values.
    /// </summary>
    Left = 0,
    Top = 1,
    Right = 2,
    Bottom = 3,
}
