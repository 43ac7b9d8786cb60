using System;

namespace Ixsarel.Core.Rendering;

using Math = System.Math;

/// <summary>
/// Tracks viewport dimensions and DPI, computing correct physical dimensions
/// for projection matrix updates.
/// </summary>
public sealed class ViewportManager3D
{
    /// <summary>
    /// Starts at 1x1 so AspectRatio never divides by zero before the first size update.
    /// </summary>
    private int _physicalWidth = 1;
    private int _physicalHeight = 1;
    private float _dpiScaleX = 1f;
    private float _dpiScaleY = 1f;
    private float _dpi = DefaultDpi;

    /// <summary>Minimum dimension to prevent degenerate matrices.</summary>
    public const int MinDimension = 1;

    /// <summary>Default DPI for standard displays.</summary>
    public const float DefaultDpi = 96f;

    /// <summary>Physical pixel width of the viewport.</summary>
    public int PhysicalWidth => _physicalWidth;

    /// <summary>Physical pixel height of the viewport.</summary>
    public int PhysicalHeight => _physicalHeight;

    /// <summary>Logical (DPI-independent) width.</summary>
    public float LogicalWidth => _physicalWidth / _dpiScaleX;

    /// <summary>Logical (DPI-independent) height.</summary>
    public float LogicalHeight => _physicalHeight / _dpiScaleY;

    /// <summary>DPI scale factor X (e.g., 1.0 at 96 DPI, 2.0 at 192 DPI).</summary>
    public float DpiScaleX => _dpiScaleX;

    /// <summary>DPI scale factor Y.</summary>
    public float DpiScaleY => _dpiScaleY;

    /// <summary>
    /// Current DPI (derived from <see cref="DpiScaleX"/> × 96).
    /// </summary>
    public float Dpi => _dpi;

    /// <summary>
    /// Aspect ratio (physical width / physical height).
    /// Used for projection matrix construction.
    /// </summary>
    public float AspectRatio => (float)_physicalWidth / _physicalHeight;

    /// <summary>Fired when the viewport size changes.</summary>
    public event EventHandler<ViewportSizeEventArgs>? SizeChanged;

    /// <summary>Fired when the DPI changes.</summary>
    public event EventHandler<DpiChangedEventArgs>? DpiChanged;

    /// <summary>
    /// Updates the viewport size.
    /// Called when host provides new logical dimensions.
    /// </summary>
    public bool OnSizeChanged(double logicalWidth, double logicalHeight)
    {
        int oldW = _physicalWidth;
        int oldH = _physicalHeight;

        // Truncates toward zero, so at scale 1.5 a logical width of 333 gives 499 physical pixels;
        // anything below one pixel, including zero or negative input, clamps to MinDimension.
        _physicalWidth = Math.Max(MinDimension, (int)(logicalWidth * _dpiScaleX));
        _physicalHeight = Math.Max(MinDimension, (int)(logicalHeight * _dpiScaleY));

        // The event fires only when the rounded physical size moves, so logical jitter within one
        // pixel raises nothing.
        if (oldW != _physicalWidth || oldH != _physicalHeight)
        {
            SizeChanged?.Invoke(this, new ViewportSizeEventArgs(_physicalWidth, _physicalHeight));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Updates DPI scale factors.
    /// </summary>
    public bool OnDpiChanged(float dpiScaleX, float dpiScaleY)
    {
        // A zero or negative scale would make LogicalWidth and PhysicalToLogical divide by zero or
        // flip sign.
        if (dpiScaleX <= 0) throw new ArgumentOutOfRangeException(nameof(dpiScaleX));
        if (dpiScaleY <= 0) throw new ArgumentOutOfRangeException(nameof(dpiScaleY));

        // A tolerance of 1e-6 keeps float noise from the host from raising DpiChanged repeatedly.
        if (Math.Abs(_dpiScaleX - dpiScaleX) >= 1e-6f || Math.Abs(_dpiScaleY - dpiScaleY) >= 1e-6f)
        {
            _dpiScaleX = dpiScaleX;
            _dpiScaleY = dpiScaleY;
            // Dpi follows only the X scale; a differing Y scale is not reflected in it.
            _dpi = dpiScaleX * DefaultDpi;
            // The physical size is not recomputed here; it keeps the old value until the next
            // OnSizeChanged call.
            DpiChanged?.Invoke(this, new DpiChangedEventArgs(dpiScaleX, dpiScaleY));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Converts a logical-pixel coordinate to physical pixels.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public float LogicalToPhysical(float logicalValue) => logicalValue * _dpiScaleX;

    /// <summary>
    /// Converts a physical-pixel coordinate to logical pixels.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public float PhysicalToLogical(float physicalValue) => physicalValue / _dpiScaleX;

    /// <summary>
    /// Applies current viewport dimensions to the camera.
    /// </summary>
    public void ApplyToCamera(Camera3D camera)
    {
        ArgumentNullException.ThrowIfNull(camera);
        // The camera receives physical pixels, matching AspectRatio, not logical ones.
        camera.Update(_physicalWidth, _physicalHeight);
    }
}
