using Ixsarel.Core.Commands;
using Ixsarel.Core.Math;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>
/// Error bar series rendered as vertical (and optionally horizontal) error ticks above and
/// below each data point.
/// </summary>
public sealed class ErrorBarRenderableSeries : IRenderableSeries
{
    /// <summary>Optional backing data series whose XValues/YValues are used as marker centres.</summary>
    public IDataSeries? DataSeries { get; set; }

    /// <summary>Symmetric vertical error per point. Used when <see cref="ErrorHigh"/>/<see cref="ErrorLow"/> are null.</summary>
    public double[]? ErrorY     { get; set; }

    /// <summary>Asymmetric upper error per point.</summary>
    public double[]? ErrorHigh  { get; set; }

    /// <summary>Asymmetric lower error per point.</summary>
    public double[]? ErrorLow   { get; set; }

    /// <summary>Optional symmetric horizontal error per point (producing horizontal ticks too).</summary>
    public double[]? ErrorX     { get; set; }

    /// <summary>Gets or sets the X-axis identifier.</summary>
    public string XAxisId { get; set; } = "DefaultXAxis";

    /// <summary>Gets or sets the Y-axis identifier.</summary>
    public string YAxisId { get; set; } = "DefaultYAxis";

    /// <summary>The stroke colour of the error bar.</summary>
    public ChartColor Stroke { get; set; } = ChartColor.FromRgb(200, 200, 200);

    /// <summary>The stroke thickness of the error bar lines.</summary>
    public double StrokeThickness { get; set; } = 1.5;

    /// <summary>The width of the end caps (full tick width, centred on the bar end).</summary>
    public double CapWidth { get; set; } = 6.0;

    /// <inheritdoc/>
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        // Null or empty data draws nothing.
        if (DataSeries == null || DataSeries.Count == 0) return;

        // If either axis ID is not in the pass's calculators, the series draws nothing.
        if (!passData.CoordinateCalculators.TryGetValue(XAxisId, out var xCalc) ||
            !passData.CoordinateCalculators.TryGetValue(YAxisId, out var yCalc))
            return;

        var xv = DataSeries.XValues;
        var yv = DataSeries.YValues;
        int n = DataSeries.Count;
        // CapWidth is the whole tick width, so each side spans half of it.
        double cap = CapWidth / 2.0;

        for (int i = 0; i < n; i++)
        {
            double px   = xCalc.GetCoordinate(xv[i]);
            double py   = yCalc.GetCoordinate(yv[i]);

            double up   = 0;
            double down = 0;
            // Asymmetric errors count only when both arrays cover index i; otherwise ErrorY is
            // used, and with neither the bar is zero.
            if (ErrorHigh != null && ErrorLow != null && i < ErrorHigh.Length && i < ErrorLow.Length)
            {
                up   = ErrorHigh[i];
                down = ErrorLow[i];
            }
            else if (ErrorY != null && i < ErrorY.Length)
            {
                up   = ErrorY[i];
                down = ErrorY[i];
            }

            // Vertical bar
            if (up > 0 || down > 0)
            {
                // Error ends are mapped through the axis in data units, so they stay correct on
                // non-linear axes.
                double yUp   = yCalc.GetCoordinate(yv[i] + up);
                double yDown = yCalc.GetCoordinate(yv[i] - down);

                commands.Add(new RenderCommand
                {
                    Type            = RenderCommandType.DrawLine,
                    P1              = new Vec2(px, yUp),
                    P2              = new Vec2(px, yDown),
                    StrokeColor     = Stroke,
                    StrokeThickness = StrokeThickness,
                    DataPointIndex  = i,
                });
                // Cap ticks have no DataPointIndex; only the main line carries the point index.
                commands.Add(new RenderCommand
                {
                    Type            = RenderCommandType.DrawLine,
                    P1              = new Vec2(px - cap, yUp),
                    P2              = new Vec2(px + cap, yUp),
                    StrokeColor     = Stroke,
                    StrokeThickness = StrokeThickness,
                });
                commands.Add(new RenderCommand
                {
                    Type            = RenderCommandType.DrawLine,
                    P1              = new Vec2(px - cap, yDown),
                    P2              = new Vec2(px + cap, yDown),
                    StrokeColor     = Stroke,
                    StrokeThickness = StrokeThickness,
                });
            }

            // Horizontal bar
            if (ErrorX != null && i < ErrorX.Length && ErrorX[i] > 0)
            {
                double xLeft  = xCalc.GetCoordinate(xv[i] - ErrorX[i]);
                double xRight = xCalc.GetCoordinate(xv[i] + ErrorX[i]);

                commands.Add(new RenderCommand
                {
                    Type            = RenderCommandType.DrawLine,
                    P1              = new Vec2(xLeft,  py),
                    P2              = new Vec2(xRight, py),
                    StrokeColor     = Stroke,
                    StrokeThickness = StrokeThickness,
                    DataPointIndex  = i,
                });
                commands.Add(new RenderCommand
                {
                    Type            = RenderCommandType.DrawLine,
                    P1              = new Vec2(xLeft, py - cap),
                    P2              = new Vec2(xLeft, py + cap),
                    StrokeColor     = Stroke,
                    StrokeThickness = StrokeThickness,
                });
                commands.Add(new RenderCommand
                {
                    Type            = RenderCommandType.DrawLine,
                    P1              = new Vec2(xRight, py - cap),
                    P2              = new Vec2(xRight, py + cap),
                    StrokeColor     = Stroke,
                    StrokeThickness = StrokeThickness,
                });
            }
        }
    }
}
