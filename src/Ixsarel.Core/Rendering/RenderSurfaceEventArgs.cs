/*
 * Immutable value records pairing an integer width and height, or float X and Y scales.
 */
namespace Ixsarel.Core.Rendering;

public readonly record struct ViewportSizeEventArgs(
    int PhysicalWidth,
    int PhysicalHeight
);

public readonly record struct DpiChangedEventArgs(
    float DpiScaleX,
    float DpiScaleY
);
