/*
 * Turns a list of render commands into compact JSON that a browser can draw. Each export maps
 * every command through ToDto into a flat CommandDto and serializes the list with one shared
 * options instance. Because null properties are left out, each JSON object carries only the fields
 * its command type filled in. ExportSanitized also passes each DTO through SanitizeDto, which may
 * drop it or clamp its coordinates in place before serialization.
 */
using System.Text.Json;
using Ixsarel.Core.Commands;

namespace Ixsarel.Rendering.Web;

/// <summary>
/// Exports a RenderCommandList to JSON for browser interpretation.
/// </summary>
public static class JsonCommandExporter
{
    /// <summary>
    /// Property names become camelCase, so Cx is written as "cx". Null properties are skipped,
    /// which keeps fields unused by a command type out of the output.
    /// </summary>
    private static readonly JsonSerializerOptions s_options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
        WriteIndented = false,
    };

    /// <summary>
    /// Exports commands as a JSON array string.
    /// </summary>
    public static string Export(RenderCommandList commands)
    {
        var dtos = new List<CommandDto>();
        foreach (var cmd in commands.Commands)
            dtos.Add(ToDto(cmd));
        // An empty command list serializes to "[]".
        return JsonSerializer.Serialize(dtos, s_options);
    }

    /// <summary>
    /// Exports commands as UTF-8 JSON bytes.
    /// </summary>
    public static byte[] ExportUtf8(RenderCommandList commands)
    {
        var dtos = new List<CommandDto>();
        foreach (var cmd in commands.Commands)
            dtos.Add(ToDto(cmd));
        // Uses the same mapping and options as Export but writes UTF-8 bytes directly, with no
        // intermediate string.
        return JsonSerializer.SerializeToUtf8Bytes(dtos, s_options);
    }

    /// <summary>
    /// Exports with coordinate sanitization — clamps values to the chart bounds,
    /// culls far off-screen lines and text, handles NaN/Infinity.
    /// </summary>
    public static string ExportSanitized(
        RenderCommandList commands,
        int chartW,
        int chartH,
        Core.Primitives.Rect seriesRect)
    {
        var dtos = new List<CommandDto>();
        foreach (var cmd in commands.Commands)
        {
            // Sanitizing edits this new DTO, not the source command.
            var dto = ToDto(cmd);

            // A false result culls the command; a true result keeps the DTO with any clamping
            // already applied.
            if (SanitizeDto(dto, chartW, chartH, seriesRect))
                dtos.Add(dto);
        }
        return JsonSerializer.Serialize(dtos, s_options);
    }

    // ── Serialization ─────────────────────────────────────────────

    private static CommandDto ToDto(RenderCommand cmd)
    {
        // The enum name is the JSON "type" value and also the key that SanitizeDto matches by
        // string literal, so the two must agree for sanitizing to apply. Command types without a
        // case here produce an object holding only the type.
        var dto = new CommandDto { Type = cmd.Type.ToString() };

        switch (cmd.Type)
        {
            case RenderCommandType.DrawLine:
                dto.X1 = cmd.P1.X;
                dto.Y1 = cmd.P1.Y;
                dto.X2 = cmd.P2.X;
                dto.Y2 = cmd.P2.Y;
                dto.Stroke = FormatColor(cmd.StrokeColor);
                dto.StrokeWidth = cmd.StrokeThickness;
                // Solid leaves Dash null so it is omitted; any other style is written by its enum
                // name.
                dto.Dash = cmd.DashStyle != DashStyle.Solid ? cmd.DashStyle.ToString() : null;
                break;

            case RenderCommandType.DrawPolyline:
            case RenderCommandType.DrawPolygon:
            case RenderCommandType.FillPolygon:
                if (cmd.Points != null)
                {
                    // A positive PointCount uses only a prefix of the array, and 0 or less uses
                    // the whole array. For example, 10 points with PointCount 4 give 8 doubles. If
                    // Points is null, the points field is omitted.
                    int count = cmd.PointCount > 0 ? cmd.PointCount : cmd.Points.Length;
                    // Coordinates are flattened in the order x0, y0, x1, y1, and so on.
                    dto.Points = new double[count * 2];
                    for (int i = 0; i < count; i++)
                    {
                        dto.Points[i * 2] = cmd.Points[i].X;
                        dto.Points[i * 2 + 1] = cmd.Points[i].Y;
                    }
                }
                dto.Stroke = FormatColor(cmd.StrokeColor);
                dto.StrokeWidth = cmd.StrokeThickness;
                // Polylines and outlined polygons get only a stroke; only FillPolygon also gets a
                // fill.
                if (cmd.Type == RenderCommandType.FillPolygon)
                    dto.Fill = FormatColor(cmd.FillColor);
                break;

            case RenderCommandType.DrawRect:
            case RenderCommandType.FillRect:
                dto.X = cmd.Bounds.X;
                dto.Y = cmd.Bounds.Y;
                dto.Width = cmd.Bounds.Width;
                dto.Height = cmd.Bounds.Height;
                if (cmd.Type == RenderCommandType.FillRect)
                    dto.Fill = FormatColor(cmd.FillColor);
                else
                {
                    dto.Stroke = FormatColor(cmd.StrokeColor);
                    dto.StrokeWidth = cmd.StrokeThickness;
                }
                break;

            case RenderCommandType.DrawEllipse:
            case RenderCommandType.FillEllipse:
                // The bounding rectangle becomes a center and radii. A 40×30 bounds gives rx 20
                // and ry 15.
                dto.Cx = cmd.Bounds.Center.X;
                dto.Cy = cmd.Bounds.Center.Y;
                dto.Rx = cmd.Bounds.Width / 2;
                dto.Ry = cmd.Bounds.Height / 2;
                if (cmd.Type == RenderCommandType.FillEllipse)
                    dto.Fill = FormatColor(cmd.FillColor);
                else
                {
                    dto.Stroke = FormatColor(cmd.StrokeColor);
                    dto.StrokeWidth = cmd.StrokeThickness;
                }
                break;

            case RenderCommandType.DrawText:
                // The text anchor reuses X1/Y1, and Stroke carries the text color.
                dto.X1 = cmd.P1.X;
                dto.Y1 = cmd.P1.Y;
                dto.Text = cmd.Text;
                dto.FontSize = cmd.FontSize;
                dto.FontFamily = cmd.FontFamily;
                dto.Stroke = FormatColor(cmd.StrokeColor);
                // Left is left out. Right becomes "right", and every other alignment becomes
                // "center".
                if (cmd.TextAlignment != TextAlignment.Left)
                    dto.TextAlign = cmd.TextAlignment == TextAlignment.Right ? "right" : "center";
                break;

            case RenderCommandType.PushClip:
                dto.X = cmd.Bounds.X;
                dto.Y = cmd.Bounds.Y;
                dto.Width = cmd.Bounds.Width;
                dto.Height = cmd.Bounds.Height;
                break;
        }

        return dto;
    }

    /// <summary>
    /// Opaque colors become "#RRGGBB" in uppercase hex. Any other alpha becomes rgba with alpha
    /// scaled to 0–1 at two decimals, formatted invariantly so the decimal point is always '.'. For
    /// example, A=128 gives 0.50. Every path returns a string.
    /// </summary>
    private static string? FormatColor(Core.Primitives.ChartColor c)
    {
        if (c.A == 255)
            return $"#{c.R:X2}{c.G:X2}{c.B:X2}";
        return FormattableString.Invariant($"rgba({c.R},{c.G},{c.B},{c.A / 255.0:F2})");
    }

    // ── Coordinate sanitization ───────────────────────────────────

    private static bool SanitizeDto(CommandDto dto, int chartW, int chartH, Core.Primitives.Rect seriesRect)
    {
        // Type-specific culling and clamping
        switch (dto.Type)
        {
            // The 50-pixel margin culls a line only when both endpoints are past the same edge.
            // Y1=-60 with Y2=-80 is dropped. Y1=-60 with Y2=100 is kept, and Y1 is then clamped to
            // 0. NaN fails every comparison, so it is never culled here, and Clamp turns it into
            // 0.
            case "DrawLine":
                // Cull if both endpoints are far off-screen
                if ((dto.Y1 < -50 && dto.Y2 < -50) ||
                    (dto.Y1 > chartH + 50 && dto.Y2 > chartH + 50) ||
                    (dto.X1 < -50 && dto.X2 < -50) ||
                    (dto.X1 > chartW + 50 && dto.X2 > chartW + 50))
                    return false;
                // Clamp endpoints
                dto.X1 = Clamp(dto.X1, 0, chartW);
                dto.Y1 = Clamp(dto.Y1, 0, chartH);
                dto.X2 = Clamp(dto.X2, 0, chartW);
                dto.Y2 = Clamp(dto.Y2, 0, chartH);
                break;

            case "DrawText":
                // Cull if far off-screen
                if (dto.Y1 < -50 || dto.Y1 > chartH + 50 || dto.X1 < -50 || dto.X1 > chartW + 50)
                    return false;
                // The anchor is culled when more than 50 pixels past any edge; otherwise it is
                // pulled onto the canvas.
                dto.X1 = Clamp(dto.X1, 0, chartW);
                dto.Y1 = Clamp(dto.Y1, 0, chartH);
                break;

            case "FillPolygon" or "DrawPolygon" or "DrawPolyline":
                if (dto.Points != null)
                {
                    // Replace non-finite coordinates
                    for (int i = 0; i < dto.Points.Length - 1; i += 2)
                    {
                        // Coordinates are read in pairs, so a trailing unpaired value is not
                        // touched. Non-finite values become 0.
                        dto.Points[i] = SanitizeFinite(dto.Points[i], 0);
                        dto.Points[i + 1] = SanitizeFinite(dto.Points[i + 1], 0);
                    }
                    // Clamp larger shapes (more than 8 points) to the series area
                    if (dto.Points.Length > 16)
                    {
                        for (int i = 0; i < dto.Points.Length - 1; i += 2)
                        {
                            dto.Points[i] = Math.Max(seriesRect.X, Math.Min(seriesRect.Right, dto.Points[i]));
                            dto.Points[i + 1] = Math.Max(seriesRect.Y, Math.Min(seriesRect.Bottom, dto.Points[i + 1]));
                        }
                    }
                }
                break;

            case "FillRect" or "DrawRect":
                // Missing values count as 0, and NaN or infinity becomes 0.
                dto.X = SanitizeFinite(dto.X ?? 0, 0);
                dto.Y = SanitizeFinite(dto.Y ?? 0, 0);
                dto.Width = SanitizeFinite(dto.Width ?? 0, 0);
                dto.Height = SanitizeFinite(dto.Height ?? 0, 0);
                
                // Clamp / shift bounds to stay entirely within canvas limits.
                if (dto.X is < 0) 
                { 
                    // Moves the left edge to 0 and shrinks the width by the overhang. X=-10 with
                    // W=30 gives X=0 and W=20; W=5 would give 0.
                    dto.Width = Math.Max(0, (dto.Width ?? 0) + dto.X.Value); 
                    dto.X = 0; 
                }
                if (dto.Y is < 0) 
                { 
                    dto.Height = Math.Max(0, (dto.Height ?? 0) + dto.Y.Value); 
                    dto.Y = 0; 
                }
                // Trims the right overhang. X=90, W=30 and chartW=100 give W=10, and an X beyond
                // chartW gives width 0.
                if (dto.X is { } xValue && dto.Width is { } widthValue && xValue + widthValue > chartW) 
                    dto.Width = Math.Max(0, chartW - dto.X.Value);
                if (dto.Y is { } yValue && dto.Height is { } heightValue && yValue + heightValue > chartH) 
                    dto.Height = Math.Max(0, chartH - dto.Y.Value);
                break;

            case "FillEllipse" or "DrawEllipse":
                // Only the center is clamped to the canvas. The radii are just made finite, so an
                // ellipse can still extend past the edges, and ellipses are never culled.
                dto.Cx = Clamp(dto.Cx, 0, chartW);
                dto.Cy = Clamp(dto.Cy, 0, chartH);
                dto.Rx = SanitizeFinite(dto.Rx ?? 0, 0);
                dto.Ry = SanitizeFinite(dto.Ry ?? 0, 0);
                break;
        }

        return true;
    }

    /// <summary>
    /// Null and NaN map to 0, +∞ maps to max, and −∞ maps to min. Finite values are bounded to
    /// [min, max].
    /// </summary>
    private static double Clamp(double? val, double min, double max)
    {
        if (val == null) return 0;
        double v = val.Value;
        if (double.IsNaN(v)) return 0;
        if (double.IsPositiveInfinity(v)) return max;
        if (double.IsNegativeInfinity(v)) return min;
        return Math.Max(min, Math.Min(max, v));
    }

    /// <summary>
    /// Finite values pass through unchanged.
    /// </summary>
    private static double SanitizeFinite(double v, double fallback)
    {
        if (double.IsNaN(v) || double.IsInfinity(v)) return fallback;
        return v;
    }
}

/// <summary>
/// Flat DTO for JSON serialization of a render command.
/// Only relevant fields are populated per Type.
/// </summary>
internal sealed class CommandDto
{
    /// <summary>
    /// Holds the RenderCommandType name. Every other property is nullable so that fields left unset
    /// for a type are dropped by the null-ignore setting.
    /// </summary>
    public string? Type { get; set; }
    public double? X { get; set; }
    public double? Y { get; set; }
    public double? X1 { get; set; }
    public double? Y1 { get; set; }
    public double? X2 { get; set; }
    public double? Y2 { get; set; }
    public double? Width { get; set; }
    public double? Height { get; set; }
    public double? Cx { get; set; }
    public double? Cy { get; set; }
    public double? Rx { get; set; }
    public double? Ry { get; set; }
    public double[]? Points { get; set; }
    public string? Stroke { get; set; }
    public string? Fill { get; set; }
    public double? StrokeWidth { get; set; }
    public string? Dash { get; set; }
    public string? Text { get; set; }
    public double? FontSize { get; set; }
    public string? FontFamily { get; set; }
    public string? TextAlign { get; set; }
}
