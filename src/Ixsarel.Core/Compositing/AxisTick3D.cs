using System.Numerics;

namespace Ixsarel.Core.Compositing;

/// <summary>
/// A labeled tick on a 3D axis. The compositor projects the world
/// position to screen space and produces a text overlay command for it
/// (e.g., "2024" on a year slice, "3.7" on a value slice, a categorical
/// name on a category slice).
/// </summary>
public readonly record struct AxisTick3D(
    Vector3 WorldPosition,
    string Label,
    int Priority = 0);
