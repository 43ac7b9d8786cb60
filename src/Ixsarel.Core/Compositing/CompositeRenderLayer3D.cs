/*
 * Keeps three command lists behind a frame gate: 2D background, 3D scene and 2D overlay.
 * BeginFrame clears the lists and opens the frame, and the list getters throw outside a frame.
 * EndFrame closes the frame and returns the lists together with a counter.
 */
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Compositing;

public sealed class CompositeRenderLayer3D
{
    private readonly RenderCommandList _backgroundCommands = new();
    private readonly RenderCommandList3D _sceneCommands = new();
    private readonly RenderCommandList _overlayCommands = new();
    private bool _inFrame;
    private ulong _frameNumber;

    public ulong FrameNumber => _frameNumber;
    public bool InFrame => _inFrame;

    public RenderCommandList BackgroundCommands
    {
        get { ThrowIfNotInFrame(); return _backgroundCommands; }
    }

    public RenderCommandList3D SceneCommands
    {
        get { ThrowIfNotInFrame(); return _sceneCommands; }
    }

    public RenderCommandList OverlayCommands
    {
        get { ThrowIfNotInFrame(); return _overlayCommands; }
    }

    public void BeginFrame()
    {
        if (_inFrame) throw new System.InvalidOperationException("A frame is already in progress. Call EndFrame() first.");
        _backgroundCommands.Clear();
        _sceneCommands.Clear();
        _overlayCommands.Clear();
        _inFrame = true;
    }

    public CompositeFrameResult EndFrame()
    {
        ThrowIfNotInFrame();
        // The counter rises before the result is built, so the first frame reports 1. The result
        // holds the layer's own list objects, and the next BeginFrame clears those same objects.
        _frameNumber++;
        _inFrame = false;
        return new CompositeFrameResult(_backgroundCommands, _sceneCommands, _overlayCommands, _frameNumber);
    }

    public void Reset()
    {
        // Unlike EndFrame, Reset leaves the frame counter unchanged and lets BeginFrame be called
        // again, even in the middle of a frame.
        _backgroundCommands.Clear();
        _sceneCommands.Clear();
        _overlayCommands.Clear();
        _inFrame = false;
    }

    private void ThrowIfNotInFrame()
    {
        if (!_inFrame) throw new System.InvalidOperationException("No frame in progress. Call BeginFrame() first.");
    }
}
