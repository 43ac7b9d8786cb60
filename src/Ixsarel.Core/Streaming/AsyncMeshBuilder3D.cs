namespace Ixsarel.Core.Streaming;

using System.Threading.Tasks;
using Ixsarel.Core.Series;

/// <summary>
/// Asynchronous 3D mesh builder that runs <see cref="SurfaceMesh3DBuilder"/> off the
/// calling thread using <see cref="Task.Run"/>.
///
/// <para>
/// <b>Design contract:</b>
/// <list type="bullet">
/// <item><description>
/// The calling thread is never blocked — <c>BuildAsync</c> returns immediately with a
/// <see cref="Task{TResult}"/> that runs the mesh build on a thread-pool thread.
/// </description></item>
/// <item><description>
/// The caller must not mutate <see cref="XYZSurfaceConfig3D.ZValues"/> while the task
/// is running.  Snapshot the config before calling and pass the snapshot.
/// </description></item>
/// <item><description>
/// Pass a <see cref="CancellationToken"/> to abort a long-running build when the user
/// submits a new configuration before the previous job has finished.
/// </description></item>
/// </list>
/// </para>
///
/// <para>
/// <b>Preview path (optional):</b>
/// For large grids, <see cref="BuildPreview"/> downsamples the Z-data by a stride
/// factor before building so the first display frame is available immediately.
/// The full-resolution mesh is then submitted via <see cref="BuildAsync"/>.
/// </para>
/// </summary>
public sealed class AsyncMeshBuilder3D
{
    // ── Default preview stride ────────────────────────────────────────────

    /// <summary>Default stride for the coarse preview mesh (every Nth row/col).</summary>
    public const int DefaultPreviewStride = 4;

    // ── Public API ───────────────────────────────────────────────────────

    /// <summary>
    /// Builds the full-resolution mesh asynchronously on a thread-pool thread.
    /// </summary>
    /// <param name="config">
    /// Grid descriptor. Z-values must not be mutated until the task completes.
    /// </param>
    /// <param name="cancellationToken">Optional cancellation token.</param>
    public Task<AsyncMeshResult> BuildAsync(
        XYZSurfaceConfig3D config,
        CancellationToken cancellationToken = default)
    {
        // A null config throws here on the calling thread rather than surfacing later as a faulted
        // task.
        ArgumentNullException.ThrowIfNull(config);
        // Passing the token to Task.Run as well means a token already cancelled yields a cancelled
        // task without running the build at all.
        return Task.Run(() => BuildCore(config, cancellationToken), cancellationToken);
    }

    /// <summary>
    /// Builds a downsampled preview mesh synchronously (cheap; designed to be fast).
    /// Call this immediately after receiving a new large dataset to get a prompt
    /// visual update, then follow up with <see cref="BuildAsync"/> for the
    /// full-resolution result.
    /// </summary>
    /// <param name="config">Full-resolution grid descriptor.</param>
    /// <param name="stride">Downsampling step (≥ 2). Default: <see cref="DefaultPreviewStride"/>.</param>
    public AsyncMeshResult BuildPreview(XYZSurfaceConfig3D config, int stride = DefaultPreviewStride)
    {
        ArgumentNullException.ThrowIfNull(config);
        if (stride < 2)
            throw new ArgumentOutOfRangeException(nameof(stride), "Stride must be ≥ 2.");

        // A grid smaller than 2×2 comes back unchanged, so the preview then costs as much as a
        // full build.
        var downsampled = DownsampleConfig(config, stride);
        return BuildCore(downsampled, CancellationToken.None);
    }

    /// <summary>
    /// Builds a low-resolution preview synchronously and also starts the
    /// full-resolution build asynchronously.
    /// </summary>
    /// <param name="config">Full-resolution grid descriptor.</param>
    /// <param name="preview">The result of the stride-downsampled preview build.</param>
    /// <param name="previewStride">Downsampling step for the preview.</param>
    /// <param name="cancellationToken">Cancellation token for the full-resolution build.</param>
    /// <returns>A task that resolves to the full-resolution mesh result.</returns>
    public Task<AsyncMeshResult> BuildWithPreviewAsync(
        XYZSurfaceConfig3D config,
        out AsyncMeshResult preview,
        int previewStride = DefaultPreviewStride,
        CancellationToken cancellationToken = default)
    {
        // Checked before the preview so a null config throws without doing any work.
        ArgumentNullException.ThrowIfNull(config);

        // Build preview synchronously — must complete before display.
        preview = BuildPreview(config, previewStride);

        // Start full-resolution build asynchronously.
        return BuildAsync(config, cancellationToken);
    }

    // ── Core build ───────────────────────────────────────────────────────

    private static AsyncMeshResult BuildCore(XYZSurfaceConfig3D config, CancellationToken ct)
    {
        // Cancellation is only checked before and after the build; a build already in progress
        // runs to completion.
        ct.ThrowIfCancellationRequested();

        float[]? verts = null;
        uint[]? inds = null;
        // The builder allocates the arrays through the refs; if it leaves them null, empty arrays
        // are substituted so the result never holds null.
        var result = SurfaceMesh3DBuilder.Build(config, ref verts, ref inds);

        ct.ThrowIfCancellationRequested();

        return new AsyncMeshResult(
            verts  ?? Array.Empty<float>(),
            inds   ?? Array.Empty<uint>(),
            result);
    }

    // ── Downsampling helper ───────────────────────────────────────────────

    /// <summary>
    /// Returns a new <see cref="XYZSurfaceConfig3D"/> where the Z-value grid has been
    /// sub-sampled by <paramref name="stride"/> in both row and column directions.
    /// The first and last rows/columns are always included to preserve the domain extents.
    /// </summary>
    internal static XYZSurfaceConfig3D DownsampleConfig(XYZSurfaceConfig3D config, int stride)
    {
        int origRows = config.Rows;
        int origCols = config.Cols;

        // Below two rows or columns there is nothing to drop, and the original config is returned
        // as is rather than copied.
        if (origRows < 2 || origCols < 2)
            return config; // can't downsample below 2×2

        // Collect the row/col indices to keep (always include 0 and last).
        var rowIndices = CollectIndices(origRows, stride);
        // Example: 10 columns at stride 4 keep indices 0, 4, 8 and then 9, because the last index
        // is appended.
        var colIndices = CollectIndices(origCols, stride);

        int newRows = rowIndices.Length;
        int newCols = colIndices.Length;

        var newZ = new double[newRows][];
        for (int ri = 0; ri < newRows; ri++)
        {
            newZ[ri] = new double[newCols];
            int srcRow = rowIndices[ri];
            for (int ci = 0; ci < newCols; ci++)
                newZ[ri][ci] = config.ZValues[srcRow][colIndices[ci]];
        }

        // The new grid is copied out, so the preview does not alias the caller's Z rows; the other
        // fields come across from config.
        return config with { ZValues = newZ };
    }

    private static int[] CollectIndices(int count, int stride)
    {
        // Callers pass a count of at least 2, so the list is never empty when its last element is
        // read below.
        var list = new List<int>();
        for (int i = 0; i < count; i += stride)
            list.Add(i);

        // Always include the last index.
        if (list[list.Count - 1] != count - 1)
            list.Add(count - 1);

        return list.ToArray();
    }
}
