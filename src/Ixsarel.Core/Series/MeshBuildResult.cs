/*
 * Immutable vertex and index counts from a mesh build, with a zero-count Empty value.
 */
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Series
{
    public readonly record struct MeshBuildResult(
        int VertexCount,
        int IndexCount)
    {
        public static readonly MeshBuildResult Empty = new(0, 0);

        /// <summary>
        /// False when either count is zero or negative, so Empty never reports geometry.
        /// </summary>
        public bool HasGeometry =>
            VertexCount > 0 &&
            IndexCount > 0;
    }
}
