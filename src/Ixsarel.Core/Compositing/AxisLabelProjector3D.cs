/*
 * Builds world-space axis ticks and holds per-label screen state for thinning crowded labels.
 * GenerateLinearTicks is static and spreads values across the normalized cube edge from -1 to 1.
 * WorldToScreen maps a world point through the camera to pixel coordinates. CullOverlappingLabels
 * marks entries in the shared _projectedLabels list so that no two surviving labels sit closer
 * than MinSeparationPx.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;

namespace Ixsarel.Core.Compositing;

public enum Axis3D { X, Y, Z }

public sealed class AxisLabelProjector3D
{
    public double MinSeparationPx { get; set; } = DefaultMinSeparationPx;
    public double FontSize { get; set; } = 12;
    public ChartColor LabelColor { get; set; } = ChartColor.White;
    public double LabelOffsetPx { get; set; } = 8;

    public const double DefaultMinSeparationPx = 20;

    /// <summary>
    /// Generates ticks evenly spaced along a single world-space axis from minValue to maxValue.
    /// fixedCoord1 and fixedCoord2 specify the other two coordinates (default -1,-1).
    /// </summary>
    public static AxisTick3D[] GenerateLinearTicks(
        Axis3D axis, double minValue, double maxValue, int tickCount,
        float fixedCoord1 = -1f, float fixedCoord2 = -1f, string format = "F1")
    {
        // Two ticks are the minimum because the step divides by tickCount - 1.
        if (tickCount < 2)
            throw new ArgumentOutOfRangeException(nameof(tickCount), "Need at least 2 ticks.");

        var ticks = new AxisTick3D[tickCount];
        var range = maxValue - minValue;

        for (int i = 0; i < tickCount; i++)
        {
            // Example: tickCount 5, min 0 and max 100 give t = 0, 0.25, 0.5, 0.75, 1. That yields
            // values 0, 25, 50, 75, 100 and world coordinates -1, -0.5, 0, 0.5, 1. If maxValue is
            // below minValue, the values simply descend.
            double t = (double)i / (tickCount - 1);
            double value = minValue + t * range;
            // Map tick position [0,1] to world coord [-1, 1]
            float worldCoord = (float)(2.0 * t - 1.0);

            Vector3 pos = axis switch
            {
                Axis3D.X => new Vector3(worldCoord, fixedCoord1, fixedCoord2),
                Axis3D.Y => new Vector3(fixedCoord1, worldCoord, fixedCoord2),
                Axis3D.Z => new Vector3(fixedCoord1, fixedCoord2, worldCoord),
                _ => throw new ArgumentOutOfRangeException(nameof(axis))
            };

            ticks[i] = new AxisTick3D(pos, value.ToString(format), i);
        }

        return ticks;
    }

    // Stores projected tick data for draw-list production.
    private readonly List<ProjectedLabel> _projectedLabels = new();

    private readonly record struct ProjectedLabel(Vec2 ScreenPosition, string Text, int Priority)
    {
        public bool Culled { get; init; }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static Vec2 WorldToScreen(Camera3D camera, Vector3 worldPos, double vpW, double vpH)
    {
        Vector3 ndc = camera.Project(worldPos);

        // Depth check: behind camera = clip W <= 0
        Vector4 clip = Vector4.Transform(new Vector4(worldPos, 1), camera.ViewProjectionMatrix);
        // A point behind the camera gets NaN coordinates. In the culling distance test a NaN sum
        // compares false, so such a label neither culls another label nor is culled.
        if (clip.W <= 0)
            return new Vec2(double.NaN, double.NaN);

        // An NDC X of -1 maps to 0 and an NDC X of 1 maps to vpW. With vpW 800, an NDC X of 0
        // lands at 400.
        double sx = (ndc.X * 0.5 + 0.5) * vpW;
        double sy = (1.0 - (ndc.Y * 0.5 + 0.5)) * vpH; // NDC Y up, screen Y down

        return new Vec2(sx, sy);
    }

    private void CullOverlappingLabels()
    {
        // Sort by priority descending (highest priority first = survive)
        _projectedLabels.Sort((a, b) => b.Priority.CompareTo(a.Priority));

        // This is a greedy pass. Labels are visited from highest priority down, and each surviving
        // label culls every later label inside the radius. List.Sort is unstable, so labels with
        // equal priority keep no fixed order.
        double minSep = MinSeparationPx;
        double minSepSq = minSep * minSep;

        for (int i = 0; i < _projectedLabels.Count; i++)
        {
            if (_projectedLabels[i].Culled) continue;

            for (int j = i + 1; j < _projectedLabels.Count; j++)
            {
                if (_projectedLabels[j].Culled) continue;

                double dx = _projectedLabels[i].ScreenPosition.X - _projectedLabels[j].ScreenPosition.X;
                double dy = _projectedLabels[i].ScreenPosition.Y - _projectedLabels[j].ScreenPosition.Y;

                if (dx * dx + dy * dy < minSepSq)
                {
                    // The record struct is read by copy, so the flag is set by writing back a new
                    // copy with Culled true.
                    _projectedLabels[j] = _projectedLabels[j] with { Culled = true };
                }
            }
        }
    }
}
