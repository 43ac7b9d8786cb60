/*
 * Option enums and a post-process effect contract for the 3D renderer; each effect exposes an
 * enable switch and an Order value.
 */
using System.Numerics;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Rendering;

/// <summary>
/// Each member's value equals its sample count, with None as 1.
/// </summary>
public enum Msaa3DMode { None = 1, Msaa4x = 4, Msaa8x = 8 }

public enum TransparencyMode3D { Opaque, DepthSorted, WeightedBlended }

public enum CameraPresetView { Top, Front, Right, Isometric }

public interface IPostProcessEffect3D
{
    string Name { get; }
    bool Enabled { get; set; }
    int Order { get; }
}

public enum ClipAxis { X, Y, Z }

public enum BackgroundGradientStyle3D { Solid, TopToBottom, SkyHemisphere }

public enum CullMode3D { Back, Front, None }
