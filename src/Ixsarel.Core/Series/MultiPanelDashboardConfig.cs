using System.Text.Json.Serialization;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;

namespace Ixsarel.Core.Series;

/// <summary>A single panel within a multi-panel dashboard grid.</summary>
public sealed class DashboardPanel
{
    /// <summary>Unique identifier for this panel.</summary>
    public string Id { get; init; } = System.Guid.NewGuid().ToString("N");
    /// <summary>Title displayed in the panel header bar.</summary>
    public string Title { get; init; } = "";
    /// <summary>Zero-based row index of this panel in the grid layout.</summary>
    public int Row { get; init; }
    /// <summary>Zero-based column index of this panel in the grid layout.</summary>
    public int Column { get; init; }
    /// <summary>Number of grid rows this panel spans.</summary>
    public int RowSpan { get; init; } = 1;
    /// <summary>Number of grid columns this panel spans.</summary>
    public int ColSpan { get; init; } = 1;
    /// <summary>Whether this panel is currently collapsed.</summary>
    public bool IsCollapsed { get; set; }
    /// <summary>The renderable series hosted in this panel.</summary>
    [JsonIgnore]
    public IRenderableSeries? Series { get; set; }
}

/// <summary>Defines the grid dimensions and panel collection for a multi-panel dashboard.</summary>
public sealed class DashboardLayout
{
    /// <summary>Number of rows in the dashboard grid.</summary>
    public int Rows { get; init; } = 2;
    /// <summary>Number of columns in the dashboard grid.</summary>
    public int Columns { get; init; } = 2;
    /// <summary>The panels positioned within the dashboard grid.</summary>
    public DashboardPanel[] Panels { get; init; } = System.Array.Empty<DashboardPanel>();
}

/// <summary>Configuration settings for a multi-panel dashboard.</summary>
public sealed class MultiPanelDashboardConfig
{
    /// <summary>The grid layout describing rows, columns and panel placements.</summary>
    public DashboardLayout Layout { get; set; } = new();
    /// <summary>Gap in pixels between adjacent panels in the grid.</summary>
    public double PanelGap { get; init; } = 4.0;
    /// <summary>Background fill colour for the entire dashboard surface.</summary>
    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(25, 25, 30);
    /// <summary>Background fill colour for individual panel surfaces.</summary>
    public ChartColor PanelBackgroundColor { get; init; } = ChartColor.FromRgb(15, 15, 20);
    /// <summary>Stroke colour for panel borders.</summary>
    public ChartColor BorderColor { get; init; } = ChartColor.FromRgb(50, 50, 60);
    /// <summary>Text colour for panel title labels.</summary>
    public ChartColor TitleColor { get; init; } = ChartColor.FromRgb(200, 200, 200);
    /// <summary>Font size in pixels for panel title labels.</summary>
    public double TitleFontSize { get; init; } = 10.0;
    /// <summary>Height in pixels of the header bar at the top of each panel.</summary>
    public double TitleBarHeight { get; init; } = 20.0;
}
