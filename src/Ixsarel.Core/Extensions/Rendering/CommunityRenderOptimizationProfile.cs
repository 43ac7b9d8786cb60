namespace Ixsarel.Core.Extensions.Rendering;

/// <summary>
/// Community-tier render optimization profile providing basic rendering
/// without GPU-specific optimisations.
/// </summary>
public sealed class CommunityRenderOptimizationProfile : IRenderOptimizationProfile
{
    /// <summary>
    /// A single shared empty instance is returned from every GetOptimisationHints call.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, object?> EmptyHints =
        new Dictionary<string, object?>();

    private int _disposed;

    /// <inheritdoc />
    public string ProfileName => "Community Baseline";

    /// <inheritdoc />
    public int Priority => 0; // Lowest priority — fallback for all contexts

    /// <inheritdoc />
    public RenderOptimizationCapability Capabilities => RenderOptimizationCapability.None;

    /// <inheritdoc />
    public bool CanApply(RenderOptimizationContext context)
    {
        // Null is still rejected even though the answer is always true.
        ArgumentNullException.ThrowIfNull(context);
        // Community profile always applies as a baseline fallback.
        return true;
    }

    /// <inheritdoc />
    public IReadOnlyDictionary<string, object?> GetOptimisationHints() => EmptyHints;

    /// <inheritdoc />
    public Task ApplyAsync(
        RenderOptimizationContext context,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(context);
        // The null check precedes the disposed check, so a null context reports
        // ArgumentNullException even after disposal.
        ObjectDisposedException.ThrowIf(_disposed != 0, this);
        // Community profile applies no changes — it is the no-op baseline.
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task RevertAsync(CancellationToken ct = default)
    {
        // Nothing is reverted, but disposal is still enforced so lifetime rules match the other
        // profiles.
        ObjectDisposedException.ThrowIf(_disposed != 0, this);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Initialize and Shutdown ignore disposal and succeed at any time.
    /// </summary>
    public Task InitializeAsync(CancellationToken ct = default)
        => Task.CompletedTask;

    public Task ShutdownAsync(CancellationToken ct = default)
        => Task.CompletedTask;

    /// <summary>
    /// Only sets the flag; CanApply and GetOptimisationHints keep working after disposal.
    /// </summary>
    public void Dispose()
        => Interlocked.Exchange(ref _disposed, 1);

    /// <summary>
    /// Returns the metadata describing this profile.
    /// </summary>
    public ExtensionDescriptor Descriptor { get; } = new()
    {
        Id = "com.lanrinia.ixsarel.community.rendering",
        Name = "Community Render Profile",
        Description = "Baseline rendering with no GPU-specific optimisations.",
        Version = new Version(1, 0, 0),
        Tier = ExtensionTier.Community,
        Author = "Lanrinia",
        Tags = ["rendering", "community"]
    };
}
