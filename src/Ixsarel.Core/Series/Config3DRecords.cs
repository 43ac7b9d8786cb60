using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Series;

/// <summary>Configuration for <see cref="IScatter3DSeries"/> rendering.</summary>
public sealed record ScatterConfig3D
{
    /// <summary>Color palette mapping W (or height-fallback) to color.</summary>
    public required HeatmapPalette3D Palette { get; init; }

    /// <summary>Minimum W value for palette mapping. Default 0.</summary>
    public double MinW { get; init; }

    /// <summary>Maximum W value for palette mapping. Default 1.</summary>
    public double MaxW { get; init; } = 1.0;

    /// <summary>Base marker size in world units. Default 0.02.</summary>
    public float MarkerSize { get; init; } = 0.02f;

    /// <summary>Marker geometry. Default <see cref="ScatterMarker3D.Sphere"/>.</summary>
    public ScatterMarker3D Marker { get; init; } = ScatterMarker3D.Sphere;

    /// <summary>Default color used when palette is unset or W is non-finite. Default steel blue.</summary>
    public ChartColor DefaultColor { get; init; } = ChartColor.FromRgb(70, 130, 230);

    /// <summary>Overall opacity multiplier. Default 1.0.</summary>
    public float Opacity { get; init; } = 1f;
}

/// <summary>Configuration for <see cref="IRibbon3DSeries"/> rendering.</summary>
public sealed record RibbonConfig3D
{
    /// <summary>Extrusion width in world units for line ribbons. Default 0.05.</summary>
    public float RibbonWidth { get; init; } = 0.05f;

    /// <summary>If <c>true</c>, line ribbons stay camera-aligned (billboard). Default <c>false</c>.</summary>
    public bool Billboard { get; init; }

    /// <summary>Color palette for mesh surface series; unused for line series. Default <see cref="HeatmapPalette3D.Rainbow"/>.</summary>
    public HeatmapPalette3D Palette { get; init; } = HeatmapPalette3D.Rainbow;

    /// <summary>Line series color. Default steel blue.</summary>
    public ChartColor DefaultColor { get; init; } = ChartColor.FromRgb(70, 160, 230);

    /// <summary>Overall opacity multiplier. Default 1.0.</summary>
    public float Opacity { get; init; } = 1f;
}
