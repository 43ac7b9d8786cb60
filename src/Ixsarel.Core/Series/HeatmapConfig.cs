using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Series;

/// <summary>
/// Configuration for <see cref="HeatmapSeries"/>.
/// </summary>
public sealed class HeatmapConfig
{
    /// <summary>
    /// 2D grid of values. Dimensions: rows × cols.  Required.
    /// Value at [r][c] is the intensity at column index c of row r.
    /// </summary>
    public double[][] Data { get; set; } = [];

    /// <summary>Minimum value mapped to the bottom of the palette. Default 0.</summary>
    public double MinValue { get; set; } = 0.0;

    /// <summary>Maximum value mapped to the top of the palette. Default 1.</summary>
    public double MaxValue { get; set; } = 1.0;

    /// <summary>Colour palette used for the heatmap fill.</summary>
    public HeatmapPalette Palette { get; set; }

    /// <summary>Background colour drawn behind the heatmap. Default near-black.</summary>
    public ChartColor BackgroundColor { get; set; } = ChartColor.FromRgb(15, 15, 20);

    /// <summary>Colour of optional grid lines between cells.</summary>
    public ChartColor GridColor { get; set; } = ChartColor.FromRgb(30, 30, 40);

    /// <summary>Whether to draw grid lines between cells. Default true.</summary>
    public bool ShowGrid { get; set; } = true;

    /// <summary>Number of rows in the grid (derived from <see cref="Data"/>).</summary>
    public int Rows => Data.Length;

    /// <summary>Number of columns in the grid (derived from first row of <see cref="Data"/>).</summary>
    public int Cols => Data.Length > 0 ? Data[0].Length : 0;
}
