/*
 * Draws a grid of coloured cells from HeatmapConfig. OnDraw fills the background, maps each value
 * linearly from MinValue..MaxValue into 0–1, turns it into a colour through PaletteColor, and
 * emits one filled rectangle per cell, row by row from the top. Thin grid lines are added on top
 * only when ShowGrid is set and neither dimension exceeds 100. PaletteColor is public and static,
 * so it can be called without a series instance; it clamps its input before handing it to the
 * private palette functions, which each assume t is already within 0–1.
 */
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Rendering;
using Ixsarel.Core.Math;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>
/// Renders a 2D heatmap/spectrogram series.
/// </summary>
public sealed class HeatmapSeries : IRenderableSeries
{
    public IDataSeries? DataSeries { get; set; }

    /// <summary>
    /// Clamping here means every palette helper sees only 0–1, so out-of-range data takes the end
    /// colours. A palette value not listed falls back to mid grey.
    /// </summary>
    public static ChartColor PaletteColor(HeatmapPalette palette, double t)
    {
        t = System.Math.Clamp(t, 0, 1);
        return palette switch
        {
            HeatmapPalette.Thermal => ThermalColor(t),
            HeatmapPalette.Rainbow => RainbowColor(t),
            HeatmapPalette.Viridis => ViridisColor(t),
            HeatmapPalette.Inferno => InfernoColor(t),
            HeatmapPalette.Diverging => DivergingColor(t),
            _ => ChartColor.FromRgb(128, 128, 128),
        };
    }

    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public HeatmapConfig Config { get; set; } = new();

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var sr = passData.SeriesRect;
        var cfg = Config;

        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = sr,
            FillColor = cfg.BackgroundColor,
        });

        // If either dimension is zero, only the background is drawn.
        int rows = cfg.Rows;
        int cols = cfg.Cols;

        if (rows == 0 || cols == 0) return;

        // Calculate cell dimensions
        double cellWidth = sr.Width / cols;
        double cellHeight = sr.Height / rows;

        // When MaxValue does not exceed MinValue, every cell is mapped to 0, the palette's lowest
        // colour.
        double dataRange = cfg.MaxValue - cfg.MinValue;

        for (int row = 0; row < rows; row++)
        {
            // Rows are read from Data up to Rows. A row shorter than Cols leaves its trailing
            // cells showing the background, and a longer row is cut off at Cols.
            var rowData = cfg.Data[row];
            for (int col = 0; col < System.Math.Min(rowData.Length, cols); col++)
            {
                // For example, with MinValue 0 and MaxValue 10, a value of 7.5 normalises to 0.75.
                double normalized = dataRange > 0
                    ? (rowData[col] - cfg.MinValue) / dataRange
                    : 0;

                var color = PaletteColor(cfg.Palette, normalized);

                double x = sr.X + col * cellWidth;
                double y = sr.Y + row * cellHeight;

                commands.Add(new RenderCommand
                {
                    Type = RenderCommandType.FillRect,
                    Bounds = new Rect(x, y, cellWidth, cellHeight),
                    FillColor = color,
                });
            }
        }

        // Optional gridlines
        if (cfg.ShowGrid && rows <= 100 && cols <= 100)
        {
            // Loops run to rows and cols inclusive, so the outer edges are drawn too: rows+1
            // horizontal lines and cols+1 vertical lines.
            for (int r = 0; r <= rows; r++)
            {
                double y = sr.Y + r * cellHeight;
                commands.Add(new RenderCommand
                {
                    Type = RenderCommandType.DrawLine,
                    P1 = new Vec2(sr.X, y),
                    P2 = new Vec2(sr.X + sr.Width, y),
                    StrokeColor = cfg.GridColor,
                    StrokeThickness = 0.5,
                });
            }
            // Vertical lines at each column boundary, including both side edges.
            for (int c = 0; c <= cols; c++)
            {
                double x = sr.X + c * cellWidth;
                commands.Add(new RenderCommand
                {
                    Type = RenderCommandType.DrawLine,
                    P1 = new Vec2(x, sr.Y),
                    P2 = new Vec2(x, sr.Y + sr.Height),
                    StrokeColor = cfg.GridColor,
                    StrokeThickness = 0.5,
                });
            }
        }
    }

    // Thermal palette: black → blue → red → yellow → white
    private static ChartColor ThermalColor(double t)
    {
        // Splits 0–1 into four quarters, each with its own local 0–1 ramp s. For example, t =
        // 0.375 gives s = 0.5 and the colour (127, 0, 100); the byte cast truncates 127.5. At t =
        // 1 the last branch gives white.
        if (t < 0.25) { double s = t / 0.25; return ChartColor.FromRgb(0, 0, (byte)(s * 200)); }
        if (t < 0.5) { double s = (t - 0.25) / 0.25; return ChartColor.FromRgb((byte)(s * 255), 0, (byte)(200 - s * 200)); }
        if (t < 0.75) { double s = (t - 0.5) / 0.25; return ChartColor.FromRgb(255, (byte)(s * 255), 0); }
        { double s = (t - 0.75) / 0.25; return ChartColor.FromRgb(255, 255, (byte)(s * 255)); }
    }

    // Rainbow (HSV)
    private static ChartColor RainbowColor(double t)
    {
        // Hue stops at 300 degrees instead of 360, so the top of the range ends at magenta rather
        // than wrapping back to red. This is the standard HSV to RGB step with full saturation and
        // value. For example, t = 0.5 gives h = 150, x = 0.5, and the colour (0, 255, 127).
        double h = t * 300;
        double s = 1.0;
        double v = 1.0;
        double c = v * s;
        double x = c * (1 - System.Math.Abs(h / 60 % 2 - 1));
        double r, g, b;
        if (h < 60) { r = c; g = x; b = 0; }
        else if (h < 120) { r = x; g = c; b = 0; }
        else if (h < 180) { r = 0; g = c; b = x; }
        else if (h < 240) { r = 0; g = x; b = c; }
        else { r = x; g = 0; b = c; }
        return ChartColor.FromRgb((byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
    }

    // Viridis (approximate)
    private static ChartColor ViridisColor(double t)
    {
        // Two linear ramps split at t = 0.5, going from (68, 1, 84) at t = 0 to (253, 231, 37) at
        // t = 1.
        byte r, g, b;
        if (t < 0.5)
        {
            double s = t / 0.5;
            r = (byte)(68 + s * 15);
            g = (byte)(1 + s * 144);
            b = (byte)(84 + s * 56);
        }
        else
        {
            double s = (t - 0.5) / 0.5;
            r = (byte)(101 + s * 152);
            g = (byte)(145 + s * 86);
            b = (byte)(140 - s * 103);
        }
        return ChartColor.FromRgb(r, g, b);
    }

    // Inferno
    private static ChartColor InfernoColor(double t)
    {
        // Three segments split at 0.33 and 0.66. The last one divides by 0.34 so that t = 1
        // reaches s = 1 and gives (255, 255, 60).
        if (t < 0.33) { double s = t / 0.33; return ChartColor.FromRgb((byte)(s * 120), 0, (byte)(s * 160)); }
        if (t < 0.66) { double s = (t - 0.33) / 0.33; return ChartColor.FromRgb((byte)(120 + s * 135), (byte)(s * 80), (byte)(160 - s * 160)); }
        { double s = (t - 0.66) / 0.34; return ChartColor.FromRgb(255, (byte)(80 + s * 175), (byte)(s * 60)); }
    }

    // Diverging
    private static ChartColor DivergingColor(double t)
    {
        // Runs from blue (0, 0, 255) at 0, through white at 0.5, to red (255, 0, 0) at 1.
        if (t < 0.5)
        {
            double s = t / 0.5;
            return ChartColor.FromRgb((byte)(s * 255), (byte)(s * 255), 255);
        }
        else
        {
            double s = (t - 0.5) / 0.5;
            return ChartColor.FromRgb(255, (byte)(255 - s * 255), (byte)(255 - s * 255));
        }
    }
}
