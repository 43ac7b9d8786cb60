using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ixsarel.Core.Extensions.Plugins;

/// <summary>
/// Discovers, loads, and manages plugin lifecycle.
/// Implementations search directories or assembly paths for IPlugin implementations.
/// </summary>
public interface IPluginLoader
{
    /// <summary>Discovers available plugins from configured paths.</summary>
    Task<IReadOnlyList<PluginDescriptor>> DiscoverAsync(CancellationToken ct = default);

    /// <summary>Loads a specific plugin by its descriptor ID.</summary>
    Task<IPlugin> LoadPluginAsync(string pluginId, IExtensionRegistry registry, CancellationToken ct = default);

    /// <summary>Unloads a specific plugin by its ID.</summary>
    Task<bool> UnloadPluginAsync(string pluginId, CancellationToken ct = default);

    /// <summary>Gets all currently loaded plugins.</summary>
    IReadOnlyList<IPlugin> LoadedPlugins { get; }

    /// <summary>Adds a search directory for plugin discovery.</summary>
    void AddSearchPath(string directory);

    /// <summary>Raised when a plugin is successfully loaded.</summary>
    event Action<IPlugin>? PluginLoaded;

    /// <summary>Raised when a plugin is unloaded.</summary>
    event Action<IPlugin>? PluginUnloaded;
}
