/*
 * Lays out lamps row by row in a grid that is Columns cells wide and fills the series rectangle.
 * Each cell holds a filled circle, coloured by the lamp's IsOn state, and an optional label
 * centred below it. Only IsOn can change after construction, so a caller can toggle lamps between
 * draws and the layout stays the same.
 */
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

using Math = System.Math;

/// <summary>A single named lamp with an on/off state and custom colours.</summary>
public sealed class StatusLamp
{
    /// <summary>
    /// Chooses OnColor or OffColor on every draw.
    /// </summary>
    public bool IsOn { get; set; }
    public string Label { get; init; } = "";
    public ChartColor OnColor { get; init; } = ChartColor.FromRgb(0, 220, 0);
    public ChartColor OffColor { get; init; } = ChartColor.FromRgb(60, 60, 60);
}

/// <summary>Config for a grid of status lamps (e.g. drone telemetry states).</summary>
public sealed class StatusLampConfig
{
    /// <summary>All lamps to display.</summary>
    public IReadOnlyList<StatusLamp> Lamps { get; init; } = Array.Empty<StatusLamp>();

    /// <summary>Lamps per row. Default 4.</summary>
    public int Columns { get; init; } = 4;

    /// <summary>Lamp radius in pixels. Default 12.</summary>
    public double LampRadius { get; init; } = 12;

    /// <summary>Font size for lamp labels. Default 10.</summary>
    public double LabelFontSize { get; init; } = 10;

    /// <summary>Text colour for lamp labels.</summary>
    public ChartColor LabelColor { get; init; } = ChartColor.FromRgb(200, 200, 200);
}

public sealed class StatusLampWidget : IRenderableSeries
{
    public IDataSeries? DataSeries { get; set; }
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public StatusLampConfig Config { get; set; } = new();

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var cfg = Config;
        Rect sr = passData.SeriesRect;

        // An empty lamp list adds no commands at all.
        if (cfg.Lamps.Count == 0) return;

        // A Columns value of zero or less is treated as 1, which keeps the division and modulo
        // below valid.
        int cols = Math.Max(1, cfg.Columns);
        // Ceiling division: 10 lamps in 4 columns give 3 rows, and the last row holds 2.
        int rows = (cfg.Lamps.Count + cols - 1) / cols;

        // Cells split the rectangle evenly. A 400×300 rectangle with 4 columns and 3 rows gives
        // 100×100 cells.
        double cellW = sr.Width / cols;
        double cellH = sr.Height / Math.Max(1, rows);

        for (int i = 0; i < cfg.Lamps.Count; i++)
        {
            var lamp = cfg.Lamps[i];
            int col = i % cols;
            int row = i / cols;

            double cx = sr.X + col * cellW + cellW / 2;
            // The circle is raised by LabelFontSize above the cell centre to leave room for the
            // label below it.
            double cy = sr.Y + row * cellH + cellH / 2 - cfg.LabelFontSize;

            ChartColor lampColor = lamp.IsOn ? lamp.OnColor : lamp.OffColor;

            // Lamp circle
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.FillEllipse,
                Bounds = new Rect(cx - cfg.LampRadius, cy - cfg.LampRadius,
                                  cfg.LampRadius * 2, cfg.LampRadius * 2),
                FillColor = lampColor
            });

            // Label below lamp
            if (!string.IsNullOrEmpty(lamp.Label))
            {
                // Drawn 6 px below the bottom of the circle. A null or empty label is skipped.
                commands.Add(new RenderCommand
                {
                    Type = RenderCommandType.DrawText,
                    P1 = new Vec2(cx, cy + cfg.LampRadius + 6),
                    Text = lamp.Label,
                    FontSize = cfg.LabelFontSize,
                    StrokeColor = cfg.LabelColor,
                    TextAlignment = TextAlignment.Center
                });
            }
        }
    }
}
