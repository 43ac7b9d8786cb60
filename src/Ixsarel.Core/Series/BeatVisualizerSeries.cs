/*
 * Turns a BeatVisualizerConfig into render commands for one frame. OnDraw fills the series
 * rectangle with the background, then appends the waveform, the dashed beat lines, the BPM text
 * with its confidence bar, and a row of beat dots, in that order. All geometry is taken from
 * passData.SeriesRect, and DataSeries and the axis ids are never read. The config is re-read on
 * every draw, so the settable fields (Bpm, BeatConfidence, CurrentBeatPhase, Waveform,
 * BeatPositions) can be replaced between frames while the styling fields stay fixed after
 * construction.
 */
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Rendering;
using Ixsarel.Core.Math;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>
/// Configuration for a beat/BPM visualizer — waveform with beat grid overlay and tempo display.
/// </summary>
public sealed class BeatVisualizerConfig
{
    /// <summary>Beats per minute.</summary>
    public double Bpm { get; set; } = 0;
    /// <summary>Confidence level (0–1).</summary>
    public double BeatConfidence { get; set; } = 0;
    /// <summary>Phase within the current bar (0–1).</summary>
    public double CurrentBeatPhase { get; set; } = 0;
    /// <summary>Time signature numerator (e.g., 4 for 4/4).</summary>
    public int BeatsPerBar { get; init; } = 4;
    /// <summary>Waveform amplitude data for the waveform portion.</summary>
    public double[] Waveform { get; set; } = [];
    /// <summary>Beat positions as normalized (0–1) fractions across width.</summary>
    public double[] BeatPositions { get; set; } = [];
    public ChartColor WaveformColor { get; init; } = ChartColor.FromRgb(0, 180, 255);
    public ChartColor BeatGridColor { get; init; } = ChartColor.FromRgb(255, 80, 80);
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(10, 10, 10);
    public ChartColor BpmTextColor { get; init; } = ChartColor.FromRgb(255, 255, 255);
    /// <summary>
    /// Only the BPM text uses this size; the confidence bar and dots have fixed pixel sizes.
    /// </summary>
    public double TextFontSize { get; init; } = 14;
}

/// <summary>
/// Beat/BPM visualization plot: renders a waveform with beat grid lines and
/// displays the current tempo + confidence in the corner.
/// </summary>
public sealed class BeatVisualizerSeries : IRenderableSeries
{
    public IDataSeries? DataSeries { get; set; }
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    /// <summary>
    /// Read once at the start of OnDraw, so a swap mid-draw does not mix two configs within one
    /// frame.
    /// </summary>
    public BeatVisualizerConfig Config { get; set; } = new();

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var cfg = Config;
        var sr = passData.SeriesRect;

        // Background
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = sr,
            FillColor = cfg.BackgroundColor,
        });

        DrawWaveform(commands, sr, cfg);
        DrawBeatGrid(commands, sr, cfg);
        DrawBpmDisplay(commands, sr, cfg);
        DrawBarIndicator(commands, sr, cfg);
    }

    /// <summary>
    /// Joins consecutive samples with straight segments spaced evenly across the full width, so the
    /// first sample sits on the left edge and the last on the right. With fewer than two samples
    /// there is nothing to join and nothing is drawn. Amplitudes are scaled by 35% of the height
    /// around the vertical centre, so values in -1..1 stay inside the middle 70%, and positive
    /// values are drawn upward. For example, with height 200, a sample of 0.5 lands 35 units above
    /// the midline.
    /// </summary>
    private static void DrawWaveform(RenderCommandList commands, Rect sr, BeatVisualizerConfig cfg)
    {
        var wf = cfg.Waveform;
        if (wf.Length < 2) return;

        // There are Length-1 gaps between samples; for example, 5 samples across a width of 400
        // gives a step of 100.
        double stepX = sr.Width / (wf.Length - 1);
        double midY = sr.Y + sr.Height * 0.5;
        double amplitudeScale = sr.Height * 0.35;

        for (int i = 0; i < wf.Length - 1; i++)
        {
            double x1 = sr.X + i * stepX;
            double x2 = sr.X + (i + 1) * stepX;
            double y1 = midY - wf[i] * amplitudeScale;
            double y2 = midY - wf[i + 1] * amplitudeScale;

            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = new Vec2(x1, y1),
                P2 = new Vec2(x2, y2),
                StrokeColor = cfg.WaveformColor,
                StrokeThickness = 1,
            });
        }
    }

    /// <summary>
    /// Each position is a fraction of the width and is not clamped, so values outside 0–1 land
    /// outside the series rectangle. Every position produces one full-height dashed line in the
    /// beat grid colour.
    /// </summary>
    private static void DrawBeatGrid(RenderCommandList commands, Rect sr, BeatVisualizerConfig cfg)
    {
        foreach (double pos in cfg.BeatPositions)
        {
            double x = sr.X + pos * sr.Width;
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawLine,
                P1 = new Vec2(x, sr.Y),
                P2 = new Vec2(x, sr.Y + sr.Height),
                StrokeColor = cfg.BeatGridColor,
                StrokeThickness = 1,
                DashStyle = DashStyle.Dash,
            });
        }
    }

    /// <summary>
    /// Draws the tempo with one decimal (a Bpm of 128 prints "128.0 BPM") at a fixed offset from
    /// the top-left corner. Below the text, a 60×6 outlined bar shows confidence, filled from the
    /// left in the beat grid colour.
    /// </summary>
    private static void DrawBpmDisplay(RenderCommandList commands, Rect sr, BeatVisualizerConfig cfg)
    {
        // BPM text in top-left corner
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawText,
            P1 = new Vec2(sr.X + 10, sr.Y + 16),
            Text = $"{cfg.Bpm:F1} BPM",
            FontSize = cfg.TextFontSize,
            StrokeColor = cfg.BpmTextColor,
        });

        // Confidence bar
        double barW = 60;
        double barH = 6;
        double barX = sr.X + 10;
        double barY = sr.Y + 26;

        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawRect,
            Bounds = new Rect(barX, barY, barW, barH),
            StrokeColor = cfg.BpmTextColor,
            StrokeThickness = 0.5,
        });

        // Confidence is clamped to 0–1, so 0.75 fills 45 of the 60 units and anything above 1
        // fills the whole bar. A confidence of zero or less skips the fill, leaving only the
        // outline.
        double filledW = barW * System.Math.Clamp(cfg.BeatConfidence, 0, 1);
        if (filledW > 0)
        {
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.FillRect,
                Bounds = new Rect(barX, barY, filledW, barH),
                FillColor = cfg.BeatGridColor,
            });
        }
    }

    /// <summary>
    /// Draws one dot per beat in the bar, with the row centred horizontally and 20 units above the
    /// bottom edge. Dots up to and including the current beat are lit; the rest are dark grey.
    /// </summary>
    private static void DrawBarIndicator(RenderCommandList commands, Rect sr, BeatVisualizerConfig cfg)
    {
        // Beat phase indicator circles at the bottom
        double dotDiameter = 10;
        double dotSpacing = 8;
        // Example: 4 beats gives 4*10 + 3*8 = 64 units total width.
        double totalWidth = cfg.BeatsPerBar * dotDiameter + (cfg.BeatsPerBar - 1) * dotSpacing;
        double startX = sr.X + (sr.Width - totalWidth) / 2;
        double y = sr.Y + sr.Height - 20;

        // Scales the bar phase to a beat index and truncates it. For example, phase 0.6 with 4
        // beats gives 2.4, then 2, so beat 2 is current. The modulo wraps phase 1.0 (index 4) back
        // to beat 0.
        int activeBeat = (int)(cfg.CurrentBeatPhase * cfg.BeatsPerBar) % cfg.BeatsPerBar;

        for (int i = 0; i < cfg.BeatsPerBar; i++)
        {
            // Uses <= so the lit dots accumulate through the bar instead of only the current one
            // lighting.
            var color = i <= activeBeat ? cfg.BeatGridColor : ChartColor.FromRgb(60, 60, 60);
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.FillEllipse,
                Bounds = new Rect(startX + i * (dotDiameter + dotSpacing), y, dotDiameter, dotDiameter),
                FillColor = color,
            });
        }
    }
}
