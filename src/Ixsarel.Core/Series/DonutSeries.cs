/*
 * Builds a ring chart as render commands from the segments in Config. Each segment gets a share of
 * the full circle in proportion to its Value. Segments are laid out one after another starting at
 * angle -π/2, and each one emits a wedge polygon plus an inside label or an outside callout.
 * HitTest repeats the same centre, radius and cumulative-angle arithmetic, so a returned index
 * lines up with the DataPointIndex that OnDraw attached to that wedge.
 */
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>
/// Donut / ring chart series. Each segment is drawn as a wedge between inner and outer radii.
/// Supports exploded segments and segment labels.
/// </summary>
public sealed class DonutSeries : IRenderableSeries
{
    /// <summary>Gets or sets the optional backing data series.</summary>
    public IDataSeries?    DataSeries  { get; set; }

    /// <summary>Gets or sets the X-axis identifier.</summary>
    public string          XAxisId     { get; set; } = "DefaultXAxis";

    /// <summary>Gets or sets the Y-axis identifier.</summary>
    public string          YAxisId     { get; set; } = "DefaultYAxis";

    /// <summary>The configuration controlling segments, colours, and layout.</summary>
    public DonutConfig     Config      { get; set; } = new() { Segments = Array.Empty<DonutSegment>() };

    /// <summary>
    /// Number of samples on each arc; a wedge polygon therefore has twice this many vertices (64
    /// outer, then 64 inner).
    /// </summary>
    private const int ArcPointsPerSegment = 64;

    /// <inheritdoc/>
    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var area = passData.SeriesRect;
        var cfg  = Config;
        var segs = cfg.Segments;
        // With no segments, or a non-positive total, nothing is emitted, not even the background
        // rectangle.
        if (segs.Length == 0) return;

        double total = 0;
        foreach (var s in segs) total += s.Value;
        if (total <= 0) return;

        double cx = area.X + area.Width  / 2;
        double cy = area.Y + area.Height / 2;
        // The ring is centred in the series rect and sized from its shorter side, e.g. a 400×300
        // area with OuterRadiusFraction 0.8 gives rOuter = 150 × 0.8 = 120.
        double rOuter = System.Math.Min(area.Width, area.Height) / 2 * cfg.OuterRadiusFraction;
        double rInner = rOuter  * cfg.InnerRadiusFraction;

        // Background
        commands.Add(new RenderCommand
        {
            Type      = RenderCommandType.FillRect,
            Bounds    = new Rect(area.X, area.Y, area.Width, area.Height),
            FillColor = cfg.BackgroundColor,
        });

        // GapDeg is converted to radians and cut out of every slice, e.g. 2° ≈ 0.0349 rad, so each
        // arc starts about 0.0175 rad after its slice start.
        double gapRad     = cfg.GapDeg * System.Math.PI / 180.0;
        double startAngle = -System.Math.PI / 2.0;   // start at top

        for (int i = 0; i < segs.Length; i++)
        {
            var seg      = segs[i];
            double sweep = (seg.Value / total) * 2.0 * System.Math.PI;
            // A slice under 0.001 rad is skipped, but startAngle still advances, so later slices
            // keep their positions.
            if (sweep < 0.001) { startAngle += sweep; continue; }

            // Half the gap is taken from each side of the slice, so the drawn arc starts half a
            // gap after startAngle.
            double arcStart   = startAngle + gapRad / 2.0;
            double arcSweep   = sweep - gapRad;
            // A slice narrower than the gap would get a negative sweep, so it is skipped here in
            // the same way.
            if (arcSweep < 0.001) { startAngle += sweep; continue; }

            // Explode offset
            double exOff = 0, eyOff = 0;
            // A selected segment is shifted by ExplodeDistance along its bisector, moving the
            // whole wedge and its label outward from the centre.
            if (seg.IsSelected)
            {
                double eAngle = arcStart + arcSweep / 2.0;
                exOff = System.Math.Cos(eAngle) * cfg.ExplodeDistance;
                eyOff = System.Math.Sin(eAngle) * cfg.ExplodeDistance;
            }

            double oR = rOuter;
            // The hovered wedge is drawn 4% larger, and HitTest's 1.05 tolerance covers this
            // enlarged radius.
            if (i == cfg.HoveredIndex) oR = rOuter * 1.04;

            // Build wedge polygon (outer arc + inner arc)
            int  arcPts = ArcPointsPerSegment;
            int  totalPts = arcPts * 2;
            var  pts = new Vec2[totalPts];
            for (int j = 0; j < arcPts; j++)
            {
                // t runs from 0 to 1 inclusive because the divisor is arcPts - 1, so the first and
                // last samples lie exactly on the arc ends.
                double t  = (double)j / (arcPts - 1);
                double a  = arcStart + t * arcSweep;
                pts[j]    = new Vec2(cx + exOff + System.Math.Cos(a) * oR, cy + eyOff + System.Math.Sin(a) * oR);
            }
            for (int j = 0; j < arcPts; j++)
            {
                // The inner arc is sampled in reverse, so the points run out along the outer arc
                // and back along the inner one, forming one closed ring-segment outline.
                double t  = (double)(arcPts - 1 - j) / (arcPts - 1);
                double a  = arcStart + t * arcSweep;
                pts[arcPts + j] = new Vec2(cx + exOff + System.Math.Cos(a) * rInner, cy + eyOff + System.Math.Sin(a) * rInner);
            }

            var fillColor = seg.Fill;
            if (i == cfg.HoveredIndex || seg.IsSelected)
                fillColor = seg.HighlightFill;

            commands.Add(new RenderCommand
            {
                Type         = RenderCommandType.FillPolygon,
                Points       = pts,
                PointCount   = totalPts,
                FillColor    = fillColor,
                StrokeColor  = cfg.StrokeColor,
                StrokeThickness = cfg.StrokeThickness,
                SeriesIndex  = 0,
                DataPointIndex = i,
            });

            // ── Label / callout line ──────────────────────────────────────
            double labelAngle  = arcStart + arcSweep / 2.0;
            // Text size is estimated rather than measured: each character counts as 0.55 ×
            // FontSize wide, and each line as 1.25 × FontSize tall.
            double labelCharW  = cfg.FontSize * 0.55;   // estimated char width
            double labelH      = cfg.FontSize * 1.25;
            // For example, Value 1 out of a total of 3 formats as "33.3%". When percentages are
            // off, pctStr stays null and only the label line is drawn.
            string pctStr      = cfg.ShowPercentage ? $"{seg.Value / total * 100:F1}%" : null!;
            string labelStr    = seg.Label;
            string[] lines     = pctStr != null ? [labelStr, pctStr] : [labelStr];
            // The block width comes from the longer of the two lines, e.g. "Sales" and "33.3%" are
            // both 5 characters, giving 5 × 0.55 × FontSize.
            double labelW      = System.Math.Max(labelStr.Length, pctStr?.Length ?? 0) * labelCharW;
            double labelBlockH = pctStr != null ? labelH * 2 : labelH;

            if (cfg.LabelPlacement == (int)DonutLabelPlacement.Inside)
            {
                double rLabel = (rInner + oR) / 2.0;
                double lx     = cx + exOff + System.Math.Cos(labelAngle) * rLabel;
                double ly     = cy + eyOff + System.Math.Sin(labelAngle) * rLabel;
                double arcLen = arcSweep * (rInner + oR) / 2.0;
                // An inside label is placed at the mid-radius and drawn only when the arc length
                // there exceeds 60% of the estimated label width. Otherwise the segment has no
                // label at all.
                if (arcLen > labelW * 0.6)
                {
                    // One DrawText per line, each line one labelH below the one before.
                    for (int k = 0; k < lines.Length; k++)
                    commands.Add(new RenderCommand
                    {
                        Type        = RenderCommandType.DrawText,
                        P1          = new Vec2(lx - labelW / 2, ly - labelBlockH / 2 + k * labelH),
                        Text        = lines[k],
                        FontSize    = cfg.FontSize,
                        StrokeColor = cfg.LabelColor,
                        SeriesIndex = 0,
                        DataPointIndex = i,
                    });
                }
            }
            else  // Outside callout
            {
                // The callout leader starts 8 px outside the wedge and reaches its elbow 28 px
                // out; both distances follow the hover-enlarged radius.
                double rLine   = oR + 8;
                double rLabel  = oR + 28;
                double elbW    = 6;       // elbow leg length

                double keyX    = cx + exOff + System.Math.Cos(labelAngle) * rLine;
                double keyY    = cy + eyOff + System.Math.Sin(labelAngle) * rLine;

                double elbX    = cx + exOff + System.Math.Cos(labelAngle) * rLabel;
                double elbY    = cy + eyOff + System.Math.Sin(labelAngle) * rLabel;

                // Labels on the right half of the ring extend rightward from the elbow, and labels
                // on the left extend leftward; an angle of exactly ±π/2 counts as right.
                bool   isRight = System.Math.Cos(labelAngle) >= 0;
                double endX    = elbX + (isRight ?  1 : -1) * (labelW + elbW);

                // Leader line key → elbow
                commands.Add(new RenderCommand
                {
                    Type        = RenderCommandType.DrawLine,
                    P1          = new Vec2(keyX, keyY),
                    P2          = new Vec2(elbX, elbY),
                    StrokeColor = ChartColor.FromArgb(140, seg.Fill.R, seg.Fill.G, seg.Fill.B),
                    StrokeThickness = 1.0,
                });
                // Horizontal elbow → text end
                commands.Add(new RenderCommand
                {
                    Type        = RenderCommandType.DrawLine,
                    P1          = new Vec2(elbX, elbY),
                    P2          = new Vec2(endX, elbY),
                    StrokeColor = ChartColor.FromArgb(140, seg.Fill.R, seg.Fill.G, seg.Fill.B),
                    StrokeThickness = 1.0,
                });
                // Key colour dot at the key start
                commands.Add(new RenderCommand
                {
                    Type      = RenderCommandType.FillEllipse,
                    Bounds    = new Rect(keyX - 2, keyY - 2, 4, 4),
                    FillColor = seg.Fill,
                });

                // The text sits one elbow leg beyond the elbow, on whichever side the horizontal
                // leg runs, and is vertically centred on the elbow.
                double textX = isRight ? elbX + elbW : elbX - elbW - labelW;
                double textY = elbY - labelBlockH / 2;
                for (int k = 0; k < lines.Length; k++)
                commands.Add(new RenderCommand
                {
                    Type        = RenderCommandType.DrawText,
                    P1          = new Vec2(textX, textY + k * labelH),
                    Text        = lines[k],
                    FontSize    = cfg.FontSize,
                    StrokeColor = cfg.LabelColor,
                    SeriesIndex = 0,
                    DataPointIndex = i,
                });
            }

            // The full sweep, gap included, is added to startAngle, so the gaps never accumulate
            // drift across segments.
            startAngle += sweep;
        }
    }

    /// <inheritdoc/>
    public int HitTest(double px, double py,
                       double chartWidth, double chartHeight,
                       double areaX, double areaY)
    {
        var cfg  = Config;
        var segs = cfg.Segments;
        // The same empty and non-positive-total guards as OnDraw apply here, returning -1.
        if (segs.Length == 0) return -1;

        double total = 0;
        foreach (var s in segs) total += s.Value;
        if (total <= 0) return -1;

        // The centre and radii are computed from the passed area rather than from a series rect,
        // so callers must pass the same rectangle that OnDraw received.
        double cx    = areaX + chartWidth  / 2;
        double cy    = areaY + chartHeight / 2;
        double rOut  = System.Math.Min(chartWidth, chartHeight) / 2 * cfg.OuterRadiusFraction;
        double rIn   = rOut * cfg.InnerRadiusFraction;

        double dist  = System.Math.Sqrt((px - cx) * (px - cx) + (py - cy) * (py - cy));
        // A point inside the hole, or beyond 1.05 × the outer radius, matches nothing.
        if (dist < rIn || dist > rOut * 1.05) return -1;

        // Atan2 returns an angle in (-π, π]. Shifting angles below -π/2 by 2π puts them on the
        // same continuous range that starts at the top, as the segment layout does.
        double angle     = System.Math.Atan2(py - cy, px - cx);
        // Normalise to [-π/2, 3π/2]
        if (angle < -System.Math.PI / 2) angle += 2 * System.Math.PI;

        double start = -System.Math.PI / 2;
        for (int i = 0; i < segs.Length; i++)
        {
            double sweep = (segs[i].Value / total) * 2.0 * System.Math.PI;
            double end   = start + sweep;
            // Each segment claims its whole slice, including gaps and any explode offset, e.g.
            // values 1, 1, 2 give ranges [-π/2, 0), [0, π/2) and [π/2, 3π/2).
            if (angle >= start && angle < end) return i;
            start = end;
        }
        // Reached only if rounding leaves the angle just past the final accumulated end.
        return -1;
    }
}
