using Ixsarel.Core.Axes;
using Ixsarel.Core.Math;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Series;

namespace Ixsarel.Core.Rendering;

/// <summary>
/// A fully populated render pass snapshot, passed to RenderPipeline.Execute.
/// Contains all geometry and per-frame metadata needed to produce a RenderCommandList.
/// RenderPassData is the public contract between the orchestration layer and the
/// transformation layer.
/// </summary>
public sealed class RenderPassData
{
    /// <summary>
    /// The rectangular region reserved for series rendering, excluding space claimed by axes.
    /// </summary>
    public required Rect SeriesRect { get; init; }

    /// <summary>
    /// All axes in this subloop.
    /// </summary>
    public required IReadOnlyList<AxisCore> Axes { get; init; }

    /// <summary>
    /// All compiled series in this subloop.
    /// </summary>
    public required IReadOnlyList<IRenderableSeries> RenderableSeries { get; init; }

    /// <summary>
    /// CoordinateCalculators for this subloop, keyed by AxisCore.Id. The pipeline queries
    /// these to position gridlines, tick labels, and series geometry.
    /// </summary>
    public required IReadOnlyDictionary<string, CoordinateCalculator> CoordinateCalculators { get; init; }

    /// <summary>
    /// The surface background color.
    /// </summary>
    public required ChartColor BackgroundColor { get; init; }

    /// <summary>
    /// The color used for gridlines.
    /// </summary>
    public required ChartColor GridlineColor { get; init; }

    /// <summary>
    /// The text color for axis tick labels.
    /// </summary>
    public required ChartColor AxisTextColor { get; init; }

    /// <summary>
    /// Wall-clock time elapsed since the previous render pass.
    /// </summary>
    public required TimeSpan ElapsedSinceLastFrame { get; init; }
}
