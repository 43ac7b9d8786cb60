using Ixsarel.Core.Commands;
using Ixsarel.Core.Math;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>
/// Vertical confidence fan / band — draws a filled Y-band around a centre line, where the band
/// is defined by a symmetric offset above and below the centre value. Common for forecasts and
/// confidence intervals.
///
/// Typical usage: set <see cref="DataSeries"/> to the centre line; add bands via
/// <c>AddBand(...)</c> with progressively larger offsets.
/// </summary>
public sealed class FanRenderableSeries : IRenderableSeries
{
    /// <summary>Optional centre-line data source.</summary>
    public IDataSeries? DataSeries { get; set; }

    /// <summary>Gets or sets the X-axis identifier.</summary>
    public string XAxisId { get; set; } = "DefaultXAxis";

    /// <summary>Gets or sets the Y-axis identifier.</summary>
    public string YAxisId { get; set; } = "DefaultYAxis";

    /// <summary>The centre line stroke colour.</summary>
    public ChartColor CenterStroke { get; set; } = ChartColor.FromRgb(79, 195, 247);

    /// <summary>Stroke width of the centre line.</summary>
    public double CenterThickness { get; set; } = 2.0;

    /// <summary>Adds a band at the given symmetric offset (±offset). Use different offsets for concentric bands.</summary>
    public void AddBand(double offset, ChartColor? fill = null)
    {
        // Auto alpha falls by 40 per band already added and never goes below 20: 200, 160, 120,
        // 80, 40, 20.
        byte alpha = (byte)(200 - System.Math.Min(180, _bands.Count * 40));
        _bands.Add((offset, fill ?? ChartColor.FromArgb(alpha, 79, 195, 247)));
    }

    /// <summary>Read-only view of the currently configured bands.</summary>
    public IReadOnlyList<(double Offset, ChartColor Fill)> Bands => _bands;

    private readonly List<(double Offset, ChartColor Fill)> _bands = new();

    /// <inheritdoc/>
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        // At least two centre points and one band are needed to make a polygon.
        if (DataSeries == null || DataSeries.Count < 2 || _bands.Count == 0) return;

        if (!passData.CoordinateCalculators.TryGetValue(XAxisId, out var xCalc) ||
            !passData.CoordinateCalculators.TryGetValue(YAxisId, out var yCalc))
            return;

        var xv = DataSeries.XValues;
        var yv = DataSeries.YValues;
        int n  = DataSeries.Count;

        // Draw from widest band to narrowest so narrow bands overlay the wide ones
        var sorted = new List<(double Offset, ChartColor Fill)>(_bands);
        // Sorted widest first so narrower bands are drawn on top; the stored order, which set
        // their default alpha, is left as it is.
        sorted.Sort(static (a, b) => b.Offset.CompareTo(a.Offset));

        foreach (var (offset, fillColor) in sorted)
        {
            // The upper edge runs left to right and the lower edge right to left, so the 2n points
            // trace one closed outline.
            var points = new Vec2[n * 2];
            for (int i = 0; i < n; i++)
                points[i]     = new Vec2(xCalc.GetCoordinate(xv[i]), yCalc.GetCoordinate(yv[i] + offset));
            for (int i = 0; i < n; i++)
                points[n + i] = new Vec2(xCalc.GetCoordinate(xv[n - 1 - i]), yCalc.GetCoordinate(yv[n - 1 - i] - offset));

            commands.Add(new RenderCommand
            {
                Type      = RenderCommandType.FillPolygon,
                Points    = points,
                FillColor = fillColor,
            });
        }

        // The centre line is drawn after all bands so it stays visible.
        var center = new Vec2[n];
        for (int i = 0; i < n; i++)
            center[i] = new Vec2(xCalc.GetCoordinate(xv[i]), yCalc.GetCoordinate(yv[i]));
        commands.Add(new RenderCommand
        {
            Type            = RenderCommandType.DrawPolyline,
            Points          = center,
            StrokeColor     = CenterStroke,
            StrokeThickness = CenterThickness,
        });
    }
}
