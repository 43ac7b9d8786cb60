/*
 * Turns one frame's snapshot into an ordered list of drawing commands. The list holds a filled
 * background over the series area, then gridlines for each axis that has a coordinate calculator,
 * then the series' own commands between a clip push and pop, then tick labels. Each axis is
 * visited twice, once before the series and once after, so gridlines come before series output and
 * labels come after it. Tick values become pixel positions through the calculator found under the
 * axis id. The single command buffer is reused and cleared at the start of every call, so a
 * returned list holds valid content only until the next Execute.
 */
using Ixsarel.Core.Axes;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Core.Series;

namespace Ixsarel.Core.Rendering.Pass;

/// <summary>
/// Executes one render pass by converting a RenderPassData snapshot into a
/// RenderCommandList. Emits the background, gridlines, series (via IRenderableSeries.OnDraw)
/// inside a clip region, and axis tick labels, in that order.
/// Stateless with respect to rendering state: all inputs come from passData.
///
/// <para>Each RenderPipeline instance owns its own command buffer. Two render passes executing
/// concurrently must not share a pipeline instance.</para>
/// </summary>
public sealed class RenderPipeline
{
    // ---------------- Command buffer ----------------

    private readonly RenderCommandList _commandList = new RenderCommandList();

    /// <summary>
    /// Converts a RenderPassData snapshot into a complete RenderCommandList for the current frame.
    /// The returned list is the pipeline's own buffer and is cleared on the next call.
    /// </summary>
    public RenderCommandList Execute(RenderPassData passData)
    {
        // Clearing first drops the previous frame's commands, and a caller still holding that
        // earlier result sees it emptied, because it is the same object.
        _commandList.Clear();
        EmitBackground(passData);

        foreach (AxisCore axis in passData.Axes)
            EmitGridlines(axis, passData);

        // Only commands added between this push and the matching pop are clipped to SeriesRect;
        // gridlines are already in the list and labels follow the pop.
        _commandList.Add(new RenderCommand
        {
            Type = RenderCommandType.PushClip,
            Bounds = passData.SeriesRect
        });

        // Each series appends straight into the shared buffer, so whatever it adds lands inside
        // the clip region and in series order.
        foreach (IRenderableSeries series in passData.RenderableSeries)
            series.OnDraw(_commandList, passData);

        // Closes the clip opened above so the axis labels that follow, which are placed just
        // outside SeriesRect, are not confined to it.
        _commandList.Add(new RenderCommand { Type = RenderCommandType.PopClip });

        foreach (AxisCore axis in passData.Axes)
            EmitAxisDecorations(axis, passData);

        return _commandList;
    }

    // ---------------- Background ----------------

    private void EmitBackground(RenderPassData passData)
    {
        _commandList.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = passData.SeriesRect,
            FillColor = passData.BackgroundColor
        });
    }

    // ---------------- Gridlines ----------------

    private void EmitGridlines(AxisCore axis, RenderPassData passData)
    {
        // An axis with no calculator under its Id is skipped without error and gets no gridlines.
        if (!passData.CoordinateCalculators.TryGetValue(axis.Id, out Math.CoordinateCalculator? calculator))
            return;

        // Ticks are computed here and again in EmitAxisDecorations with the same argument, so
        // gridlines and labels line up only while CalculateTicks returns the same ticks for both
        // calls.
        IReadOnlyList<Axes.TickInfo> ticks = axis.CalculateTicks(10);
        Rect r = passData.SeriesRect;
        // Top and Bottom axes give vertical lines at x positions; every other alignment is treated
        // as a vertical axis and gives horizontal lines at y positions.
        bool isHorizontalAxis = axis.Alignment is Axes.AxisAlignment.Top or Axes.AxisAlignment.Bottom;

        foreach (Axes.TickInfo tick in ticks)
        {
            double coord = calculator.GetCoordinate(tick.DataValue);

            if (isHorizontalAxis)
            {
                // Allows half a unit of slack at each edge: with r.X = 50, a coord of 49.6 is
                // drawn and 49.4 is dropped.
                if (!(coord < r.X - 0.5) && !(coord > r.Right + 0.5))
                    _commandList.Add(new RenderCommand
                    {
                        Type = RenderCommandType.DrawLine,
                        P1 = new Vec2(coord, r.Y),
                        P2 = new Vec2(coord, r.Bottom),
                        StrokeColor = passData.GridlineColor,
                        StrokeThickness = 0.5
                    });
            }
            else
            {
                if (!(coord < r.Y - 0.5) && !(coord > r.Bottom + 0.5))
                    _commandList.Add(new RenderCommand
                    {
                        Type = RenderCommandType.DrawLine,
                        P1 = new Vec2(r.X, coord),
                        P2 = new Vec2(r.Right, coord),
                        StrokeColor = passData.GridlineColor,
                        StrokeThickness = 0.5
                    });
            }
        }
    }

    // ---------------- Axis decorations ----------------

    private void EmitAxisDecorations(AxisCore axis, RenderPassData passData)
    {
        if (!passData.CoordinateCalculators.TryGetValue(axis.Id, out Math.CoordinateCalculator? calculator))
            return;

        IReadOnlyList<Axes.TickInfo> ticks = axis.CalculateTicks(10);
        Rect r = passData.SeriesRect;
        bool isHorizontalAxis = axis.Alignment is Axes.AxisAlignment.Top or Axes.AxisAlignment.Bottom;

        foreach (Axes.TickInfo tick in ticks)
        {
            double coord = calculator.GetCoordinate(tick.DataValue);

            if (isHorizontalAxis)
            {
                if (!(coord < r.X - 0.5) && !(coord > r.Right + 0.5))
                {
                    // Bottom labels sit 4 below the rect and all other horizontal axes place them
                    // 4 above; with r.Bottom = 300 the label y is 304.
                    double labelY = axis.Alignment == Axes.AxisAlignment.Bottom
                        ? r.Bottom + 4
                        : r.Y - 4;

                    _commandList.Add(new RenderCommand
                    {
                        Type = RenderCommandType.DrawText,
                        P1 = new Vec2(coord, labelY),
                        Text = tick.Label,
                        StrokeColor = passData.AxisTextColor,
                        FontSize = 10,
                        TextAlignment = Commands.TextAlignment.Center
                    });
                }
            }
            else
            {
                if (!(coord < r.Y - 0.5) && !(coord > r.Bottom + 0.5))
                {
                    // Left-axis labels are right-aligned so they end 2 units left of the rect;
                    // other vertical axes start their labels 2 units right of it, left-aligned.
                    double labelX = axis.Alignment == Axes.AxisAlignment.Left
                        ? r.X - 2
                        : r.Right + 2;

                    Commands.TextAlignment textAlignment = axis.Alignment == Axes.AxisAlignment.Left
                        ? Commands.TextAlignment.Right
                        : Commands.TextAlignment.Left;

                    // The label anchor is placed 5 units above the tick coordinate.
                    _commandList.Add(new RenderCommand
                    {
                        Type = RenderCommandType.DrawText,
                        P1 = new Vec2(labelX, coord - 5),
                        Text = tick.Label,
                        StrokeColor = passData.AxisTextColor,
                        FontSize = 10,
                        TextAlignment = textAlignment
                    });
                }
            }
        }
    }
}
