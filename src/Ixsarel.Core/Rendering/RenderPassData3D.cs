using Ixsarel.Core.Primitives;
using Ixsarel.Core.Series;

namespace Ixsarel.Core.Rendering;

/// <summary>
/// All data passed to renderers for a single 3D frame.
/// Populated each tick and passed through every
/// render service in the pipeline.
///
/// Renderers access what they need — unused fields are ignored.
/// </summary>
public sealed class RenderPassData3D
{
    /// <summary>Screen area this chart occupies. Used to set viewport and scissor rects.</summary>
    public required Rect ViewportRect { get; init; }

    /// <summary>
    /// Camera for this frame.
    /// </summary>
    public required Camera3D Camera { get; init; }

    /// <summary>Scene lighting parameters derived from chart state.</summary>
    public required LightingParams Lighting { get; init; }

    /// <summary>
    /// The live series collection at the time of this frame.
    /// Each renderer filters for the series types it handles.
    /// </summary>
    public required IReadOnlyList<I3DRenderableSeries> Series { get; init; }

    /// <summary>Time elapsed since the previous frame. Used for animation interpolation.</summary>
    public required TimeSpan ElapsedSinceLastFrame { get; init; }

    /// <summary>Monotonically increasing frame counter.</summary>
    public required int FrameIndex { get; init; }
}
