/*
 * Appends 2D text commands to a caller-supplied list: a centered title, a subtitle below it and a
 * bottom-right watermark. Any of the three that is null or empty is skipped. The call only adds
 * commands; it does not clear the list.
 */
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Compositing;

public sealed class ChartOverlay3D
{
    public string? Title { get; set; }
    public string? Subtitle { get; set; }
    public string? Watermark { get; set; }
    public double TitleFontSize { get; set; } = 18;
    public double SubtitleFontSize { get; set; } = 13;
    public double WatermarkFontSize { get; set; } = 10;
    public ChartColor TitleColor { get; set; } = ChartColor.White;
    public ChartColor SubtitleColor { get; set; } = ChartColor.FromArgb(200, 200, 200, 200);
    public ChartColor WatermarkColor { get; set; } = ChartColor.FromArgb(80, 180, 180, 180);
    public double TopMargin { get; set; } = 12;
    public double TitleSubtitleGap { get; set; } = 4;
    public double WatermarkMargin { get; set; } = 10;

    public void Render(double viewportWidth, double viewportHeight, RenderCommandList commands)
    {
        ArgumentNullException.ThrowIfNull(commands);

        double cx = viewportWidth / 2;
        // y holds the vertical position for the next top text. It starts at TopMargin, and only
        // the title advances it.
        double y = TopMargin;

        // Title (centered, top)
        if (!string.IsNullOrEmpty(Title))
        {
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawText,
                P1 = new Vec2(cx, y),
                Text = Title,
                FontSize = TitleFontSize,
                StrokeColor = TitleColor,
                TextAlignment = TextAlignment.Center
            });
            // With the defaults, the subtitle lands at 12 + 18 + 4 = 34. Without a title, it sits
            // at TopMargin.
            y += TitleFontSize + TitleSubtitleGap;
        }

        // Subtitle (centered, below title)
        if (!string.IsNullOrEmpty(Subtitle))
        {
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawText,
                P1 = new Vec2(cx, y),
                Text = Subtitle,
                FontSize = SubtitleFontSize,
                StrokeColor = SubtitleColor,
                TextAlignment = TextAlignment.Center
            });
        }

        // Watermark (bottom-right corner)
        if (!string.IsNullOrEmpty(Watermark))
        {
            // The watermark is right-aligned at the right margin and lifted by the margin plus its
            // font size. With the defaults and a 600-pixel-high viewport, P1 is at y 580.
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawText,
                P1 = new Vec2(viewportWidth - WatermarkMargin, viewportHeight - WatermarkMargin - WatermarkFontSize),
                Text = Watermark,
                FontSize = WatermarkFontSize,
                StrokeColor = WatermarkColor,
                TextAlignment = TextAlignment.Right
            });
        }
    }
}
