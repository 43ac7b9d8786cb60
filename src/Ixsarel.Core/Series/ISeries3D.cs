/*
 * Declares three option sets for 3D series: scatter marker shapes, surface drawing styles (solid,
 * wireframe or both), and cylindrical or spherical polar modes.
 */
using System.Numerics;
using Ixsarel.Core.Streaming;

namespace Ixsarel.Core.Series
{
    public enum ScatterMarker3D
    {
        Sphere,
        Cube,
        Diamond
    }

    public enum SurfaceRenderMode3D
    {
        Solid,
        Wireframe,
        SolidWithWireframe
    }

    public enum PolarMode3D
    {
        Cylindrical,
        Spherical
    }
}
