/*
 * Turns the series, axes, annotations, legend and title text held on one surface object into a
 * flat list of render commands. That list is then either drawn with SkiaSharp and encoded as PNG
 * or JPEG bytes or files, or serialized to JSON for a web renderer. BuildCommandsWithAxes does the
 * core work: it merges data ranges per axis id, picks or creates the axes, sizes margins from
 * title and tick text, builds one coordinate calculator per axis id and runs the render pipeline.
 * Each render entry point then appends annotation, legend and text commands, in that order. A
 * separate tooltip export writes raw point values and axis ranges as JSON, and every render writes
 * ViewportSize, and sometimes VisibleRange, back onto the registered axis objects.
 */
using System.Text;
using System.Text.Json;
using Ixsarel.Core;
using Ixsarel.Core.Axes;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Core.Rendering.Pass;
using Ixsarel.Core.Series;
using Ixsarel.Data.Series;
using Ixsarel.Theming;
using Ixsarel.Rendering.Skia;
using Ixsarel.Rendering.Web;
using SkiaSharp;

namespace Ixsarel.Python;

/// <summary>
/// High-level chart builder for Python. Exposes the Ixsarel engine through a simple
/// API that can be called from Python via pythonnet.
///
/// <example>
/// In Python:
/// <code>
/// import clr
/// clr.AddReference("Ixsarel.Python")
/// clr.AddReference("Ixsarel.Core")
/// clr.AddReference("Ixsarel.Data")
/// clr.AddReference("Ixsarel.Rendering.Skia")
///
/// from Ixsarel.Python import ChartSurface, DataSeriesFactory
/// from Ixsarel.Core.Series import FastLineRenderableSeries
/// from Ixsarel.Core.Axes import NumericAxis, AxisAlignment
/// from Ixsarel.Core.Primitives import ChartColor
///
/// surface = ChartSurface(width=800, height=600)
/// surface.BackgroundColor = ChartColor.FromRgb(30, 30, 30)
///
/// x_axis = NumericAxis()
/// x_axis.Id = "x"
/// x_axis.Alignment = AxisAlignment.Bottom
/// surface.AddAxis(x_axis)
///
/// y_axis = NumericAxis()
/// y_axis.Id = "y"
/// y_axis.Alignment = AxisAlignment.Left
/// surface.AddAxis(y_axis)
///
/// data = DataSeriesFactory.CreateXySeries(xs, ys)
/// series_item = FastLineRenderableSeries()
/// series_item.DataSeries = data
/// series_item.XAxisId = "x"
/// series_item.YAxisId = "y"
/// surface.AddSeries(series_item)
///
/// surface.RenderToFile("output.png")
/// </code>
/// </example>
/// </summary>
public sealed class ChartSurface : IDisposable
{
    /// <summary>
    /// Series in insertion order; the position in this list is also the index used to pick a name
    /// from SeriesLabels in the tooltip export, and List.Add accepts the same instance twice,
    /// listing it twice.
    /// </summary>
    private readonly List<IRenderableSeries> _series = new();
    /// <summary>
    /// Axes registered by the caller. Rendering keeps these same objects and overwrites their
    /// ViewportSize on each call, so their state after a render reflects the last render size.
    /// </summary>
    private readonly List<AxisCore> _axes = new();
    /// <summary>
    /// Annotations are turned into commands in list order each time a render or JSON export runs;
    /// they are never removed by rendering.
    /// </summary>
    private readonly List<AnnotationConfig> _annotations = new();
    /// <summary>
    /// One pipeline instance is reused for every render and JSON export of this surface.
    /// </summary>
    private readonly RenderPipeline _pipeline = new();
    /// <summary>
    /// Owned by the surface and released only in Dispose; EncodeImage uses it to replay the command
    /// list onto a Skia canvas.
    /// </summary>
    private readonly SkiaRenderContext _renderer = new();
    /// <summary>
    /// Null means no legend is drawn; SetLegend replaces it and nothing clears it.
    /// </summary>
    private LegendConfig? _legendConfig;
    /// <summary>
    /// Guards Dispose so a second call does not dispose the renderer again.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// Created lazily by the first ApplyTheme call; while null, BuildCommandsWithAxes uses fixed
    /// fallback colors for the plot background, gridlines and axis text.
    /// </summary>
    private ThemeEngine? _themeEngine;

    /// <summary>Gets or sets the surface title displayed at the top of the chart.</summary>
    public string? Title { get; set; }

    /// <summary>Gets or sets the surface subtitle displayed below the title.</summary>
    public string? Subtitle { get; set; }

    /// <summary>Gets or sets the watermark text displayed over the chart.</summary>
    public string? Watermark { get; set; }

    /// <summary>Width of the chart surface in pixels. Default is 800.</summary>
    public int Width { get; set; } = 800;

    /// <summary>Height of the chart surface in pixels. Default is 600.</summary>
    public int Height { get; set; } = 600;

    /// <summary>Background color of the chart surface.</summary>
    public ChartColor BackgroundColor { get; set; } = ChartColor.White;

    /// <summary>Title font size.</summary>
    public double TitleFontSize { get; set; } = 18;

    /// <summary>Title font family.</summary>
    public string TitleFontFamily { get; set; } = "Segoe UI";

    /// <summary>Title color.</summary>
    public ChartColor TitleColor { get; set; } = ChartColor.FromRgb(230, 230, 230);

    /// <summary>Subtitle font size.</summary>
    public double SubtitleFontSize { get; set; } = 13;

    /// <summary>Subtitle font family.</summary>
    public string SubtitleFontFamily { get; set; } = "Segoe UI";

    /// <summary>Subtitle color.</summary>
    public ChartColor SubtitleColor { get; set; } = ChartColor.FromRgb(180, 180, 180);

    /// <summary>Watermark font size.</summary>
    public double WatermarkFontSize { get; set; } = 48;

    /// <summary>Watermark opacity.</summary>
    public double WatermarkOpacity { get; set; } = 0.1;

    /// <summary>Watermark rotation in degrees.</summary>
    public double WatermarkRotation { get; set; } = -30;

    /// <summary>List of series names for tooltip display.</summary>
    public List<string> SeriesLabels { get; } = new();

    /// <summary>
    /// Applies a named theme to this chart surface.
    /// This sets the background color, the title and subtitle colors, and the plot's background,
    /// gridline and axis text colors.
    /// </summary>
    public void ApplyTheme(ChartTheme theme)
    {
        // The engine is kept and reused, so later themes are applied to the same instance that
        // BuildCommandsWithAxes later queries for pipeline colors.
        _themeEngine ??= new ThemeEngine();
        _themeEngine.ApplyTheme(theme);

        // The theme's hex strings also overwrite the surface-level colors, so a BackgroundColor or
        // TitleColor set before this call is lost, while one set afterwards wins.
        BackgroundColor = ChartColor.FromHex(theme.Colors.Background);
        // Title and subtitle both take the theme foreground, so after a theme they share one color
        // until changed by hand.
        TitleColor = ChartColor.FromHex(theme.Colors.Foreground);
        SubtitleColor = ChartColor.FromHex(theme.Colors.Foreground);
    }

    /// <summary>
    /// Adds a renderable series to the chart.
    /// </summary>
    public void AddSeries(IRenderableSeries series) => _series.Add(series);

    /// <summary>
    /// Adds an axis to the chart.
    /// </summary>
    public void AddAxis(AxisCore axis) => _axes.Add(axis);

    /// <summary>
    /// Sets the background color using RGB values.
    /// </summary>
    public void SetBackground(byte r, byte g, byte b)
        => BackgroundColor = ChartColor.FromRgb(r, g, b);

    /// <summary>
    /// Sets the background color using ARGB values.
    /// </summary>
    public void SetBackgroundArgb(byte a, byte r, byte g, byte b)
        => BackgroundColor = ChartColor.FromArgb(a, r, g, b);

    /// <summary>
    /// Adds an annotation to the chart (line, box, text, circle).
    /// </summary>
    public void AddAnnotation(AnnotationConfig annotation) => _annotations.Add(annotation);

    /// <summary>
    /// Sets the legend configuration for the chart.
    /// </summary>
    public void SetLegend(LegendConfig config) => _legendConfig = config;

    /// <summary>
    /// Renders the chart to a PNG file.
    /// </summary>
    /// <param name="filePath">Output file path (e.g., <c>chart.png</c>).</param>
    /// <param name="width">Override width (0 = use Width).</param>
    /// <param name="height">Override height (0 = use Height).</param>
    public void RenderToFile(string filePath, int width = 0, int height = 0)
    {
        // Quality 100 is passed for PNG so the call matches the JPEG path; the format, not this
        // value, decides compression.
        // Disposed on every path, including when File.Create or SaveTo throws.
        using var data = EncodeImage(width, height, SKEncodedImageFormat.Png, 100);
        // The encoded data is produced before the file is created, so a failed render leaves no
        // new file behind; File.Create truncates any existing file at this path.
        using var stream = File.Create(filePath);
        // SaveTo copies the encoded bytes into the file stream; both the stream and the SKData are
        // disposed on leaving the method.
        data.SaveTo(stream);
    }

    /// <summary>
    /// Renders the chart to a byte array (PNG format).
    /// </summary>
    public byte[] RenderToBytes(int width = 0, int height = 0)
    {
        // Same render path as RenderToFile; 0 for width or height falls back to the Width and
        // Height properties inside EncodeImage.
        using var data = EncodeImage(width, height, SKEncodedImageFormat.Png, 100);
        // ToArray copies the native encoded buffer into a managed array, so the result remains
        // valid after the SKData is disposed.
        return data.ToArray();
    }

    /// <summary>
    /// Renders the chart to a JPEG file.
    /// </summary>
    public void RenderToJpeg(string filePath, int quality = 90, int width = 0, int height = 0)
    {
        // The quality value is handed straight to Skia's JPEG encoder, which works on a 0 to 100
        // scale; nothing here checks or clamps it.
        using var data = EncodeImage(width, height, SKEncodedImageFormat.Jpeg, quality);
        using var stream = File.Create(filePath);
        data.SaveTo(stream);
    }

    /// <summary>
    /// Renders the chart to a JPEG byte array.
    /// </summary>
    public byte[] RenderToJpegBytes(int quality = 90, int width = 0, int height = 0)
    {
        // Returns the JPEG encoding as a managed copy, just as RenderToBytes does for PNG.
        using var data = EncodeImage(width, height, SKEncodedImageFormat.Jpeg, quality);
        return data.ToArray();
    }

    /// <summary>
    /// Exports the render commands as JSON string for web rendering.
    /// </summary>
    public string ExportToJson(int width = 0, int height = 0)
    {
        // A zero or negative override falls back to the surface size, e.g. ExportToJson(0, 400)
        // with Width 800 uses 800×400.
        int w = width > 0 ? width : Width;
        int h = height > 0 ? height : Height;
        // The tuple carries the pipeline's commands, the axes actually used (including any
        // defaults created during this call) and the plot rectangle the annotations need for
        // data-to-pixel mapping.
        var (commands, axes, seriesRect) = BuildCommandsWithAxes(w, h);

        // Add annotation commands
        AppendAnnotationCommands(commands, w, h, axes, seriesRect);

        // Add legend commands
        AppendLegendCommands(commands, w, h);

        // Add text commands
        AppendTextCommands(commands, w, h);

        // Everything is appended in the same order as EncodeImage, so the web renderer receives
        // the same command sequence as the raster path, along with the size and plot rectangle.
        return JsonCommandExporter.ExportSanitized(commands, w, h, seriesRect);
    }

    /// <summary>
    /// Gets the background color as a CSS color string.
    /// </summary>
    public string BackgroundCss =>
        $"#{BackgroundColor.R:X2}{BackgroundColor.G:X2}{BackgroundColor.B:X2}";

    /// <summary>
    /// Exports tooltip data for interactive web rendering.
    /// </summary>
    public string ExportTooltipDataJson(int width = 0, int height = 0)
    {
        // The same size fallback as the render methods applies, but the axes here are sized to the
        // full chart, not to the margin-reduced plot rectangle.
        int w = width > 0 ? width : Width;
        int h = height > 0 ? height : Height;

        // The Empty range is not valid, so the first valid series range replaces it instead of
        // being merged with it.
        DoubleRange globalXRange = DoubleRange.Empty;
        DoubleRange globalYRange = DoubleRange.Empty;
        // Unlike BuildCommandsWithAxes, this union ignores axis ids and series kinds: every series
        // with a DataSeries adds its plain X and Y ranges to one global pair.
        foreach (var rs in _series)
        {
            // Series without a DataSeries (for example ones that carry their own arrays) add
            // nothing to the ranges and are skipped again when points are written.
            if (rs.DataSeries is not {} ds) continue;
            {
                var xr = ds.XRange;
                // While the global range is still invalid, the MaxValue and MinValue seeds make
                // Min and Max take the series values alone; e.g. the first range 2..5 becomes
                // 2..5, then 0..3 widens it to 0..5.
                if (xr.IsValid)
                    globalXRange = new DoubleRange(Math.Min(globalXRange.IsValid ? globalXRange.Min : double.MaxValue, xr.Min),
                                                     Math.Max(globalXRange.IsValid ? globalXRange.Max : double.MinValue, xr.Max));
                var yr = ds.YRange;
                if (yr.IsValid)
                    globalYRange = new DoubleRange(Math.Min(globalYRange.IsValid ? globalYRange.Min : double.MaxValue, yr.Min),
                                                     Math.Max(globalYRange.IsValid ? globalYRange.Max : double.MinValue, yr.Max));
            }
        }
        // With no usable data the axes fall back to 0..1, so the JSON always has finite limits for
        // the default axes.
        if (!globalXRange.IsValid) globalXRange = new DoubleRange(0, 1);
        if (!globalYRange.IsValid) globalYRange = new DoubleRange(0, 1);

        List<AxisCore> effectiveAxes;
        // With registered axes, the two default ids are always added when missing here, whether or
        // not any series refers to them; BuildCommandsWithAxes adds them only under narrower
        // conditions.
        if (_axes.Count > 0)
        {
            // A new list is used so the added defaults do not join _axes, though the registered
            // axis objects themselves are still modified below.
            effectiveAxes = new List<AxisCore>(_axes);
            bool hasDefaultX = false, hasDefaultY = false;
            foreach (var ax in effectiveAxes)
            {
                if (ax.Id == "DefaultXAxis") hasDefaultX = true;
                if (ax.Id == "DefaultYAxis") hasDefaultY = true;
            }
            // The default axes are appended after the registered ones, so they come last in the
            // JSON "axes" object.
            if (!hasDefaultX) effectiveAxes.Add(new Ixsarel.Core.Axes.NumericAxis { Id = "DefaultXAxis", Alignment = AxisAlignment.Bottom });
            if (!hasDefaultY) effectiveAxes.Add(new Ixsarel.Core.Axes.NumericAxis { Id = "DefaultYAxis", Alignment = AxisAlignment.Left });

            foreach (var ax in effectiveAxes)
            {
                // Top and bottom axes measure the chart width; every other alignment is treated as
                // vertical and measures the height.
                if (ax.Alignment == AxisAlignment.Bottom || ax.Alignment == AxisAlignment.Top)
                {
                    // This overwrites the registered axis's ViewportSize with the full chart
                    // width, a value a later raster render replaces with the plot width.
                    ax.ViewportSize = w;
                    // Only an axis without a valid range gets one, and it then keeps that range on
                    // later calls, because it is now valid.
                    if (!ax.VisibleRange.IsValid)
                        ax.VisibleRange = globalXRange.GrowBy(ax.GrowByFraction > 0 ? ax.GrowByFraction : 0.05);
                }
                else
                {
                    ax.ViewportSize = h;
                    if (!ax.VisibleRange.IsValid)
                        ax.VisibleRange = globalYRange.GrowBy(ax.GrowByFraction > 0 ? ax.GrowByFraction : 0.05);
                }
            }
        }
        else
        {
            // With no registered axes, the two defaults get the global ranges padded by 5% and are
            // discarded after this call.
            var xAxis = new NumericAxis { Id = "DefaultXAxis", Alignment = AxisAlignment.Bottom };
            xAxis.VisibleRange = globalXRange.GrowBy(0.05);
            xAxis.ViewportSize = w;
            var yAxis = new NumericAxis { Id = "DefaultYAxis", Alignment = AxisAlignment.Left };
            yAxis.VisibleRange = globalYRange.GrowBy(0.05);
            yAxis.ViewportSize = h;
            effectiveAxes = new List<AxisCore> { xAxis, yAxis };
        }

        // Both the stream and the writer are disposed on return; the writer is flushed explicitly
        // before the buffer is read.
        using var ms = new MemoryStream();
        using var writer = new System.Text.Json.Utf8JsonWriter(ms);

        writer.WriteStartObject();

        // Axes are keyed by id, so two axes sharing an id would write the same property name
        // twice.
        writer.WriteStartObject("axes");
        foreach (var axis in effectiveAxes)
        {
            var range = axis.VisibleRange;
            // An axis whose range is still invalid is left out of the JSON entirely rather than
            // written with placeholder limits.
            if (!range.IsValid) continue;
            writer.WriteStartObject(axis.Id);
            writer.WriteNumber("min", range.Min);
            writer.WriteNumber("max", range.Max);
            // The "horizontal" flag follows the same alignment rule as the sizing loop above.
            bool isHorizontal = axis.Alignment == AxisAlignment.Top || axis.Alignment == AxisAlignment.Bottom;
            writer.WriteBoolean("horizontal", isHorizontal);
            writer.WriteEndObject();
        }
        writer.WriteEndObject();

        // These are the full requested pixel sizes, not the plot rectangle.
        writer.WriteNumber("chartWidth", w);
        writer.WriteNumber("chartHeight", h);

        writer.WriteStartArray("series");

        // An index loop is used so each entry can be named by its position in _series even after
        // skipped series, e.g. the third series with no label is "Series 3".
        for (int si = 0; si < _series.Count; si++)
        {
            var rs = _series[si];
            // Skipped series still use up an index, so SeriesLabels must line up with _series, not
            // with the written entries.
            if (rs.DataSeries is not { } ds) continue;

            writer.WriteStartObject();
            // Labels beyond the list, or a list shorter than the series, fall back to a 1-based
            // default name.
            writer.WriteString("name", si < SeriesLabels.Count ? SeriesLabels[si] : $"Series {si + 1}");
            // The color and type strings come from the series class alone, checked in a fixed
            // order by the helpers below.
            writer.WriteString("color", TooltipColor(rs));
            writer.WriteString("type", TooltipType(rs));
            // Null axis ids are written as the default ids, the same mapping the render path uses.
            writer.WriteString("xAxisId", rs.XAxisId ?? "DefaultXAxis");
            writer.WriteString("yAxisId", rs.YAxisId ?? "DefaultYAxis");

            writer.WriteStartArray("points");

            // OHLC data writes five values per point under the keys x, o, h, l, c; every other
            // series kind writes just x and y.
            if (ds is OhlcDataSeries ohlc)
            {
                // The arrays are read once and indexed up to Count, which assumes each array holds
                // at least Count values.
                var xArr = ohlc.XValues; var oArr = ohlc.OpenValues;
                var hArr = ohlc.HighValues; var lArr = ohlc.LowValues; var cArr = ohlc.CloseValues;
                for (int i = 0; i < ohlc.Count; i++)
                {
                    writer.WriteStartObject();
                    writer.WriteNumber("x", xArr[i]);
                    writer.WriteNumber("o", oArr[i]);
                    writer.WriteNumber("h", hArr[i]);
                    writer.WriteNumber("l", lArr[i]);
                    writer.WriteNumber("c", cArr[i]);
                    writer.WriteEndObject();
                }
            }
            else
            {
                // Plain series read the X and Y arrays, so extra columns a data series might carry
                // are not exported.
                var xArr = ds.XValues; var yArr = ds.YValues;
                for (int i = 0; i < ds.Count; i++)
                {
                    writer.WriteStartObject();
                    writer.WriteNumber("x", xArr[i]);
                    writer.WriteNumber("y", yArr[i]);
                    writer.WriteEndObject();
                }
            }

            writer.WriteEndArray();
            writer.WriteEndObject();
        }

        writer.WriteEndArray();
        writer.WriteEndObject();
        // Flush pushes the buffered JSON into the memory stream; without it the buffer could be
        // incomplete when ToArray runs.
        writer.Flush();

        // Utf8JsonWriter produces UTF-8, so decoding with UTF8 gives back the same JSON text.
        return System.Text.Encoding.UTF8.GetString(ms.ToArray());
    }

    /// <summary>
    /// Picks the color that identifies a series in tooltips: the stroke for lines and mountains,
    /// the bullish fill for candlesticks, the marker fill for scatter, and the fill for columns and
    /// bubbles.
    /// </summary>
    private static string TooltipColor(IRenderableSeries rs)
    {
        // Checks run in order and the first match wins, so a class deriving from two listed types
        // gets the earlier one's color.
        if (rs is FastLineRenderableSeries fl) return Fmt(fl.Stroke);
        if (rs is FastCandlestickRenderableSeries fc) return Fmt(fc.BullishFill);
        if (rs is FastColumnRenderableSeries fcol) return Fmt(fcol.Fill);
        if (rs is MountainRenderableSeries mt) return Fmt(mt.Stroke);
        if (rs is XyScatterRenderableSeries sc) return Fmt(sc.Marker.Fill);
        if (rs is BubbleRenderableSeries bb) return Fmt(bb.Fill);
        // Any other series class gets this fixed fallback color string.
        return "#4FC3F7";
    }

    /// <summary>
    /// Candlestick is tested before line, so a candlestick type that also derives from the line
    /// series is reported as "candlestick"; unlisted kinds report "xy".
    /// </summary>
    private static string TooltipType(IRenderableSeries rs)
        => rs is FastCandlestickRenderableSeries ? "candlestick"
         : rs is FastLineRenderableSeries ? "line"
         : rs is FastColumnRenderableSeries ? "column"
         : rs is MountainRenderableSeries ? "mountain"
         : rs is XyScatterRenderableSeries ? "scatter"
         : rs is BubbleRenderableSeries ? "bubble"
         : "xy";

    /// <summary>
    /// Opaque colors become #RRGGBB; any other alpha becomes an rgba() string with alpha to two
    /// decimals, e.g. A 128 gives 128/255 ≈ 0.50 and rgba(r,g,b,0.50).
    /// </summary>
    private static string Fmt(Ixsarel.Core.Primitives.ChartColor c) =>
        c.A == 255 ? $"#{c.R:X2}{c.G:X2}{c.B:X2}" : $"rgba({c.R},{c.G},{c.B},{c.A/255.0:F2})";

    /// <summary>
    /// Shared raster path for the four image methods: it builds the full command list, draws it on
    /// a new CPU Skia surface and returns encoded bytes that the caller must dispose.
    /// </summary>
    private SKData EncodeImage(int width, int height, SKEncodedImageFormat format, int quality)
    {
        // Zero or negative overrides fall back to the Width and Height properties; positive ones
        // are used as is for both layout and bitmap size.
        int w = width > 0 ? width : Width;
        int h = height > 0 ? height : Height;
        // Commands come from the pipeline first; annotations, legend and title text are appended
        // afterwards, in the same order as ExportToJson.
        var (commands, axes, seriesRect) = BuildCommandsWithAxes(w, h);

        // Add annotation commands
        AppendAnnotationCommands(commands, w, h, axes, seriesRect);

        // Add legend commands
        AppendLegendCommands(commands, w, h);

        // Add text commands
        AppendTextCommands(commands, w, h);

        // The surface is sized to the requested pixels, and the using disposes it after the
        // snapshot has been encoded.
        using var skSurface = SKSurface.Create(new SKImageInfo(w, h));
        var canvas = skSurface.Canvas;

        // Clear with background color
        canvas.Clear(new SKColor(BackgroundColor.R, BackgroundColor.G, BackgroundColor.B, BackgroundColor.A));

        // The canvas is cleared with the full ARGB BackgroundColor just before this call, so the
        // background is set apart from the theme-driven pipeline colors.
        _renderer.Render(commands, canvas);

        // Snapshot captures the drawn pixels as an image, which Encode then compresses in the
        // requested format and quality.
        using var image = skSurface.Snapshot();
        return image.Encode(format, quality);
    }

    /// <summary>
    /// Computes the layout for one render size: per-axis data ranges, the axes to use, margins and
    /// the plot rectangle, one coordinate calculator per axis id, and finally the pipeline's
    /// command list.
    /// </summary>
    private (RenderCommandList Commands, List<AxisCore> Axes, Rect SeriesRect) BuildCommandsWithAxes(int w, int h)
    {
        // Collect axis ranges from series (indexed by axis ID)
        var axisRanges = new Dictionary<string, DoubleRange>();

        // Widens the stored range for an axis id, or records the range on first use; invalid
        // ranges are ignored, so an empty series never shrinks or resets an axis.
        void MergeRange(string axisId, DoubleRange range)
        {
            if (!range.IsValid) return;
            // E.g. a stored 0..5 merged with 3..8 becomes 0..8.
            if (axisRanges.TryGetValue(axisId, out var existing))
            {
                axisRanges[axisId] = new DoubleRange(
                    Math.Min(existing.Min, range.Min),
                    Math.Max(existing.Max, range.Max));
            }
            else
            {
                axisRanges[axisId] = range;
            }
        }

        // Bar-like series pad their category range by half their mean pitch (half a unit for one
        // point), so the outer bars, BarWidthFraction of the pitch wide, stay inside the axis.
        static DoubleRange HalfPitch(DoubleRange r, int count)
        {
            // Mean pitch is the span divided by count-1; e.g. 0..10 over 6 points gives pitch 2,
            // pad 1, range -1..11; one point gives a pad of 0.5.
            double pad = count > 1 ? r.Diff / (count - 1) / 2 : 0.5;
            return new DoubleRange(r.Min - pad, r.Max + pad);
        }

        // Compute ranges with correct axis IDs for each series
        foreach (var rs in _series)
        {
            // A null axis id maps to the default id, and that mapping is repeated everywhere
            // series ids are resolved.
            string xId = rs.XAxisId ?? "DefaultXAxis";
            string yId = rs.YAxisId ?? "DefaultYAxis";

            // Use xData/yData overrides for BoxPlot-based series
            if (rs is BoxPlotRenderableSeries bps)
            {
                // X range: from xData override or XPositions
                if (!double.IsNaN(bps.DataXMin) && !double.IsNaN(bps.DataXMax))
                {
                    // Explicit X limits are used only when both are set; one NaN falls through to
                    // the positions.
                    MergeRange(xId, new DoubleRange(bps.DataXMin, bps.DataXMax));
                }
                else if (bps.XPositions is { Length: > 0 })
                {
                    // The positions are scanned for extremes instead of assumed sorted, and the
                    // range is widened by half a unit so the outer boxes fit.
                    double minX = bps.XPositions[0], maxX = bps.XPositions[0];
                    for (int i = 1; i < bps.XPositions.Length; i++)
                    {
                        if (bps.XPositions[i] < minX) minX = bps.XPositions[i];
                        if (bps.XPositions[i] > maxX) maxX = bps.XPositions[i];
                    }
                    MergeRange(xId, new DoubleRange(minX - 0.5, maxX + 0.5));
                }

                // Y range: from yData override or Minimums/Maximums or RawData
                if (!double.IsNaN(bps.DataYMin) && !double.IsNaN(bps.DataYMax))
                {
                    // As with X, both explicit Y limits must be present to take precedence.
                    MergeRange(yId, new DoubleRange(bps.DataYMin, bps.DataYMax));
                }
                else if (bps.Minimums is { Length: > 0 } && bps.Maximums is { Length: > 0 })
                {
                    // Minimums and Maximums are scanned separately, so they may differ in length.
                    double minY = bps.Minimums[0], maxY = bps.Maximums[0];
                    for (int i = 1; i < bps.Minimums.Length; i++) if (bps.Minimums[i] < minY) minY = bps.Minimums[i];
                    for (int i = 1; i < bps.Maximums.Length; i++) if (bps.Maximums[i] > maxY) maxY = bps.Maximums[i];
                    MergeRange(yId, new DoubleRange(minY, maxY));
                }
                else if (bps.RawData is { Length: > 0 })
                {
                    // The seeds ensure the first raw value sets both extremes; if every inner
                    // array is empty, the seeds remain and the resulting range is passed to
                    // MergeRange as is.
                    double minVal = double.MaxValue, maxVal = double.MinValue;
                    for (int i = 0; i < bps.RawData.Length; i++)
                    {
                        var arr = bps.RawData[i];
                        for (int j = 0; j < arr.Length; j++)
                        {
                            if (arr[j] < minVal) minVal = arr[j];
                            if (arr[j] > maxVal) maxVal = arr[j];
                        }
                    }
                    // Raw data supplies the Y extent of all samples together across all boxes.
                    MergeRange(yId, new DoubleRange(minVal, maxVal));
                    // With raw data, box i sits at index i, so X spans -0.5..count-0.5 (half a
                    // unit around the outer boxes, as above) unless explicit X limits were given.
                    if (double.IsNaN(bps.DataXMin) || double.IsNaN(bps.DataXMax))
                        MergeRange(xId, new DoubleRange(-0.5, bps.RawData.Length - 0.5));
                }
            }
            // StackedColumn/StackedMountain: per-bar sums + X range from layers
            else if (rs is StackedColumnRenderableSeries scs)
            {
                // Each layer's X range is padded by its own pitch, so layers of different lengths
                // may pad differently; the merge keeps the widest result.
                foreach (var layer in scs.Layers)
                {
                    if (layer.XRange is { IsValid: true })
                        MergeRange(xId, HalfPitch(layer.XRange, layer.Count));
                }
                // Y range: per-position total across all layers (cumulative sum or 100% normalized)
                if (scs.Layers.Count > 0)
                {
                    // Percentage stacking always spans exactly 0..100 on the value axis.
                    if (scs.IsStacked100)
                    {
                        MergeRange(yId, new DoubleRange(0, 100));
                    }
                    else
                    {
                        // The longest layer sets how many positions are summed; shorter layers
                        // simply stop contributing.
                        int maxLen = 0;
                        for (int l = 0; l < scs.Layers.Count; l++)
                            if (scs.Layers[l].Count > maxLen) maxLen = scs.Layers[l].Count;
                        // Starting both totals at 0 keeps zero inside the range, e.g. layers [2,3]
                        // and [4,-10] give sums 6 and -7 and a range of -7..6, while all-positive
                        // sums give 0..max.
                        double minTotal = 0, maxTotal = 0;
                        for (int i = 0; i < maxLen; i++)
                        {
                            double sum = 0;
                            foreach (var layer in scs.Layers)
                                if (i < layer.Count) sum += layer.YValues[i];
                            if (sum > maxTotal) maxTotal = sum;
                            if (sum < minTotal) minTotal = sum;
                        }
                        // Math.Min(0, minTotal) equals minTotal here, since minTotal starts at 0
                        // and only decreases.
                        MergeRange(yId, new DoubleRange(Math.Min(0, minTotal), maxTotal));
                    }
                }
            }
            else if (rs is StackedMountainRenderableSeries sms)
            {
                // Stacked mountains use the layer X ranges as they are, with no half-pitch
                // padding, because areas start and end on the data points.
                foreach (var layer in sms.Layers)
                {
                    if (layer.XRange is { IsValid: true })
                        MergeRange(xId, layer.XRange);
                }
                // The Y totals follow the same rule as stacked columns: 0..100 for percentage
                // stacking, otherwise the per-position sum range with zero included.
                if (sms.Layers.Count > 0)
                {
                    if (sms.IsStacked100)
                    {
                        MergeRange(yId, new DoubleRange(0, 100));
                    }
                    else
                    {
                        int maxLen = 0;
                        for (int l = 0; l < sms.Layers.Count; l++)
                            if (sms.Layers[l].Count > maxLen) maxLen = sms.Layers[l].Count;
                        double minTotal = 0, maxTotal = 0;
                        for (int i = 0; i < maxLen; i++)
                        {
                            double sum = 0;
                            foreach (var layer in sms.Layers)
                                if (i < layer.Count) sum += layer.YValues[i];
                            if (sum > maxTotal) maxTotal = sum;
                            if (sum < minTotal) minTotal = sum;
                        }
                        MergeRange(yId, new DoubleRange(Math.Min(0, minTotal), maxTotal));
                    }
                }
            }
            else if (rs is StackedBarRenderableSeries ssb)
            {
                // Horizontal stacked bar: Category axis = Y, Value axis = X
                foreach (var layer in ssb.Layers)
                {
                    // Bars are horizontal here, so the layers' X values are categories placed on
                    // the Y axis, padded by half a pitch.
                    if (layer.XRange is { IsValid: true })
                        MergeRange(yId, HalfPitch(layer.XRange, layer.Count));
                }
                if (ssb.Layers.Count > 0)
                {
                    if (ssb.IsStacked100)
                    {
                        // The value axis is X for this series, so the 0..100 and summed ranges go
                        // to xId.
                        MergeRange(xId, new DoubleRange(0, 100));
                    }
                    else
                    {
                        // Same summing as the vertical stacks, but the totals become the X range.
                        int maxLen = 0;
                        for (int l = 0; l < ssb.Layers.Count; l++)
                            if (ssb.Layers[l].Count > maxLen) maxLen = ssb.Layers[l].Count;
                        double minTotal = 0, maxTotal = 0;
                        for (int i = 0; i < maxLen; i++)
                        {
                            double sum = 0;
                            foreach (var layer in ssb.Layers)
                                if (i < layer.Count) sum += layer.YValues[i];
                            if (sum > maxTotal) maxTotal = sum;
                            if (sum < minTotal) minTotal = sum;
                        }
                        MergeRange(xId, new DoubleRange(Math.Min(0, minTotal), maxTotal));
                    }
                }
            }
            else if (rs is GanttRenderableSeries gts)
            {
                // Gantt chart X range from Starts/Ends, Y range from Categories (task indices)
                if (gts.Starts is { Length: > 0 } && gts.Ends is { Length: > 0 })
                {
                    // The X span runs from the earliest start to the latest end, with the two
                    // arrays scanned independently of each other.
                    double xMin = gts.Starts[0];
                    double xMax = gts.Ends[0];
                    for (int i = 1; i < gts.Starts.Length; i++)
                        if (gts.Starts[i] < xMin) xMin = gts.Starts[i];
                    for (int i = 1; i < gts.Ends.Length; i++)
                        if (gts.Ends[i] > xMax) xMax = gts.Ends[i];
                    MergeRange(xId, new DoubleRange(xMin, xMax));
                }
                // Category values are treated as row positions and padded by half a unit, e.g.
                // categories 0..4 give -0.5..4.5.
                if (gts.Categories is { Length: > 0 })
                {
                    double catMin = gts.Categories[0];
                    double catMax = gts.Categories[0];
                    for (int i = 1; i < gts.Categories.Length; i++)
                    {
                        if (gts.Categories[i] < catMin) catMin = gts.Categories[i];
                        if (gts.Categories[i] > catMax) catMax = gts.Categories[i];
                    }
                    MergeRange(yId, new DoubleRange(catMin - 0.5, catMax + 0.5));
                }
            }
            else if (rs is DonutSeries ds)
            {
                // Donut series: X range from index, Y range from segment values
                var segs = ds.Config?.Segments;
                // Both ranges come from the segments: X spans 0..segment count and Y spans 0..sum
                // of values, e.g. values 2, 3, 5 give X 0..3 and Y 0..10.
                if (segs is { Length: > 0 })
                {
                    double maxVal = 0;
                    foreach (var seg in segs) maxVal += seg.Value;
                    // A zero or negative total contributes nothing, so a donut with no positive
                    // sum leaves its axes to other series or the 0..1 fallback.
                    if (maxVal > 0)
                    {
                        MergeRange(xId, new DoubleRange(0, segs.Length));
                        MergeRange(yId, new DoubleRange(0, maxVal));
                    }
                }
            }
            else if (rs is RadarChartSeries radar)
            {
                // Radar chart: use max radius as Y range, number of axes as X range
                double maxRadius = radar.MaxValue;
                // The radius starts at the series MaxValue and grows to the largest absolute data
                // value across all datasets.
                foreach (var (data, _, _, _) in radar.Datasets)
                {
                    foreach (var v in data) maxRadius = Math.Max(maxRadius, Math.Abs(v));
                }
                // A non-positive result becomes 1, so the Y range is never 0..0.
                if (maxRadius <= 0) maxRadius = 1;
                // The first dataset's value count sets the number of spokes used for X; with no
                // datasets X is 0..1.
                int nAxes = radar.Datasets.Count > 0 ? radar.Datasets[0].Item1.Length : 1;
                MergeRange(xId, new DoubleRange(0, nAxes));
                MergeRange(yId, new DoubleRange(0, maxRadius));
            }
            else if (rs is PolarLineSeries pl)
            {
                // PolarLine series: use angle as X (0-360) and value as Y
                double maxR = 1;
                // The radius is the larger absolute Y limit, e.g. Y from -8 to 5 gives 8, and the
                // angle axis is fixed at 0..360.
                var polarData = pl.DataSeries;
                if (polarData != null)
                {
                    var yRange = polarData.YRange;
                    if (yRange.IsValid)
                        maxR = Math.Max(Math.Abs(yRange.Max), Math.Abs(yRange.Min));
                }
                // A zero radius, as when all values are 0, is raised to 1 so the range stays
                // non-degenerate.
                if (maxR <= 0) maxR = 1;
                MergeRange(xId, new DoubleRange(0, 360));
                MergeRange(yId, new DoubleRange(0, maxR));
            }
            else if (rs is FastColumnRenderableSeries fcs && fcs.DataSeries is { Count: > 0 } colDs)
            {
                // FastColumn: Y range must include baseline (0 by default)
                // so columns from a specified baseline render correctly.
                // Also ensure Y range is valid (min < max) even when all data values
                // are identical — otherwise CoordinateCalculator produces Width=0.
                MergeRange(xId, HalfPitch(colDs.XRange, colDs.Count));

                // Seeding both extremes with the baseline keeps it inside the range, e.g. baseline
                // 0 with values 3..7 gives 0..7.
                double yMin = fcs.Baseline, yMax = fcs.Baseline;
                var vals = colDs.YValues;
                for (int i = 0; i < colDs.Count; i++)
                {
                    if (vals[i] < yMin) yMin = vals[i];
                    if (vals[i] > yMax) yMax = vals[i];
                }
                // Values all equal to the baseline, e.g. all 0 with baseline 0, take the else
                // branch and become -0.5..0.5.
                if (yMin < yMax)
                {
                    MergeRange(yId, new DoubleRange(yMin, yMax));
                }
                else
                {
                    // All values equal (including baseline) — add padding
                    // so CoordinateCalculator produces a valid non-zero range.
                    MergeRange(yId, new DoubleRange(yMin - 0.5, yMax + 0.5));
                }
            }
            else if (rs is ErrorBarRenderableSeries ebs && ebs.DataSeries is { } ebDs)
            {
                // ErrorBar: include base Y values AND error bar range in Y-axis range.
                if (ebDs.XRange is { IsValid: true } ebXr)
                    MergeRange(xId, ebXr);

                // The error extension starts from the data's own Y range and is skipped when that
                // range is invalid.
                if (ebDs.YRange is { IsValid: true } ebYr)
                {
                    double eyMin = ebYr.Min, eyMax = ebYr.Max;
                    var yVals = ebDs.YValues;
                    // When both asymmetric arrays are set they take priority and ErrorY is
                    // ignored; e.g. y 10 with high 3 and low 2 reaches 8..13.
                    if (ebs.ErrorHigh != null && ebs.ErrorLow != null)
                    {
                        for (int i = 0; i < ebDs.Count; i++)
                        {
                            // Each array is bounds-checked on its own, so a shorter error array
                            // just stops adding error for later points.
                            if (i < ebs.ErrorHigh.Length) eyMax = Math.Max(eyMax, yVals[i] + ebs.ErrorHigh[i]);
                            if (i < ebs.ErrorLow.Length) eyMin = Math.Min(eyMin, yVals[i] - ebs.ErrorLow[i]);
                        }
                    }
                    else if (ebs.ErrorY != null)
                    {
                        // The symmetric error applies to both sides, and only for points covered
                        // by both the data and the error array.
                        for (int i = 0; i < ebDs.Count && i < ebs.ErrorY.Length; i++)
                        {
                            eyMax = Math.Max(eyMax, yVals[i] + ebs.ErrorY[i]);
                            eyMin = Math.Min(eyMin, yVals[i] - ebs.ErrorY[i]);
                        }
                    }
                    MergeRange(yId, new DoubleRange(eyMin, eyMax));
                }
            }
            else if (rs is DigitalBandRenderableSeries dbs && (dbs.UpperSeries ?? dbs.DataSeries) is { } up && dbs.LowerSeries is { } lo)
            {
                // The band spans both signals, the upper one being UpperSeries or else DataSeries.
                MergeRange(xId, new DoubleRange(Math.Min(up.XRange.Min, lo.XRange.Min), Math.Max(up.XRange.Max, lo.XRange.Max)));
                // The band covers the union of the two signals' ranges; the raw Min and Max are
                // combined, and MergeRange discards the result if it is invalid.
                MergeRange(yId, new DoubleRange(Math.Min(up.YRange.Min, lo.YRange.Min), Math.Max(up.YRange.Max, lo.YRange.Max)));
            }
            else if (rs.DataSeries is { } dataSeries)
            {
                // The fallback for all other series: plain X and Y ranges, with candlesticks
                // padded by half a pitch so the outer candle bodies fit.
                if (dataSeries.XRange is { IsValid: true } xr)
                    MergeRange(xId, rs is FastCandlestickRenderableSeries ? HalfPitch(xr, dataSeries.Count) : xr);
                else if (dataSeries.Count == 1)
                    MergeRange(xId, new DoubleRange(dataSeries.XRange.Min - 0.5, dataSeries.XRange.Max + 0.5));

                // With exactly one point and an invalid range, each axis is widened by half a unit
                // around that point.
                if (dataSeries.YRange is { IsValid: true } yr)
                    MergeRange(yId, yr);
                else if (dataSeries.Count == 1)
                    MergeRange(yId, new DoubleRange(dataSeries.YRange.Min - 0.5, dataSeries.YRange.Max + 0.5));
            }
        }

        // For series referencing axes that don't exist in _axes, use cached ranges
        var axisIds = new HashSet<string>();
        // The set lists every axis id that will have an axis object: the registered ones plus the
        // two defaults.
        foreach (var a in _axes) axisIds.Add(a.Id);
        axisIds.Add("DefaultXAxis");
        axisIds.Add("DefaultYAxis");

        // A series whose axis id has no registered axis has its range merged into the matching
        // default axis too, so the default axis still encloses that data.
        foreach (var rs in _series)
        {
            string xId = rs.XAxisId ?? "DefaultXAxis";
            string yId = rs.YAxisId ?? "DefaultYAxis";
            if (!axisIds.Contains(xId) && axisRanges.TryGetValue(xId, out var xr))
                MergeRange("DefaultXAxis", xr);
            if (!axisIds.Contains(yId) && axisRanges.TryGetValue(yId, out var yr))
                MergeRange("DefaultYAxis", yr);
        }

        // The default-axis ranges act as global fallbacks for any axis that received no data of
        // its own.
        var globalXRange = axisRanges.GetValueOrDefault("DefaultXAxis", new DoubleRange(0, 1));
        var globalYRange = axisRanges.GetValueOrDefault("DefaultYAxis", new DoubleRange(0, 1));
        // GetValueOrDefault only covers a missing key, so a stored invalid range is also replaced
        // here by 0..1.
        if (!globalXRange.IsValid) globalXRange = new DoubleRange(0, 1);
        if (!globalYRange.IsValid) globalYRange = new DoubleRange(0, 1);

        // Use explicit axes if set, otherwise create defaults
        List<AxisCore> effectiveAxes;
        // Registered axes take over layout; default axes are added only as needed below.
        if (_axes.Count > 0)
        {
            // A copy is used so defaults added for this render do not accumulate in _axes across
            // calls.
            effectiveAxes = new List<AxisCore>(_axes);

            // Ensure default axes exist when series reference them but no axes are registered.
            // This is common in Python: user adds sub-axes (e.g., "visitors") but series still
            // references "DefaultYAxis" from constructor default.
            bool hasDefaultX = false, hasDefaultY = false;
            // Checks whether the caller registered axes under the default ids themselves.
            foreach (var ax in effectiveAxes)
            {
                if (ax.Id == "DefaultXAxis") hasDefaultX = true;
                if (ax.Id == "DefaultYAxis") hasDefaultY = true;
            }
            // Flags whether any series resolves to a default id and whether any registered axis is
            // horizontal; together they decide which defaults to add.
            bool anyRefDefaultX = false, anyRefDefaultY = false;
            bool anyHorizontalAxis = false;
            // A null X id counts as referring to the default, the same mapping used above.
            if (!hasDefaultX)
            {
                foreach (var rs in _series)
                    if ((rs.XAxisId ?? "DefaultXAxis") == "DefaultXAxis") { anyRefDefaultX = true; break; }
            }
            if (!hasDefaultY)
            {
                foreach (var rs in _series)
                    if ((rs.YAxisId ?? "DefaultYAxis") == "DefaultYAxis") { anyRefDefaultY = true; break; }
            }
            // Only Top and Bottom count as horizontal here.
            foreach (var ax in effectiveAxes)
            {
                if (ax.Alignment == AxisAlignment.Top || ax.Alignment == AxisAlignment.Bottom) { anyHorizontalAxis = true; break; }
            }

            if (!hasDefaultX)
            {
                // A default X axis is added when a series uses it or when no horizontal axis
                // exists at all, so the plot always has some horizontal axis.
                if (anyRefDefaultX || !anyHorizontalAxis)
                {
                    var defaultXAxis = new NumericAxis { Id = "DefaultXAxis", Alignment = AxisAlignment.Bottom };
                    effectiveAxes.Add(defaultXAxis);
                }
            }
            // The default Y axis is added only when a series uses it; there is no fallback for a
            // chart without vertical axes.
            if (anyRefDefaultY)
            {
                var defaultYAxis = new NumericAxis { Id = "DefaultYAxis", Alignment = AxisAlignment.Left };
                effectiveAxes.Add(defaultYAxis);
            }

            // A logarithmic axis is padded by the fraction in log10 space, so 1..1000 stays above 0.
            static DoubleRange Grow(AxisCore ax, DoubleRange r, double f) => ax is LogarithmicAxis && r.Min > 0
                ? new DoubleRange(r.Min / Math.Pow(r.Max / r.Min, f), r.Max * Math.Pow(r.Max / r.Min, f))
                : r.GrowBy(f);

            // The sizing set here uses the full pixel width or height; it is replaced by the plot
            // size after margins are computed.
            foreach (var ax in effectiveAxes)
            {
                if (ax.Alignment == AxisAlignment.Top || ax.Alignment == AxisAlignment.Bottom)
                {
                    ax.ViewportSize = w;
                    // An axis with an explicitly set range keeps it; otherwise its range comes
                    // from merged data for its id, or the global fallback, and is padded.
                    if (!ax.HasExplicitVisibleRange)
                    {
                        // An axis id that no series used takes the global range of its direction,
                        // so an unused secondary axis mirrors the default axis.
                        var xr = axisRanges.GetValueOrDefault(ax.Id, globalXRange);
                        if (!xr.IsValid) xr = new DoubleRange(0, 1);
                        // Grow is used here: log axes are padded by ratio, e.g. 1..1000 with 0.1
                        // gives about 0.50..1995, while others are padded linearly by 0.1 unless
                        // GrowByFraction is positive.
                        ax.VisibleRange = Grow(ax, xr, ax.GrowByFraction > 0 ? ax.GrowByFraction : 0.1);
                    }
                }
                else
                {
                    ax.ViewportSize = h;
                    if (!ax.HasExplicitVisibleRange)
                    {
                        var yr = axisRanges.GetValueOrDefault(ax.Id, globalYRange);
                        if (!yr.IsValid) yr = new DoubleRange(0, 1);
                        ax.VisibleRange = Grow(ax, yr, ax.GrowByFraction > 0 ? ax.GrowByFraction : 0.1);
                    }
                }
            }
        }
        else
        {
            // Without registered axes, two default numeric axes are created for this call only,
            // each padded by 10%.
            var xAxis = new NumericAxis { Id = "DefaultXAxis", Alignment = AxisAlignment.Bottom };
            xAxis.VisibleRange = globalXRange.GrowBy(0.1);
            xAxis.ViewportSize = w;
            var yAxis = new NumericAxis { Id = "DefaultYAxis", Alignment = AxisAlignment.Left };
            yAxis.VisibleRange = globalYRange.GrowBy(0.1);
            yAxis.ViewportSize = h;
            effectiveAxes = new List<AxisCore> { xAxis, yAxis };
        }

        // Create a coordinate calculator per axis, then set up margins
        // Start with small fixed margins + explicit font sizes to avoid circular dependency
        var calcs = new Dictionary<string, Ixsarel.Core.Math.CoordinateCalculator>();

        // Small fixed margins (no Y-axis tick text in margin estimation to avoid circular dep)
        double marginLeft = 3, marginRight = 3, marginTop = 3, marginBottom = 3;

        // Title/subtitle space at top
        double textMarginTop = 0;
        // Space for the title and subtitle is reserved from the font sizes plus fixed gaps, e.g.
        // 18 and 13 give 26 + 19 = 45 and a top margin of 48.
        if (!string.IsNullOrEmpty(Title)) textMarginTop += TitleFontSize + 8;
        if (!string.IsNullOrEmpty(Subtitle)) textMarginTop += SubtitleFontSize + 6;
        // The top margin is the larger of the 3-pixel minimum and the text block plus 3.
        marginTop = Math.Max(marginTop, textMarginTop + 3);

        // Measure actual Y-tick text width for left/right margin
        foreach (var ax in effectiveAxes)
        {
            // The tick labels are measured on the axis ranges set above, so the left or right
            // margin fits the widest label at 10 points; axes on the same side keep only the
            // largest width.
            if (ax.Alignment == AxisAlignment.Left || ax.Alignment == AxisAlignment.Right)
            {
                // CalculateTicks is called with 10 here, and its labels are measured at the same
                // 10-point size.
                var ticks = ax.CalculateTicks(10);
                double maxTextW = 0;
                foreach (var tick in ticks)
                {
                    float tw = Ixsarel.Rendering.Skia.SkiaRenderContext.MeasureTextWidth(tick.Label, 10f);
                    if (tw > maxTextW) maxTextW = tw;
                }
                // E.g. a widest label of 30 pixels needs 30 + 2 + 3 = 35 pixels of margin.
                double neededMargin = maxTextW + 2 + 3; // +2 tick length +3 gap
                if (ax.Alignment == AxisAlignment.Left) marginLeft = Math.Max(marginLeft, neededMargin);
                else marginRight = Math.Max(marginRight, neededMargin);
            }
            else
            {
                // Horizontal axis: fixed 15px margin for tick labels
                double neededMargin = 15;
                // A top-aligned axis raises the top margin to at least 15, which title space may
                // already exceed; the two do not add.
                if (ax.Alignment == AxisAlignment.Top) marginTop = Math.Max(marginTop, neededMargin);
                else marginBottom = Math.Max(marginBottom, neededMargin);
            }
        }

        // The plot origin is the left and top margin, which the calculators use as their pixel
        // offset.
        double finalML = marginLeft, finalMT = marginTop;
        // The plot is at least 1 pixel each way, so a tiny image or huge margins still give a
        // non-zero viewport, e.g. 800 - 35 - 3 = 762 wide.
        double rectW = Math.Max(1, w - marginLeft - marginRight);
        double rectH = Math.Max(1, h - marginTop - marginBottom);

        // Each axis is resized to the plot rectangle before its calculator is created, so pixel
        // mapping matches the margins.
        foreach (var ax in effectiveAxes)
        {
            if (ax.Alignment == AxisAlignment.Top || ax.Alignment == AxisAlignment.Bottom)
            {
                ax.ViewportSize = rectW;
                // Horizontal axes are offset by the left margin, vertical ones by the top margin;
                // a later axis with the same id replaces the earlier calculator.
                calcs[ax.Id] = ax.CreateCoordinateCalculator(finalML);
            }
            else
            {
                ax.ViewportSize = rectH;
                calcs[ax.Id] = ax.CreateCoordinateCalculator(finalMT);
            }
        }

        // Create calculators for axis IDs referenced by series but not registered in _axes
        foreach (var rs in _series)
        {
            // Series may name axis ids with no axis object; each such id still needs a calculator,
            // or the pipeline would have no mapping for it.
            foreach (var axId in new[] { rs.XAxisId ?? "DefaultXAxis", rs.YAxisId ?? "DefaultYAxis" })
            {
                if (!calcs.ContainsKey(axId))
                {
                    // The id's direction is taken from which slot it fills for this series; an id
                    // used as both X and Y is treated as Y.
                    bool isY = (rs.YAxisId ?? "DefaultYAxis") == axId;
                    // The range is the id's own merged data or else the global range of that
                    // direction, padded by 10% like a default axis.
                    var defaultRange = axisRanges.GetValueOrDefault(axId, isY ? globalYRange : globalXRange);
                    if (!defaultRange.IsValid) defaultRange = new DoubleRange(0, 1);
                    defaultRange = defaultRange.GrowBy(0.1);
                    // The temporary axis is sized to the plot rectangle and exists only to produce
                    // this calculator.
                    var ax = new NumericAxis { Id = axId, Alignment = isY ? AxisAlignment.Left : AxisAlignment.Bottom, ViewportSize = isY ? rectH : rectW };
                    ax.VisibleRange = defaultRange;
                    calcs[axId] = ax.CreateCoordinateCalculator(isY ? finalMT : finalML);
                }
            }
        }

        // Build pass data
        bool special = _series.Count > 0;
        // The layout counts as special only when there is at least one series and every series is
        // a donut, radar or polar line.
        foreach (var rs in _series)
        {
            if (rs is not (DonutSeries or RadarChartSeries or PolarLineSeries))
            {
                special = false;
                break;
            }
        }
        // For such charts the pipeline receives an empty axis list, while coordinate calculators
        // for all ids are still provided.
        var passAxes = special ? new List<AxisCore>() : effectiveAxes;

        // The pipeline's colors come from the applied theme (fixed defaults until one is applied);
        // the surface background is applied later by clearing the canvas.
        var passData = new RenderPassData
        {
            SeriesRect = new Rect(finalML, finalMT, rectW, rectH),
            Axes = passAxes,
            RenderableSeries = _series,
            CoordinateCalculators = calcs,
            BackgroundColor = _themeEngine?.ResolveColor("colors.background") ?? ChartColor.White,
            GridlineColor = _themeEngine?.ResolveColor("colors.grid") ?? new ChartColor(220, 220, 220, 255),
            AxisTextColor = _themeEngine?.ResolveColor("colors.foreground") ?? ChartColor.Black,
            ElapsedSinceLastFrame = TimeSpan.FromMilliseconds(16),
        };

        // The same plot rectangle goes back to callers so annotations map data to the same pixels
        // as the series.
        return (_pipeline.Execute(passData), effectiveAxes, new Rect(finalML, finalMT, rectW, rectH));
    }

    /// <summary>
    /// Appends one or more commands per annotation, mapping data coordinates through the visible
    /// ranges of the axes used for this render.
    /// </summary>
    private void AppendAnnotationCommands(RenderCommandList commands, int w, int h, List<AxisCore> axes, Rect seriesRect)
    {
        // With no annotations, no axis lookup is built.
        if (_annotations.Count == 0) return;

        // Build axis range lookup
        var axisRanges = new Dictionary<string, (double Min, double Max)>();
        // Only axes with valid ranges are listed; the two default ids fall back to 0..1 when
        // absent.
        foreach (var ax in axes)
        {
            var range = ax.VisibleRange;
            if (range.IsValid) axisRanges[ax.Id] = (range.Min, range.Max);
        }
        if (!axisRanges.ContainsKey("DefaultXAxis")) axisRanges["DefaultXAxis"] = (0, 1);
        if (!axisRanges.ContainsKey("DefaultYAxis")) axisRanges["DefaultYAxis"] = (0, 1);

        // Annotations use the plot rectangle, not the full image, for data mapping.
        Rect rect = seriesRect;
        foreach (var ann in _annotations)
        {
            // Resolve data-to-pixel coordinates
            double px1, py1, px2, py2;
            // Data coordinates go through DataToPixel against the annotation's own axis ids, and
            // an unknown id maps as 0..1; otherwise X1..Y2 are taken as pixels.
            if (ann.UseDataCoordinates)
            {
                var xRange = axisRanges.GetValueOrDefault(ann.XAxisId, (0, 1));
                double xMin = xRange.Item1, xMax = xRange.Item2;
                var yRange = axisRanges.GetValueOrDefault(ann.YAxisId, (0, 1));
                double yMin = yRange.Item1, yMax = yRange.Item2;

                var p1 = DataToPixel(ann.X1, ann.Y1, rect, xMin, xMax, yMin, yMax);
                var p2 = DataToPixel(ann.X2, ann.Y2, rect, xMin, xMax, yMin, yMax);
                px1 = p1.X; py1 = p1.Y;
                px2 = p2.X; py2 = p2.Y;
            }
            else
            {
                // Pixel coordinates directly
                px1 = ann.X1; py1 = ann.Y1;
                // Pixel coordinates are used unchanged, with no clamping to the plot.
                px2 = ann.X2; py2 = ann.Y2;
            }

            // Apply opacity
            var strokeColor = ann.Opacity < 1.0 ? ChartColor.FromArgb((byte)(ann.Opacity * 255), ann.StrokeColor.R, ann.StrokeColor.G, ann.StrokeColor.B) : ann.StrokeColor;
            // The fill alpha is scaled from the fill's own alpha, e.g. opacity 0.5 and A 200 give
            // 100, whereas the stroke line above replaces the stroke alpha outright with opacity ×
            // 255; a fill with A 0 is left as is.
            var fillColor = (ann.Opacity < 1.0 && ann.FillColor.A > 0) ? ChartColor.FromArgb((byte)(ann.Opacity * ann.FillColor.A), ann.FillColor.R, ann.FillColor.G, ann.FillColor.B) : ann.FillColor;

            // The type is matched case-insensitively; an unknown type adds nothing.
            switch (ann.Type.ToLowerInvariant())
            {
                case "hline":
                {
                    // Horizontal line: extend across visible X range at Y1 data value
                    double yVal = ann.Y1;
                    // A horizontal line ignores X1 and X2 and spans the full visible X range at
                    // Y1.
                    var xRange = axisRanges.GetValueOrDefault(ann.XAxisId, (0, 1));
                    var yRange = axisRanges.GetValueOrDefault(ann.YAxisId, (0, 1));
                    // DataToPixel clamps, so a Y1 outside the visible range is drawn at the plot
                    // edge rather than being dropped.
                    var p1 = DataToPixel(xRange.Item1, yVal, rect, xRange.Item1, xRange.Item2, yRange.Item1, yRange.Item2);
                    var p2 = DataToPixel(xRange.Item2, yVal, rect, xRange.Item1, xRange.Item2, yRange.Item1, yRange.Item2);
                    commands.Add(new RenderCommand
                    {
                        Type = RenderCommandType.DrawLine,
                        P1 = p1, P2 = p2,
                        StrokeColor = strokeColor,
                        StrokeThickness = ann.StrokeThickness,
                        DashStyle = ann.DashStyle,
                    });
                    // The label is right-aligned 4 pixels in from the line's right end, raised by
                    // the font size plus 2 above the line.
                    if (!string.IsNullOrEmpty(ann.Label))
                    {
                        commands.Add(new RenderCommand
                        {
                            Type = RenderCommandType.DrawText,
                            P1 = new Vec2(p2.X - 4, p1.Y - ann.FontSize - 2),
                            Text = ann.Label,
                            FontSize = ann.FontSize,
                            FontFamily = ann.FontFamily,
                            StrokeColor = strokeColor,
                            TextAlignment = TextAlignment.Right,
                        });
                    }
                    break;
                }
                // A vertical line ignores Y1 and Y2 and runs from the top of the visible Y range
                // (P1) to the bottom (P2).
                case "vline":
                {
                    // Vertical line: extend down visible Y range at X1 data value
                    double xVal = ann.X1;
                    var xRange = axisRanges.GetValueOrDefault(ann.XAxisId, (0, 1));
                    var yRange = axisRanges.GetValueOrDefault(ann.YAxisId, (0, 1));
                    // P1 is the top end, so the label below it sits just right of the line near
                    // the top of the plot.
                    var p1 = DataToPixel(xVal, yRange.Item2, rect, xRange.Item1, xRange.Item2, yRange.Item1, yRange.Item2);
                    var p2 = DataToPixel(xVal, yRange.Item1, rect, xRange.Item1, xRange.Item2, yRange.Item1, yRange.Item2);
                    commands.Add(new RenderCommand
                    {
                        Type = RenderCommandType.DrawLine,
                        P1 = p1, P2 = p2,
                        StrokeColor = strokeColor,
                        StrokeThickness = ann.StrokeThickness,
                        DashStyle = ann.DashStyle,
                    });
                    if (!string.IsNullOrEmpty(ann.Label))
                    {
                        commands.Add(new RenderCommand
                        {
                            Type = RenderCommandType.DrawText,
                            P1 = new Vec2(p1.X + 4, p1.Y + 2),
                            Text = ann.Label,
                            FontSize = ann.FontSize,
                            FontFamily = ann.FontFamily,
                            StrokeColor = strokeColor,
                        });
                    }
                    break;
                }
                // A straight segment between the two resolved points, in data or pixel
                // coordinates.
                case "line":
                {
                    commands.Add(new RenderCommand
                    {
                        Type = RenderCommandType.DrawLine,
                        P1 = new Vec2(px1, py1),
                        P2 = new Vec2(px2, py2),
                        StrokeColor = strokeColor,
                        StrokeThickness = ann.StrokeThickness,
                        DashStyle = ann.DashStyle,
                    });
                    break;
                }
                // The box is normalised from any two opposite corners, so corner order and
                // direction do not matter.
                case "box":
                {
                    // E.g. corners (100, 50) and (40, 90) give left 40, top 50, width 60 and
                    // height 40.
                    double left = Math.Min(px1, px2), top = Math.Min(py1, py2);
                    double width = Math.Abs(px2 - px1), height = Math.Abs(py2 - py1);
                    var boxRect = new Rect(left, top, width, height);

                    // Filled background
                    if (fillColor.A > 0)
                    {
                        commands.Add(new RenderCommand
                        {
                            Type = RenderCommandType.FillRect,
                            Bounds = boxRect,
                            FillColor = fillColor,
                        });
                    }
                    // Border
                    commands.Add(new RenderCommand
                    {
                        Type = RenderCommandType.DrawRect,
                        Bounds = boxRect,
                        StrokeColor = strokeColor,
                        StrokeThickness = ann.StrokeThickness,
                        DashStyle = ann.DashStyle,
                    });
                    break;
                }
                // A missing text falls back to an empty string; Size goes into Tag only when
                // non-zero.
                case "text":
                {
                    commands.Add(new RenderCommand
                    {
                        Type = RenderCommandType.DrawText,
                        P1 = new Vec2(px1, py1),
                        Text = ann.Text ?? "",
                        FontSize = ann.FontSize,
                        FontFamily = ann.FontFamily,
                        StrokeColor = strokeColor,
                        Tag = ann.Size != 0 ? ann.Size : null,
                    });
                    break;
                }
                // Like vline, but the optional caption comes from Text rather than Label.
                case "event_marker":
                {
                    // X1 is the event X data value — draw a vertical marker line at that position
                    var xRange = axisRanges.GetValueOrDefault(ann.XAxisId, (0, 1));
                    var yRange = axisRanges.GetValueOrDefault(ann.YAxisId, (0, 1));
                    // The marker runs from the top of the visible Y range to the bottom at X1.
                    var p1 = DataToPixel(ann.X1, yRange.Item2, rect, xRange.Item1, xRange.Item2, yRange.Item1, yRange.Item2);
                    var p2 = DataToPixel(ann.X1, yRange.Item1, rect, xRange.Item1, xRange.Item2, yRange.Item1, yRange.Item2);
                    commands.Add(new RenderCommand
                    {
                        Type = RenderCommandType.DrawLine,
                        P1 = p1, P2 = p2,
                        StrokeColor = strokeColor,
                        StrokeThickness = ann.StrokeThickness,
                        DashStyle = ann.DashStyle,
                    });
                    if (!string.IsNullOrEmpty(ann.Text))
                    {
                        commands.Add(new RenderCommand
                        {
                            Type = RenderCommandType.DrawText,
                            P1 = new Vec2(p1.X + 4, p1.Y + 2),
                            Text = ann.Text,
                            FontSize = ann.FontSize,
                            FontFamily = ann.FontFamily,
                            StrokeColor = strokeColor,
                        });
                    }
                    break;
                }
                // The circle is centred on the first point, and Size is its diameter in pixels,
                // not data units.
                case "circle":
                {
                    double cx = px1, cy = py1;
                    // A visible fill switches to a filled ellipse; otherwise only the outline is
                    // drawn.
                    commands.Add(new RenderCommand
                    {
                        Type = fillColor.A > 0 ? RenderCommandType.FillEllipse : RenderCommandType.DrawEllipse,
                        Bounds = new Rect(cx - ann.Size / 2, cy - ann.Size / 2, ann.Size, ann.Size),
                        StrokeColor = strokeColor,
                        FillColor = fillColor,
                        StrokeThickness = ann.StrokeThickness,
                    });
                    break;
                }
                // The arrow shaft and head ignore DashStyle and are always drawn solid.
                case "arrow":
                {
                    // Line with arrowhead at P2
                    commands.Add(new RenderCommand
                    {
                        Type = RenderCommandType.DrawLine,
                        P1 = new Vec2(px1, py1),
                        P2 = new Vec2(px2, py2),
                        StrokeColor = strokeColor,
                        StrokeThickness = ann.StrokeThickness,
                    });
                    // Arrowhead
                    double dx = px2 - px1, dy = py2 - py1;
                    // A zero-length arrow has no direction, so only the shaft is drawn.
                    double len = Math.Sqrt(dx * dx + dy * dy);
                    if (len > 0)
                    {
                        double ux = dx / len, uy = dy / len;
                        // The head length is capped at 10 pixels and at 30% of the shaft, e.g. a
                        // 20-pixel shaft gives 6.
                        double hs = Math.Min(10, len * 0.3);
                        // The perpendicular unit vector (-uy, ux) sets the wing offsets, each 0.4
                        // × head length to either side of the shaft.
                        double px = -uy, py = ux;
                        commands.Add(new RenderCommand
                        {
                            Type = RenderCommandType.DrawLine,
                            P1 = new Vec2(px2, py2),
                            P2 = new Vec2(px2 - hs * ux + hs * 0.4 * px, py2 - hs * uy + hs * 0.4 * py),
                            StrokeColor = strokeColor,
                            StrokeThickness = ann.StrokeThickness,
                        });
                        commands.Add(new RenderCommand
                        {
                            Type = RenderCommandType.DrawLine,
                            P1 = new Vec2(px2, py2),
                            P2 = new Vec2(px2 - hs * ux - hs * 0.4 * px, py2 - hs * uy - hs * 0.4 * py),
                            StrokeColor = strokeColor,
                            StrokeThickness = ann.StrokeThickness,
                        });
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Lays out the legend box from an estimated label width and places it at a named corner or
    /// edge of the full image, not the plot.
    /// </summary>
    private void AppendLegendCommands(RenderCommandList commands, int w, int h)
    {
        // A missing config or an empty entry list draws nothing.
        if (_legendConfig == null || _legendConfig.Entries.Length == 0)
            return;

        var lc = _legendConfig;
        var entries = lc.Entries;
        // Any orientation other than "vertical" (case-insensitive) lays out the entries in a row.
        bool isVertical = lc.Orientation.Equals("vertical", StringComparison.OrdinalIgnoreCase);

        // Row height is font size plus 4, and the line marker is a fixed 20 pixels wide.
        double itemHeight = lc.FontSize + 4;
        double markerSize = 20;
        double markerGap = 6;

        // Measure max label width
        double maxLabelW = 0;
        // Label width is estimated at 0.55 of the font size per character, e.g. 7 characters at 12
        // points ≈ 46.2, giving an item width of 20 + 6 + 46.2 = 72.2.
        foreach (var e in entries) maxLabelW = Math.Max(maxLabelW, e.Label.Length * lc.FontSize * 0.55);
        double itemWidth = markerSize + markerGap + maxLabelW;

        double totalW, totalH;
        if (isVertical)
        {
            totalW = itemWidth + lc.Padding * 2;
            totalH = entries.Length * itemHeight + lc.Padding * 2;
        }
        else
        {
            // In a row, items are separated by the marker gap, so the last gap is removed, e.g. 3
            // items of 72.2 give 3 × 78.2 - 6 = 228.6 plus padding.
            totalW = entries.Length * (itemWidth + markerGap) - markerGap + lc.Padding * 2;
            totalH = itemHeight + lc.Padding * 2;
        }

        double x, y;
        // Positions keep a 12-pixel inset from the image edges; an unrecognised name falls back to
        // top right, the same as "top_right".
        switch (lc.Position.ToLowerInvariant())
        {
            case "top_left": x = 12; y = 12; break;
            case "top_right": x = w - totalW - 12; y = 12; break;
            case "bottom_left": x = 12; y = h - totalH - 12; break;
            case "bottom_right": x = w - totalW - 12; y = h - totalH - 12; break;
            case "top_center": x = (w - totalW) / 2; y = 12; break;
            case "right_center": x = w - totalW - 12; y = (h - totalH) / 2; break;
            default: x = w - totalW - 12; y = 12; break;
        }

        // Background
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.FillRect,
            Bounds = new Rect(x, y, totalW, totalH),
            FillColor = lc.BackgroundColor,
        });

        // Border
        commands.Add(new RenderCommand
        {
            Type = RenderCommandType.DrawRect,
            Bounds = new Rect(x, y, totalW, totalH),
            StrokeColor = lc.BorderColor,
            StrokeThickness = 1,
        });

        // Items
        double cx = x + lc.Padding, cy = y + lc.Padding;
        // Each entry draws a marker and a label at the current cursor, which then moves down one
        // row or right one item.
        foreach (var entry in entries)
        {
            // Marker
            switch (entry.MarkerShape.ToLowerInvariant())
            {
                // Circle and square markers are square bounds of row height minus 4, inset by 2.
                case "circle":
                    commands.Add(new RenderCommand
                    {
                        Type = RenderCommandType.FillEllipse,
                        Bounds = new Rect(cx + 2, cy + 2, itemHeight - 4, itemHeight - 4),
                        FillColor = entry.Color,
                    });
                    break;
                case "square":
                    commands.Add(new RenderCommand
                    {
                        Type = RenderCommandType.FillRect,
                        Bounds = new Rect(cx + 2, cy + 2, itemHeight - 4, itemHeight - 4),
                        FillColor = entry.Color,
                    });
                    break;
                // Any other shape draws a 2-pixel horizontal line across the marker width at
                // mid-row.
                default: // line
                    commands.Add(new RenderCommand
                    {
                        Type = RenderCommandType.DrawLine,
                        P1 = new Vec2(cx + 2, cy + itemHeight / 2),
                        P2 = new Vec2(cx + markerSize - 2, cy + itemHeight / 2),
                        StrokeColor = entry.Color,
                        StrokeThickness = 2,
                    });
                    break;
            }

            // Label
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawText,
                P1 = new Vec2(cx + markerSize + markerGap, cy + 1),
                Text = entry.Label,
                FontSize = lc.FontSize,
                FontFamily = lc.FontFamily,
                StrokeColor = lc.TextColor,
            });

            // The horizontal step equals the item width plus gap, matching the total width
            // computed above.
            if (isVertical)
                cy += itemHeight;
            else
                cx += itemWidth + markerGap;
        }
    }

    /// <summary>
    /// Linear map from data to pixels inside rect, with Y flipped so larger values sit higher; e.g.
    /// rect (40, 30, 700, 500) and ranges 0..10 and 0..100 map (2.5, 75) to (215, 155).
    /// </summary>
    private static Vec2 DataToPixel(double dataX, double dataY, Rect rect,
        double dataMinX, double dataMaxX, double dataMinY, double dataMaxY)
    {
        // An empty or reversed range places the value at the centre of that direction.
        double normX = (dataMaxX > dataMinX) ? (dataX - dataMinX) / (dataMaxX - dataMinX) : 0.5;
        double normY = (dataMaxY > dataMinY) ? (dataY - dataMinY) / (dataMaxY - dataMinY) : 0.5;
        // Clamping pins out-of-range values to the plot border, so annotations never leave the
        // plot through this mapping.
        normX = Math.Clamp(normX, 0, 1);
        normY = Math.Clamp(normY, 0, 1);
        return new Vec2(rect.X + normX * rect.Width, rect.Y + rect.Height - normY * rect.Height);
    }

    /// <summary>
    /// Adds the title, subtitle and watermark as centred text; it runs last in both render paths,
    /// after annotations and legend.
    /// </summary>
    private void AppendTextCommands(RenderCommandList commands, int w, int h)
    {
        // Text starts 10 pixels from the top, inside the space reserved by the margin calculation.
        double textY = 10; // start from top of chart

        // Title
        if (!string.IsNullOrEmpty(Title))
        {
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawText,
                Text = Title,
                FontSize = TitleFontSize,
                FontFamily = TitleFontFamily,
                StrokeColor = TitleColor,
                P1 = new Vec2(w / 2.0, textY),
                TextAlignment = TextAlignment.Center,
            });
            // The subtitle moves down by the title size plus 4 only when a title exists; otherwise
            // it takes the title's place.
            textY += TitleFontSize + 4;
        }

        // Subtitle
        if (!string.IsNullOrEmpty(Subtitle))
        {
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawText,
                Text = Subtitle,
                FontSize = SubtitleFontSize,
                FontFamily = SubtitleFontFamily,
                StrokeColor = SubtitleColor,
                P1 = new Vec2(w / 2.0, textY),
                TextAlignment = TextAlignment.Center,
            });
        }

        // Watermark — centered over the chart with rotation
        if (!string.IsNullOrEmpty(Watermark))
        {
            // Opacity becomes an alpha byte by truncation, e.g. 0.1 gives 25; the color reuses
            // TitleColor's RGB, and rotation is carried in Tag.
            byte alpha = (byte)(WatermarkOpacity * 255);
            commands.Add(new RenderCommand
            {
                Type = RenderCommandType.DrawText,
                Text = Watermark,
                FontSize = WatermarkFontSize,
                StrokeColor = ChartColor.FromArgb(alpha, TitleColor.R, TitleColor.G, TitleColor.B),
                P1 = new Vec2(w / 2.0, h / 2.0),
                TextAlignment = TextAlignment.Center,
                Tag = WatermarkRotation,
            });
        }
    }

    /// <summary>
    /// Releases native resources held by this surface.
    /// </summary>
    public void Dispose()
    {
        // Repeat calls return early, so the renderer is disposed only once.
        if (_disposed) return;
        _disposed = true;
        // Only the renderer is released here; the series, axes and annotations remain in their
        // lists.
        _renderer.Dispose();
    }
}
