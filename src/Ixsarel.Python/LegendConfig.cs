/*
 * Holds a legend's appearance settings and its entries as mutable properties with defaults;
 * Position, Orientation and MarkerShape are plain strings, so nothing here checks their values.
 */
using Ixsarel.Core.Primitives;

namespace Ixsarel.Python;

public sealed class LegendConfig
{
    public string Position { get; set; } = "top_right";
    public string Orientation { get; set; } = "vertical";
    public double FontSize { get; set; } = 11.0;
    public string FontFamily { get; set; } = "Segoe UI";
    public ChartColor BackgroundColor { get; set; } = ChartColor.FromArgb(200, 30, 30, 30);
    public ChartColor TextColor { get; set; } = ChartColor.FromRgb(230, 230, 230);
    public ChartColor BorderColor { get; set; } = ChartColor.FromArgb(80, 128, 128, 128);
    public double Padding { get; set; } = 8.0;
    /// <summary>
    /// Starts as an empty array, not null, so entries can be looped over without a null check.
    /// </summary>
    public LegendEntry[] Entries { get; set; } = [];
}

public sealed class LegendEntry
{
    public string Label { get; set; } = "";
    public ChartColor Color { get; set; } = ChartColor.White;
    public string MarkerShape { get; set; } = "line";
}
