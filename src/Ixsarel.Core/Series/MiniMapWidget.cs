using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>A mini-map navigation widget showing the full dataset with a viewport rectangle highlight.</summary>
public sealed class MiniMapWidget : IRenderableSeries
{
    /// <summary>Identifier of the X axis this series is plotted against.</summary>
    public string XAxisId { get; set; } = "DefaultXAxis";
    /// <summary>Identifier of the Y axis this series is plotted against.</summary>
    public string YAxisId { get; set; } = "DefaultYAxis";
    /// <summary>Configuration settings controlling the appearance of the widget.</summary>
    public MiniMapConfig Config { get; set; } = new();
    /// <summary>The backing time series data.</summary>
    public IDataSeries? DataSeries { get; set; }

    /// <summary>Converts a data X value to pixel coordinates.</summary>
    public static double DataToPixelX(double value, double dataMin, double dataMax, Rect rect)
    {
        // A flat or inverted range has no scale, so every value lands at the horizontal centre
        // instead of dividing by zero or flipping.
        if (dataMax <= dataMin) return rect.X + rect.Width / 2;
        // Values outside [dataMin, dataMax] give t below 0 or above 1 and are not clamped, so the
        // point can fall outside the rect.
        var t = (value - dataMin) / (dataMax - dataMin);
        return rect.X + t * rect.Width;
    }

    /// <summary>Converts a normalized Y value (0-1) to pixel coordinates.</summary>
    public static double NormToPixelY(double norm, Rect rect) =>
        rect.Y + rect.Height - norm * rect.Height;

    /// <summary>Emits render commands for the mini-map backdrop, overview line and highlighted viewport rectangle into the command list.</summary>
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var rect = passData.SeriesRect;
        var cfg = Config;

        // Background
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = rect,
            FillColor = cfg.BackgroundColor
        });

        // Overview line (full dataset)
        var vals = cfg.OverviewValues;
        if (vals.Length >= 2)
        {
            // The min and max come from this array alone, so the overview always fills the full
            // height whatever the axis range.
            var minV = vals[0];
            var maxV = vals[0];
            for (int i = 1; i < vals.Length; i++)
            {
                if (vals[i] < minV) minV = vals[i];
                if (vals[i] > maxV) maxV = vals[i];
            }

            // With n values there are n-1 gaps spanning the full width; for example, 5 values
            // across 200 px gives a 50 px step.
            double stepX = rect.Width / (vals.Length - 1);
            for (int i = 0; i < vals.Length - 1; i++)
            {
                // When every value is equal the line is drawn at mid-height (0.5) rather than
                // dividing by a zero range.
                double n1 = maxV > minV ? (vals[i] - minV) / (maxV - minV) : 0.5;
                double n2 = maxV > minV ? (vals[i + 1] - minV) / (maxV - minV) : 0.5;
                commands.Add(new RenderCommand
                {
                    Type = RenderCommandType.DrawLine,
                    P1 = new Vec2(rect.X + i * stepX, NormToPixelY(n1, rect)),
                    P2 = new Vec2(rect.X + (i + 1) * stepX, NormToPixelY(n2, rect)),
                    StrokeColor = cfg.OverviewColor,
                    StrokeThickness = cfg.OverviewThickness
                });
            }
        }

        // Viewport highlight rectangle
        double vRectL = DataToPixelX(cfg.ViewportStart, cfg.DataMin, cfg.DataMax, rect);
        double vRectR = DataToPixelX(cfg.ViewportEnd, cfg.DataMin, cfg.DataMax, rect);
        // An end before the start gives a negative width; the rect is passed on exactly as
        // computed.
        var vRect = new Rect(vRectL, rect.Y, vRectR - vRectL, rect.Height);

        // The fill is added before the border so the outline is drawn on top of the tint.
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = vRect,
            FillColor = cfg.ViewportFillColor
        });
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawRect,
            Bounds = vRect,
            StrokeColor = cfg.ViewportRectColor,
            StrokeThickness = cfg.ViewportBorderThickness
        });
    }
}
