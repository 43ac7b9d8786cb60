using System.Numerics;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;

namespace Ixsarel.Core.Compositing;

using Math = System.Math;

/// <summary>
/// A label anchored to a world-space position with a leader line.
/// </summary>
public sealed class Annotation3D
{
    /// <summary>Gets or sets the annotation text.</summary>
    public string Text { get; set; } = string.Empty;

    /// <summary>Gets or sets the world position this annotation points to.</summary>
    public Vector3 WorldPosition { get; set; }

    /// <summary>Gets or sets the screen-space offset from the projected point to the label.</summary>
    public Vec2 ScreenOffset { get; set; } = new Vec2(40, -30);

    /// <summary>Gets or sets the text color.</summary>
    public ChartColor TextColor { get; set; } = ChartColor.White;

    /// <summary>Gets or sets the leader line color.</summary>
    public ChartColor LineColor { get; set; } = ChartColor.FromArgb(200, 180, 180, 180);

    /// <summary>Gets or sets the leader line color when occluded.</summary>
    public ChartColor OccludedLineColor { get; set; } = ChartColor.FromArgb(120, 128, 128, 128);

    /// <summary>Gets or sets the leader line stroke width.</summary>
    public double LineThickness { get; set; } = 1.5;

    /// <summary>Gets or sets the label background color.</summary>
    public ChartColor BackgroundColor { get; set; } = ChartColor.FromArgb(200, 40, 40, 40);

    /// <summary>Gets or sets the label border color.</summary>
    public ChartColor BorderColor { get; set; } = ChartColor.FromArgb(200, 100, 100, 100);

    /// <summary>Gets or sets the font size.</summary>
    public double FontSize { get; set; } = 11;

    /// <summary>Gets or sets the padding around the text in pixels.</summary>
    public double Padding { get; set; } = 6;

    /// <summary>Gets or sets whether this annotation is visible.</summary>
    public bool IsVisible { get; set; } = true;

    /// <summary>Gets or sets the user tag.</summary>
    public object? Tag { get; set; }
}

/// <summary>
/// Renders leader-line style annotations that anchor labels to 3D data points.
/// Uses <see cref="DashStyle.Dash"/> for occluded leader lines and
/// an arrow-head at the point end.
/// </summary>
public sealed class AnnotationRenderer3D
{
    /// <summary>
    /// Rough average glyph width as a fraction of font size, used in place of text measurement.
    /// </summary>
    private const double kCharWidthFactor = 0.6;

    /// <summary>Gets or sets the arrow head size in pixels.</summary>
    public double ArrowHeadSize { get; set; } = 6;

    /// <summary>
    /// Renders all visible annotations as screen-space commands.
    /// </summary>
    /// <param name="camera">Active camera for projection.</param>
    /// <param name="viewportWidth">Viewport width in logical pixels.</param>
    /// <param name="viewportHeight">Viewport height in logical pixels.</param>
    /// <param name="annotations">Annotations to render.</param>
    /// <param name="commands">Target command list.</param>
    /// <param name="depthQuery">Optional depth buffer query for occlusion. Returns NDC depth at a screen point.</param>
    public void Render(Camera3D camera, double viewportWidth, double viewportHeight,
        IReadOnlyList<Annotation3D> annotations, RenderCommandList commands,
        Func<Vec2, float>? depthQuery = null)
    {
        ArgumentNullException.ThrowIfNull(camera);
        ArgumentNullException.ThrowIfNull(annotations);
        ArgumentNullException.ThrowIfNull(commands);

        for (int i = 0; i < annotations.Count; i++)
        {
            var ann = annotations[i];
            if (!ann.IsVisible) continue;

            RenderAnnotation(camera, viewportWidth, viewportHeight, ann, commands, depthQuery);
        }
    }

    private void RenderAnnotation(Camera3D camera, double vpW, double vpH,
        Annotation3D ann, RenderCommandList commands,
        Func<Vec2, float>? depthQuery)
    {
        // Check if behind camera.
        var clipPos = Vector4.Transform(new Vector4(ann.WorldPosition, 1f), camera.ViewProjectionMatrix);
        // A W of zero or less means the point is at or behind the camera plane, where the
        // perspective divide flips or is undefined.
        if (clipPos.W <= 0f) return;

        // Project to screen.
        var ndc = camera.Project(ann.WorldPosition);
        // Maps NDC X from -1..1 onto 0..vpW.
        double screenX = (ndc.X * 0.5 + 0.5) * vpW;
        // Y is flipped because NDC Y points up while screen Y points down.
        double screenY = (1.0 - (ndc.Y * 0.5 + 0.5)) * vpH;
        var anchor = new Vec2(screenX, screenY);

        // Cull off-screen.
        if (screenX < -50 || screenX > vpW + 50 || screenY < -50 || screenY > vpH + 50) return;

        var labelPos = anchor + ann.ScreenOffset;

        // Depth buffer test: data is hidden when the buffer holds a closer depth value.
        // If the data point is behind the surface (farther away in depth), the line is occluded.
        bool isOccluded = false;
        // With no depth query every line is drawn as visible.
        if (depthQuery is not null)
        {
            float bufferDepth = depthQuery(anchor);
            float dataDepth = ndc.Z;
            // The 0.001 margin keeps a point lying on the surface it sits on from counting as
            // occluded through depth precision noise; this assumes smaller depth is closer.
            isOccluded = bufferDepth < dataDepth - 0.001f;
        }

        var lineColor = isOccluded ? ann.OccludedLineColor : ann.LineColor;
        var dashStyle = isOccluded ? DashStyle.Dash : DashStyle.Solid;

        // Leader line from anchor to label.
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = anchor,
            P2 = labelPos,
            StrokeColor = lineColor,
            StrokeThickness = ann.LineThickness,
            DashStyle = dashStyle,
        });

        // Arrow head at anchor.
        EmitArrowHead(commands, labelPos, anchor, lineColor, ann.LineThickness);

        // Label background.
        double textWidth = (ann.Text?.Length ?? 0) * ann.FontSize * kCharWidthFactor + ann.Padding * 2;
        double textHeight = ann.FontSize + ann.Padding * 2;
        // The rectangle is centred on labelPos, matching the centred text alignment.
        var labelRect = new Rect(labelPos.X - textWidth / 2, labelPos.Y - textHeight / 2, textWidth, textHeight);

        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = labelRect,
            FillColor = ann.BackgroundColor,
        });

        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawRect,
            Bounds = labelRect,
            StrokeColor = ann.BorderColor,
            StrokeThickness = 1.0,
        });

        // Text.
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawText,
            P1 = new Vec2(labelPos.X, labelPos.Y - ann.FontSize / 2),
            Text = ann.Text,
            FontSize = ann.FontSize,
            StrokeColor = ann.TextColor,
            TextAlignment = TextAlignment.Center,
        });
    }

    private void EmitArrowHead(RenderCommandList commands, Vec2 from, Vec2 to,
        ChartColor color, double thickness)
    {
        double dx = to.X - from.X;
        double dy = to.Y - from.Y;
        double len = Math.Sqrt(dx * dx + dy * dy);
        // A zero-length leader, when ScreenOffset is zero, has no direction to orient the arrow.
        if (len < 1e-6) return;

        double ux = dx / len, uy = dy / len;
        double s = ArrowHeadSize;

        // Two lines forming a V at the point end.
        var left = new Vec2(to.X - ux * s + uy * s * 0.5, to.Y - uy * s - ux * s * 0.5);
        var right = new Vec2(to.X - ux * s - uy * s * 0.5, to.Y - uy * s + ux * s * 0.5);

        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = to, P2 = left,
            StrokeColor = color, StrokeThickness = thickness,
        });
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawLine,
            P1 = to, P2 = right,
            StrokeColor = color, StrokeThickness = thickness,
        });
    }
}
