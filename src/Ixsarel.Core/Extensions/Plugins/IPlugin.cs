using System.Threading;
using System.Threading.Tasks;

namespace Ixsarel.Core.Extensions.Plugins;

/// <summary>
/// Base interface for all Ixsarel plugin extensions.
/// </summary>
public interface IPlugin
{
    /// <summary>Gets the plugin's metadata descriptor.</summary>
    PluginDescriptor Metadata { get; }

    /// <summary>Gets the current lifecycle state.</summary>
    PluginState State { get; }

    /// <summary>
    /// Attempts to load and initialise the plugin.
    /// </summary>
    Task LoadAsync(IExtensionRegistry registry, CancellationToken ct = default);

    /// <summary>
    /// Attempts to gracefully unload the plugin.
    /// </summary>
    Task UnloadAsync(CancellationToken ct = default);
}

/// <summary>Lifecycle states for a plugin.</summary>
public enum PluginState
{
    /// <summary>Plugin is known but not yet loaded.</summary>
    Discovered,
    /// <summary>Plugin assembly is being loaded.</summary>
    Loading,
    /// <summary>Plugin is loaded and active.</summary>
    Loaded,
    /// <summary>Unload is in progress.</summary>
    Unloading,
    /// <summary>Plugin has been unloaded.</summary>
    Unloaded,
    /// <summary>Plugin encountered an error.</summary>
    Faulted,
}
