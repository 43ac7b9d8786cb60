/*
 * Replays a list of drawing commands onto a SkiaSharp canvas, one command at a time and in list
 * order. Each command picks a canvas call by its type, and lines, outlines and fills take their
 * SKPaint from two caches that the context owns and disposes in ClearCache or Dispose. Clip
 * commands must come in balanced push/pop pairs, because each one maps to a canvas Save or
 * Restore.
 */
using System.Buffers;
using System.Runtime.CompilerServices;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using SkiaSharp;

namespace Ixsarel.Rendering.Skia;

/// <summary>
/// Executes RenderCommandList against an SKCanvas.
/// Implements IDisposable to release SKPaint cache.
/// </summary>
public sealed class SkiaRenderContext : IDisposable
{
    // Pen/brush cache — SKPaint creation on every frame is expensive
    private readonly Dictionary<(ChartColor Color, float Thickness, DashStyle Dash), SKPaint> _strokeCache = new();
    /// <summary>
    /// Fill paints are keyed on colour alone, since fills have no width or dash.
    /// </summary>
    private readonly Dictionary<ChartColor, SKPaint> _fillCache = new();
    /// <summary>
    /// Lets a second Dispose call return without touching the caches again.
    /// </summary>
    private bool _disposed;

    public void Render(RenderCommandList commands, SKCanvas canvas)
    {
        // Commands run in list order, so later ones paint over earlier ones and clips apply only
        // to the commands between a push and its pop.
        foreach (ref readonly var cmd in commands.Commands)
            ExecuteCommand(canvas, in cmd);
    }

    private void ExecuteCommand(SKCanvas canvas, in RenderCommand cmd)
    {
        switch (cmd.Type)
        {
            case RenderCommandType.DrawLine:
                canvas.DrawLine(
                    (float)cmd.P1.X, (float)cmd.P1.Y,
                    (float)cmd.P2.X, (float)cmd.P2.Y,
                    GetStrokePaint(cmd.StrokeColor, (float)cmd.StrokeThickness, cmd.DashStyle));
                break;

            case RenderCommandType.DrawPolyline:
                if (cmd.Points is null) break;
                // Use PointCount for accurate vertex count (Points array may be oversized)
                int polylineCount = cmd.PointCount > 0 ? cmd.PointCount : cmd.Points.Length;
                if (polylineCount < 2) break;
                using (var pathPL = BuildPath(cmd.Points, polylineCount, closed: false))
                    canvas.DrawPath(pathPL, GetStrokePaint(cmd.StrokeColor, (float)cmd.StrokeThickness, cmd.DashStyle));
                break;

            case RenderCommandType.DrawPolygon:
                if (cmd.Points is null) break;
                int polygonCount = cmd.PointCount > 0 ? cmd.PointCount : cmd.Points.Length;
                // A closed shape needs at least three vertices; with fewer, nothing is drawn.
                if (polygonCount < 3) break;
                using (var poly = BuildPath(cmd.Points, polygonCount, closed: true))
                    canvas.DrawPath(poly, GetStrokePaint(cmd.StrokeColor, (float)cmd.StrokeThickness, cmd.DashStyle));
                break;

            case RenderCommandType.FillPolygon:
                if (cmd.Points is null) break;
                int fillCount = cmd.PointCount > 0 ? cmd.PointCount : cmd.Points.Length;
                if (fillCount < 3) break;
                using (var fillPath = BuildPath(cmd.Points, fillCount, closed: true))
                {
                    canvas.DrawPath(fillPath, GetFillPaint(cmd.FillColor));
                    // The outline is drawn after the fill so that it sits on top, and it is
                    // skipped when the stroke colour is fully transparent.
                    if (cmd.StrokeColor.A > 0)
                        canvas.DrawPath(fillPath, GetStrokePaint(cmd.StrokeColor, (float)cmd.StrokeThickness, cmd.DashStyle));
                }
                break;

            case RenderCommandType.FillRect:
                canvas.DrawRect(ToSkRect(cmd.Bounds), GetFillPaint(cmd.FillColor));
                break;

            case RenderCommandType.DrawRect:
                canvas.DrawRect(ToSkRect(cmd.Bounds), GetStrokePaint(cmd.StrokeColor, (float)cmd.StrokeThickness, cmd.DashStyle));
                break;

            case RenderCommandType.DrawEllipse:
                canvas.DrawOval(ToSkRect(cmd.Bounds), GetStrokePaint(cmd.StrokeColor, (float)cmd.StrokeThickness, cmd.DashStyle));
                break;

            case RenderCommandType.FillEllipse:
                canvas.DrawOval(ToSkRect(cmd.Bounds), GetFillPaint(cmd.FillColor));
                break;

            case RenderCommandType.DrawText:
                if (cmd.Text is null) break;
                using (var font = new SKFont(
                    SKTypeface.FromFamilyName(cmd.FontFamily ?? "Segoe UI"),
                    (float)cmd.FontSize,
                    scaleX: 1.0f, skewX: 0f))
                {
                    // Text is filled using the command's stroke colour.
                    var paint = GetFillPaint(cmd.StrokeColor);
                    float x = (float)cmd.P1.X;
                    // Adding the font size moves from the top of the text to roughly where its
                    // baseline falls.
                    float y = (float)cmd.P1.Y + (float)cmd.FontSize; // approximate baseline

                    // Apply TextAlignment offset
                    if (cmd.TextAlignment != Core.Commands.TextAlignment.Left)
                    {
                        float measuredWidth = font.MeasureText(cmd.Text, paint);
                        // With a measured width of 40 at x = 100, right alignment draws from 60
                        // and centre alignment draws from 80.
                        if (cmd.TextAlignment == Core.Commands.TextAlignment.Right)
                            x -= measuredWidth;
                        else if (cmd.TextAlignment == Core.Commands.TextAlignment.Center)
                            x -= measuredWidth / 2f;
                    }

                    canvas.DrawText(cmd.Text, x, y, font, paint);
                }
                break;

            case RenderCommandType.PushClip:
                // Save records the canvas state so that the matching PopClip can restore it, and
                // clips nested this way intersect one another.
                canvas.Save();
                canvas.ClipRect(ToSkRect(cmd.Bounds), SKClipOperation.Intersect);
                break;

            case RenderCommandType.PopClip:
                canvas.Restore();
                break;
        }
    }

    /// <summary>
    /// The caller must pass a count from 1 up to the array length, because the first point is read
    /// without a check.
    /// </summary>
    private static SKPath BuildPath(Vec2[] points, int count, bool closed)
    {
        var path = new SKPath();
        path.MoveTo((float)points[0].X, (float)points[0].Y);
        for (int i = 1; i < count; i++)
            path.LineTo((float)points[i].X, (float)points[i].Y);
        if (closed) path.Close();
        return path;
    }

    private static SKRect ToSkRect(Core.Primitives.Rect r)
        => new SKRect((float)r.X, (float)r.Y, (float)r.Right, (float)r.Bottom);

    private SKPaint GetStrokePaint(ChartColor color, float thickness, DashStyle dashStyle)
    {
        var key = (color, thickness, dashStyle);
        // The same paint object is returned to every command with this colour, width and dash, so
        // callers must not change it.
        if (_strokeCache.TryGetValue(key, out var paint)) return paint;

        var p = new SKPaint
        {
            Color = ToSkColor(color),
            StrokeWidth = thickness,
            Style = SKPaintStyle.Stroke,
            IsAntialias = true
        };

        // Intervals alternate on and off lengths in canvas units; for example, DashDot draws 6 on,
        // 3 off, 2 on, 3 off and then repeats.
        float[] intervals = dashStyle switch
        {
            DashStyle.Dash => [6f, 3f],
            DashStyle.Dot => [2f, 2f],
            DashStyle.DashDot => [6f, 3f, 2f, 3f],
            DashStyle.DashDotDot => [6f, 3f, 2f, 3f, 2f, 3f],
            _ => []
        };

        if (intervals.Length > 0)
        {
            // A phase of 0 starts every dashed line at the beginning of its first "on" interval.
            p.PathEffect = SKPathEffect.CreateDash(intervals, 0);
        }

        _strokeCache[key] = p;
        return p;
    }

    private SKPaint GetFillPaint(ChartColor color)
    {
        if (_fillCache.TryGetValue(color, out var paint)) return paint;
        var p = new SKPaint
        {
            Color = ToSkColor(color),
            Style = SKPaintStyle.Fill,
            IsAntialias = true
        };
        _fillCache[color] = p;
        return p;
    }

    private static SKColor ToSkColor(ChartColor c)
        => new SKColor(c.R, c.G, c.B, c.A);

    /// <summary>Clears the stroke and fill paint caches.</summary>
    public void ClearCache()
    {
        // The caches own their paints, so each paint is disposed before its entry is removed.
        foreach (var p in _strokeCache.Values) p.Dispose();
        _strokeCache.Clear();
        foreach (var p in _fillCache.Values) p.Dispose();
        _fillCache.Clear();
    }

    /// <summary>Dispose disposes the instance, releasing all paint cache.</summary>
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        // Clearing the caches disposes every cached paint, so the context should not render
        // afterwards.
        ClearCache();
    }

    /// <summary>MeasureTextWidth measures actual text width using a throw-away SKPaint.</summary>
    public static float MeasureTextWidth(string text, float fontSize, string? fontFamily = null)
    {
        // This falls back to the same default family as DrawText, so the widths it measures match
        // what Render draws.
        using var font = new SKFont(
            SKTypeface.FromFamilyName(fontFamily ?? "Segoe UI"),
            fontSize, scaleX: 1.0f, skewX: 0f);
        using var paint = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true };
        return font.MeasureText(text, paint);
    }
}
