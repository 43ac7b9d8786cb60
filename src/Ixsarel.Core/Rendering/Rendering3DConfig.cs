/*
 * Holds the default settings for drawing a 3D grid floor and an axis gizmo as sealed records with
 * init-only properties. Values are fixed once an instance is built, and callers can vary them with
 * with-expressions.
 */
using System.Numerics;

namespace Ixsarel.Core.Rendering;

/// <summary>
/// Configuration for the 3D grid floor rendering.
/// </summary>
public sealed record GridFloorConfig3D
{
    public bool Enabled { get; init; } = true;
    public float FloorY { get; init; } = -1f;
    public float GridSpacing { get; init; } = 0.25f;
    public Vector4 LineColor { get; init; } = new(0.3f, 0.3f, 0.3f, 0.4f);
    public Vector4 MajorLineColor { get; init; } = new(0.4f, 0.4f, 0.4f, 0.6f);
    public int MajorLineFrequency { get; init; } = 4;
    public float FadeDistance { get; init; } = 5.0f;
    public float Extent { get; init; } = 5.0f;

    /// <summary>
    /// Builds a new record on each access rather than caching one, though record value equality
    /// still makes any two compare equal.
    /// </summary>
    public static GridFloorConfig3D Default => new();
}

/// <summary>
/// Configuration for the 3D axis gizmo rendering.
/// </summary>
public sealed record AxisGizmoConfig3D
{
    public bool Enabled { get; init; } = true;
    public float ArrowLength { get; init; } = 0.5f;
    public float ArrowThickness { get; init; } = 0.02f;

    /// <summary>
    /// Also returns a fresh instance on each read.
    /// </summary>
    public static AxisGizmoConfig3D Default => new();
}
