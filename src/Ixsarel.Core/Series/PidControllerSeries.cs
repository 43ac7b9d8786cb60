/*
 * Draws a PID control-loop chart from three sample arrays held in PidControllerConfig: setpoint,
 * process variable (PV) and controller output. OnDraw fills the background, draws horizontal grid
 * lines with value labels, then, given at least two samples, shades the gap between setpoint and
 * PV, strokes the three series and optionally the error (setpoint minus PV). Every series shares
 * the config's fixed MinY..MaxY range and one x spacing taken from the longest array, so samples
 * with the same index line up vertically. DataSeries and the axis ids are not read by the drawing.
 */
using System;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Rendering;

namespace Ixsarel.Core.Series;

using Math = System.Math;

/// <summary>
/// The sample arrays can be replaced after construction, while every styling option is init-only.
/// </summary>
public sealed class PidControllerConfig
{
    public double[] Setpoint { get; set; } = Array.Empty<double>();
    public double[] ProcessVariable { get; set; } = Array.Empty<double>();
    public double[] ControlOutput { get; set; } = Array.Empty<double>();
    public bool ShowError { get; init; } = true;
    public bool ShowErrorBand { get; init; } = true;
    /// <summary>
    /// MaxY and MinY set the fixed vertical range; ValueToY does not clamp, so values outside it
    /// land outside the series rect.
    /// </summary>
    public double MaxY { get; init; } = 100;
    public double MinY { get; init; }
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(15, 15, 20);
    public ChartColor GridColor { get; init; } = ChartColor.FromRgb(40, 40, 50);
    public ChartColor SetpointColor { get; init; } = ChartColor.FromRgb(255, 200, 0);
    public ChartColor PvColor { get; init; } = ChartColor.FromRgb(0, 180, 255);
    public ChartColor OutputColor { get; init; } = ChartColor.FromRgb(0, 255, 100);
    public ChartColor ErrorColor { get; init; } = ChartColor.FromRgb(255, 80, 80);
    public ChartColor ErrorBandColor { get; init; } = ChartColor.FromArgb(40, 255, 80, 80);
    public ChartColor LabelColor { get; init; } = ChartColor.FromRgb(160, 160, 160);
    public double LabelFontSize { get; init; } = 9f;
    /// <summary>
    /// Number of grid intervals; GridLinesY + 1 lines are drawn, from MaxY at the top down to MinY
    /// at the bottom.
    /// </summary>
    public int GridLinesY { get; init; } = 5;
}

public sealed class PidControllerSeries : IRenderableSeries
{
    public Ixsarel.Data.Series.IDataSeries? DataSeries { get; set; }
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public PidControllerConfig Config { get; set; } = new PidControllerConfig();

    /// <summary>
    /// Linear map with MinY at the bottom edge and MaxY at the top, since screen y grows downward.
    /// For rect Y = 10, Height = 200, range 0..100 and value 25: ratio 0.25 gives 10 + 200 * 0.75 =
    /// 160. An empty or inverted range puts every value on the top edge.
    /// </summary>
    public static double ValueToY(Rect rect, double minY, double maxY, double value)
    {
        if (maxY <= minY) return rect.Y;
        double ratio = (value - minY) / (maxY - minY);
        return rect.Y + rect.Height * (1.0 - ratio);
    }

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        Rect r = passData.SeriesRect;
        var cfg = Config;

        commands.Add(new RenderCommand { Type = RenderCommandType.FillRect, Bounds = r, FillColor = cfg.BackgroundColor });

        // With 5 intervals over 0..100, lines go from t = 0 to t = 1 and are labelled 100, 80, 60,
        // 40, 20 and 0.
        for (int i = 0; i <= cfg.GridLinesY; i++)
        {
            double t = (double)i / cfg.GridLinesY;
            double y = r.Y + r.Height * t;
            double val = cfg.MaxY - t * (cfg.MaxY - cfg.MinY);
            commands.Add(new RenderCommand { Type = RenderCommandType.DrawLine, P1 = new Vec2(r.X, y), P2 = new Vec2(r.X + r.Width, y), StrokeColor = cfg.GridColor, StrokeThickness = 0.5f });
            // The label sits 10 units above its line (the top one just below it, inside the rect)
            // and is shown rounded to a whole number.
            commands.Add(new RenderCommand { Type = RenderCommandType.DrawText, P1 = new Vec2(r.X + 2, Math.Max(r.Y, y - 10)), Text = val.ToString("F0"), StrokeColor = cfg.LabelColor, FontSize = cfg.LabelFontSize });
        }

        // X spacing comes from the longest array, so shorter arrays end before the right edge.
        // With fewer than two samples in every array, only the background and grid are drawn,
        // which also avoids dividing by zero below.
        int maxLen = Math.Max(cfg.Setpoint.Length, Math.Max(cfg.ProcessVariable.Length, cfg.ControlOutput.Length));
        if (maxLen < 2) return;
        double xStep = r.Width / (maxLen - 1);

        // The band needs setpoint and PV of equal length so that every index exists in both. Each
        // quad joins the setpoint segment to the PV segment between samples i and i + 1.
        if (cfg.ShowErrorBand && cfg.Setpoint.Length == cfg.ProcessVariable.Length)
        {
            int n = cfg.Setpoint.Length;
            for (int i = 0; i < n - 1; i++)
            {
                double x0 = r.X + i * xStep;
                double x1 = r.X + (i + 1) * xStep;
                double sp0 = ValueToY(r, cfg.MinY, cfg.MaxY, cfg.Setpoint[i]);
                double sp1 = ValueToY(r, cfg.MinY, cfg.MaxY, cfg.Setpoint[i + 1]);
                double pv0 = ValueToY(r, cfg.MinY, cfg.MaxY, cfg.ProcessVariable[i]);
                double pv1 = ValueToY(r, cfg.MinY, cfg.MaxY, cfg.ProcessVariable[i + 1]);
                commands.Add(new RenderCommand
                {
                    Type = RenderCommandType.FillPolygon,
                    Points = new[] { new Vec2(x0, sp0), new Vec2(x1, sp1), new Vec2(x1, pv1), new Vec2(x0, pv0) },
                    PointCount = 4,
                    FillColor = cfg.ErrorBandColor
                });
            }
        }

        // Order sets layering: the band lies under the lines, and the error line is drawn last, on
        // top.
        DrawLine(commands, cfg.Setpoint, r, cfg, xStep, cfg.SetpointColor);
        DrawLine(commands, cfg.ProcessVariable, r, cfg, xStep, cfg.PvColor);
        DrawLine(commands, cfg.ControlOutput, r, cfg, xStep, cfg.OutputColor);

        // Error uses the same MinY..MaxY scale as the signals: with range 0..100, SP 50 and PV 48
        // give 2, which plots near the bottom; negative errors fall below the rect.
        if (cfg.ShowError && cfg.Setpoint.Length == cfg.ProcessVariable.Length)
        {
            var errors = new double[cfg.Setpoint.Length];
            for (int i = 0; i < errors.Length; i++) errors[i] = cfg.Setpoint[i] - cfg.ProcessVariable[i];
            DrawLine(commands, errors, r, cfg, xStep, cfg.ErrorColor);
        }
    }

    /// <summary>
    /// Emits one DrawLine per consecutive pair rather than a polyline, all at thickness 1.5; arrays
    /// shorter than two draw nothing.
    /// </summary>
    private static void DrawLine(RenderCommandList commands, double[] data, Rect rect, PidControllerConfig cfg, double xStep, ChartColor color)
    {
        if (data.Length < 2) return;
        for (int i = 0; i < data.Length - 1; i++)
        {
            double x0 = rect.X + i * xStep;
            double x1 = rect.X + (i + 1) * xStep;
            double y0 = ValueToY(rect, cfg.MinY, cfg.MaxY, data[i]);
            double y1 = ValueToY(rect, cfg.MinY, cfg.MaxY, data[i + 1]);
            commands.Add(new RenderCommand { Type = RenderCommandType.DrawLine, P1 = new Vec2(x0, y0), P2 = new Vec2(x1, y1), StrokeColor = color, StrokeThickness = 1.5f });
        }
    }
}
