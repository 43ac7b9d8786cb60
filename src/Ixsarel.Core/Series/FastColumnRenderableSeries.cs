using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>
/// Vertical bar / column series. Each bar spans horizontally around its X value and vertically
/// from the baseline (Y = 0 by default) to its data value. Supports grouping (see
/// <see cref="GroupIndex"/> and <see cref="GroupCount"/>).
/// </summary>
public sealed class FastColumnRenderableSeries : IRenderableSeries
{
    /// <summary>Optional backing data series.</summary>
    public IDataSeries? DataSeries { get; set; }

    /// <summary>Gets or sets the X-axis identifier.</summary>
    public string XAxisId { get; set; } = "DefaultXAxis";

    /// <summary>Gets or sets the Y-axis identifier.</summary>
    public string YAxisId { get; set; } = "DefaultYAxis";

    /// <summary>The baseline Y value the bar grows from/to. Defaults to 0.</summary>
    public double Baseline { get; set; } = 0.0;

    /// <summary>
    /// When grouping multiple series side-by-side at the same X positions, set this to the
    /// zero-based slot this series occupies, and <see cref="GroupCount"/> to the total slots.
    /// Ignored when <see cref="GroupCount"/> is 1.
    /// </summary>
    public int GroupIndex { get; set; } = 0;

    /// <summary>
    /// Total number of series sharing the same X positions. Drives bar width:
    /// each series gets (<see cref="BarWidthFraction"/> of the pitch) / <see cref="GroupCount"/>.
    /// </summary>
    public int GroupCount { get; set; } = 1;

    /// <summary>Fill colour of the bar body.</summary>
    public ChartColor Fill { get; set; } = ChartColor.FromRgb(79, 195, 247);

    /// <summary>Stroke colour of the bar outline.</summary>
    public ChartColor Stroke { get; set; } = ChartColor.FromRgb(55, 137, 173);

    /// <summary>Stroke width of the bar outline. The outline is skipped when <see cref="Stroke"/> is transparent.</summary>
    public double StrokeThickness { get; set; } = 1.0;

    /// <summary>
    /// Fraction of the per-bar X pitch that holds all <see cref="GroupCount"/> bars side-by-side.
    /// 0.7 leaves 30% of the pitch as spacing between categories.
    /// </summary>
    public double BarWidthFraction { get; set; } = 0.7;

    /// <inheritdoc/>
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        if (DataSeries == null || DataSeries.Count == 0) return;

        if (!passData.CoordinateCalculators.TryGetValue(XAxisId, out var xCalc) ||
            !passData.CoordinateCalculators.TryGetValue(YAxisId, out var yCalc))
            return;

        var xv = DataSeries.XValues;
        var yv = DataSeries.YValues;
        int n  = DataSeries.Count;

        // Bars grow from Baseline in both directions, so values below it hang downward.
        double baselinePx = yCalc.GetCoordinate(Baseline);

        // Compute the per-bar pixel pitch from the average X spacing.
        double pitchHint = n > 1 ? (xv[n - 1] - xv[0]) / (n - 1) : 1.0;
        // Pitch comes from the mean X spacing over the whole series, measured in pixels at the
        // first point; a single point uses 1 data unit.
        double pitchPx   = System.Math.Abs(xCalc.GetCoordinate(xv[0] + pitchHint) - xCalc.GetCoordinate(xv[0]));
        double totalBarW = System.Math.Max(1.0, pitchPx * BarWidthFraction);
        // Both the group width and each bar are held at 1 px or more, so very dense data can
        // overlap.
        double barW      = System.Math.Max(1.0, totalBarW / GroupCount);
        // Slots are centred on X; with GroupCount 3 and barW 10, index 0 shifts -10, 1 stays at 0
        // and 2 shifts +10.
        double offset    = (GroupIndex - (GroupCount - 1) / 2.0) * barW;

        for (int i = 0; i < n; i++)
        {
            double cx    = xCalc.GetCoordinate(xv[i]) + offset;
            double yPx   = yCalc.GetCoordinate(yv[i]);
            double top   = System.Math.Min(yPx, baselinePx);
            double bot   = System.Math.Max(yPx, baselinePx);
            // A value equal to the baseline still draws a 1 px bar.
            double h     = System.Math.Max(1.0, bot - top);
            var    box   = new Rect(cx - barW / 2, top, barW, h);

            commands.Add(new RenderCommand
            {
                Type      = RenderCommandType.FillRect,
                Bounds    = box,
                FillColor = Fill,
            });

            // The outline is skipped when Stroke is fully transparent.
            if (Stroke.A > 0)
            {
                commands.Add(new RenderCommand
                {
                    Type            = RenderCommandType.DrawRect,
                    Bounds          = box,
                    StrokeColor     = Stroke,
                    StrokeThickness = StrokeThickness,
                });
            }
        }
    }
}
