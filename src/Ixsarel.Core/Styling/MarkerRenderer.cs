/*
 * Turns a marker style and a screen center into draw commands appended to a RenderCommandList.
 * EmitMarker halves Size into a radius and dispatches on Type to one private emitter per shape; a
 * Type outside the seven handled cases adds nothing. Closed shapes add a fill command and then a
 * stroke command, each only when that color's alpha is above zero, so the outline lands after the
 * fill. Cross and plus always add exactly two line commands.
 */
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Styling;

/// <summary>
/// Emits draw commands for chart markers (point symbols).
/// </summary>
public static class MarkerRenderer
{
    /// <summary>Emits draw commands for a marker centered at the given screen position.</summary>
    public static void EmitMarker(RenderCommandList commands, Vec2 center, MarkerStyle style)
    {
        // The radius is half of Size, so the default Size 8 gives r = 4 and every shape spans 8
        // pixels across.
        double r = style.Size / 2;
        switch (style.Type)
        {
            case MarkerType.Circle:
                EmitCircle(commands, center, r, style);
                break;
            case MarkerType.Square:
                EmitSquare(commands, center, r, style);
                break;
            case MarkerType.Triangle:
                EmitTriangle(commands, center, r, style);
                break;
            case MarkerType.Diamond:
                EmitDiamond(commands, center, r, style);
                break;
            case MarkerType.Cross:
                EmitCross(commands, center, r, style);
                break;
            case MarkerType.Plus:
                EmitPlus(commands, center, r, style);
                break;
            case MarkerType.Star:
                EmitStar(commands, center, r, style);
                break;
        }
    }

    private static void EmitCircle(RenderCommandList commands, Vec2 c, double r, MarkerStyle style)
    {
        // A square box centered on c, e.g. c = (10, 20) and r = 4 give corner (6, 16) with extent
        // 8 by 8; the ellipse commands use it as their bounds.
        var rect = new Rect(c.X - r, c.Y - r, r * 2, r * 2);
        if (style.Fill.A > 0)
            commands.Add(new RenderCommand { Type = RenderCommandType.FillEllipse, Bounds = rect, FillColor = style.Fill });
        if (style.Stroke.A > 0)
            commands.Add(new RenderCommand { Type = RenderCommandType.DrawEllipse, Bounds = rect, StrokeColor = style.Stroke, StrokeThickness = style.StrokeThickness });
    }

    private static void EmitSquare(RenderCommandList commands, Vec2 c, double r, MarkerStyle style)
    {
        var rect = new Rect(c.X - r, c.Y - r, r * 2, r * 2);
        if (style.Fill.A > 0)
            commands.Add(new RenderCommand { Type = RenderCommandType.FillRect, Bounds = rect, FillColor = style.Fill });
        if (style.Stroke.A > 0)
            commands.Add(new RenderCommand { Type = RenderCommandType.DrawRect, Bounds = rect, StrokeColor = style.Stroke, StrokeThickness = style.StrokeThickness });
    }

    private static void EmitTriangle(RenderCommandList commands, Vec2 c, double r, MarkerStyle style)
    {
        // The apex sits at c.Y - r and the base at c.Y + r, so the triangle is 2r tall and 2r
        // wide. Its centroid is not at c.
        var points = new[]
        {
            new Vec2(c.X, c.Y - r),
            new Vec2(c.X - r, c.Y + r),
            new Vec2(c.X + r, c.Y + r)
        };
        if (style.Fill.A > 0)
            commands.Add(new RenderCommand { Type = RenderCommandType.FillPolygon, Points = points, FillColor = style.Fill });
        if (style.Stroke.A > 0)
            commands.Add(new RenderCommand { Type = RenderCommandType.DrawPolygon, Points = points, StrokeColor = style.Stroke, StrokeThickness = style.StrokeThickness });
    }

    private static void EmitDiamond(RenderCommandList commands, Vec2 c, double r, MarkerStyle style)
    {
        // The four vertices lie at distance r from c, in the order smaller Y, larger X, larger Y,
        // smaller X.
        var points = new[]
        {
            new Vec2(c.X, c.Y - r),
            new Vec2(c.X + r, c.Y),
            new Vec2(c.X, c.Y + r),
            new Vec2(c.X - r, c.Y)
        };
        if (style.Fill.A > 0)
            commands.Add(new RenderCommand { Type = RenderCommandType.FillPolygon, Points = points, FillColor = style.Fill });
        if (style.Stroke.A > 0)
            commands.Add(new RenderCommand { Type = RenderCommandType.DrawPolygon, Points = points, StrokeColor = style.Stroke, StrokeThickness = style.StrokeThickness });
    }

    private static void EmitCross(RenderCommandList commands, Vec2 c, double r, MarkerStyle style)
    {
        // Lines have no fill, so the stroke color is used when visible and the fill color
        // otherwise. With the MarkerStyle defaults (transparent stroke), a cross draws in the fill
        // color. No alpha check follows, so both lines are added even if both colors are
        // transparent.
        var color = style.Stroke.A > 0 ? style.Stroke : style.Fill;
        var thickness = style.StrokeThickness;
        // The two diagonals run corner to corner of the same 2r square that the circle and square
        // use.
        commands.Add(new RenderCommand { Type = RenderCommandType.DrawLine, P1 = new Vec2(c.X - r, c.Y - r), P2 = new Vec2(c.X + r, c.Y + r), StrokeColor = color, StrokeThickness = thickness });
        commands.Add(new RenderCommand { Type = RenderCommandType.DrawLine, P1 = new Vec2(c.X - r, c.Y + r), P2 = new Vec2(c.X + r, c.Y - r), StrokeColor = color, StrokeThickness = thickness });
    }

    private static void EmitPlus(RenderCommandList commands, Vec2 c, double r, MarkerStyle style)
    {
        var color = style.Stroke.A > 0 ? style.Stroke : style.Fill;
        var thickness = style.StrokeThickness;
        // The vertical and horizontal segments through c, each 2r long.
        commands.Add(new RenderCommand { Type = RenderCommandType.DrawLine, P1 = new Vec2(c.X, c.Y - r), P2 = new Vec2(c.X, c.Y + r), StrokeColor = color, StrokeThickness = thickness });
        commands.Add(new RenderCommand { Type = RenderCommandType.DrawLine, P1 = new Vec2(c.X - r, c.Y), P2 = new Vec2(c.X + r, c.Y), StrokeColor = color, StrokeThickness = thickness });
    }

    private static void EmitStar(RenderCommandList commands, Vec2 c, double r, MarkerStyle style)
    {
        // Inner vertices sit at 0.4 of the outer radius, e.g. 1.6 when r = 4.
        double inner = r * 0.4;
        var points = new Vec2[10];
        for (int i = 0; i < 10; i++)
        {
            // Ten vertices spaced PI/5 (36 degrees) apart, starting at PI/2. Even indices take the
            // outer radius and odd ones the inner, giving five tips: i = 0 is a tip at 90 degrees,
            // i = 1 an inner point at 126 degrees.
            double angle = System.Math.PI / 2 + i * System.Math.PI / 5;
            double radius = i % 2 == 0 ? r : inner;
            // Sin is subtracted so angle PI/2 maps to c.Y - r, putting the first tip on the same
            // side as the triangle's apex.
            points[i] = new Vec2(c.X + System.Math.Cos(angle) * radius, c.Y - System.Math.Sin(angle) * radius);
        }
        if (style.Fill.A > 0)
            commands.Add(new RenderCommand { Type = RenderCommandType.FillPolygon, Points = points, FillColor = style.Fill });
        if (style.Stroke.A > 0)
            commands.Add(new RenderCommand { Type = RenderCommandType.DrawPolygon, Points = points, StrokeColor = style.Stroke, StrokeThickness = style.StrokeThickness });
    }
}
