using System;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>Configuration settings for the <see cref="TrendIndicatorWidget"/> rendering layer.</summary>
public sealed class TrendIndicatorConfig
{
    /// <summary>The current trend direction used to select the arrow glyph and colour.</summary>
    public TrendDirection Direction { get; set; } = TrendDirection.Stable;
    /// <summary>Sparkline data points drawn as a compact trend line alongside the arrow.</summary>
    public double[] SparklineValues { get; set; } = System.Array.Empty<double>();
    /// <summary>Pixel dimensions of the arrow glyph — width and height at 100% scale.</summary>
    public double ArrowSize { get; init; } = 24.0;
    /// <summary>Colour of the up-arrow glyph.</summary>
    public ChartColor UpColor { get; init; } = ChartColor.FromRgb(0, 200, 100);
    /// <summary>Colour of the down-arrow glyph.</summary>
    public ChartColor DownColor { get; init; } = ChartColor.FromRgb(220, 50, 50);
    /// <summary>Colour of the stable dash glyph.</summary>
    public ChartColor StableColor { get; init; } = ChartColor.FromRgb(160, 160, 180);
    /// <summary>Stroke colour for the inline sparkline polyline.</summary>
    public ChartColor SparklineColor { get; init; } = ChartColor.FromRgb(100, 160, 255);
    /// <summary>Background fill colour of the indicator area.</summary>
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(20, 20, 30);
    /// <summary>Stroke width in pixels for the sparkline trend line.</summary>
    public double SparklineThickness { get; init; } = 1.5;
}

/// <summary>A compact trend indicator widget that renders a directional arrow alongside a sparkline trend of recent data values.</summary>
public sealed class TrendIndicatorWidget : IRenderableSeries
{
    /// <summary>Identifier of the X axis this series is plotted against.</summary>
    public string XAxisId { get; set; } = "DefaultXAxis";
    /// <summary>Identifier of the Y axis this series is plotted against.</summary>
    public string YAxisId { get; set; } = "DefaultYAxis";
    /// <summary>Configuration settings controlling the appearance and behaviour of the indicator.</summary>
    public TrendIndicatorConfig Config { get; set; } = new();
    /// <summary>The backing time series data.</summary>
    public IDataSeries? DataSeries { get; set; }

    /// <summary>Maps a sparkline data value to a Y pixel coordinate within the given rect.</summary>
    public static double SparklineValueToY(double value, double min, double max, Rect rect)
    {
        // A flat sparkline is drawn as a horizontal line at mid-height.
        if (max <= min) return rect.Y + rect.Height / 2;
        double t = (value - min) / (max - min);
        return rect.Y + rect.Height - t * rect.Height;
    }

    /// <summary>Emits render commands to draw the background, directional arrow glyph, and optional sparkline trend into the command list.</summary>
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var rect = passData.SeriesRect;
        var cfg = Config;

        // Background
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect, Bounds = rect,
            FillColor = cfg.BackgroundColor
        });

        // Doubling ArrowSize reserves a slot for the glyph, but the slot is capped at 30% of the
        // width; for example, 24 gives 48 px unless the rect is narrower than 160 px.
        double arrowSize = System.Math.Min(cfg.ArrowSize * 2, rect.Width * 0.3);
        double arrowCx = rect.X + arrowSize / 2;
        double arrowCy = rect.Y + rect.Height / 2;

        // Any value outside Up and Down gets the stable colour; the switch below draws nothing for
        // such a value.
        var color = cfg.Direction switch
        {
            TrendDirection.Up => cfg.UpColor,
            TrendDirection.Down => cfg.DownColor,
            _ => cfg.StableColor
        };

        // The glyph is drawn at its configured size even when the slot was capped, so in a narrow
        // rect it can overlap the sparkline.
        double hs = cfg.ArrowSize / 2;
        switch (cfg.Direction)
        {
            case TrendDirection.Up:
                commands.Add(new RenderCommand
                {
                    Type = RenderCommandType.FillPolygon,
                    Points = new[] { new Vec2(arrowCx, arrowCy - hs), new Vec2(arrowCx + hs, arrowCy + hs), new Vec2(arrowCx - hs, arrowCy + hs) },
                    PointCount = 3, FillColor = color
                });
                break;
            case TrendDirection.Down:
                commands.Add(new RenderCommand
                {
                    Type = RenderCommandType.FillPolygon,
                    Points = new[] { new Vec2(arrowCx - hs, arrowCy - hs), new Vec2(arrowCx + hs, arrowCy - hs), new Vec2(arrowCx, arrowCy + hs) },
                    PointCount = 3, FillColor = color
                });
                break;
            case TrendDirection.Stable:
                commands.Add(new RenderCommand
                {
                    Type = RenderCommandType.DrawLine,
                    P1 = new Vec2(arrowCx - hs, arrowCy), P2 = new Vec2(arrowCx + hs, arrowCy),
                    StrokeColor = color, StrokeThickness = 3.0
                });
                break;
        }

        // Sparkline
        var sparkline = cfg.SparklineValues;
        if (sparkline.Length >= 2)
        {
            // The sparkline starts 4 px right of the arrow slot and keeps a 4 px inset on the
            // other sides; a very small rect can give a negative width or height.
            double sparkLeft = rect.X + arrowSize + 4;
            double sparkRight = rect.X + rect.Width - 4;
            double sparkTop = rect.Y + 4;
            double sparkBottom = rect.Y + rect.Height - 4;
            var sparkRect = new Rect(sparkLeft, sparkTop, sparkRight - sparkLeft, sparkBottom - sparkTop);

            // The sparkline scales to its own min and max, so it shows shape only, not magnitude.
            double sMin = sparkline[0], sMax = sparkline[0];
            for (int i = 1; i < sparkline.Length; i++) { if (sparkline[i] < sMin) sMin = sparkline[i]; if (sparkline[i] > sMax) sMax = sparkline[i]; }

            // n values give n-1 equal steps across the inset width; the length check above keeps
            // the divisor from being zero.
            double sStepX = sparkRect.Width / (sparkline.Length - 1);
            for (int i = 0; i < sparkline.Length - 1; i++)
            {
                double x1 = sparkRect.X + i * sStepX;
                double y1 = SparklineValueToY(sparkline[i], sMin, sMax, sparkRect);
                double x2 = sparkRect.X + (i + 1) * sStepX;
                double y2 = SparklineValueToY(sparkline[i + 1], sMin, sMax, sparkRect);
                commands.Add(new RenderCommand
                {
                    Type = RenderCommandType.DrawLine,
                    P1 = new Vec2(x1, y1), P2 = new Vec2(x2, y2),
                    StrokeColor = cfg.SparklineColor, StrokeThickness = cfg.SparklineThickness
                });
            }
        }
    }
}
