using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

using Math = System.Math;

/// <summary>Oscilloscope trigger configuration.</summary>
public sealed class OscilloscopeTrigger
{
    /// <summary>Trigger level in volts.</summary>
    public double Level { get; set; }

    /// <summary>Trigger mode.</summary>
    public TriggerMode Mode { get; init; }

    /// <summary>Trigger slope (rising or falling edge).</summary>
    public TriggerSlope Slope { get; init; }

    /// <summary>Channel index to trigger on.</summary>
    public int SourceChannel { get; init; }
}

/// <summary>Oscilloscope channel configuration.</summary>
public sealed class OscilloscopeChannel
{
    /// <summary>Channel label.</summary>
    public required string Label { get; init; }

    /// <summary>Voltage scale (volts per division).</summary>
    public double VoltsPerDiv { get; init; } = 1.0;

    /// <summary>Vertical position offset in volts.</summary>
    public double VerticalOffset { get; set; }

    /// <summary>Channel color.</summary>
    public ChartColor Color { get; init; } = ChartColor.FromRgb(0, 255, 0);

    /// <summary>Sample data.</summary>
    public double[] Samples { get; set; } = [];

    /// <summary>Whether visible.</summary>
    public bool Enabled { get; init; } = true;
}

/// <summary>Measurement type on a channel.</summary>
public sealed class ScopeMeasurement
{
    /// <summary>What to measure.</summary>
    public required MeasurementKind Kind { get; init; }

    /// <summary>Source channel index.</summary>
    public int SourceChannel { get; init; }
}

/// <summary>Math channel operating on other channels.</summary>
public sealed class MathChannel
{
    /// <summary>Math operation.</summary>
    public MathOp Op { get; init; }

    /// <summary>First operand channel index.</summary>
    public int ChannelA { get; init; }

    /// <summary>Second operand channel index.</summary>
    public int ChannelB { get; init; }

    /// <summary>Display color.</summary>
    public ChartColor Color { get; init; } = ChartColor.FromRgb(255, 0, 255);
}

/// <summary>Cursor type and position.</summary>
public sealed class ScopeCursor
{
    /// <summary>Position as fraction 0-1 along the axis.</summary>
    public double Position { get; set; }

    /// <summary>True for horizontal (voltage) cursor, false for vertical (time).</summary>
    public bool IsHorizontal { get; init; }

    /// <summary>Cursor color.</summary>
    public ChartColor Color { get; init; } = ChartColor.FromRgb(255, 255, 0);
}

/// <summary>Oscilloscope series configuration.</summary>
public sealed class OscilloscopeConfig
{
    /// <summary>Time base in seconds per division.</summary>
    public double TimePerDiv { get; init; } = 0.001;

    /// <summary>Horizontal divisions.</summary>
    public int HorizontalDivs { get; init; } = 10;

    /// <summary>Vertical divisions.</summary>
    public int VerticalDivs { get; init; } = 8;

    /// <summary>Channels to display.</summary>
    public OscilloscopeChannel[] Channels { get; init; } = [];

    /// <summary>Trigger configuration.</summary>
    public OscilloscopeTrigger Trigger { get; init; } = new();

    /// <summary>Measurements to perform.</summary>
    public ScopeMeasurement[] Measurements { get; init; } = [];

    /// <summary>Math channels.</summary>
    public MathChannel[] MathChannels { get; init; } = [];

    /// <summary>Cursors.</summary>
    public ScopeCursor[] Cursors { get; init; } = [];

    /// <summary>Background color.</summary>
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(0, 0, 0);

    /// <summary>Grid color.</summary>
    public ChartColor GridColor { get; init; } = ChartColor.FromRgb(40, 40, 40);

    /// <summary>Trigger line color.</summary>
    public ChartColor TriggerColor { get; init; } = ChartColor.FromRgb(255, 200, 0);

    /// <summary>Measurement text font size.</summary>
    public double MeasurementFontSize { get; init; } = 10.0;

    /// <summary>Measurement text color.</summary>
    public ChartColor MeasurementColor { get; init; } = ChartColor.FromRgb(200, 200, 200);
}

/// <summary>Oscilloscope display series. Renders multiple time-domain channels
/// with oscilloscope-style grid, trigger line, cursors, and measurements.</summary>
public sealed class OscilloscopeSeries : IRenderableSeries
{
    /// <summary>Data series (not used directly).</summary>
    public IDataSeries DataSeries { get; set; } = null!;

    /// <summary>X axis ID.</summary>
    public string XAxisId { get; set; } = "DefaultXAxis";

    /// <summary>Y axis ID.</summary>
    public string YAxisId { get; set; } = "DefaultYAxis";

    /// <summary>Configuration.</summary>
    public OscilloscopeConfig Config { get; set; } = new();

    /// <inheritdoc />
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var cfg = Config;
        var sr = passData.SeriesRect;

        // Drawing order sets the layering: background, then grid, trigger, traces, math traces,
        // cursors, and finally text on top.
        DrawBackground(commands, sr, cfg);
        DrawGrid(commands, sr, cfg);
        DrawTriggerLine(commands, sr, cfg);

        // Draw channels
        foreach (var ch in cfg.Channels)
        {
            // Disabled or empty channels are skipped before drawing. DrawChannel would emit
            // nothing for a single sample anyway.
            if (!ch.Enabled || ch.Samples.Length == 0) continue;
            DrawChannel(commands, sr, cfg, ch);
        }

        // Draw math channels (simplified: A-B, A+B, etc.)
        DrawMathChannels(commands, sr, cfg);

        // Cursors
        DrawCursors(commands, sr, cfg);

        // Measurements
        DrawMeasurements(commands, sr, cfg);
    }

    private static void DrawBackground(RenderCommandList commands, Rect sr, OscilloscopeConfig cfg)
    {
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = sr,
            FillColor = cfg.BackgroundColor
        });
    }

    private static void DrawGrid(RenderCommandList commands, Rect sr, OscilloscopeConfig cfg)
    {
        // Vertical grid lines
        for (int i = 1; i < cfg.HorizontalDivs; i++)
        {
            // The loop starts at 1 and stops before the last division, so no lines are drawn on
            // the rect borders. The default 10 divisions give 9 inner lines.
            double x = sr.X + i * (sr.Width / cfg.HorizontalDivs);
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = new Vec2(x, sr.Y),
                P2 = new Vec2(x, sr.Y + sr.Height),
                StrokeColor = cfg.GridColor,
                StrokeThickness = 0.5
            });
        }

        // Horizontal grid lines
        for (int i = 1; i < cfg.VerticalDivs; i++)
        {
            double y = sr.Y + i * (sr.Height / cfg.VerticalDivs);
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = new Vec2(sr.X, y),
                P2 = new Vec2(sr.X + sr.Width, y),
                StrokeColor = cfg.GridColor,
                StrokeThickness = 0.5
            });
        }
    }

    private static void DrawTriggerLine(RenderCommandList commands, Rect sr, OscilloscopeConfig cfg)
    {
        var trig = cfg.Trigger;
        int chIdx = trig.SourceChannel;
        // If the source channel index is out of range, no trigger marker is drawn at all, since
        // its volts-per-division is needed to place the level.
        if (chIdx < 0 || chIdx >= cfg.Channels.Length) return;

        var ch = cfg.Channels[chIdx];

        // Y position for the trigger level
        double triggerY = VoltageToY(sr, cfg, ch, trig.Level);

        // Draw horizontal dashed line at trigger level
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = new Vec2(sr.X, triggerY),
            P2 = new Vec2(sr.X + sr.Width, triggerY),
            StrokeColor = cfg.TriggerColor,
            StrokeThickness = 1.0,
            DashStyle = DashStyle.Dash
        });

        // Trigger slope indicator (small arrow at left)
        double arrowX = sr.X + 8;
        // The marker is a vertical stroke 12 px long, centred on the trigger level, with its
        // arrowhead at the top for a rising slope and at the bottom for a falling one.
        double arrowSize = 6;
        Vec2 p1, p2;
        if (trig.Slope == TriggerSlope.Rising)
        {
            p1 = new Vec2(arrowX, triggerY - arrowSize);
            p2 = new Vec2(arrowX, triggerY + arrowSize);
        }
        else // Falling
        {
            p1 = new Vec2(arrowX, triggerY + arrowSize);
            p2 = new Vec2(arrowX, triggerY - arrowSize);
        }

        // The endpoints are passed in swapped order, so the stroke runs towards p1, the tip.
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = p2,
            P2 = p1,
            StrokeColor = cfg.TriggerColor,
            StrokeThickness = 1.5
        });
        double back = Math.Sign(p2.Y - p1.Y) * 3;
        foreach (double side in new[] { -3.0, 3.0 })
            commands.Add(new RenderCommand { Type = RenderCommandType.DrawLine, P1 = p1, P2 = new Vec2(arrowX + side, p1.Y + back), StrokeColor = cfg.TriggerColor, StrokeThickness = 1.5 });
    }

    private static void DrawChannel(RenderCommandList commands, Rect sr, OscilloscopeConfig cfg, OscilloscopeChannel ch)
    {
        double[] samples = ch.Samples;
        int n = samples.Length;

        // Convert samples to screen coordinates
        for (int i = 0; i < n - 1; i++)
        {
            // The samples are stretched to fill the full width whatever their count, so the time
            // base does not affect where a trace is placed. Max(…,1) prevents division by zero
            // when there is one sample.
            double x1 = sr.X + i * (sr.Width / Math.Max(n - 1, 1));
            double x2 = sr.X + (i + 1) * (sr.Width / Math.Max(n - 1, 1));
            double y1 = VoltageToY(sr, cfg, ch, samples[i]);
            double y2 = VoltageToY(sr, cfg, ch, samples[i + 1]);

            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = new Vec2(x1, y1),
                P2 = new Vec2(x2, y2),
                StrokeColor = ch.Color,
                StrokeThickness = 1.5
            });
        }
    }

    private static void DrawMathChannels(RenderCommandList commands, Rect sr, OscilloscopeConfig cfg)
    {
        // Draw math channels similarly to regular channels
        foreach (var mc in cfg.MathChannels)
        {
            // FFT math channels are skipped here and never drawn by this series.
            if (mc.Op == MathOp.Fft) continue; // FFT shown in spectrum analyzer, not oscilloscope

            var chA = mc.ChannelA >= 0 && mc.ChannelA < cfg.Channels.Length
                ? cfg.Channels[mc.ChannelA] : null;
            var chB = mc.ChannelB >= 0 && mc.ChannelB < cfg.Channels.Length
                ? cfg.Channels[mc.ChannelB] : null;

            // An index out of range makes its channel null and the math channel is skipped. The
            // result is cut to the shorter channel, and fewer than two points can't form a
            // segment.
            if (chA?.Samples is null || chB?.Samples is null) continue;

            // Compute math channel samples
            int minLen = Math.Min(chA.Samples.Length, chB.Samples.Length);
            if (minLen < 2) continue;

            var result = new double[minLen];
            for (int i = 0; i < minLen; i++)
            {
                // Operations not listed here produce a flat line at 0 V.
                result[i] = mc.Op switch
                {
                    MathOp.Add => chA.Samples[i] + chB.Samples[i],
                    MathOp.Subtract => chA.Samples[i] - chB.Samples[i],
                    MathOp.Multiply => chA.Samples[i] * chB.Samples[i],
                    _ => 0.0,
                };
            }

            // Draw math channel (use channel A's voltage scale)
            for (int i = 0; i < minLen - 1; i++)
            {
                double x1 = sr.X + i * (sr.Width / Math.Max(minLen - 1, 1));
                double x2 = sr.X + (i + 1) * (sr.Width / Math.Max(minLen - 1, 1));
                // The result is scaled with channel A's volts per division and offset, so it can
                // leave the screen when its values exceed that range. A product of two 1 V signals
                // is one example.
                double y1 = VoltageToY(sr, cfg, chA, result[i]);
                double y2 = VoltageToY(sr, cfg, chA, result[i + 1]);

                commands.Add(new RenderCommand
                {
                    Type = RenderCommandType.DrawLine,
                    P1 = new Vec2(x1, y1),
                    P2 = new Vec2(x2, y2),
                    StrokeColor = mc.Color,
                    StrokeThickness = 1.0
                });
            }
        }
    }

    private static void DrawCursors(RenderCommandList commands, Rect sr, OscilloscopeConfig cfg)
    {
        foreach (var cursor in cfg.Cursors)
        {
            Vec2 p1, p2;
            if (cursor.IsHorizontal)
            {
                // Position 0 is the bottom edge and 1 is the top. The value is not clamped, so
                // positions outside 0–1 draw outside the rect.
                double y = sr.Y + (1 - cursor.Position) * sr.Height; // Y inverted
                p1 = new Vec2(sr.X, y);
                p2 = new Vec2(sr.X + sr.Width, y);
            }
            else
            {
                double x = sr.X + cursor.Position * sr.Width;
                p1 = new Vec2(x, sr.Y);
                p2 = new Vec2(x, sr.Y + sr.Height);
            }

            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = p1, P2 = p2,
                StrokeColor = cursor.Color,
                StrokeThickness = 1.0,
                DashStyle = DashStyle.Dot
            });
        }

        // Voltage delta display between two horizontal cursors
        var horizontalCursors = cfg.Cursors.Where(c => c.IsHorizontal).ToArray();
        // Only the first two horizontal cursors are compared. The difference of their 0–1
        // positions spans VerticalDivs divisions of the trigger source channel's volts per division.
        if (horizontalCursors.Length >= 2)
        {
            double dv = Math.Abs(horizontalCursors[1].Position - horizontalCursors[0].Position)
                * cfg.VerticalDivs * (cfg.Channels.ElementAtOrDefault(cfg.Trigger.SourceChannel)?.VoltsPerDiv ?? 1.0);
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawText,
                P1 = new Vec2(sr.X + sr.Width - 80, sr.Y + 14),
                Text = $"ΔV: {dv:F3}",
                FontSize = cfg.MeasurementFontSize,
                StrokeColor = cfg.MeasurementColor
            });
        }

        var verticalCursors = cfg.Cursors.Where(c => !c.IsHorizontal).ToArray();
        if (verticalCursors.Length >= 2)
        {
            // Likewise, the first two vertical cursor fractions are converted with the time base.
            double dt = Math.Abs(verticalCursors[1].Position - verticalCursors[0].Position) * cfg.HorizontalDivs * cfg.TimePerDiv;
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawText,
                P1 = new Vec2(sr.X + sr.Width - 80, sr.Y + 28),
                Text = $"Δt: {dt:F3}",
                FontSize = cfg.MeasurementFontSize,
                StrokeColor = cfg.MeasurementColor
            });
        }
    }

    private static void DrawMeasurements(RenderCommandList commands, Rect sr, OscilloscopeConfig cfg)
    {
        // Draw measurement values at the bottom
        double y = sr.Y + sr.Height - 14;
        for (int i = 0; i < cfg.Measurements.Length; i++)
        {
            var m = cfg.Measurements[i];
            // A measurement with a bad channel index is skipped but keeps its column slot. Every
            // measurement is placed 120 px apart by its index i.
            if (m.SourceChannel < 0 || m.SourceChannel >= cfg.Channels.Length) continue;

            var ch = cfg.Channels[m.SourceChannel];
            if (ch.Samples.Length == 0) continue;

            // The total time on screen is the time per division times the division count. The
            // defaults give 0.001 × 10 = 0.01 s.
            string text = ComputeMeasurement(m.Kind, ch.Samples, cfg.TimePerDiv * cfg.HorizontalDivs);

            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawText,
                P1 = new Vec2(sr.X + 10 + i * 120, y),
                Text = text,
                FontSize = cfg.MeasurementFontSize,
                StrokeColor = cfg.MeasurementColor
            });
        }
    }

    /// <summary>Computes a measurement value.</summary>
    public static string ComputeMeasurement(MeasurementKind kind, double[] samples, double totalTime)
    {
        // An empty buffer returns an empty string, which also keeps Max, Min and the RMS division
        // from failing on no samples.
        if (samples.Length == 0) return "";

        switch (kind)
        {
            case MeasurementKind.Vpp:
                {
                    double max = samples.Max(), min = samples.Min();
                    return $"Vpp: {max - min:F3}";
                }
            case MeasurementKind.Rms:
                {
                    double sum = 0;
                    for (int i = 0; i < samples.Length; i++) sum += samples[i] * samples[i];
                    return $"RMS: {Math.Sqrt(sum / samples.Length):F3}";
                }
            case MeasurementKind.Frequency:
                {
                    // Each full cycle crosses zero twice, so the count is halved. For example, 20
                    // crossings in 0.01 s gives 1000 Hz. The result depends on the signal crossing
                    // 0 V and ignores channel offset.
                    double freq = CountZeroCrossings(samples) / (2.0 * totalTime);
                    return $"Freq: {freq:F1} Hz";
                }
            case MeasurementKind.Period:
                {
                    int crossings = CountZeroCrossings(samples);
                    // This is the inverse of the frequency formula. With no crossings, 0 is shown
                    // instead of dividing by zero.
                    double period = crossings > 0 ? 2.0 * totalTime / crossings : 0;
                    return $"Per: {period:E2} s";
                }
            case MeasurementKind.DutyCycle:
                {
                    // Duty is the share of samples strictly above 0 V. Samples that are exactly 0
                    // count as low.
                    int pos = samples.Count(s => s > 0);
                    double duty = pos / (double)samples.Length * 100;
                    return $"Duty: {duty:F1}%";
                }
            case MeasurementKind.RiseTime:
                {
                    double min = samples.Min(), max = samples.Max();
                    double t10 = min + 0.1 * (max - min);
                    double t90 = min + 0.9 * (max - min);
                    // The samples are assumed to span totalTime evenly, so 1001 samples over 0.01
                    // s gives 10 µs per step.
                    double sampleDt = totalTime / Math.Max(samples.Length - 1, 1);
                    int i10 = -1, i90 = -1;
                    for (int i = 0; i < samples.Length; i++)
                    {
                        // This uses the first sample at or above 10% of the range, then the first
                        // at or above 90% after it. A trace that starts high therefore measures
                        // from index 0, not from a real rising edge.
                        if (i10 < 0 && samples[i] >= t10) i10 = i;
                        if (i10 >= 0 && i90 < 0 && samples[i] >= t90) { i90 = i; break; }
                    }
                    // If the 90% level is never reached after the 10% point, rise time is 0. A
                    // flat signal also reads 0, because both thresholds equal the first sample.
                    double rise = i10 >= 0 && i90 >= 0 ? (i90 - i10) * sampleDt : 0;
                    return $"Rise: {rise:E2} s";
                }
            default:
                return "";
        }
    }

    private static int CountZeroCrossings(double[] samples)
    {
        int count = 0;
        for (int i = 1; i < samples.Length; i++)
        {
            // A crossing is any change of sign between neighbours, counting 0 as positive. Noise
            // that hovers around 0 V therefore adds extra crossings.
            if ((samples[i - 1] < 0 && samples[i] >= 0) || (samples[i - 1] >= 0 && samples[i] < 0))
                count++;
        }
        return count;
    }

    /// <summary>Converts voltage to Y screen coordinate for a channel.</summary>
    public static double VoltageToY(Rect sr, OscilloscopeConfig cfg, OscilloscopeChannel ch, double voltage)
    {
        double zeroY = sr.Y + sr.Height / 2;
        // For example, a 400 px rect with 8 divisions and 1 V/div gives 50 px per volt.
        double pxPerVolt = (sr.Height / cfg.VerticalDivs) / ch.VoltsPerDiv;
        // The offset voltage is placed at the vertical centre. Higher voltages move up because
        // screen Y grows downward.
        return zeroY - (voltage - ch.VerticalOffset) * pxPerVolt;
    }
}
