using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>An annotation (marker, arrow, or label) placed at a position on the chart.</summary>
public sealed class ChartAnnotation
{
    /// <summary>Unique identifier for this annotation.</summary>
    public string Id { get; init; } = System.Guid.NewGuid().ToString("N");
    /// <summary>Display text accompanying the annotation marker.</summary>
    public string Text { get; init; } = "";
    /// <summary>Horizontal pixel offset from the left edge of the series area.</summary>
    public double X { get; set; }
    /// <summary>Vertical pixel offset from the top edge of the series area.</summary>
    public double Y { get; set; }
    /// <summary>Whether this annotation represents a vertical event marker spanning the full chart height.</summary>
    public bool IsEventMarker { get; init; }
    /// <summary>Shape of the annotation marker drawn at the position.</summary>
    public AnnotationShape Shape { get; init; } = AnnotationShape.Circle;
    /// <summary>Pixel width/height of the marker shape.</summary>
    public double Size { get; init; } = 12.0;
    /// <summary>Colour of the annotation stroke and label text.</summary>
    public ChartColor Color { get; init; } = ChartColor.FromRgb(255, 200, 50);
    /// <summary>Font size in pixels for the label text.</summary>
    public double FontSize { get; init; } = 10.0;
}

/// <summary>Configuration settings for the <see cref="AnnotationOverlay"/> rendering layer.</summary>
public sealed class AnnotationOverlayConfig
{
    /// <summary>The collection of annotations drawn on the chart.</summary>
    public ChartAnnotation[] Annotations { get; init; } = System.Array.Empty<ChartAnnotation>();
    /// <summary>Colour applied to event-marker vertical lines.</summary>
    public ChartColor EventMarkerColor { get; init; } = ChartColor.FromRgb(255, 100, 50);
    /// <summary>Stroke width in pixels for event-marker vertical lines.</summary>
    public double EventMarkerWidth { get; init; } = 2.0;
}

/// <summary>A render overlay that draws <see cref="ChartAnnotation"/> items as shapes and text at their pixel offsets within the series area.</summary>
public sealed class AnnotationOverlay : IRenderableSeries
{
    /// <summary>Identifier of the X axis this series is plotted against.</summary>
    public string XAxisId { get; set; } = "DefaultXAxis";
    /// <summary>Identifier of the Y axis this series is plotted against.</summary>
    public string YAxisId { get; set; } = "DefaultYAxis";
    /// <summary>Configuration settings controlling the appearance of the annotations.</summary>
    public AnnotationOverlayConfig Config { get; set; } = new();
    /// <summary>The backing time series data.</summary>
    public IDataSeries? DataSeries { get; set; }

    /// <summary>Converts a data-space X/Y coordinate to pixel coordinates within the given rect.</summary>
    public static Vec2 DataToPixel(double dataX, double dataY, Rect rect,
        double dataMinX, double dataMaxX, double dataMinY, double dataMaxY)
    {
        // A degenerate range on either axis maps to the centre of that axis; Y is flipped so
        // larger data values sit higher.
        double tx = dataMaxX > dataMinX ? (dataX - dataMinX) / (dataMaxX - dataMinX) : 0.5;
        double ty = dataMaxY > dataMinY ? (dataY - dataMinY) / (dataMaxY - dataMinY) : 0.5;
        return new Vec2(rect.X + tx * rect.Width, rect.Y + rect.Height - ty * rect.Height);
    }

    /// <summary>Emits render commands for each annotation — shapes, event-marker lines and labels — in pixel space.</summary>
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var rect = passData.SeriesRect;
        double height = rect.Height;

        foreach (var ann in Config.Annotations)
        {
            // Annotation positions are pixel offsets from the series origin, not data values;
            // DataToPixel is not used here.
            double px = rect.X + ann.X;
            double py = rect.Y + ann.Y;

            // Event marker: vertical line across chart
            if (ann.IsEventMarker)
            {
                // The event line is emitted before the shape so the marker is drawn over it. It
                // spans the rect height at the annotation's X, whatever its Y.
                commands.Add(new RenderCommand
                {
                    Type = RenderCommandType.DrawLine,
                    P1 = new Vec2(px, rect.Y), P2 = new Vec2(px, rect.Y + height),
                    StrokeColor = Config.EventMarkerColor, StrokeThickness = Config.EventMarkerWidth
                });
            }

            // Shape
            switch (ann.Shape)
            {
                // Circle and Rectangle share the same Size-square centred on the point, so
                // switching shape keeps the footprint.
                case AnnotationShape.Circle:
                    commands.Add(new RenderCommand
                    {
                        Type = RenderCommandType.DrawEllipse,
                        Bounds = new Rect(px - ann.Size / 2, py - ann.Size / 2, ann.Size, ann.Size),
                        StrokeColor = ann.Color, StrokeThickness = 1.5
                    });
                    break;
                case AnnotationShape.Rectangle:
                    commands.Add(new RenderCommand
                    {
                        Type = RenderCommandType.DrawRect,
                        Bounds = new Rect(px - ann.Size / 2, py - ann.Size / 2, ann.Size, ann.Size),
                        StrokeColor = ann.Color, StrokeThickness = 1.5
                    });
                    break;
                case AnnotationShape.Arrow:
                    // The arrow is a vertical stroke of length Size centred on the point; for
                    // example, Size 12 runs from py-6 to py+6.
                    double half = ann.Size / 2;
                    commands.Add(new RenderCommand
                    {
                        Type = RenderCommandType.DrawLine,
                        P1 = new Vec2(px, py - half), P2 = new Vec2(px, py + half),
                        StrokeColor = ann.Color, StrokeThickness = 2.0
                    });
                    break;
            }

            // Text label
            if (!string.IsNullOrEmpty(ann.Text))
            {
                // The label starts 2 px right of the marker's right edge and is raised by half the
                // font size to centre it on the point.
                commands.Add(new RenderCommand
                {
                    Type = RenderCommandType.DrawText,
                    P1 = new Vec2(px + ann.Size / 2 + 2, py - ann.FontSize / 2),
                    Text = ann.Text, StrokeColor = ann.Color, FontSize = ann.FontSize
                });
            }
        }
    }
}
