namespace Ixsarel.Core.Extensions;

/// <summary>
/// Base interface for every Ixsarel extension.
/// An extension exposes an ExtensionDescriptor so the host can discover and license it.
/// </summary>
public interface IIxsarelExtension : IDisposable
{
    /// <summary>
    /// Metadata describing this extension: identity, license tier, and capabilities.
    /// </summary>
    ExtensionDescriptor Descriptor { get; }

    /// <summary>
    /// Called once after the extension is loaded and before it is used.
    /// </summary>
    Task InitializeAsync(CancellationToken ct = default);

    /// <summary>
    /// Called on application shutdown. Extensions should release resources
    /// and flush pending writes.
    /// </summary>
    Task ShutdownAsync(CancellationToken ct = default);
}
