using System;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Ixsarel.Core.Rendering;

/// <summary>
/// Interactive 3D camera controller implementing orbit, pan, and zoom behaviors.
/// Uses spherical coordinates around the target with clamped elevation.
/// </summary>
public sealed class Camera3DController
{
    #region Configuration

    /// <summary>Orbit rotation sensitivity in degrees per pixel.</summary>
    public const float DefaultOrbitSensitivity = 0.25f;

    /// <summary>Zoom sensitivity per scroll unit.</summary>
    public const float DefaultZoomSensitivity = 0.1f;

    /// <summary>Pan sensitivity per pixel of mouse movement.</summary>
    public const float DefaultPanSensitivity = 0.005f;

    /// <summary>Minimum allowed zoom distance or orthographic size.</summary>
    public const float DefaultMinZoom = 0.1f;

    /// <summary>Maximum allowed zoom distance or orthographic size.</summary>
    public const float DefaultMaxZoom = 500f;

    /// <summary>Duration of the animated view reset in seconds.</summary>
    public const float ResetAnimationDuration = 0.3f;

    /// <summary>Maximum elevation angle in degrees to prevent gimbal lock.</summary>
    private const float MaxElevation = 89f;

    /// <summary>Minimum elevation angle in degrees to prevent gimbal lock.</summary>
    private const float MinElevation = -89f;

    #endregion

    #region Configurable Properties

    /// <summary>Orbit rotation sensitivity in degrees per pixel.</summary>
    public float OrbitSensitivity { get; set; } = DefaultOrbitSensitivity;

    /// <summary>Zoom sensitivity per scroll unit.</summary>
    public float ZoomSensitivity { get; set; } = DefaultZoomSensitivity;

    /// <summary>Pan sensitivity per pixel.</summary>
    public float PanSensitivity { get; set; } = DefaultPanSensitivity;

    /// <summary>Inertia decay factor per frame (0 = instant stop, 1 = no decay). Set to 0 to disable inertia.</summary>
    public float InertiaDecay { get; set; }

    /// <summary>Minimum zoom distance or orthographic size.</summary>
    public float MinZoom { get; set; } = DefaultMinZoom;

    /// <summary>Maximum zoom distance or orthographic size.</summary>
    public float MaxZoom { get; set; } = DefaultMaxZoom;

    #endregion

    #region State

    /// <summary>The camera driven by this controller.</summary>
    public Camera3D Camera => _camera;

    /// <summary>Current azimuth angle in degrees.</summary>
    public float AzimuthDeg => _azimuthDeg;

    /// <summary>Current elevation angle in degrees.</summary>
    public float ElevationDeg => _elevationDeg;

    /// <summary>Current distance from the target.</summary>
    public float Radius => _radius;

    /// <summary>True while the view reset animation is running.</summary>
    public bool IsAnimating => _resetProgress >= 0f;

    #endregion

    #region Fields

    private readonly Camera3D _camera;
    private float _azimuthDeg;
    private float _elevationDeg;
    private float _radius;
    private float _velocityAzimuth;
    private float _velocityElevation;
    private bool _isDragging;
    private float _resetProgress = -1f;
    private Vector3 _resetStartPos;
    private Vector3 _resetStartTarget;
    private Vector3 _resetEndPos;
    private Vector3 _resetEndTarget;
    private readonly Vector3 _defaultPosition;
    private readonly Vector3 _defaultTarget;

    #endregion

    /// <summary>
    /// Creates a new controller bound to the given camera.
    /// Initializes spherical coordinates from the camera's current position and target.
    /// </summary>
    public Camera3DController(Camera3D camera)
    {
        // Captures the start pose as the reset target; later changes to the camera do not move the
        // reset point.
        _camera = camera ?? throw new ArgumentNullException(nameof(camera));
        _defaultPosition = camera.Position;
        _defaultTarget = camera.Target;
        UpdateSphericalFromCamera();
    }

    #region Input Handling

    /// <summary>Begins an orbit drag sequence.</summary>
    public void BeginOrbit()
    {
        _isDragging = true;
        _velocityAzimuth = 0f;
        _velocityElevation = 0f;
    }

    /// <summary>Orbits the camera around the target using spherical angles.</summary>
    public void Orbit(float deltaX, float deltaY)
    {
        // Drag sensitivity is in degrees per pixel; at the default 0.25, a 100 px drag turns 25
        // degrees.
        float deltaAzimuth = deltaX * OrbitSensitivity;
        float deltaElevation = deltaY * OrbitSensitivity;

        _azimuthDeg += deltaAzimuth;
        // Dragging down (positive deltaY) lowers elevation. The clamp stays within ±89 so the view
        // never lines up with Up, where LookAt would break.
        _elevationDeg = Clamp(_elevationDeg - deltaElevation, MinElevation, MaxElevation);

        _velocityAzimuth = deltaAzimuth;
        // Stored with the elevation sign already flipped, so inertia can add it straight to the
        // angle.
        _velocityElevation = -deltaElevation;

        ApplySphericalToCamera();
    }

    /// <summary>Ends the current orbit drag sequence.</summary>
    public void EndOrbit()
    {
        _isDragging = false;
    }

    /// <summary>Pans the camera and its target along the right and up camera axes.</summary>
    public void Pan(float deltaX, float deltaY)
    {
        var forward = Vector3.Normalize(_camera.Target - _camera.Position);
        // Fails with NaN if the view direction is parallel to Up; the ±89 elevation clamp normally
        // keeps that from happening.
        var right = Vector3.Normalize(Vector3.Cross(forward, _camera.Up));
        var up = Vector3.Cross(right, forward);

        // Pan step grows with distance, so the image moves about the same on screen at any zoom.
        float panDistance = _radius * PanSensitivity;
        var panOffset = (-deltaX * panDistance * right) + (deltaY * panDistance * up);

        _camera.Position += panOffset;
        _camera.Target += panOffset;

        // Both points moved by the same offset, so only the stored values are refreshed; the
        // radius stays the same.
        UpdateSphericalFromCamera();
    }

    /// <summary>Zooms the camera by adjusting radius (perspective) or orthographic size.</summary>
    public void OnScroll(float scrollDelta)
    {
        if (_camera.IsOrthographic)
        {
            // Orthographic zoom changes only the visible size; the camera position and radius stay
            // as they are.
            _camera.OrthographicSize = Clamp(
                _camera.OrthographicSize - (scrollDelta * ZoomSensitivity),
                MinZoom,
                MaxZoom);
        }
        else
        {
            _radius = Clamp(_radius - (scrollDelta * ZoomSensitivity), MinZoom, MaxZoom);
            ApplySphericalToCamera();
        }
    }

    #endregion

    #region Preset Views

    /// <summary>Resets the camera to its initial position with an animated transition.</summary>
    public void ResetView()
    {
        _resetStartPos = _camera.Position;
        _resetStartTarget = _camera.Target;
        _resetEndPos = _defaultPosition;
        _resetEndTarget = _defaultTarget;
        // The reset only starts here; UpdateAnimation must be called each frame for the camera to
        // move.
        _resetProgress = 0f;
        _velocityAzimuth = 0f;
        _velocityElevation = 0f;
    }

    /// <summary>Snaps the camera to a preset view.</summary>
    public void SnapToPreset(CameraPresetView preset)
    {
        switch (preset)
        {
            case CameraPresetView.Top:
                _azimuthDeg = 0f;
                // Uses the clamp limit rather than 90, so the view never runs parallel to Up.
                _elevationDeg = MaxElevation;
                break;
            case CameraPresetView.Front:
                _azimuthDeg = 0f;
                _elevationDeg = 0f;
                break;
            case CameraPresetView.Right:
                _azimuthDeg = 90f;
                _elevationDeg = 0f;
                break;
            case CameraPresetView.Isometric:
                _azimuthDeg = 45f;
                _elevationDeg = 30f;
                break;
        }

        ApplySphericalToCamera();
    }

    #endregion

    #region Animation Update

    /// <summary>
    /// Advances animations and inertia. Should be called each frame.
    /// </summary>
    public void UpdateAnimation(float deltaTime)
    {
        if (_resetProgress >= 0f)
        {
            // Progress grows by frame time over duration; at 60 fps with 0.3 s, about 0.056 per
            // frame, so about 18 frames.
            _resetProgress += deltaTime / ResetAnimationDuration;

            if (_resetProgress >= 1f)
            {
                // Snaps exactly to the end pose and sets -1 to mark the animation as not running.
                _camera.Position = _resetEndPos;
                _camera.Target = _resetEndTarget;
                _resetProgress = -1f;
                // Brings the angles back in line with the final pose, so the next orbit starts
                // from there.
                UpdateSphericalFromCamera();
            }
            else
            {
                float t = SmoothStep(_resetProgress);
                _camera.Position = Vector3.Lerp(_resetStartPos, _resetEndPos, t);
                _camera.Target = Vector3.Lerp(_resetStartTarget, _resetEndTarget, t);
                UpdateSphericalFromCamera();
            }
        }
        else if (!_isDragging && InertiaDecay > 0f)
        {
            // Below 0.001 degrees per frame the motion stops, so it does not keep getting smaller
            // for ever.
            if (MathF.Abs(_velocityAzimuth) > 0.001f || MathF.Abs(_velocityElevation) > 0.001f)
            {
                _azimuthDeg += _velocityAzimuth;
                _elevationDeg = Clamp(_elevationDeg + _velocityElevation, MinElevation, MaxElevation);
                // Decay happens per frame, not per second, so how long the glide lasts depends on
                // frame rate; values of 1 or more never slow down.
                _velocityAzimuth *= InertiaDecay;
                _velocityElevation *= InertiaDecay;
                ApplySphericalToCamera();
            }
        }
    }

    #endregion

    #region Spherical Math

    /// <summary>
    /// Converts spherical coordinates (radius, azimuth, elevation) to Cartesian offset.
    /// Azimuth is measured in the XZ plane from the +Z axis. Elevation is measured from the XZ plane toward +Y.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static Vector3 SphericalToCartesian(float radius, float azimuthDeg, float elevationDeg)
    {
        float azimuthRad = azimuthDeg * (MathF.PI / 180f);
        float elevationRad = elevationDeg * (MathF.PI / 180f);
        float cosElev = MathF.Cos(elevationRad);

        return new Vector3(
            radius * cosElev * MathF.Sin(azimuthRad),
            radius * MathF.Sin(elevationRad),
            radius * cosElev * MathF.Cos(azimuthRad));
    }

    private void ApplySphericalToCamera()
    {
        var offset = SphericalToCartesian(_radius, _azimuthDeg, _elevationDeg);
        _camera.Position = _camera.Target + offset;
    }

    private void UpdateSphericalFromCamera()
    {
        var offset = _camera.Position - _camera.Target;
        _radius = offset.Length();

        // If the camera sits on the target, the direction is undefined, so a unit radius and zero
        // angles are used instead. The camera is not moved here.
        if (_radius < 1e-6f)
        {
            _radius = 1f;
            _azimuthDeg = 0f;
            _elevationDeg = 0f;
            return;
        }

        // Clamped because float rounding can push the ratio just past ±1, and Asin would then
        // return NaN.
        float sinElev = Clamp(offset.Y / _radius, -1f, 1f);
        _elevationDeg = MathF.Asin(sinElev) * (180f / MathF.PI);
        _azimuthDeg = MathF.Atan2(offset.X, offset.Z) * (180f / MathF.PI);
    }

    #endregion

    #region Private Helpers

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static float Clamp(float value, float min, float max) =>
        value < min ? min : value > max ? max : value;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static float SmoothStep(float t) => t * t * (3f - 2f * t);

    #endregion
}
