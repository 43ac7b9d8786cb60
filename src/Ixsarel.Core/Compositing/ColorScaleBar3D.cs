/*
 * Draws a vertical color legend made of a stack of palette-colored bands, a border rectangle and
 * evenly spaced value labels left of the bar, all added to a 2D command list. The bar hugs the
 * right edge and is centered vertically. PixelToValue applies the same geometry in reverse to read
 * a value back from a pixel row.
 */
using System;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Series;

namespace Ixsarel.Core.Compositing;

using Math = System.Math;

public sealed class ColorScaleBar3D
{
    public const int DefaultGradientSteps = 64;

    public int GradientSteps { get; set; } = DefaultGradientSteps;
    public double BarWidth { get; set; } = 20;
    public double BarHeight { get; set; } // 0 = auto-size to viewport (60%)
    public double Margin { get; set; } = 16;
    public double FontSize { get; set; } = 11;
    public ChartColor LabelColor { get; set; } = ChartColor.White;
    public ChartColor BorderColor { get; set; } = ChartColor.FromArgb(200, 128, 128, 128);
    public string LabelFormat { get; set; } = "F1";
    public int IntermediateLabels { get; set; } = 3; // count of intermediate labels between min and max
    public bool IsVisible { get; set; } = true;

    public void Render(HeatmapPalette3D palette, double minZ, double maxZ,
        double viewportWidth, double viewportHeight, RenderCommandList commands)
    {
        ArgumentNullException.ThrowIfNull(commands);
        if (!IsVisible) return;
        // Returning here avoids dividing the bar height by a zero or negative step count.
        if (GradientSteps < 1) return;

        // Example: a 500-pixel-high viewport with BarHeight 0 gives barH 300 and barY 100.
        double barH = BarHeight > 0 ? BarHeight : viewportHeight * 0.6;
        double barX = viewportWidth - Margin - BarWidth;
        double barY = (viewportHeight - barH) / 2;
        double stepH = barH / GradientSteps;

        // Gradient bar (top = max, bottom = min)
        for (int i = 0; i < GradientSteps; i++)
        {
            // A single band takes the top color; from 2 up the first band is the top color and the
            // last the bottom color.
            double fraction = GradientSteps > 1 ? 1.0 - (double)i / (GradientSteps - 1) : 1.0;
            ChartColor c = SurfaceMesh3DBuilder.PaletteColor3D(palette, Math.Clamp(fraction, 0, 1));
            double y = barY + i * stepH;

            // Each band is half a pixel taller than stepH, so neighboring bands overlap slightly
            // and rounding leaves no gaps between them.
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.FillRect,
                Bounds = new Rect(barX, y, BarWidth, stepH + 0.5),
                FillColor = c
            });
        }

        // Border
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawRect,
            Bounds = new Rect(barX, barY, BarWidth, barH),
            StrokeColor = BorderColor,
            StrokeThickness = 1
        });

        // Labels: max, intermediate, min
        double labelX = barX - 4;

        // With the default 3 intermediates, five labels sit at fractions 1, 0.75, 0.5, 0.25 and 0
        // from top to bottom. This matches the band order.
        int totalLabels = IntermediateLabels + 2; // max + min + intermediates
        for (int i = 0; i < totalLabels; i++)
        {
            double fraction = 1.0 - (double)i / (totalLabels - 1);
            double value = minZ + fraction * (maxZ - minZ);
            double y = barY + i * barH / (totalLabels - 1);

            // labelX is 4 pixels left of the bar and the text is right-aligned, so each label ends
            // just before the bar.
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawText,
                P1 = new Vec2(labelX, y),
                Text = value.ToString(LabelFormat),
                FontSize = FontSize,
                StrokeColor = LabelColor,
                TextAlignment = TextAlignment.Right
            });
        }
    }

    // Pixel-to-value mapping for tests
    public double? PixelToValue(double pixelY, double viewportHeight, double minZ, double maxZ)
    {
        double barH = BarHeight > 0 ? BarHeight : viewportHeight * 0.6;
        double barY = (viewportHeight - barH) / 2;
        // Both bar edges count as inside. This mapping ignores IsVisible and GradientSteps.
        // Example: barY 100, barH 300 and pixelY 175 give fraction 0.75.
        if (pixelY < barY || pixelY > barY + barH) return null;

        double fraction = 1.0 - (pixelY - barY) / barH;
        return minZ + fraction * (maxZ - minZ);
    }
}
