/*
 * Bar layout and heatmap palette choices; ColorScaleBar3D resolves its band colors from
 * HeatmapPalette3D.
 */
using System.Diagnostics.CodeAnalysis;
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;

namespace Ixsarel.Core.Series;

public enum BarLayout3D { Grouped, Stacked }

public enum HeatmapPalette3D { Viridis, Thermal, Rainbow, Inferno, Diverging, Jet }
