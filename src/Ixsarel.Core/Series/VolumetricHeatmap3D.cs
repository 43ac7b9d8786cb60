using System.Numerics;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;

namespace Ixsarel.Core.Series;

using Math = System.Math;

/// <summary>GPU-ready voxel payload for compute-shader raymarching.</summary>
public sealed class VolumeDataPayload
{
    /// <summary>Flat voxel intensity array (Z-major: [z][y][x]).</summary>
    public required float[] VoxelData { get; init; }

    /// <summary>Volume width (X dimension).</summary>
    public required int Width { get; init; }

    /// <summary>Volume height (Y dimension).</summary>
    public required int Height { get; init; }

    /// <summary>Volume depth (Z dimension).</summary>
    public required int Depth { get; init; }

    /// <summary>1D transfer function lookup: len(TransferFn) is 1024 (256 × 4), RGBA per entry.</summary>
    public required float[] TransferFunction { get; init; }

    /// <summary>Maximum raymarching steps per ray.</summary>
    public required int MaxSteps { get; init; }

    /// <summary>Render resolution scale (0.1–1.0). 0.5 = half resolution.</summary>
    public required float RenderScale { get; init; }

    /// <summary>Intensity mapped to the first transfer function entry.</summary>
    public required double MinValue { get; init; }

    /// <summary>Intensity mapped to the last transfer function entry.</summary>
    public required double MaxValue { get; init; }
}

/// <summary>
/// A 3D volumetric heatmap renderable series. Stores a 3D voxel grid of intensity
/// values and produces a RenderCommand3D carrying a VolumeDataPayload for the GPU
/// compute-shader raymarching renderer.
///
/// Pipeline: float[,,] → flat float[] (Z-major) + float[256*4] TF → GPU 3D texture.
/// </summary>
public sealed class VolumetricHeatmapSeries3D : I3DRenderableSeries
{
    public string SeriesId { get; set; } = "VolumetricHeatmap3D";
    public bool IsVisible { get; set; } = true;

    private VolumetricHeatmapConfig3D _config = new();
    public VolumetricHeatmapConfig3D Config
    {
        get => _config;
        // Replacing the config marks the series dirty and drops a transfer function built from the
        // old palette and opacity; one the user set is kept.
        set
        {
            _config = value;
            if (!_customTransferFunction) _transferFunction = null;
            _dirty = true;
        }
    }

    // Voxel data: flat Z-major array [z * height * width + y * width + x].
    private float[]? _voxelData;
    /// <summary>
    /// Zero in any dimension makes the product zero, but OnDraw3D skips drawing only when the width
    /// is zero.
    /// </summary>
    private int _width, _height, _depth;
    private bool _dirty = true;

    private float[]? _transferFunction; // 256 * 4 = 1024 floats
    private bool _customTransferFunction;

    // Quad cache (compute shader renders into this quad).
    private float[]? _quadVertexCache;
    private uint[]? _quadIndexCache;
    private bool _quadBuilt;

    private const int kTransferFunctionSize = 256;
    private const int kComponentsPerEntry = 4; // RGBA
    private const int kFloatsPerVertex = 12;
    private const int kQuadVertexCount = 4;
    private const int kQuadIndexCount = 6;

    /// <summary>Whether the series needs re-upload to GPU.</summary>
    public bool IsDirty => _dirty;

    /// <summary>Width (X dimension) of the current voxel data.</summary>
    public int VoxelWidth => _width;

    /// <summary>Height (Y dimension) of the current voxel data.</summary>
    public int VoxelHeight => _height;

    /// <summary>Depth (Z dimension) of the current voxel data.</summary>
    public int VoxelDepth => _depth;

    /// <summary>Override the transfer function with user-specified RGBA values (256 entries).</summary>
    public float[]? TransferFunction
    {
        get => _transferFunction;
        // Setting null makes the next draw build one from the palette, and so does an array
        // shorter than 1024 floats.
        set { _transferFunction = value; _customTransferFunction = value is not null; _dirty = true; }
    }

    /// <summary>
    /// Sets the voxel data from a 3D float array. Data is stored as Z-major ([z][y][x]).
    /// </summary>
    /// <param name="values">3D array of intensity values in [0, 1].</param>
    public void SetData(float[,,] values)
    {
        ArgumentNullException.ThrowIfNull(values);
        // GetLength(0) is taken as X, so the caller's array is indexed [x, y, z] even though the
        // flat layout is Z-major.
        _width = values.GetLength(0);
        _height = values.GetLength(1);
        _depth = values.GetLength(2);
        int total = _width * _height * _depth;
        // The buffer is reused when it is large enough, so it can be longer than
        // width*height*depth and hold stale values past that count.
        if (_voxelData is null || _voxelData.Length < total)
        {
            _voxelData = new float[total];
        }
        int idx = 0;
        for (int z = 0; z < _depth; z++)
        {
            for (int y = 0; y < _height; y++)
            {
                for (int x = 0; x < _width; x++)
                {
                    // For a 4×3×2 grid the voxel (x=1, y=2, z=1) is written at 1*12 + 2*4 + 1 =
                    // 21.
                    _voxelData[idx++] = values[x, y, z];
                }
            }
        }
        _dirty = true;
    }

    /// <summary>Sets the voxel data from a flat (Z-major) array.</summary>
    /// <param name="flatData">Flat array: index = z * height * width + y * width + x.</param>
    /// <param name="width">X dimension.</param>
    /// <param name="height">Y dimension.</param>
    /// <param name="depth">Z dimension.</param>
    public void SetData(float[] flatData, int width, int height, int depth)
    {
        ArgumentNullException.ThrowIfNull(flatData);
        var expected = width * height * depth;
        // A longer array is accepted and cloned whole, so the payload can carry more floats than
        // W×H×D.
        if (flatData.Length < expected)
        {
            // The dimensions are not checked for zero or negative values, and their product can
            // overflow int.
            throw new ArgumentException($"Data array is smaller than W×H×D.", nameof(flatData));
        }
        // Cloning means later changes to the caller's array do not reach the series without
        // another SetData call.
        _voxelData = (float[])flatData.Clone();
        _width = width;
        _height = height;
        _depth = depth;
        _dirty = true;
    }

    /// <summary>Marks the series as dirty, forcing GPU texture re-upload on next render.</summary>
    public void Invalidate() => _dirty = true;

    public void OnDraw3D(RenderCommandList3D commands, RenderPassData3D passData)
    {
        // With nothing to show, nothing is emitted and the dirty flag stays set for the next
        // frame.
        if (!IsVisible || _voxelData is null || _width == 0)
        {
            return;
        }

        // Build quad geometry once.
        if (!_quadBuilt)
        {
            // The quad does not depend on the voxel size or the config, so it is built once per
            // instance; scaling is applied through ModelMatrix.
            BuildFullScreenQuad();
            _quadBuilt = true;
        }

        // Ensure the transfer function exists.
        if (_dirty)
        {
            EnsureTransferFunction();
            // Cleared only after the transfer function exists, so the payload below always has
            // one.
            _dirty = false;
        }

        // A new payload is made every frame, but it shares the live voxel and transfer arrays
        // rather than copying them.
        var payload = new VolumeDataPayload
        {
            VoxelData = _voxelData!,
            Width = _width,
            Height = _height,
            Depth = _depth,
            TransferFunction = _transferFunction!,
            MaxSteps = _config.MaxSteps,
            RenderScale = _config.RenderScale,
            MinValue = _config.MinValue,
            MaxValue = _config.MaxValue
        };

        commands.Add(new RenderCommand3D
        {
            Type = RenderCommandType3D.DrawMesh,
            VertexData = _quadVertexCache!,
            VertexCount = kQuadVertexCount,
            Indices = _quadIndexCache!,
            IndexCount = kQuadIndexCount,
            ModelMatrix = Matrix4x4.CreateScale(
                _config.ScaleX,
                _config.ScaleY,
                _config.ScaleZ),
            Tag = payload
        });
    }

    /// <summary>
    /// This is a unit quad whose z is 0, with normal +Z, white colour and UV from 0 to 1.
    /// </summary>
    private void BuildFullScreenQuad()
    {
        // Quad spans [-0.5, 0.5] in X and Y and passes texCoords 0..1.
        // 4 vertices × 12 floats = 48 floats.
        _quadVertexCache = new float[kQuadVertexCount * kFloatsPerVertex];
        _quadIndexCache = new uint[kQuadIndexCount];
        int offset = 0;
        WriteVertex(_quadVertexCache, ref offset,
            -0.5f, -0.5f, 0f, 0f, 0f, 1f, 1f, 1f, 1f, 1f, 0f, 0f);
        WriteVertex(_quadVertexCache, ref offset,
            -0.5f, 0.5f, 0f, 0f, 0f, 1f, 1f, 1f, 1f, 1f, 0f, 1f);
        WriteVertex(_quadVertexCache, ref offset,
            0.5f, 0.5f, 0f, 0f, 0f, 1f, 1f, 1f, 1f, 1f, 1f, 1f);
        WriteVertex(_quadVertexCache, ref offset,
            0.5f, -0.5f, 0f, 0f, 0f, 1f, 1f, 1f, 1f, 1f, 1f, 0f);

        // Two triangles, (0,1,2) and (0,2,3), share the diagonal from vertex 0 to vertex 2.
        _quadIndexCache[0] = 0;
        _quadIndexCache[1] = 1;
        _quadIndexCache[2] = 2;
        _quadIndexCache[3] = 0;
        _quadIndexCache[4] = 2;
        _quadIndexCache[5] = 3;
    }

    private void EnsureTransferFunction()
    {
        // Keep an existing (possibly user-specified) transfer function.
        if (_transferFunction is not null && _transferFunction.Length >= kTransferFunctionSize * kComponentsPerEntry)
        {
            return;
        }

        // Build 256-entry RGBA transfer function from the palette.
        _transferFunction = new float[kTransferFunctionSize * kComponentsPerEntry];

        // Opacity is multiplied into alpha only, so the colour channels stay at full palette
        // strength.
        float opacity = Math.Clamp(_config.Opacity, 0f, 1f);
        for (int i = 0; i < kTransferFunctionSize; i++)
        {
            // t runs from 0 to 1 across the entries, so entry 0 maps to t=0, entry 255 to t=1, and
            // entry 128 to about 0.502.
            double t = i / (double)(kTransferFunctionSize - 1);
            var color = SurfaceMesh3DBuilder.PaletteColor3D(_config.Palette, t);
            int baseIdx = i * kComponentsPerEntry;
            _transferFunction[baseIdx + 0] = color.R * (1f / 255f);
            _transferFunction[baseIdx + 1] = color.G * (1f / 255f);
            _transferFunction[baseIdx + 2] = color.B * (1f / 255f);
            _transferFunction[baseIdx + 3] = color.A * (1f / 255f) * opacity;
        }
    }

    /// <summary>
    /// Twelve floats per vertex: position, normal, RGBA colour, then UV.
    /// </summary>
    private static void WriteVertex(
        float[] buf, ref int offset,
        float x, float y, float z,
        float nx, float ny, float nz,
        float r, float g, float b, float a,
        float u, float v)
    {
        buf[offset++] = x;
        buf[offset++] = y;
        buf[offset++] = z;
        buf[offset++] = nx;
        buf[offset++] = ny;
        buf[offset++] = nz;
        buf[offset++] = r;
        buf[offset++] = g;
        buf[offset++] = b;
        buf[offset++] = a;
        buf[offset++] = u;
        buf[offset++] = v;
    }
}
