namespace Ixsarel.Core.Extensions;

/// <summary>
/// Central registry for all loaded Ixsarel extensions.
/// </summary>
public interface IExtensionRegistry
{
    /// <summary>All registered extensions, including built-in ones.</summary>
    IReadOnlyList<IIxsarelExtension> Extensions { get; }

    /// <summary>
    /// Registers an extension programmatically (for built-in extensions or testing).
    /// </summary>
    Task RegisterAsync(IIxsarelExtension extension, CancellationToken ct = default);

    /// <summary>
    /// Unloads an extension by ID.
    /// </summary>
    Task<bool> UnregisterAsync(string extensionId, CancellationToken ct = default);

    /// <summary>Returns the extension with the given ID, or null.</summary>
    IIxsarelExtension? Get(string extensionId);

    /// <summary>
    /// Returns the first loaded extension that implements <typeparamref name="T"/>,
    /// or null when no such extension is loaded.
    /// </summary>
    T? Get<T>() where T : class;

    /// <summary>
    /// Returns all extensions that implement <typeparamref name="T"/>.
    /// Use this to discover all providers of a given extension type.
    /// </summary>
    IReadOnlyList<T> GetAll<T>() where T : class;

    /// <summary>Returns true when an extension with the given ID is loaded.</summary>
    bool IsRegistered(string extensionId);

    /// <summary>Fired after an extension has been registered.</summary>
    event Action<IIxsarelExtension>? Registered;

    /// <summary>Fired after an extension has been unloaded.</summary>
    event Action<IIxsarelExtension>? Unregistered;
}
