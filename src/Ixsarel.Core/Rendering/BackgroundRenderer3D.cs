using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Ixsarel.Core.Rendering;

using Math = System.Math;

/// <summary>
/// Generates background gradient quad vertices and grid floor line data.
/// </summary>
public static class BackgroundRenderer3D
{
    // BackgroundVertexData3D: Position(3) + Color(4) = 7 floats per vertex
    private const int kBackgroundVertexFloats = 7;

    // GridVertexData3D: Position(3) + Normal(3) + Color(4) + TexCoord(2) = 12 floats per vertex
    private const int kGridVertexFloats = 12;

    /// <summary>
    /// Generates 6 vertices (2 triangles) for a full-viewport gradient quad.
    /// Returns an array of floats, 7 per vertex, 42 total.
    /// Layout per vertex: [X, Y, Z, R, G, B, A]
    /// Triangle 1: (-1,1) → (-1,-1) → (1,1)
    /// Triangle 2: (1,1) → (-1,-1) → (1,-1)
    /// </summary>
    public static float[] GenerateGradientQuad(BackgroundConfig3D config)
    {
        // Throws on null before any colour is read, so a missing config never yields a half-built
        // quad.
        System.ArgumentNullException.ThrowIfNull(config);

        var topColor = config.TopColor;
        var bottomColor = config.BottomColor;

        // For solid fill, both edges use the same color
        if (config.Style == BackgroundGradientStyle3D.Solid)
        {
            // Solid reuses the top colour at every corner, so BottomColor has no effect for that
            // style.
            topColor = config.TopColor;
            bottomColor = config.TopColor;
        }

        // 6 vertices × 7 floats = 42 floats
        var data = new float[6 * kBackgroundVertexFloats];

        // Triangle 1: (-1,1) → (-1,-1) → (1,1)
        WriteBackgroundVertex(data, 0, -1f, 1f, 0f, topColor);
        // Top corners take topColor and bottom corners bottomColor; the rasteriser blends them
        // vertically across the quad.
        WriteBackgroundVertex(data, 1, -1f, -1f, 0f, bottomColor);
        WriteBackgroundVertex(data, 2, 1f, 1f, 0f, topColor);

        // Triangle 2: (1,1) → (-1,-1) → (1,-1)
        WriteBackgroundVertex(data, 3, 1f, 1f, 0f, topColor);
        WriteBackgroundVertex(data, 4, -1f, -1f, 0f, bottomColor);
        // Both triangles list their corners in the same turning order, so culling treats the two
        // halves of the quad alike.
        WriteBackgroundVertex(data, 5, 1f, -1f, 0f, bottomColor);

        return data;
    }

    /// <summary>
    /// Interpolates between bottom and top colors based on normalized Y position.
    /// normalizedY: 0 = bottom, 1 = top.
    /// Used when rasterizing the gradient in software (e.g., for offline rendering).
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector4 InterpolateColor(BackgroundConfig3D config, float normalizedY)
    {
        // Clamp normalizedY to [0, 1]
        float t = Math.Clamp(normalizedY, 0f, 1f);

        // For SkyHemisphere, use a quadratic curve to emphasize the top colors
        if (config.Style == BackgroundGradientStyle3D.SkyHemisphere)
        {
            // Squaring keeps t low for longer, so the bottom colour fills more of the range; t =
            // 0.5 gives 0.25 here.
            t = t * t;
        }

        // Solid matches the quad, which takes the top colour at every corner
        if (config.Style == BackgroundGradientStyle3D.Solid)
        {
            return config.TopColor;
        }

        // LinearGradient: linear interpolation
        return Vector4.Lerp(config.BottomColor, config.TopColor, t);
    }
    /// <summary>
    /// Generates line vertices for the grid floor.
    /// Each line segment = 2 vertices. Returns array of floats, 12 per vertex.
    /// Layout per vertex: [Pos(3), Normal(3), Color(4), TexCoord(2)]
    /// </summary>
    public static float[] GenerateGridLines(GridFloorConfig3D config)
    {
        System.ArgumentNullException.ThrowIfNull(config);

        // A spacing of zero or less would make the line count divide by zero or go negative, so
        // the result is empty.
        if (!config.Enabled || config.GridSpacing <= 0)
        {
            return Array.Empty<float>();
        }

        float extent = config.Extent;
        float spacing = config.GridSpacing;
        float floorY = config.FloorY;
        float fadeDist = config.FadeDistance;

        // Lines sit from -extent to +extent inclusive; extent 10 and spacing 1 gives 21 lines per
        // direction, 42 segments in all.
        int lineCount = (int)(extent * 2 / spacing) + 1;
        // Each line segment = 2 vertices × 12 floats = 24 floats
        var data = new List<float>(lineCount * 2 * 2 * kGridVertexFloats);

        // Lines along X axis (on XZ plane)
        for (int i = 0; i < lineCount; i++)
        {
            // Offsets come from i * spacing rather than a running sum, so float error does not
            // build up across many lines.
            float x = -extent + (i * spacing);
            // MajorLineFrequency must be non-zero, since the modulo throws on zero. Index 0 is
            // always a major line, so majors count from the -extent edge, not from the origin.
            var color = i % config.MajorLineFrequency == 0 ? config.MajorLineColor : config.LineColor;

            // Fade based on distance from center
            float dist = Math.Abs(x);
            // Alpha fades linearly to zero at FadeDistance from the centre; fadeDist 20 makes a
            // line at 10 half as opaque. Zero or less turns fading off.
            float fade = fadeDist > 0 ? Math.Clamp(1f - (dist / fadeDist), 0f, 1f) : 1f;
            // Only alpha is scaled, so faded lines keep their hue and need alpha blending to show
            // the fade.
            var fadedColor = color with { W = color.W * fade };

            // Each line runs the full width at a fixed Z, so its distance from centre is judged by
            // that Z alone.
            WriteGridVertex(data, new Vector3(-extent, floorY, x), fadedColor);
            WriteGridVertex(data, new Vector3(extent, floorY, x), fadedColor);
        }

        // Lines along Z axis (on XZ plane)
        for (int i = 0; i < lineCount; i++)
        {
            float z = -extent + (i * spacing);
            var color = i % config.MajorLineFrequency == 0 ? config.MajorLineColor : config.LineColor;

            // Fade based on distance from center
            float dist = Math.Abs(z);
            float fade = fadeDist > 0 ? Math.Clamp(1f - (dist / fadeDist), 0f, 1f) : 1f;
            var fadedColor = color with { W = color.W * fade };

            // Same pattern turned 90 degrees: a fixed X and the full Z range, so the two sets
            // together form the square grid.
            WriteGridVertex(data, new Vector3(z, floorY, -extent), fadedColor);
            WriteGridVertex(data, new Vector3(z, floorY, extent), fadedColor);
        }

        // Copies into an exact-size array; the list's spare capacity is dropped.
        return [.. data];
    }

    /// <summary>
    /// Generates axis gizmo vertices (3 lines: X red, Y green, Z blue).
    /// Used for the navigation cube orientation indicator and debug axes.
    /// </summary>
    public static float[] GenerateAxisGizmo(Vector3 origin, AxisGizmoConfig3D config)
    {
        ArgumentNullException.ThrowIfNull(config);

        if (!config.Enabled)
        {
            return Array.Empty<float>();
        }

        float len = config.ArrowLength;
        // Uses the grid vertex layout, so gizmo data can share a buffer format and shader with the
        // grid lines.
        var data = new float[6 * kGridVertexFloats]; // 3 lines × 2 vertices

        // X axis: red
        WriteGridVertexAt(data, 0, origin, new Vector4(1f, 0f, 0f, 1f));
        // Colours are fixed as pure red, green and blue; the config gives only the arrow length.
        WriteGridVertexAt(data, 1, origin + Vector3.UnitX * len, new Vector4(1f, 0f, 0f, 1f));

        // Y axis: green
        WriteGridVertexAt(data, 2, origin, new Vector4(0f, 1f, 0f, 1f));
        WriteGridVertexAt(data, 3, origin + Vector3.UnitY * len, new Vector4(0f, 1f, 0f, 1f));

        // Z axis: blue
        WriteGridVertexAt(data, 4, origin, new Vector4(0f, 0f, 1f, 1f));
        WriteGridVertexAt(data, 5, origin + Vector3.UnitZ * len, new Vector4(0f, 0f, 1f, 1f));

        return data;
    }

    #region Private Helpers

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteBackgroundVertex(float[] buffer, int vertexIndex, float x, float y, float z, Vector4 color)
    {
        int offset = vertexIndex * kBackgroundVertexFloats;
        buffer[offset + 0] = x;
        buffer[offset + 1] = y;
        buffer[offset + 2] = z;
        buffer[offset + 3] = color.X;
        buffer[offset + 4] = color.Y;
        buffer[offset + 5] = color.Z;
        buffer[offset + 6] = color.W;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteGridVertex(List<float> buffer, Vector3 pos, Vector4 color)
    {
        // Position(3) + Normal(3) + Color(4) + TexCoord(2) = 12 floats
        buffer.Add(pos.X);
        buffer.Add(pos.Y);
        buffer.Add(pos.Z);
        buffer.Add(0f);
        // Every grid vertex gets an up normal (0, 1, 0) and a zero texture coordinate, to fill the
        // shared 12-float layout.
        buffer.Add(1f);
        buffer.Add(0f);
        buffer.Add(color.X);
        buffer.Add(color.Y);
        buffer.Add(color.Z);
        buffer.Add(color.W);
        buffer.Add(0f);
        buffer.Add(0f);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteGridVertexAt(float[] buffer, int vertexIndex, Vector3 pos, Vector4 color)
    {
        int offset = vertexIndex * kGridVertexFloats;
        buffer[offset + 0] = pos.X;
        buffer[offset + 1] = pos.Y;
        buffer[offset + 2] = pos.Z;
        buffer[offset + 3] = 0f;
        buffer[offset + 4] = 1f; // default up normal
        buffer[offset + 5] = 0f;
        buffer[offset + 6] = color.X;
        buffer[offset + 7] = color.Y;
        buffer[offset + 8] = color.Z;
        buffer[offset + 9] = color.W;
        buffer[offset + 10] = 0f;
        buffer[offset + 11] = 0f;
    }

    #endregion
}
