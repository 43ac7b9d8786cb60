using Ixsarel.Core.Commands;

namespace Ixsarel.Core.Compositing;

/// <summary>
/// The output of a <see cref="CompositeRenderLayer3D"/> frame: a set of command
/// streams ready to be replayed by a renderer, keyed by which renderer
/// should consume each stream.
/// </summary>
public readonly record struct CompositeFrameResult(
    RenderCommandList BackgroundCommands,
    RenderCommandList3D SceneCommands,
    RenderCommandList OverlayCommands,
    ulong FrameNumber);
