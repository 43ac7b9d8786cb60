namespace Ixsarel.Core.Axes.Labels;

/// <summary>
/// Formats numeric values with a configurable number of decimal places.
/// </summary>
public sealed class NumericLabelProvider : ILabelProvider
{
    public int DecimalPlaces { get; set; } = 2;

    public string FormatLabel(double value) => value.ToString($"F{DecimalPlaces}");
    /// <summary>
    /// The cursor readout shows two more decimals than the axis labels.
    /// </summary>
    public string FormatCursorLabel(double value) => value.ToString($"F{DecimalPlaces + 2}");
}
