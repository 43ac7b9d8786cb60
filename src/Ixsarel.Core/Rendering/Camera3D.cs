using System;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Ixsarel.Core.Rendering;

/// <summary>
/// Core 3D camera with perspective/orthographic projection and view matrix computation.
/// </summary>
public sealed class Camera3D
{
    #region Position / Target / Orientation

    /// <summary>Camera world position.</summary>
    public Vector3 Position { get; set; } = new(0, 2, -5);

    /// <summary>Camera look-at target.</summary>
    public Vector3 Target { get; set; } = Vector3.Zero;

    /// <summary>Camera up vector.</summary>
    public Vector3 Up { get; set; } = Vector3.UnitY;

    #endregion

    #region Projection

    /// <summary>Vertical field of view in degrees (perspective projection only).</summary>
    public float FieldOfViewDegrees { get; set; } = 45f;

    /// <summary>Near clip plane distance.</summary>
    public float NearClip { get; set; } = 0.01f;

    /// <summary>Far clip plane distance.</summary>
    public float FarClip { get; set; } = 1000f;

    /// <summary>Width divided by height.</summary>
    public float AspectRatio { get; set; } = 16f / 9f;

    /// <summary>When true, uses orthographic projection instead of perspective.</summary>
    public bool IsOrthographic { get; set; }

    /// <summary>Orthographic projection size (vertical extent).</summary>
    public float OrthographicSize { get; set; } = 5.0f;

    #endregion

    #region Computed Matrices

    /// <summary>View matrix computed via LookAt.</summary>
    public Matrix4x4 ViewMatrix { get; private set; } = Matrix4x4.Identity;

    /// <summary>Projection matrix (perspective or orthographic).</summary>
    public Matrix4x4 ProjectionMatrix { get; private set; } = Matrix4x4.Identity;

    /// <summary>Combined view × projection matrix.</summary>
    public Matrix4x4 ViewProjectionMatrix { get; private set; } = Matrix4x4.Identity;

    #endregion

    /// <summary>
    /// Recomputes the view and projection matrices for the current camera state.
    /// </summary>
    public void Update(float viewportWidth, float viewportHeight)
    {
        // A viewport height of zero gives an infinite or NaN aspect ratio, which then reaches both
        // projections.
        AspectRatio = viewportWidth / viewportHeight;

        ViewMatrix = Matrix4x4.CreateLookAt(Position, Target, Up);

        if (IsOrthographic)
        {
            // CreateOrthographic takes full width and height, so OrthographicSize is the full
            // visible height here.
            float height = OrthographicSize;
            float width = OrthographicSize * AspectRatio;
            ProjectionMatrix = Matrix4x4.CreateOrthographic(
                width,
                height,
                NearClip,
                FarClip);
        }
        else
        {
            ProjectionMatrix = Matrix4x4.CreatePerspectiveFieldOfView(
                DegreesToRadians(FieldOfViewDegrees),
                AspectRatio,
                NearClip,
                FarClip);
        }

        // System.Numerics uses row vectors, so View times Projection applies the view first;
        // switching the order would break Project and Unproject.
        ViewProjectionMatrix = ViewMatrix * ProjectionMatrix;
    }

    /// <summary>
    /// Projects a world-space point to normalized device coordinates (-1..1).
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector3 Project(Vector3 worldPosition)
    {
        var clip = Vector4.Transform(new Vector4(worldPosition, 1f), ViewProjectionMatrix);
        // A W of zero would divide by zero, so such a point maps to the NDC origin instead.
        if (clip.W == 0f)
        {
            return Vector3.Zero;
        }

        // Perspective divide; points behind the camera have a negative W and land mirrored in NDC.
        float invW = 1f / clip.W;
        return new Vector3(
            clip.X * invW,
            clip.Y * invW,
            clip.Z * invW);
    }

    /// <summary>
    /// Unprojects a normalized device coordinate (-1..1) to a world-space ray direction.
    /// </summary>
    public Vector3 Unproject(float ndcX, float ndcY)
    {
        // Invert VP matrix to go from clip space to world space
        if (!Matrix4x4.Invert(ViewProjectionMatrix, out var invVp))
        {
            // A singular matrix, such as one from a zero aspect or equal clip planes, falls back
            // to +Z instead of throwing.
            return Vector3.UnitZ;
        }

        // NDC near plane (z = 0) and far plane (z = 1) in clip space
        var clipNear = new Vector4(ndcX, ndcY, 0f, 1f);
        // System.Numerics projections map depth to 0..1, so z = 0 and z = 1 are the near and far
        // planes here.
        var clipFar = new Vector4(ndcX, ndcY, 1f, 1f);

        var worldNear = Vector4.Transform(clipNear, invVp);
        var worldFar = Vector4.Transform(clipFar, invVp);

        if (worldNear.W == 0f || worldFar.W == 0f)
        {
            return Vector3.UnitZ;
        }

        // Divide by W after the inverse transform to get real world points; for a perspective
        // camera they differ along the ray.
        var p0 = new Vector3(worldNear.X, worldNear.Y, worldNear.Z) / worldNear.W;
        var p1 = new Vector3(worldFar.X, worldFar.Y, worldFar.Z) / worldFar.W;

        // Returns only a direction; the ray starts at p0 on the near plane, which the caller has
        // to work out again if needed.
        return Vector3.Normalize(p1 - p0);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static float DegreesToRadians(float degrees) => degrees * (MathF.PI / 180f);
}
