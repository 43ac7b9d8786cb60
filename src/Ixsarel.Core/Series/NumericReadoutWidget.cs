using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>A threshold zone that overrides the widget background colour when the current value falls in range [<see cref="Min"/>, <see cref="Max"/>).</summary>
public sealed class ThresholdZone
{
    /// <summary>Inclusive lower bound of the threshold range.</summary>
    public double Min { get; init; } = double.NegativeInfinity;
    /// <summary>Exclusive upper bound of the threshold range.</summary>
    public double Max { get; init; } = double.PositiveInfinity;
    /// <summary>Background colour applied when the value falls within this zone's range.</summary>
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(30, 30, 40);
}

/// <summary>Configuration settings for the <see cref="NumericReadoutWidget"/> rendering layer.</summary>
public sealed class NumericReadoutConfig
{
    /// <summary>The current primary numeric value displayed in the readout.</summary>
    public double Value { get; set; }
    /// <summary>Optional secondary value displayed below the primary metric (e.g. rate of change).</summary>
    public double? RateOfChange { get; set; }
    /// <summary>Decimal precision used when formatting the primary value string.</summary>
    public int Precision { get; init; } = 2;
    /// <summary>Unit label appended to the primary value string.</summary>
    public string Units { get; init; } = "";
    /// <summary>Font size in pixels for the primary value label.</summary>
    public double FontSize { get; init; } = 48.0;
    /// <summary>Colour of the primary value and unit text.</summary>
    public ChartColor TextColor { get; init; } = ChartColor.FromRgb(255, 255, 255);
    /// <summary>Default background fill colour when no threshold zone matches the current value.</summary>
    public ChartColor DefaultBackground { get; init; } = ChartColor.FromRgb(20, 20, 30);
    /// <summary>Ordered collection of threshold zones that can override the background colour for the current value.</summary>
    public ThresholdZone[] ThresholdZones { get; init; } = System.Array.Empty<ThresholdZone>();
    /// <summary>Font size in pixels for the secondary rate-of-change label.</summary>
    public double RateFontSize { get; init; } = 18.0;
    /// <summary>Colour of the secondary rate-of-change text.</summary>
    public ChartColor RateColor { get; init; } = ChartColor.FromRgb(160, 160, 180);
}

/// <summary>A large-font numeric readout widget that displays a live value with optional threshold-coloured background and rate-of-change label.</summary>
public sealed class NumericReadoutWidget : IRenderableSeries
{
    /// <summary>Identifier of the X axis this series is plotted against.</summary>
    public string XAxisId { get; set; } = "DefaultXAxis";
    /// <summary>Identifier of the Y axis this series is plotted against.</summary>
    public string YAxisId { get; set; } = "DefaultYAxis";
    /// <summary>Configuration settings controlling the appearance and behaviour of the readout.</summary>
    public NumericReadoutConfig Config { get; set; } = new();
    /// <summary>The backing time series data.</summary>
    public IDataSeries? DataSeries { get; set; }

    /// <summary>Resolves the background colour from the threshold zone list. Returns the first zone matching the value, or <paramref name="defaultBg"/>.</summary>
    public static ChartColor ResolveBackground(double value, ThresholdZone[] zones, ChartColor defaultBg)
    {
        // The first matching zone wins, so overlapping zones are resolved by array order.
        foreach (var zone in zones)
        {
            // Min is inclusive and Max exclusive, so a value on a shared boundary goes to the
            // upper zone. NaN fails both tests and gets the default.
            if (value >= zone.Min && value < zone.Max)
                return zone.BackgroundColor;
        }
        return defaultBg;
    }

    /// <summary>Emits a background rectangle, the primary value text, and an optional rate-of-change line into the command list.</summary>
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var rect = passData.SeriesRect;
        var cfg = Config;

        // The colour is resolved anew on every draw, so changing Value updates the background with
        // no other step.
        var bg = ResolveBackground(cfg.Value, cfg.ThresholdZones, cfg.DefaultBackground);

        // Background
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect, Bounds = rect,
            FillColor = bg
        });

        // Primary value text
        string text = cfg.Value.ToString($"F{cfg.Precision}");
        if (!string.IsNullOrEmpty(cfg.Units))
            text += " " + cfg.Units;

        // The text position is the rect centre moved up by half the font size; the text is centred
        // horizontally on P1.
        double cx = rect.X + rect.Width / 2;
        double cy = rect.Y + rect.Height / 2 - cfg.FontSize / 2;

        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawText,
            P1 = new Vec2(cx, cy),
            Text = text, StrokeColor = cfg.TextColor, FontSize = cfg.FontSize,
            TextAlignment = TextAlignment.Center
        });

        // Rate of change below
        if (cfg.RateOfChange.HasValue)
        {
            // Positive and zero rates get an explicit "+" and negative ones keep their own "-".
            // The rate uses the same Precision as the primary value.
            string rateText = (cfg.RateOfChange.Value >= 0 ? "+" : "") + cfg.RateOfChange.Value.ToString($"F{cfg.Precision}") + "/s";
            // The rate line sits one primary font height plus 4 px below the primary text.
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawText,
                P1 = new Vec2(cx, cy + cfg.FontSize + 4),
                Text = rateText, StrokeColor = cfg.RateColor, FontSize = cfg.RateFontSize,
                TextAlignment = TextAlignment.Center
            });
        }
    }
}
