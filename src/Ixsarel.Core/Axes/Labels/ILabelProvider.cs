namespace Ixsarel.Core.Axes.Labels;

/// <summary>
/// Formats axis values as label text.
/// </summary>
public interface ILabelProvider
{
    /// <summary>
    /// The cursor label may use more precision than the axis label.
    /// </summary>
    string FormatLabel(double value);
    string FormatCursorLabel(double value);
}
