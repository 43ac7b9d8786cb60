using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>
/// Candlestick series that consumes an <see cref="IOhlcDataSeries"/>. Emits a high→low wick
/// plus an open/close body for every bar. Green bodies for close ≥ open, red for close &lt; open.
/// </summary>
public sealed class FastCandlestickRenderableSeries : IRenderableSeries
{
    /// <summary>Optional OHLC data source. Must be an <see cref="IOhlcDataSeries"/> instance; ignored otherwise.</summary>
    public IDataSeries? DataSeries { get; set; }

    /// <summary>Gets or sets the X-axis identifier.</summary>
    public string XAxisId { get; set; } = "DefaultXAxis";

    /// <summary>Gets or sets the Y-axis identifier.</summary>
    public string YAxisId { get; set; } = "DefaultYAxis";

    /// <summary>Body fill for bullish (close &gt;= open) candles.</summary>
    public ChartColor BullishFill { get; set; } = ChartColor.FromRgb(38, 166, 91);

    /// <summary>Body fill for bearish (close &lt; open) candles.</summary>
    public ChartColor BearishFill { get; set; } = ChartColor.FromRgb(239, 83, 80);

    /// <summary>Body outline / wick colour for bullish candles.</summary>
    public ChartColor BullishStroke { get; set; } = ChartColor.FromRgb(38, 166, 91);

    /// <summary>Body outline / wick colour for bearish candles.</summary>
    public ChartColor BearishStroke { get; set; } = ChartColor.FromRgb(239, 83, 80);

    /// <summary>Stroke thickness of the candle wick and outline.</summary>
    public double StrokeThickness { get; set; } = 1.0;

    /// <summary>Width of each body as a fraction of the per-bar x pitch.</summary>
    public double BarWidthFraction { get; set; } = 0.7;

    /// <inheritdoc/>
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        // Data that is not IOhlcDataSeries draws nothing, with no error.
        if (DataSeries is not IOhlcDataSeries ohlc || ohlc.Count == 0) return;

        if (!passData.CoordinateCalculators.TryGetValue(XAxisId, out var xCalc) ||
            !passData.CoordinateCalculators.TryGetValue(YAxisId, out var yCalc))
            return;

        var xv = ohlc.XValues;
        var ov = ohlc.OpenValues;
        var hv = ohlc.HighValues;
        var lv = ohlc.LowValues;
        var cv = ohlc.CloseValues;
        int n  = ohlc.Count;

        // Average pitch between adjacent bars in data units
        double pitch   = n > 1 ? (xv[n - 1] - xv[0]) / (n - 1) : 1.0;
        // The pitch is converted to pixels at the first bar, so on non-linear axes later bodies
        // keep that width.
        double barWpx  = System.Math.Abs(xCalc.GetCoordinate(xv[0] + pitch) - xCalc.GetCoordinate(xv[0])) * BarWidthFraction;
        double halfBW  = barWpx / 2.0;

        for (int i = 0; i < n; i++)
        {
            double px    = xCalc.GetCoordinate(xv[i]);
            double openP = yCalc.GetCoordinate(ov[i]);
            double closeP= yCalc.GetCoordinate(cv[i]);
            double highP = yCalc.GetCoordinate(hv[i]);
            double lowP  = yCalc.GetCoordinate(lv[i]);

            // A candle with equal open and close counts as bullish.
            bool  bullish = cv[i] >= ov[i];
            var   fill    = bullish ? BullishFill : BearishFill;
            var   wick    = bullish ? BullishStroke : BearishStroke;

            double bodyTop = System.Math.Min(openP, closeP);
            double bodyBot = System.Math.Max(openP, closeP);
            // Doji bodies keep at least 1 px of height so they stay visible.
            double bodyH   = System.Math.Max(1.0, bodyBot - bodyTop);

            // Wick (high → low through body centre)
            commands.Add(new RenderCommand
            {
                Type            = RenderCommandType.DrawLine,
                P1              = new Vec2(px, highP),
                P2              = new Vec2(px, lowP),
                StrokeColor     = wick,
                StrokeThickness = StrokeThickness,
            });

            // Body
            var body = new Rect(px - halfBW, bodyTop, barWpx, bodyH);
            // The fill comes before the outline so the outline sits on top.
            commands.Add(new RenderCommand
            {
                Type      = RenderCommandType.FillRect,
                Bounds    = body,
                FillColor = fill,
            });
            commands.Add(new RenderCommand
            {
                Type            = RenderCommandType.DrawRect,
                Bounds          = body,
                StrokeColor     = wick,
                StrokeThickness = StrokeThickness,
            });
        }
    }
}
