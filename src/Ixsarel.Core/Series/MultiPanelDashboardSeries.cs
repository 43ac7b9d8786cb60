/*
 * Draws a grid dashboard: a full background fill, then each panel in the configured layout as a
 * filled, outlined rectangle with an optional title, and the panel's own series drawn below the
 * title bar. ComputePanelRect splits the series rect into equal cells separated by a fixed gap.
 * Layouts round-trip through System.Text.Json via SaveLayout and LoadLayout. Child series add to
 * the same command list as this one.
 */
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ixsarel.Core.Series;

public sealed class MultiPanelDashboardSeries : IRenderableSeries
{
    public IDataSeries? DataSeries { get; set; }
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public MultiPanelDashboardConfig Config { get; set; } = new();

    public static string SaveLayout(DashboardLayout layout)
    {
        return JsonSerializer.Serialize(layout, new JsonSerializerOptions { WriteIndented = true });
    }

    public static DashboardLayout LoadLayout(string json)
    {
        // A JSON null literal yields an empty default layout instead of null; malformed JSON still
        // throws.
        return JsonSerializer.Deserialize<DashboardLayout>(json) ?? new DashboardLayout();
    }

    public static Rect ComputePanelRect(Rect totalRect, int gridRows, int gridCols,
        DashboardPanel panel, double gap, double titleBarHeight)
    {
        // The gap appears gridCols + 1 times, once at each outer edge and between cells. For
        // example, width 400, 3 columns and gap 10 give cellW = (400 - 40) / 3 = 120.
        double cellW = (totalRect.Width - gap * (gridCols + 1)) / gridCols;
        double cellH = (totalRect.Height - gap * (gridRows + 1)) / gridRows;

        // Continuing that example, column 1 starts at X + 10 + 1 * 130 = X + 140.
        double x = totalRect.X + gap + panel.Column * (cellW + gap);
        double y = totalRect.Y + gap + panel.Row * (cellH + gap);
        // Spanned cells absorb the gaps between them, so ColSpan 2 gives 2 * 120 + 10 = 250.
        double w = cellW * panel.ColSpan + gap * (panel.ColSpan - 1);
        // A collapsed panel keeps its grid position but shrinks to the title bar height, ignoring
        // RowSpan.
        double h = panel.IsCollapsed ? titleBarHeight : cellH * panel.RowSpan + gap * (panel.RowSpan - 1);

        return new Rect(x, y, w, h);
    }

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var bounds = passData.SeriesRect;
        var cfg = Config;
        var layout = cfg.Layout;

        // Background
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = bounds,
            FillColor = cfg.BackgroundColor
        });

        // Panels are drawn in list order, so a later panel paints over any earlier one it
        // overlaps.
        foreach (var panel in layout.Panels)
        {
            var panelRect = ComputePanelRect(bounds, layout.Rows, layout.Columns,
                panel, cfg.PanelGap, cfg.TitleBarHeight);

            // Panel background
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.FillRect,
                Bounds = panelRect,
                FillColor = cfg.PanelBackgroundColor
            });

            // Border
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawRect,
                Bounds = panelRect,
                StrokeColor = cfg.BorderColor,
                StrokeThickness = 1
            });

            // Title bar text
            if (!string.IsNullOrEmpty(panel.Title))
            {
                // The text is placed 4 right and 2 down from the panel corner. Its colour travels
                // in StrokeColor.
                commands.Add(new RenderCommand
                {
                    Type = RenderCommandType.DrawText,
                    P1 = new Vec2(panelRect.X + 4, panelRect.Y + 2),
                    Text = panel.Title,
                    StrokeColor = cfg.TitleColor,
                    FontSize = cfg.TitleFontSize
                });
            }

            // Chart content (if not collapsed)
            if (!panel.IsCollapsed && panel.Series != null)
            {
                // The content area is inset 1 on the left, right and bottom to stay inside the
                // border, and starts below the title bar.
                var contentRect = new Rect(
                    panelRect.X + 1,
                    panelRect.Y + cfg.TitleBarHeight,
                    panelRect.Width - 2,
                    panelRect.Height - cfg.TitleBarHeight - 1);

                // A panel no taller than its title bar plus border gets no content drawn.
                if (contentRect.Height > 0 && contentRect.Width > 0)
                {
                    // The child receives the parent's axes, calculators and colours, with only
                    // SeriesRect replaced by the content area.
                    var childPassData = new RenderPassData
                    {
                        SeriesRect = contentRect,
                        Axes = passData.Axes,
                        RenderableSeries = passData.RenderableSeries,
                        CoordinateCalculators = passData.CoordinateCalculators,
                        BackgroundColor = passData.BackgroundColor,
                        GridlineColor = passData.GridlineColor,
                        AxisTextColor = passData.AxisTextColor,
                        ElapsedSinceLastFrame = passData.ElapsedSinceLastFrame
                    };

                    panel.Series.OnDraw(commands, childPassData);
                }
            }
        }
    }
}
