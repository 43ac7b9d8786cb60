using Ixsarel.Core.Primitives;
using System;

namespace Ixsarel.Core.Series
{
    /// <summary>
    /// 3D surface configuration with Z-value matrix.
    /// </summary>
    public sealed record XYZSurfaceConfig3D
    {
        /// <summary>Gets the Z-value matrix. Dimensions: [rows][cols].</summary>
        public double[][] ZValues { get; init; } = Array.Empty<double[]>();

        /// <summary>Gets the number of rows in the Z matrix.</summary>
        public int Rows => ZValues.Length;

        /// <summary>Gets the number of columns in the Z matrix.</summary>
        public int Cols => ZValues.Length > 0 ? ZValues[0].Length : 0;

        /// <summary>Gets the minimum Z value in the data set.</summary>
        public double MinZ { get; init; }

        /// <summary>Gets the maximum Z value in the data set.</summary>
        public double MaxZ { get; init; } = 1.0;

        /// <summary>Gets the surface render mode.</summary>
        public SurfaceRenderMode3D RenderMode { get; init; } = SurfaceRenderMode3D.SolidWithWireframe;

        /// <summary>Gets the color palette for height-based coloring.</summary>
        public HeatmapPalette3D Palette { get; init; }

        /// <summary>Gets the wireframe line thickness in pixels.</summary>
        public float WireframeThickness { get; init; } = 0.5f;

        /// <summary>Gets the wireframe line color.</summary>
        public ChartColor WireframeColor { get; init; } = ChartColor.FromArgb(180, 200, 200, 200);

        /// <summary>Gets whether to use smooth lighting (Gouraud shading).</summary>
        public bool SmoothNormals { get; init; } = true;

        /// <summary>Gets the height scale factor for Z-axis amplification.</summary>
        public float HeightScale { get; init; } = 1.0f;
    }
}
