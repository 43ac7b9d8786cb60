/*
 * Shows a scrolling table of timestamped readings as a list of render commands. AddRow appends
 * rows to an internal buffer that it trims to twice MaxRows. When the table is drawn,
 * GetVisibleRows filters that buffer by value, sorts it and takes at most MaxRows rows. OnDraw
 * then lays the columns out at equal widths below a header band. It tints each row through
 * RowColor and writes each cell's text through CellText. The config object is read on every draw,
 * so changes to its settable filter and sort properties show on the next frame.
 */
namespace Ixsarel.Core.Series;

using Ixsarel.Core.Commands;
using Ixsarel.Core.Math;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

public sealed class DataTableWidgetConfig
{
    public DataTableColumn[] Columns { get; init; } = { DataTableColumn.Timestamp, DataTableColumn.Value };
    /// <summary>
    /// Caps the rows drawn, not the rows kept: AddRow keeps up to twice this many so that filtering
    /// can still find enough matches. A value of 0 makes AddRow drop every row as soon as it is
    /// added.
    /// </summary>
    public int MaxRows { get; init; } = 10;
    public DataTableSortOrder SortOrder { get; set; } = DataTableSortOrder.Descending;
    /// <summary>
    /// Any value other than Value, Delta or Rate, including the enum's default, falls to the
    /// timestamp sort in GetVisibleRows.
    /// </summary>
    public DataTableColumn SortColumn { get; set; }
    public double? FilterMinValue { get; set; }
    public double? FilterMaxValue { get; set; }
    public ThresholdZone[] RowThresholds { get; init; } = Array.Empty<ThresholdZone>();
    public double RowHeight { get; init; } = 20;
    public double HeaderHeight { get; init; } = 24;
    public double FontSize { get; init; } = 11;
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(15, 15, 20);
    public ChartColor HeaderColor { get; init; } = ChartColor.FromRgb(30, 30, 45);
    public ChartColor HeaderTextColor { get; init; } = ChartColor.FromRgb(180, 180, 200);
    public ChartColor TextColor { get; init; } = ChartColor.FromRgb(200, 200, 200);
    public ChartColor GridLineColor { get; init; } = ChartColor.FromRgb(40, 40, 55);
    /// <summary>
    /// Fully transparent, so rows that match no threshold zone get no fill rectangle at all,
    /// because OnDraw only fills when alpha is above zero.
    /// </summary>
    public ChartColor DefaultRowColor { get; init; } = ChartColor.FromArgb(0, 0, 0, 0);
}

public sealed class DataTableWidget : IRenderableSeries
{
    public string XAxisId { get; set; } = "DefaultXAxis";
    public string YAxisId { get; set; } = "DefaultYAxis";
    public IDataSeries? DataSeries { get; set; }
    public DataTableWidgetConfig Config { get; set; } = new DataTableWidgetConfig();

    private readonly List<DataTableRow> _rows = new List<DataTableRow>();

    public IReadOnlyList<DataTableRow> Rows => _rows;

    /// <summary>
    /// Trims the oldest entries from the front once the count passes twice MaxRows. With MaxRows
    /// 10, adding a 21st row removes the first one, leaving 20.
    /// </summary>
    public void AddRow(DateTime timestamp, double value, double delta, double rate)
    {
        _rows.Add(new DataTableRow { Timestamp = timestamp, Value = value, Delta = delta, Rate = rate });
        while (_rows.Count > Config.MaxRows * 2)
        {
            _rows.RemoveAt(0);
        }
    }

    /// <summary>
    /// Filters run before the sort, and Take runs after it, so the rows returned are the top
    /// MaxRows matches in sort order rather than the first ones added. A null minimum or maximum
    /// leaves that side of the range open, and both bounds are inclusive.
    /// </summary>
    public static DataTableRow[] GetVisibleRows(IReadOnlyList<DataTableRow> rows, DataTableWidgetConfig cfg)
    {
        IEnumerable<DataTableRow> filtered = rows;
        if (cfg.FilterMinValue.HasValue)
        {
            filtered = filtered.Where(r => r.Value >= cfg.FilterMinValue.Value);
        }
        if (cfg.FilterMaxValue.HasValue)
        {
            filtered = filtered.Where(r => r.Value <= cfg.FilterMaxValue.Value);
        }
        IOrderedEnumerable<DataTableRow> ordered;
        switch (cfg.SortColumn)
        {
            case DataTableColumn.Value:
                ordered = cfg.SortOrder == DataTableSortOrder.Ascending ? filtered.OrderBy(r => r.Value) : filtered.OrderByDescending(r => r.Value);
                break;
            case DataTableColumn.Delta:
                ordered = cfg.SortOrder == DataTableSortOrder.Ascending ? filtered.OrderBy(r => r.Delta) : filtered.OrderByDescending(r => r.Delta);
                break;
            case DataTableColumn.Rate:
                ordered = cfg.SortOrder == DataTableSortOrder.Ascending ? filtered.OrderBy(r => r.Rate) : filtered.OrderByDescending(r => r.Rate);
                break;
            default:
                // Covers Timestamp and any other column. With the default Descending order, the
                // newest rows come first.
                ordered = cfg.SortOrder == DataTableSortOrder.Ascending ? filtered.OrderBy(r => r.Timestamp) : filtered.OrderByDescending(r => r.Timestamp);
                break;
        }
        return ordered.Take(cfg.MaxRows).ToArray();
    }

    /// <summary>
    /// Returns the background of the first zone whose half-open range [Min, Max) holds the value,
    /// so array order decides any overlap. A value equal to a zone's Max does not match that zone.
    /// If no zone matches, the default colour is returned.
    /// </summary>
    public static ChartColor RowColor(double value, ThresholdZone[] zones, ChartColor defaultColor)
    {
        for (int t = 0; t < zones.Length; t++)
        {
            ThresholdZone zone = zones[t];
            if (value >= zone.Min && value < zone.Max)
                return zone.BackgroundColor;
        }
        return defaultColor;
    }

    public static string ColumnHeader(DataTableColumn col)
    {
        return col switch
        {
            DataTableColumn.Timestamp => "Time",
            DataTableColumn.Value     => "Value",
            DataTableColumn.Delta     => "Delta",
            DataTableColumn.Rate      => "Rate",
            _                         => col.ToString()
        };
    }

    /// <summary>
    /// Times use a 24-hour clock with milliseconds, and numbers use two decimals in the current
    /// culture. Unknown columns give an empty cell.
    /// </summary>
    public static string CellText(DataTableRow row, DataTableColumn col)
    {
        return col switch
        {
            DataTableColumn.Timestamp => row.Timestamp.ToString("HH:mm:ss.fff"),
            DataTableColumn.Value     => row.Value.ToString("F2"),
            DataTableColumn.Delta     => row.Delta.ToString("F2"),
            DataTableColumn.Rate      => row.Rate.ToString("F2"),
            _                         => ""
        };
    }

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        Rect sr = passData.SeriesRect;
        DataTableWidgetConfig cfg = Config;
        commands.Add(new RenderCommand { Type = RenderCommandType.FillRect, Bounds = sr, FillColor = cfg.BackgroundColor });
        int colCount = cfg.Columns.Length;
        if (colCount == 0)
            return;
        // Every column gets an equal share of the width. Header and cell text sit 4 units in from
        // each column's left edge.
        double colWidth = sr.Width / colCount;
        commands.Add(new RenderCommand { Type = RenderCommandType.FillRect, Bounds = new Rect(sr.X, sr.Y, sr.Width, cfg.HeaderHeight), FillColor = cfg.HeaderColor });
        for (int j = 0; j < colCount; j++)
        {
            commands.Add(new RenderCommand { Type = RenderCommandType.DrawText, P1 = new Vec2(sr.X + j * colWidth + 4, sr.Y + 4), Text = ColumnHeader(cfg.Columns[j]), StrokeColor = cfg.HeaderTextColor, FontSize = cfg.FontSize });
        }
        DataTableRow[] visible = GetVisibleRows(_rows, cfg);
        double rowY = sr.Y + cfg.HeaderHeight;
        int i = 0;
        // Stops before any row that would cross the bottom edge. With a height of 100, a header of
        // 24 and a row height of 20, rows start at 24, 44 and 64, and the next row at 84 would end
        // at 104, so 3 rows are drawn.
        while (i < visible.Length && (rowY + cfg.RowHeight <= sr.Y + sr.Height))
        {
            DataTableRow row = visible[i];
            ChartColor rowColor = RowColor(row.Value, cfg.RowThresholds, cfg.DefaultRowColor);
            if (rowColor.A > 0)
            {
                commands.Add(new RenderCommand { Type = RenderCommandType.FillRect, Bounds = new Rect(sr.X, rowY, sr.Width, cfg.RowHeight), FillColor = rowColor });
            }
            for (int c = 0; c < colCount; c++)
            {
                DataTableColumn col = cfg.Columns[c];
                commands.Add(new RenderCommand { Type = RenderCommandType.DrawText, P1 = new Vec2(sr.X + c * colWidth + 4, rowY + 2), Text = CellText(row, col), StrokeColor = cfg.TextColor, FontSize = cfg.FontSize });
            }
            // Draws a thin separator along each row's bottom edge.
            commands.Add(new RenderCommand { Type = RenderCommandType.DrawLine, P1 = new Vec2(sr.X, rowY + cfg.RowHeight), P2 = new Vec2(sr.X + sr.Width, rowY + cfg.RowHeight), StrokeColor = cfg.GridLineColor, StrokeThickness = 0.5 });
            rowY += cfg.RowHeight;
            i++;
        }
    }
}
