using Ixsarel.Core.Rendering;

namespace Ixsarel.Core.Series;

/// <summary>
/// 3D surface renderable series (XYZ mesh).
/// Builds its geometry with <see cref="SurfaceMesh3DBuilder"/> and emits
/// solid and/or wireframe draw commands.
/// </summary>
public sealed class XYZSurfaceSeries3D : I3DRenderableSeries
{
    public string SeriesId { get; set; } = "Surface3D";
    public bool IsVisible { get; set; } = true;

    private bool _dirty = true;
    private XYZSurfaceConfig3D _config = new();

    // Cached output buffers — reused across frames
    private float[]? _vertexCache;
    private uint[]? _indexCache;
    private float[]? _wireframeCache;
    private int _wireframeVertexCount;
    private MeshBuildResult _lastBuildResult;

    public XYZSurfaceConfig3D Config
    {
        get => _config;
        // Assigning a new config always forces a rebuild on the next draw, even when the value is
        // unchanged.
        set { _config = value; _dirty = true; }
    }

    /// <summary>Set data with new height values. Invalidates mesh cache.</summary>
    public void SetData(double[][] zValues)
    {
        // The with-expression creates a new config record, so any caller still holding the old
        // Config does not see the new heights.
        _config = _config with { ZValues = zValues };
        _dirty = true;
    }

    /// <summary>Set data with new height values and range. Invalidates mesh cache.</summary>
    public void SetData(double[][] zValues, double minZ, double maxZ)
    {
        _config = _config with { ZValues = zValues, MinZ = minZ, MaxZ = maxZ };
        _dirty = true;
    }

    /// <summary>Mark geometry as dirty — next draw will rebuild.</summary>
    public void Invalidate() => _dirty = true;

    /// <summary>True when mesh cache needs rebuilding.</summary>
    public bool IsDirty => _dirty;

    /// <summary>Get the latest build result (vertex count, index count).</summary>
    public MeshBuildResult LastBuildResult => _lastBuildResult;

    public void OnDraw3D(Commands.RenderCommandList3D commands, Rendering.RenderPassData3D passData)
    {
        if (!IsVisible) return;

        // Rebuild mesh if dirty
        if (_dirty)
        {
            // The build reuses the cached arrays through ref and may replace them, so both caches
            // must stay owned by this series.
            _lastBuildResult = SurfaceMesh3DBuilder.Build(_config, ref _vertexCache, ref _indexCache);
            // Cleared only after the build returns; if Build throws, the flag stays set and the
            // next draw retries.
            _dirty = false;

            // Rebuild wireframe if needed
            if (_config.RenderMode != SurfaceRenderMode3D.Wireframe && _lastBuildResult.HasGeometry)
            {
                // In Solid mode the wireframe is not rebuilt, so an old wireframe buffer can stay
                // allocated but is never drawn.
                if (_config.RenderMode == SurfaceRenderMode3D.SolidWithWireframe)
                    _wireframeVertexCount = SurfaceMesh3DBuilder.BuildWireframe(_vertexCache, _config.Rows, _config.Cols,
                        _config.WireframeColor, ref _wireframeCache);
            }
            else if (_config.RenderMode == SurfaceRenderMode3D.Wireframe && _lastBuildResult.HasGeometry)
            {
                // Wireframe mode uses the wireframe buffer as the primary geometry
                _wireframeVertexCount = SurfaceMesh3DBuilder.BuildWireframe(_vertexCache, _config.Rows, _config.Cols,
                    _config.WireframeColor, ref _wireframeCache);
            }
        }

        // Empty data returns here after the rebuild, so no command refers to buffers from an
        // earlier build.
        if (!_lastBuildResult.HasGeometry)
            return;

        // Add solid mesh command (skip for pure wireframe mode)
        if (_config.RenderMode is SurfaceRenderMode3D.Solid or SurfaceRenderMode3D.SolidWithWireframe)
        {
            // The command holds the cached arrays rather than copies, so a later rebuild changes
            // data already queued in this list.
            commands.Add(new Commands.RenderCommand3D
            {
                Type = Commands.RenderCommandType3D.DrawMesh,
                VertexData = _vertexCache,
                VertexCount = _lastBuildResult.VertexCount,
                Indices = _indexCache,
                IndexCount = _lastBuildResult.IndexCount,
                ModelMatrix = System.Numerics.Matrix4x4.Identity
            });
        }

        // Add wireframe command (Wireframe renders as primary, SolidWithWireframe renders as overlay)
        if ((_config.RenderMode == SurfaceRenderMode3D.Wireframe ||
             _config.RenderMode == SurfaceRenderMode3D.SolidWithWireframe) &&
            _wireframeCache is not null && _wireframeVertexCount > 0)
        {
            // The solid mesh is added first, so in SolidWithWireframe the lines come after it in
            // the command list.
            commands.Add(new Commands.RenderCommand3D
            {
                Type = Commands.RenderCommandType3D.DrawLines3D,
                VertexData = _wireframeCache,
                VertexCount = _wireframeVertexCount,
                ModelMatrix = System.Numerics.Matrix4x4.Identity
            });
        }
    }
}
