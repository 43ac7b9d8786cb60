/*
 * Holds an immutable pixel rectangle whose Right, Bottom and Center are computed from X, Y, Width
 * and Height; for example (10, 20, 100, 50) gives Right 110, Bottom 70 and Center (60, 45).
 */
namespace Ixsarel.Core.Primitives;

/// <summary>An axis-aligned rectangle in canvas pixels; Y grows downwards.</summary>
public readonly struct Rect
{
    public Rect(double x, double y, double width, double height)
    {
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }

    public double X { get; }
    public double Y { get; }
    public double Width { get; }
    public double Height { get; }
    public double Right => X + Width;
    public double Bottom => Y + Height;
    public Vec2 Center => new(X + Width / 2, Y + Height / 2);
}
