/*
 * Holds a set of named control channels and turns their current values into render commands, one
 * row per channel. SetValue finds a channel by name, clamps the value into that channel's range,
 * stores it on the shared channel object and passes it to the optional callback. OnDraw later
 * reads each CurrentValue, maps it to 0..1 with Normalize and draws the slider thumb with
 * SliderThumbX or the dial needle with DialAngle. Because SetValue changes the channel objects in
 * Config.Channels in place, the next OnDraw shows the new value without any other step.
 */
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

using Math = System.Math;

/// <summary>
/// A single control channel of the bidirectional control widget.
/// </summary>
public sealed class ControlChannel
{
    /// <summary>Channel name identifier (e.g., "Ch1", "Gain").</summary>
    public string ChannelName { get; init; } = "";
    /// <summary>Minimum value for this channel.</summary>
    public double MinValue { get; init; }
    /// <summary>Maximum value for this channel.</summary>
    public double MaxValue { get; init; } = 100.0;
    /// <summary>Input type: Slider, Toggle, Dial.</summary>
    public ControlInputType InputType { get; init; }
    /// <summary>Display unit (e.g., "mV", "dB", "%").</summary>
    public string Unit { get; init; } = "";
    /// <summary>Display label text.</summary>
    public string Label { get; init; } = "";
    /// <summary>Current value.</summary>
    public double CurrentValue { get; set; }
}

/// <summary>Configuration for bidirectional control widget.</summary>
public sealed class BidirectionalControlConfig
{
    /// <summary>Array of control channels.</summary>
    public ControlChannel[] Channels { get; init; } = [];
    /// <summary>Background color.</summary>
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(20, 20, 30);
    /// <summary>Slider track color.</summary>
    public ChartColor SliderTrackColor { get; init; } = ChartColor.FromRgb(50, 50, 70);
    /// <summary>Slider fill color.</summary>
    public ChartColor SliderFillColor { get; init; } = ChartColor.FromRgb(60, 140, 255);
    /// <summary>Slider thumb color.</summary>
    public ChartColor SliderThumbColor { get; init; } = ChartColor.FromRgb(255, 255, 255);
    /// <summary>Toggle on color.</summary>
    public ChartColor ToggleOnColor { get; init; } = ChartColor.FromRgb(0, 200, 100);
    /// <summary>Toggle off color.</summary>
    public ChartColor ToggleOffColor { get; init; } = ChartColor.FromRgb(80, 80, 100);
    /// <summary>Dial color.</summary>
    public ChartColor DialColor { get; init; } = ChartColor.FromRgb(100, 160, 255);
    /// <summary>Label text color.</summary>
    public ChartColor LabelColor { get; init; } = ChartColor.FromRgb(180, 180, 200);
    /// <summary>Value display text color.</summary>
    public ChartColor ValueColor { get; init; } = ChartColor.FromRgb(255, 255, 255);
    /// <summary>Font size for labels (in pixels).</summary>
    public double FontSize { get; init; } = 10.0;
    /// <summary>Height of each channel row (in pixels).</summary>
    public double ChannelHeight { get; init; } = 40.0;
    /// <summary>Slider thumb radius (in pixels).</summary>
    public double SliderThumbRadius { get; init; } = 6.0;
    /// <summary>Dial radius (in pixels).</summary>
    public double DialRadius { get; init; } = 16.0;
    /// <summary>Optional callback when control value changes.</summary>
    public Action<string, double>? OnValueChanged { get; set; }
}

/// <summary>
/// Bidirectional control widget (MDO4K style).
/// Provides slider, toggle, and dial controls.
/// </summary>
public sealed class BidirectionalControlWidget : IRenderableSeries
{
    /// <summary>Reference to the data series.</summary>
    public IDataSeries? DataSeries { get; set; }
    /// <summary>Id of X axis.</summary>
    public string XAxisId { get; set; } = "DefaultXAxis";
    /// <summary>Id of Y axis.</summary>
    public string YAxisId { get; set; } = "DefaultYAxis";
    /// <summary>Configuration.</summary>
    public BidirectionalControlConfig Config { get; set; } = new();

    /// <summary>Set a control value, clamped to the channel's range.</summary>
    public void SetValue(string channelName, double value)
    {
        // Array.Find returns the first channel whose name matches with ordinal equality, so with
        // duplicate names only the first is ever updated; an unknown name returns early and the
        // callback is not raised.
        var channel = Array.Find(Config.Channels, c => c.ChannelName == channelName);
        if (channel is null) return;
        // For a 0..100 channel, a value of 150 is stored as 100 and -5 as 0; Math.Clamp throws
        // ArgumentException if a channel's MinValue is greater than its MaxValue.
        double clamped = Math.Clamp(value, channel.MinValue, channel.MaxValue);
        channel.CurrentValue = clamped;
        // The callback gets the clamped value, not the requested one, and is raised even when the
        // stored value does not change.
        Config.OnValueChanged?.Invoke(channelName, clamped);
    }

    /// <summary>Normalize a value to 0.0-1.0 range.</summary>
    public static double Normalize(double value, double min, double max)
    {
        // An empty or reversed range maps to 0 so the division below never divides by zero or
        // flips sign.
        if (max <= min) return 0;
        // For value 25 in -50..50 the result is (25 + 50) / 100 = 0.75; values outside the range
        // are pinned to 0 or 1.
        return Math.Clamp((value - min) / (max - min), 0, 1);
    }

    /// <summary>Calculate thumb X position from normalized value.</summary>
    public static double SliderThumbX(double normalized, double trackLeft, double trackRight)
    {
        // Linear interpolation along the track: normalized 0.75 on a track from 60 to 160 gives 60
        // + 0.75 * 100 = 135.
        return trackLeft + normalized * (trackRight - trackLeft);
    }

    /// <summary>Calculate dial angle in radians from normalized value.</summary>
    public static double DialAngle(double normalized)
    {
        // Dial sweeps from -135 degrees to +135 degrees, clockwise from 12 o'clock
        return (-135 + normalized * 270) * Math.PI / 180.0;
    }

    /// <inheritdoc />
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        Rect rect = passData.SeriesRect;
        var cfg = Config;

        // The background command is added before any channel commands, ahead of every row.
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = rect,
            FillColor = cfg.BackgroundColor,
        });

        // Vertical cursor for the current row; rows stack down from the top of the series rect.
        double chY = rect.Y;
        foreach (var ch in cfg.Channels)
        {
            // Only whole rows are drawn: with a height of 100 and ChannelHeight 40, rows start at
            // 0 and 40, and the third (80 to 120) stops the loop, so later channels are not drawn
            // at all.
            if (chY + cfg.ChannelHeight > rect.Y + rect.Height) break;

            double normalized = Normalize(ch.CurrentValue, ch.MinValue, ch.MaxValue);
            double labelX = rect.X + 4;
            // The track runs from 30% of the width to 40 px before the right edge, with value text
            // 4 px after it; at X 0 and width 200 that is track 60..160 and text at 164.
            double trackLeft = rect.X + rect.Width * 0.3;
            double trackRight = rect.X + rect.Width - 40;
            double valueX = rect.X + rect.Width - 36;

            // An empty Label falls back to ChannelName for the row's caption.
            string displayLabel = string.IsNullOrEmpty(ch.Label) ? ch.ChannelName : ch.Label;
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawText,
                P1 = new Vec2(labelX, chY + cfg.ChannelHeight / 2 - cfg.FontSize / 2),
                Text = displayLabel,
                StrokeColor = cfg.LabelColor,
                FontSize = cfg.FontSize,
            });

            // The value shows one decimal place with the unit after a space, so 12.345 with unit
            // "dB" shows as 12.3 followed by " dB"; with no unit no trailing space is added.
            string valueText = ch.CurrentValue.ToString("F1") +
                (string.IsNullOrEmpty(ch.Unit) ? "" : " " + ch.Unit);
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawText,
                P1 = new Vec2(valueX, chY + cfg.ChannelHeight / 2 - cfg.FontSize / 2),
                Text = valueText,
                StrokeColor = cfg.ValueColor,
                FontSize = cfg.FontSize,
            });

            // Both texts are drawn for every row; an InputType not matched below adds no control
            // shape.
            switch (ch.InputType)
            {
                case ControlInputType.Slider:
                {
                    // Track, fill and thumb share this vertical centre of the row.
                    double trackY = chY + cfg.ChannelHeight / 2;
                    commands.Add(new RenderCommand
                    {
                        Type = RenderCommandType.DrawLine,
                        P1 = new Vec2(trackLeft, trackY),
                        P2 = new Vec2(trackRight, trackY),
                        StrokeColor = cfg.SliderTrackColor,
                        StrokeThickness = 4,
                    });
                    // The fill line covers the track from its left end to the thumb, and the thumb
                    // circle is added after it.
                    double thumbX = SliderThumbX(normalized, trackLeft, trackRight);
                    commands.Add(new RenderCommand
                    {
                        Type = RenderCommandType.DrawLine,
                        P1 = new Vec2(trackLeft, trackY),
                        P2 = new Vec2(thumbX, trackY),
                        StrokeColor = cfg.SliderFillColor,
                        StrokeThickness = 4,
                    });
                    commands.Add(new RenderCommand
                    {
                        Type = RenderCommandType.FillEllipse,
                        Bounds = new Rect(thumbX - cfg.SliderThumbRadius, trackY - cfg.SliderThumbRadius,
                            cfg.SliderThumbRadius * 2, cfg.SliderThumbRadius * 2),
                        FillColor = cfg.SliderThumbColor,
                    });
                    break;
                }
                case ControlInputType.Toggle:
                {
                    // Toggles and dials sit in the middle of the track area rather than spanning
                    // it; the toggle is a 28 by 14 px rectangle.
                    double toggleX = (trackLeft + trackRight) / 2;
                    double toggleY = chY + cfg.ChannelHeight / 2;
                    double toggleSize = 14;
                    // The raw value is compared with the range midpoint, strictly: in 0..1, a
                    // value of 0.5 is off and 1 is on.
                    bool isOn = ch.CurrentValue > (ch.MinValue + ch.MaxValue) / 2;
                    commands.Add(new RenderCommand
                    {
                        Type = RenderCommandType.FillRect,
                        Bounds = new Rect(toggleX - toggleSize, toggleY - toggleSize / 2,
                            toggleSize * 2, toggleSize),
                        FillColor = isOn ? cfg.ToggleOnColor : cfg.ToggleOffColor,
                    });
                    break;
                }
                case ControlInputType.Dial:
                {
                    // The dial circle has radius DialRadius, centred like the toggle.
                    double dialX = (trackLeft + trackRight) / 2;
                    double dialY = chY + cfg.ChannelHeight / 2;
                    double r = cfg.DialRadius;
                    commands.Add(new RenderCommand
                    {
                        Type = RenderCommandType.DrawEllipse,
                        Bounds = new Rect(dialX - r, dialY - r, r * 2, r * 2),
                        StrokeColor = cfg.DialColor,
                        StrokeThickness = 2,
                    });
                    double angle = DialAngle(normalized);
                    // The needle is 80% of the radius; sin gives the x offset and minus cos the y
                    // offset because screen y grows downward, so normalized 0.5 (angle 0) points
                    // straight up and 1 (135°) points to the lower right.
                    commands.Add(new RenderCommand
                    {
                        Type = RenderCommandType.DrawLine,
                        P1 = new Vec2(dialX, dialY),
                        P2 = new Vec2(dialX + Math.Sin(angle) * r * 0.8, dialY - Math.Cos(angle) * r * 0.8),
                        StrokeColor = cfg.DialColor,
                        StrokeThickness = 2,
                    });
                    break;
                }
            }

            // The cursor moves by exactly one row height whatever the input type.
            chY += cfg.ChannelHeight;
        }
    }
}
